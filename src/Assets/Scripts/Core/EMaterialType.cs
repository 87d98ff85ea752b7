/*
 * Surface material kinds, used by grounded movement and equipment material hits.
 */
namespace Assets.Scripts.Core
{
	public enum EMaterialType
	{
		Wood,
		Dirt,
		Stone,
		Flesh,
		Snow,
		Grass,
		Sand,
		Water,
		Metal,
		Brick,
		Glass,
		Default
	}
}
