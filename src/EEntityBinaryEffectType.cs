/// <summary>
/// Entity effect states: twenty-five members valued by declaration order, with Cold at zero.
/// </summary>
public enum EEntityBinaryEffectType
{
	Cold,
	Freezing,
	FullHealth,
	Dehydrated,
	Starving,
	Idgaf,
	Dead,
	Exhaustion,
	SunBurn,
	HeatStroke,
	Wet,
	DrugsB,
	DrugsA,
	Bleeding,
	Burning,
	Hyperthermia,
	Hypothermia,
	Snare,
	BrokenLeg,
	Asphyxiating,
	Irradiated,
	WindBurn,
	Poisoned,
	NoBuilding,
	Sunscreen,
}
