using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for setting the data for a move event.
	/// </summary>
	public interface IIntentionMove : IAIIntention
	{
		/// <summary>
		/// Extra flags go in the params bool array, which may be empty.
		/// </summary>
		void SetData(Vector3 targetPosition, float distanceTolerance, EAIIntentionUrgency urgency, params bool[] parameters);
	}
}
