/*
 * Receives movement results: velocity, target direction, grounded and jump flags, crouch height,
 * sighted amount, resting, lean and death.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
	public interface IMovementResultHandler
	{
		void SetVelocity(Vector3 velocity);
		void SetTargetDirection(Vector3 direction);
		void SetIsGrounded(bool isGrounded, bool fromJump);
		void Die();
		void SetCrouchHeight(float value);
		void SetSightedAmount(float sightedAmount);
		void SetResting(bool isResting);
		void SetLean(float p);
	}
}
