/*
 * Player effect events: damaged, hungry, well fed and dead.
 */
namespace Assets.Scripts.Core
{
	public enum EPlayerEffectEvent
	{
		Damaged,
		Hungry,
		WellFed,
		Dead
	}
}
