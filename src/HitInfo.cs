/*
 * Carries the parts of a raycast hit that impact behaviours read, plus the hitbox item struck.
 */
using UnityEngine;

public struct HitInfo
{
  public Transform Transform;
  public Collider Collider;
  public Vector3 Normal;
  public Vector3 Point;
  public EHitboxItem HitBox;

  public HitInfo(RaycastHit hit)
  {
    this.Transform = hit.transform;
    this.Collider = hit.collider;
    this.Normal = hit.normal;
    this.Point = hit.point;
    // A RaycastHit has no hitbox item, so this starts as None.
    this.HitBox = EHitboxItem.None;
  }
}
