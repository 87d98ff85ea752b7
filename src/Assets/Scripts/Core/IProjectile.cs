/*
 * Launch fires a projectile from a position with rotation, velocity and source; isOwner defaults
 * to false and initialTime to 0.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
	public interface IProjectile
	{
		void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, GameObject source, bool isOwner = false, float initialTime = 0f);

		IProjectileImpactBehavior GetImpactBehavior();

		GameObject GetGameObject();

		void SetData(bool owner, GameObject source);
	}
}
