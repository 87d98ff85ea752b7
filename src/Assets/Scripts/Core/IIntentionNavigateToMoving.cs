using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for setting the data for a navigate event.
	/// </summary>
	public interface IIntentionNavigateToMoving : IAIIntention
	{
		/// <summary>
		/// This takes a tracked object plus an offset instead of a fixed position.
		/// </summary>
		void SetData(ITrackedObject target, Vector3 offset, float distanceTolerance, EAIIntentionUrgency urgency);
	}
}
