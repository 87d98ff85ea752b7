using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Expose methods that allow <see cref="AIControl"/> objects
	/// to control an <see cref="IGameObject"/>.
	/// </summary>
	public interface IAIControlAdapter
	{
		/// <summary>
		/// The state is readable and writable, so controllers can read the current ground movement
		/// state and also overwrite it directly.
		/// </summary>
		EGroundMovementState State { get; set; }
		/// <summary>
		/// This is settable, so whoever holds the adapter can replace the kill callback.
		/// </summary>
		TargetKilledEvent TargetKilled { get; set; }

		/// <summary>
		/// Moves towards a given target position.
		/// </summary>
		/// <param name="targetPosition">The target position</param>
		/// <param name="urgency">The associated urgency</param>
		/// <returns>True if already in motion; false otherwise</returns>
		bool MoveTowards(Vector3 targetPosition, EAIIntentionUrgency urgency);

		/// <summary>
		/// Orders the <see cref="IGameObject"/> to attack the given <see cref="GameObject"/>.
		/// </summary>
		/// <param name="target">The game object to attack</param>
		void AttackTarget(GameObject target);

		/// <summary>
		/// Orders the <see cref="IGameObject"/> to flee from the given <see cref="GameObject"/>.
		/// </summary>
		void Flee(GameObject fromObject);

		/// <summary>
		/// Orders the <see cref="IGameObject"/> to stop
		/// any ongoing movement.
		/// </summary>
		void Stop();
	}
}
