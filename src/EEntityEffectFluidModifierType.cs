/// <summary>
/// Modifier kinds; Modified and Flat alias the AddValueWithMods and AddValuePure values.
/// </summary>
public enum EEntityEffectFluidModifierType
{
	Continuous,
	ImpactMultiplier,
	ImpactOffset,
	AddValuePure,
	AddValueWithMods,
	SetValuePure,
	Equalibrium,

	Modified = AddValueWithMods,
	Flat = AddValuePure,
}
