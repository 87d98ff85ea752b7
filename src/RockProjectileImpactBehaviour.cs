/*
 * Shapes a projectile's response to a hit identically on server and client, and only on layer 21.
 * When the absolute dot of the normal and the velocity exceeds 0.5, the projectile stops for good.
 * Otherwise the normal is added to the velocity; for example, (0,-0.4,10) against an upward normal
 * becomes (0,0.6,10). Hits on other layers leave the velocity unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class RockProjectileImpactBehaviour : NetworkEntityComponentBase, IProjectileImpactBehavior {
	public IList<IEntityEffect> EntityEffects { get; set; }
	public bool SoftHit { get; set; }
	private bool _isDone;

	public Vector3 ImpactServer(HitInfo hitInfo, Vector3 velocity, GameObject source) {
		if (hitInfo.Transform.gameObject.layer == 21) {
			if (Mathf.Abs(Vector3.Dot(hitInfo.Normal, velocity)) > 0.5f) {
				_isDone = true;
				return Vector3.zero;
			}
			return velocity = velocity + hitInfo.Normal;
		}
		return velocity;
	}

	public Vector3 ImpactClient(HitInfo hit, Vector3 velocity, GameObject source) {
		if (hit.Transform.gameObject.layer == 21) {
			if (Mathf.Abs(Vector3.Dot(hit.Normal, velocity)) > 0.5f) {
				_isDone = true;
				return Vector3.zero;
			}
			return velocity = velocity + hit.Normal;
		}
		return velocity;
	}

	public bool IsDone() {
		return _isDone;
	}

	public void Initialize() {
	}
}
