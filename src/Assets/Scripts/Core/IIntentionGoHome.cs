namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for setting the data for a go home event.
	/// </summary>
	public interface IIntentionGoHome : IAIIntention, IAIPriorityCalculator, IAIRootIntention
	{
		/// <summary>
		/// Sets the data.
		/// </summary>
		/// <param name="leashDistance">The leash distance of the creature</param>
		/// <param name="leashTime">How long we are allow to stay outside the leash</param>
		void SetData(float leashDistance, float leashTime);
	}
}
