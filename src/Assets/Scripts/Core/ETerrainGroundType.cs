/*
 * Terrain ground categories: rock, dirt, sand, grass and snow.
 */
namespace Assets.Scripts.Core
{
	public enum ETerrainGroundType
	{
		Rock,
		Dirt,
		Sand,
		Grass,
		Snow
	}
}
