/// <summary>
/// Eight ambient effect kinds, valued zero to seven in declared order.
/// </summary>
public enum EAmbientEffect
{
	Radiation,
	Cold,
	Health,
	Starvation,
	Suffocation,
	Burning,
	Poison,
	Heat,
}
