using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for setting the data for a directed character attack event.
	/// </summary>
	public interface IIntentionAttackCharacterDirected : IAIIntention
	{
		/// <summary>
		/// This adds a direction vector to the target that the other attack intentions take.
		/// </summary>
		void SetData(ITrackedObject target, Vector3 dir);
	}
}
