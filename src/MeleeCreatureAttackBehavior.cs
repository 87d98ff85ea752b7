/*
 * Runs a creature's melee attack as an overlap sphere placed relative to the creature.
 * BeginConstantAttack clears the per-attack hit lists and starts a coroutine. Every frame until
 * EndConstantAttack or OnDead, that coroutine runs the server or the client attack, chosen by
 * uLink's server flag. Both paths share the two lists, so each entity is hit and each velocity
 * provider pushed at most once per attack window. The server applies entity effects to players
 * only; the client plays puffs and the attack animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class MeleeCreatureAttackBehavior : NetworkEntityComponentBase, ICreatureAttackBehavior
{
  /// <summary>
  /// Local offset, rotated by the creature's current rotation on each attack.
  /// </summary>
  public Vector3 AttackSpherePosition;
  public float AttackSphereRadius;
  public AudioMixerGroup MixerChannel;
  public bool DoConstantAttack = true;
  public float HitVelocity = 10f;
  private Transform _transform;
  private readonly EntityEffectSourceData _effectSource;
  private EntityStats _myStats;
  private bool _constantAttack;
  /// <summary>
  /// Entities already struck since the last BeginConstantAttack or NetworkStart. Nothing else
  /// clears it, so a lone AttackServer call also skips them.
  /// </summary>
  private readonly List<EntityStats> _constantAttackStatsHit;
  private readonly List<IVelocityProvider> _constantAttackStatsVelocityHits;
  /// <summary>
  /// Local-space push. Once rotated, it is the force given to velocity providers and, when
  /// non-zero, the direction of the hit velocity.
  /// </summary>
  public Vector3 ImpactForceVector;
  private ICreatureAnimationInputs _creatureAnimationInputs;

  public MeleeCreatureAttackBehavior()
  {
    this._effectSource = new EntityEffectSourceData();
    this._constantAttackStatsHit = new List<EntityStats>();
    this._constantAttackStatsVelocityHits = new List<IVelocityProvider>();
  }

  public void Awake()
  {
    this._transform = this.transform;
    this._myStats = this.GetComponent<EntityStats>();
    // Used only by AttackClient, to trigger the attack animation.
    this._creatureAnimationInputs = this.gameObject.GetComponentByInterface<ICreatureAnimationInputs>();
  }

  public IEnumerator ConstantAttackRoutine()
  {
    // Without DoConstantAttack the routine ends at once, though BeginConstantAttack has still
    // cleared the lists and set the flag.
    if (!this.DoConstantAttack)
    {
      yield break;
    }
    else
    {
      while (this._constantAttack)
      {
        if (uLink.Network.isServer)
          this.AttackServer(Vector3.zero, Vector3.zero);
        else
          this.AttackClient(Vector3.zero, Vector3.zero, true);
        // One attack per frame while the flag holds. EndConstantAttack stops the routine at the
        // next frame.
        yield return null;
      }
    }
  }

  public void OnDead()
  {
    // Ends the constant-attack routine, which would otherwise keep running while the flag is set.
    this.StopAllCoroutines();
  }

  protected override void NetworkStart()
  {
    this._constantAttack = false;
    this._constantAttackStatsHit.Clear();
    this._constantAttackStatsVelocityHits.Clear();
  }

  public IList<IEntityEffect> EntityEffects { get; set; }

  public bool AttackServer(Vector3 target, Vector3 targetVelocity)
  {
    bool hitPlayer = false;
    Vector3 sphereCenter = this._transform.position + this._transform.rotation * this.AttackSpherePosition;
    Collider[] colliders = Physics.OverlapSphere(sphereCenter, this.AttackSphereRadius);
    Vector3 impactForce = this._transform.rotation * this.ImpactForceVector;
    List<EntityStats> constantAttackStatsHit = this._constantAttackStatsHit;
    for (int index = 0; index < colliders.Length; ++index)
    {
      // Finds the hitbox through the tracked registry by transform, whereas AttackClient reads the
      // component directly.
      HitboxIdentifier hitbox = RefTrackedBehavior<HitboxIdentifier>.GetByTransform(colliders[index].transform);
      if (hitbox != null)
      {
        EntityStats stats = hitbox.Stats;
        // Skips the creature itself, entities already hit and any entity without a
        // PlayerStatManager, so only players take effects.
        if (stats != this._myStats && !constantAttackStatsHit.Contains(stats) && stats.GetComponent<PlayerStatManager>() != null)
        {
          constantAttackStatsHit.Add(stats);
          Vector3 contactPoint = colliders[index].ClosestPointOnBounds(sphereCenter);
          // Not normalised; its length is the distance from the sphere centre to the contact.
          Vector3 contactNormal = contactPoint - sphereCenter;
          Vector3 hitDirection = impactForce;
          // The rotated ImpactForceVector is not a unit vector, so its length scales the hit
          // velocity. For example, (0,0,2) with HitVelocity 10 gives speed 20, while the forward
          // fallback gives 10.
          if (hitDirection == Vector3.zero)
            hitDirection = this._transform.forward;
          this.ApplyEffects(stats, contactPoint, contactNormal, hitDirection, hitbox.Item);
          hitPlayer = true;
        }
      }
      // Checked for every collider, hitbox or not, so any object in range that has a velocity
      // provider is pushed too.
      IVelocityProvider velocityProvider = colliders[index].gameObject.GetComponentByInterface<IVelocityProvider>();
      if (velocityProvider != null && !this._constantAttackStatsVelocityHits.Contains(velocityProvider))
      {
        velocityProvider.ApplyForce(impactForce);
        this._constantAttackStatsVelocityHits.Add(velocityProvider);
      }
    }
    // True only if a player was newly hit on this call.
    return hitPlayer;
  }

  private void ApplyEffects(
    EntityStats stats,
    Vector3 location,
    Vector3 normal,
    Vector3 targetUnit,
    EHitboxItem hitbox)
  {
    // Every field is rewritten before each use, because one source object is shared by all hits.
    this._effectSource.EntitySource = this.gameObject;
    this._effectSource.Location = location;
    this._effectSource.Normal = normal;
    this._effectSource.HasLocation = true;
    this._effectSource.Velocity = targetUnit * this.HitVelocity;
    this._effectSource.Hitbox = hitbox;
    this._effectSource.SourceDescriptionKey = Singleton<GameManager>.Instance.GetDescriptionKey(this.gameObject);
    for (int index = 0; index < this.EntityEffects.Count; ++index)
      this.EntityEffects[index].Apply(stats, this._effectSource, this._effectSource.Hitbox, 1f);
  }

  public void AttackClient(Vector3 target, Vector3 targetVelocity, bool doAnimation = true)
  {
    Vector3 sphereCenter = this._transform.position + this._transform.rotation * this.AttackSpherePosition;
    Collider[] colliders = Physics.OverlapSphere(sphereCenter, this.AttackSphereRadius);
    Vector3 impactForce = this._transform.rotation * this.ImpactForceVector;
    for (int index = 0; index < colliders.Length; ++index)
    {
      HitboxIdentifier hitbox = colliders[index].transform.GetComponent<HitboxIdentifier>();
      if (hitbox != null)
      {
        // Stats come from the hitbox's ancestors and there is no player check, so any other entity
        // triggers the puff and the animation.
        EntityStats stats = hitbox.transform.GetComponentInAncestors<EntityStats>();
        if (this._myStats != stats && !this._constantAttackStatsHit.Contains(stats))
        {
          this._constantAttackStatsHit.Add(stats);
          Vector3 contactPoint = colliders[index].ClosestPointOnBounds(sphereCenter);
          Vector3 contactNormal = contactPoint - sphereCenter;
          MaterialConfig materialConfig = hitbox.transform.GetComponentInAncestors<MaterialConfig>();
          EMaterialType type = EMaterialType.Dirt;
          if (materialConfig != null)
            type = materialConfig.Material;
          // Fires once per newly hit entity.
          if (doAnimation)
            this._creatureAnimationInputs.SetTrigger("Attack");
          // The puff direction is the creature-to-contact vector, scaled by HitVelocity and
          // reflected about the contact normal.
          EffectManager.StandardPuff(type, contactPoint, Vector3.Reflect((contactPoint - this._transform.position) * this.HitVelocity, contactNormal));
        }
      }
      IVelocityProvider velocityProvider = colliders[index].gameObject.GetComponentByInterface<IVelocityProvider>();
      if (velocityProvider != null && !this._constantAttackStatsVelocityHits.Contains(velocityProvider))
      {
        velocityProvider.ApplyForce(impactForce);
        this._constantAttackStatsVelocityHits.Add(velocityProvider);
      }
    }
  }

  public void BeginConstantAttack()
  {
    this._constantAttackStatsVelocityHits.Clear();
    this._constantAttackStatsHit.Clear();
    this._constantAttack = true;
    this.StartCoroutine(this.ConstantAttackRoutine());
  }

  public void PreAttack(Vector3 target, Vector3 targetVelocity)
  {
  }

  public void EndConstantAttack()
  {
    this._constantAttack = false;
  }

  public void OnDrawGizmosSelected()
  {
    Gizmos.color = Color.yellow;
    // Draws the attack sphere and the rotated impact vector starting at its centre.
    Vector3 sphereOffset = this.transform.rotation * this.AttackSpherePosition;
    Gizmos.DrawWireSphere(this.transform.position + sphereOffset, this.AttackSphereRadius);
    Gizmos.DrawLine(this.transform.position + sphereOffset, this.transform.position + sphereOffset + this.transform.rotation * this.ImpactForceVector);
  }
}
