/*
 * Relationship categories an AI holds toward targets or places, Uncategorised being 0.
 */
namespace Assets.Scripts.Core
{
	public enum ERelationshipTag
	{
		Uncategorised,
		Food,
		Enemy,
		Friend,
		SafePlace,
		SuitedClimate
	}
}
