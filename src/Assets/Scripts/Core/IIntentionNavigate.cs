using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for setting the data for a navigate event.
	/// </summary>
	public interface IIntentionNavigate : IAIIntention
	{
		/// <summary>
		/// The target is read-only through this interface, while SetData and RecalculatePath both
		/// take a target position.
		/// </summary>
		Vector3 Target { get; }

		/// <summary>
		/// Recalculates the navigatation path using the target position.
		/// </summary>
		void RecalculatePath(Vector3 targetPosition);

		void SetData(Vector3 targetPosition, float distanceTolerance, EAIIntentionUrgency urgency, params bool[] parameters);
	}
}
