namespace Assets.Scripts.Core
{
	/// <summary>
	/// Expose methods that allow <see cref="AIControl"/> objects
	/// to control the combat state of an <see cref="IGameObject"/>.
	/// </summary>
	public interface IAIControlCombatAdapter
	{
		/// <summary>
		/// The range is read-only here, and CanAttack is the separate per-target check.
		/// </summary>
		float Range { get; }

		/// <summary>
		/// Attacks a given AI entity.
		/// </summary>
		/// <param name="target">Target entity to attack</param>
		void AttackTarget(ITrackedObject target);

		/// <summary>
		/// Returns true if the entity can attack the provided target.
		/// </summary>
		/// <param name="target">The target</param>
		/// <returns>True for possible; false otherwise</returns>
		bool CanAttack(ITrackedObject target);
	}
}
