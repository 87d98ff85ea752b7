/*
 * Decides what a bullet does at each surface it reaches, with separate server and client paths.
 * The server path alerts nearby AI on the first impact, applies the entity effects with a damage
 * modifier that drops by a factor of 0.7 per body struck, and returns the velocity to continue
 * with. The client path plays the impact sound and puff, then marks itself done. OnNetInstantiate
 * must run before each reuse, because it resets the done flag and sets the modifier to 1. IsDone
 * reports the flag that both paths set.
 */
using UnityEngine;
using UnityEngine.Audio;

public class BulletProjectileImpactBehavior : HurtMonoBehavior, IProjectileImpactBehavior
{
  public float AudibleRange = 100f;
  public float ImpactForce = 10f;
  public AudioMixerGroup MixerChannel;
  public bool PlayImpacts = true;
  public GameObject VisualGameObjectChild;
  private readonly EntityEffectSourceData _effectSource;
  private bool _hasHit;
  /// <summary>
  /// Scales both the effects and the returned velocity. It is 0 until OnNetInstantiate sets it to
  /// 1.
  /// </summary>
  private float _damageModifier;

  public BulletProjectileImpactBehavior()
  {
    this._effectSource = new EntityEffectSourceData();
  }

  public System.Collections.Generic.IList<IEntityEffect> EntityEffects { get; set; }

  public bool SoftHit { get; set; }

  public void OnNetInstantiate()
  {
    this._hasHit = false;
    this._damageModifier = 1f;
    if (this.VisualGameObjectChild == null)
      return;
    this.VisualGameObjectChild.SetActive(true);
  }

  public Vector3 ImpactServer(HitInfo hit, Vector3 velocity, GameObject source)
  {
    if (this._hasHit)
      return Vector3.zero;
    Vector3 point = hit.Point;
    Vector3 normal = hit.Normal;
    EntityStats hitStats = hit.Transform.GetComponentInAncestors<EntityStats>();
    // True only before any entity has been struck in this flight, so AI within AudibleRange are
    // told about the shooter once.
    if (this._damageModifier > 0.9f)
    {
      foreach (ITrackedObject poollessObject in Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(point, this.AudibleRange))
      {
        AIPerception perception = poollessObject.GetGameObject().GetComponent<AIPerception>();
        if (perception != null)
          perception.ForcePercieve(source);
      }
    }
    if (hitStats != null)
    {
      this._effectSource.EntitySource = source;
      this._effectSource.Location = point;
      this._effectSource.Normal = normal;
      this._effectSource.HasLocation = true;
      // Gives the effect a push of fixed size ImpactForce along the flight direction, whatever the
      // bullet's speed.
      this._effectSource.Velocity = velocity.normalized * this.ImpactForce;
      this._effectSource.Hitbox = hit.HitBox;
      for (int index = 0; index < this.EntityEffects.Count; ++index)
        this.EntityEffects[index].Apply(hitStats, this._effectSource, this._effectSource.Hitbox, this._damageModifier);
      // Successive bodies take 1, 0.7 and 0.49 of the effect. After the third body the modifier is
      // 0.343.
      this._damageModifier *= 0.7f;
      if (hit.HitBox == EHitboxItem.Head)
      {
        PlayerAudioManagerServer sourceAudio = source.GetComponent<PlayerAudioManagerServer>();
        if (sourceAudio != null)
          sourceAudio.PlayGunshotServer(ESoundGroupType.ArrowHit);
        Singleton<EffectManagerServer>.Instance.HeadShotServer(hit.Point, velocity);
      }
    }
    else
      this._damageModifier = 0.0f;
    // Ends the flight after the third entity, or at once on anything without EntityStats, which
    // has set the modifier to 0.
    this._hasHit = this._damageModifier < 0.4f;
    return velocity * this._damageModifier;
  }

  public Vector3 ImpactClient(HitInfo hit, Vector3 velocity, GameObject source)
  {
    if (this._hasHit)
      return Vector3.zero;
    MaterialConfig materialConfig = hit.Collider.transform.GetComponentInAncestors<MaterialConfig>();
    // Surfaces with no MaterialConfig in their ancestors are treated as dirt.
    EMaterialType materialType = EMaterialType.Dirt;
    if (materialConfig != null)
      materialType = materialConfig.Material;
    if (this.PlayImpacts)
      Singleton<AudioClipManager>.Instance.PlayClipFromPool(Singleton<AudioClipManager>.Instance.GetMeleImpactSound(materialType, false), hit.Point, 1f, this.MixerChannel);
    EffectManager.StandardPuff(materialType, hit.Point, Vector3.Reflect(velocity, hit.Normal));
    // Flesh lets the bullet continue at reduced speed. Any other material stops it.
    if (materialType == EMaterialType.Flesh)
      this._damageModifier *= 0.7f;
    else
      this._damageModifier = 0.0f;
    // The client is done after a single impact, so the velocity returned here is the last one
    // used.
    this._hasHit = true;
    if (this._hasHit && this.VisualGameObjectChild != null)
      this.VisualGameObjectChild.SetActive(false);
    return velocity * this._damageModifier;
  }

  public bool IsDone()
  {
    return this._hasHit;
  }
}
