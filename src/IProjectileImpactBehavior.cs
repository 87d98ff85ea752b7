/*
 * Projectile impact contract with separate server and client impact calls, each returning a
 * velocity vector.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IProjectileImpactBehavior
{
    IList<IEntityEffect> EntityEffects { get; set; }
    bool SoftHit { get; set; }
    Vector3 ImpactServer(HitInfo hitInfo, Vector3 velocity, GameObject source);
    Vector3 ImpactClient(HitInfo hit, Vector3 velocity, GameObject source);
    bool IsDone();
}
