namespace Assets.Scripts.Core
{
	/// <summary>
	/// Base interface for all AI intentions.
	/// </summary>
	public interface IAIIntention
	{
		/// <summary>
		/// Called to perform actionable behavior.
		/// </summary>
		/// <param name="deltaTime">The timestep.</param>
		/// <returns>The think speed.</returns>
		EThinkSpeed Think(float deltaTime);

		/// <summary>
		/// Called to get the status of the current intention.
		/// </summary>
		EAIActionStatus GetStatus();

		/// <summary>
		/// Called to initialize actions after construction.
		/// </summary>
		/// <param name="entity">AI Entity owning the action.</param>
		void Initialize(AIEntity entity);

		/// <summary>
		/// Called immediately before destruction of the action.
		/// </summary>
		void OnDestroy();

		/// <summary>
		/// Returns the leaf intention.
		/// </summary>
		IAIIntention GetLeafIntention();
	}
}
