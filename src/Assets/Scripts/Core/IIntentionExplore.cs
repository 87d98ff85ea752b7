using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// IAIIntention and IAIPriorityCalculator are already inherited through IAIRootIntention.
	/// </summary>
	public interface IIntentionExplore : IAIIntention, IAIPriorityCalculator, IAIRootIntention
	{
		/// <summary>
		/// Explicitly tells the intention to move to a certain position, this will be handled as if
		/// it was randomly generated
		/// </summary>
		/// <param name="position">The position</param>
		void ExplicitExplore(Vector3 position);
	}
}
