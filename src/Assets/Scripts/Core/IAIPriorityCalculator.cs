namespace Assets.Scripts.Core
{
	/// <summary>
	/// Defines methods to calculate a priority based on the scope state.
	/// </summary>
	public interface IAIPriorityCalculator
	{
		/// <summary>
		/// Coupled with the scope state, this can be used to determine
		/// which root intention has priority and execution.
		/// </summary>
		float GetPriority();
	}
}
