/*
 * Up, Down, Left, Right and Pose keys, numbered 0 to 4, visible only inside the assembly.
 */
using Util;

namespace Assets.Scripts.Core
{
	internal enum EULDRHashKeys
	{
		Up,
		Down,
		Left,
		Right,
		Pose
	}
}
