/*
 * Detonates a projectile once, on its first impact. On the server it plays the explosion and
 * pushes the struck rigidbody along the flight direction. It then applies the entity effects to
 * every EntityStats whose collider lies within 5 units, and adds explosion force to nearby
 * non-kinematic bodies. The client only plays the particle system. Both paths return zero
 * velocity, and Initialize clears the flag so the instance can be reused.
 */
using UnityEngine;

public class ExplosiveProjectileImpactBehavior : NetworkEntityComponentBase, IProjectileImpactBehavior
{
  public ParticleSystem ExplosionSystem;
  private readonly EntityEffectSourceData _effectSource;
  private bool _hasBlown;

  public ExplosiveProjectileImpactBehavior()
  {
    this._effectSource = new EntityEffectSourceData();
  }

  public System.Collections.Generic.IList<IEntityEffect> EntityEffects { get; set; }

  public bool SoftHit { get; set; }

  public void Initialize()
  {
    this._hasBlown = false;
  }

  protected override void NetworkStart()
  {
    base.NetworkStart();
  }

  public Vector3 ImpactServer(HitInfo hit, Vector3 velocity, GameObject source)
  {
    if (this._hasBlown)
      return Vector3.zero;
    this._hasBlown = true;
    Vector3 point = hit.Point;
    Vector3 normal = hit.Normal;
    this.ExplosionSystem.transform.position = point;
    this.ExplosionSystem.transform.rotation = Quaternion.LookRotation(normal);
    this.ExplosionSystem.Play();
    // Effects reach 5 units, while the explosion force below uses a 6-unit radius.
    Collider[] colliders = Physics.OverlapSphere(point, 5f);
    Rigidbody hitBody = hit.Transform.transform.GetComponentInAncestors<Rigidbody>();
    if (hitBody != null && !hitBody.isKinematic)
      hitBody.AddForceAtPosition(velocity.normalized * 300000f, hit.Point);
    for (int index = 0; index < colliders.Length; ++index)
    {
      // Effects reach only colliders that sit on the same transform as the EntityStats; colliders
      // on child objects are passed over here.
      EntityStats stats = colliders[index].transform.GetComponent<EntityStats>();
      if (stats != null)
      {
        // Fallback used when the ray misses: 5 units above the target, with a downward normal.
        Vector3 effectLocation = colliders[index].transform.position + Vector3.up * 5f;
        Vector3 effectNormal = Vector3.down;
        RaycastHit raycastHit;
        Vector3 direction = colliders[index].bounds.center - point;
        direction.Normalize();
        Debug.DrawRay(point + -direction * 1f, direction, Color.red, 5f);
        // The ray starts 1 unit behind the blast point, aims at the collider's bounds centre and
        // reaches 6 units. It can therefore find the facing surface of a target up to about 5
        // units beyond the point.
        if (colliders[index].Raycast(new Ray(point + -direction * 1f, direction), out raycastHit, 6f))
        {
          effectLocation = raycastHit.point;
          effectNormal = raycastHit.normal;
        }
        this._effectSource.Location = effectLocation;
        this._effectSource.Normal = effectNormal;
        this._effectSource.HasLocation = true;
        for (int effectIndex = 0; effectIndex < this.EntityEffects.Count; ++effectIndex)
          this.EntityEffects[effectIndex].Apply(stats, this._effectSource, EHitboxItem.None, 1f);
      }
      // Runs for every collider in range, so a body with several colliders there is pushed once
      // per collider.
      Rigidbody body = colliders[index].transform.GetComponentInAncestors<Rigidbody>();
      if (body != null && !body.isKinematic)
        body.AddExplosionForce(15000f, point, 6f, 1f);
    }
    return Vector3.zero;
  }

  public Vector3 ImpactClient(HitInfo hit, Vector3 velocity, GameObject source)
  {
    if (this._hasBlown)
      return Vector3.zero;
    this._hasBlown = true;
    this.ExplosionSystem.transform.rotation = Quaternion.LookRotation(hit.Normal);
    this.ExplosionSystem.Play();
    return Vector3.zero;
  }

  public bool IsDone()
  {
    return this._hasBlown;
  }
}
