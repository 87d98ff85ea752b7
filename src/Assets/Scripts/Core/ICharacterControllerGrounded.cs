/*
 * Grounded movement: Move returns a Vector3 and outputs grounded state and ground plane; ground
 * velocity, material and a height setter are also exposed.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
	public interface ICharacterControllerGrounded
	{
		Vector3 Move(Vector3 velocity, float deltaTime, out bool IsGrounded, out Vector3 groundPlane);
		Vector3 GetGroundVelocity();
		EMaterialType GetGroundedMaterial();
		void SetHeight(float p);
	}
}
