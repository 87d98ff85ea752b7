/*
 * Camera perspectives; DocumentaryCam is pinned to 3, leaving value 2 unnamed.
 */
namespace Assets.Scripts.Core
{
	public enum EPerspective
	{
		FirstPerson,
		ThirdPerson,
		DocumentaryCam = 3
	}
}
