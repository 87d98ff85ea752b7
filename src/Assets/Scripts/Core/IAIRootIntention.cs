namespace Assets.Scripts.Core
{
	/// <summary>
	/// Defines methods that allow the <see cref="IAIIntention"/>
	/// to proper organize scoped execution.
	/// </summary>
	public interface IAIRootIntention : IAIIntention, IAIPriorityCalculator
	{
		/// <summary>
		/// Called when the root intention gains focus.
		/// </summary>
		void GainFocus();

		/// <summary>
		/// Called when the root intention loses forcus.
		/// </summary>
		void LoseFocus();
	}
}
