/// <summary>
/// Three instant entity effect kinds, with Impact as the zero default.
/// </summary>
public enum EEntityInstantEffectType
{
	Impact,
	Shock,
	Damaged,
}
