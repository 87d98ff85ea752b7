/// <summary>
/// Three impact effect kinds, with Blood as the zero default value.
/// </summary>
public enum EImpactEffectType
{
	Blood,
	Dust,
	Spark,
}
