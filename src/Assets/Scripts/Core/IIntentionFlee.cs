using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for setting the data for a flee event.
	/// </summary>
	public interface IIntentionFlee : IAIIntention
	{
		/// <summary>
		/// The flee distance is an int, whereas IIntentionGoHome takes its leash distance as a
		/// float.
		/// </summary>
		void SetData(ITrackedObject enemy, Vector3 velocity, int distToFlee);
	}
}
