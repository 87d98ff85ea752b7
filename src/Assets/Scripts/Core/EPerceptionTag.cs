/*
 * Tags a perception can give creatures, players, food and structures.
 */
namespace Assets.Scripts.Core
{
	public enum EPerceptionTag
	{
		Carnivore,
		Herbivore,
		Player,
		CarnivoreFood,
		HerbivoreFood,
		Creature,
		Structure
	}
}
