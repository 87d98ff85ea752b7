/*
 * How much of a player's inventory can be looted, from None to Everything.
 */
namespace Assets.Scripts.Core
{
	public enum EServerPlayerLootMode
	{
		None,
		BackpackOnly,
		BackpackOnlyWithInfamy,
		Everything
	}
}
