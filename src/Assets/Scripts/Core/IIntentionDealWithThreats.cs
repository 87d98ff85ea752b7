namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for setting the target explicitly without
	/// relying on the perception of the entity.
	/// </summary>
	public interface IIntentionDealWithThreats : IAIIntention, IAIPriorityCalculator, IAIRootIntention
	{
		/// <summary>
		/// Sets the target explicitly.
		/// </summary>
		/// <param name="target">The target to set</param>
		void SetTargetExplicit(int target);
	}
}
