/// <summary>
/// Four climate effector kinds, with Standard as the zero default value.
/// </summary>
public enum EClimateEffectorEffectType
{
	Standard,
	Sun,
	Raycast,
	LocalWind,
}
