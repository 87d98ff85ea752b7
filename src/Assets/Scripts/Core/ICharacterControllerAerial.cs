using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Unlike the grounded controller, Move here also takes a target rotation and a turn speed.
	/// </summary>
	public interface ICharacterControllerAerial
	{
		/// <summary>
		/// Moves the character controller within an aerial simulation.
		/// </summary>
		/// <param name="deltaTime">The time step to be used in the integration</param>
		/// <returns>Displacement of the bounds center</returns>
		Vector3 Move(Vector3 velocity, Quaternion targetRotation, float deltaTime, float turnSpeed);
	}
}
