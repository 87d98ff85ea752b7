/*
 * Top-level AI intention kinds: rest, threats, nutrition and exploration.
 */
namespace Assets.Scripts.Core
{
	public enum ERootIntentionType
	{
		Rest,
		DealWithThreats,
		MaintainNutrition,
		Explore
	}
}
