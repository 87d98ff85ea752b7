/*
 * Think rate that an intention's Think returns: Slow, Normal, Fast or Frame.
 */
namespace Assets.Scripts.Core
{
	public enum EThinkSpeed
	{
		Slow,
		Normal,
		Fast,
		Frame
	}
}
