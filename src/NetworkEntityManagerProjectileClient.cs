/*
 * Simulates a projectile locally in fixed time steps, from launch until its impact behaviour
 * reports done. Update feeds frame time into Tick. Tick adds gravity, sweeps a small sphere along
 * the step and hands the nearest valid hit to the impact behaviour; the flight continues with the
 * velocity that behaviour returns. The owner also reports hitbox hits to the server. A pooled
 * instance needs OnNetInstantiate, then SetData for owner and source, then Launch or RPCLaunch.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class NetworkEntityManagerProjectileClient : HurtMonoBehavior, IProjectile
{
  public float ArrowGlide;
  public Material DeniedMaterial;
  public float DampingAmount = 0.01f;
  public Vector3 GravityVector = new Vector3(0.0f, -30f, 0.0f);
  public float TimeToLive = 4f;
  public float TimeStep = 0.016f;
  private Transform _transform;
  private bool _hasLaunched;
  private bool _isOwner;
  private Vector3 _clientPosition;
  private Vector3 _clientVelocity;
  private IProjectileImpactBehavior _impactBehavior;
  private int _ticksSinceLaunch;
  private float _timeAccumulator;
  private GameObject _sourceEntity;
  private GameObject _gameObject;
  /// <summary>
  /// Copied from TimeToLive in Awake so OnNetInstantiate can restore it.
  /// </summary>
  private float _maxLifeSpawn;
  private TrailRenderer _trail;
  private bool _trailEnabled;
  private MeshRenderer _mesh;
  /// <summary>
  /// Transforms already hit in this flight, so neither a later cast in the same tick nor a later
  /// tick strikes them again. Cleared only in OnNetInstantiate.
  /// </summary>
  private readonly HashSet<Transform> _ignoreList;

  public NetworkEntityManagerProjectileClient()
  {
    this._ignoreList = new HashSet<Transform>();
  }

  public void Awake()
  {
    this._transform = this.transform;
    this._gameObject = this.gameObject;
    this._impactBehavior = this.GetComponentByInterface<IProjectileImpactBehavior>();
    this._maxLifeSpawn = this.TimeToLive;
    this._trail = this.GetComponentInChildren<TrailRenderer>();
    this._mesh = this.GetComponentInChildren<MeshRenderer>();
  }

  public void OnNetInstantiate()
  {
    this._sourceEntity = null;
    this._isOwner = false;
    this._clientPosition = Vector3.zero;
    this._clientVelocity = Vector3.zero;
    this.TimeToLive = this._maxLifeSpawn;
    this._ticksSinceLaunch = 0;
    this._timeAccumulator = 0.0f;
    this._trailEnabled = false;
    if (this._trail != null)
      this._trail.enabled = false;
    if (this._mesh != null)
      this._mesh.enabled = false;
    this._hasLaunched = false;
    this._ignoreList.Clear();
  }

  public void Launch(
    Vector3 fromPosition,
    Quaternion initialRotation,
    Vector3 initialVelocity,
    GameObject source,
    bool isOwner = false,
    float initialTime = 0)
  {
    // The transform and the simulated position both start at the launch point.
    this._transform.position = this._clientPosition = fromPosition;
    this._clientVelocity = initialVelocity;
    this._transform.rotation = initialRotation;
    this.gameObject.SetActive(true);
    this._hasLaunched = true;
    // A positive start time makes the first Update run extra ticks to catch up.
    this._timeAccumulator = initialTime;
    this._ticksSinceLaunch = 0;
    this._sourceEntity = source;
  }

  public void Update()
  {
    if (!this._hasLaunched)
      return;
    this._timeAccumulator += Time.deltaTime;
    // Runs ticks until the accumulator is at or below zero and carries the overshoot. With
    // TimeStep 0.016 and a 0.02 s frame starting from zero, it ticks twice and leaves -0.012.
    while (this._timeAccumulator > 0.0f)
    {
      this.Tick(this.TimeStep);
      this._timeAccumulator -= this.TimeStep;
    }
  }

  public void Tick(float deltaTime)
  {
    ++this._ticksSinceLaunch;
    // The fifth tick is the first to show the trail and mesh, so neither appears at the launch
    // point.
    if (!this._trailEnabled && this._ticksSinceLaunch > 4)
    {
      this._trailEnabled = true;
      if (this._trail != null)
        this._trail.enabled = true;
      if (this._mesh != null)
        this._mesh.enabled = true;
    }
    // Below a squared speed of 0.1, plain gravity applies. This avoids building a look rotation
    // from a near-zero velocity.
    Vector3 gravity = this._clientVelocity.sqrMagnitude < 0.1f ? this.GravityVector : Mathfx.QuakeClip(this.GravityVector, Quaternion.LookRotation(this._clientVelocity) * Vector3.up, this.ArrowGlide);
    this._clientVelocity += gravity * deltaTime;
    float remainingFraction = 1f;
    // remainingFraction is the fraction of this tick's travel still available. The loop keeps
    // casting through penetrable hits until the impact behaviour is done or the fraction runs out.
    while (!this._impactBehavior.IsDone() && remainingFraction > 0.0f)
    {
      float magnitude = this._clientVelocity.magnitude;
      Vector3 direction = this._clientVelocity / magnitude;
      float castDistance = magnitude * deltaTime * remainingFraction;
      LayerMask mask = -537006081;
      RaycastHit[] hits = Physics.SphereCastAll(this._transform.position, 0.05f, direction, castDistance, (int) mask);
      RaycastHit? closestHit = new RaycastHit?();
      float closestDistance = float.MaxValue;
      HitboxIdentifier closestHitbox = null;
      for (int index = 0; index < hits.Length; ++index)
      {
        RaycastHit raycastHit = hits[index];
        HitboxIdentifier hitbox = raycastHit.collider.transform.GetComponent<HitboxIdentifier>();
        // Hits on the source entity's own hierarchy are skipped.
        if (this._sourceEntity == null || !raycastHit.transform.IsChildOf(this._sourceEntity.transform))
        {
          // Trigger colliders count only when they carry a HitboxIdentifier.
          if (hitbox != null || !raycastHit.collider.isTrigger)
          {
            if (!this._ignoreList.Contains(raycastHit.transform))
            {
              float distance = raycastHit.distance;
              if (distance < closestDistance)
              {
                closestHit = new RaycastHit?(raycastHit);
                closestDistance = distance;
                closestHitbox = hitbox;
              }
            }
          }
        }
      }
      if (closestHit.HasValue)
      {
        if (this._isOwner)
        {
          // Only hitbox hits are reported. The tick index sent is zero-based, because the counter
          // was already incremented at the start of this tick.
          if (closestHitbox != null)
            this.UnreliableRPC("ClaimHit", uLink.RPCMode.Server, closestHitbox.NetworkView.viewID, closestHitbox.Item, this._ticksSinceLaunch - 1, 1, closestHit.Value.point);
        }
        // Moves to the hit point before the impact call, so the next cast in this tick starts
        // there.
        this._clientPosition = closestHit.Value.point;
        this.SetDirection(this._clientVelocity.normalized);
        this._transform.position = this._clientPosition;
        // The returned velocity replaces the current one, and IsDone then decides whether the loop
        // casts again this tick.
        this._clientVelocity = this._impactBehavior.ImpactClient(new HitInfo(closestHit.Value), this._clientVelocity, this._sourceEntity);
        // Scales the remaining fraction by the untravelled share of the cast. A hit 0.5 into a 2-unit
        // cast leaves 0.75 of the previous fraction.
        remainingFraction *= 1f - closestDistance / castDistance;
        this._ignoreList.Add(closestHit.Value.transform);
      }
      else
      {
        // No hit: the projectile advances the remaining fraction of the step, then damping removes DampingAmount per
        // second. At the defaults that is 0.016% of velocity per tick.
        this._clientPosition += this._clientVelocity * deltaTime * remainingFraction;
        this.SetDirection(direction);
        this._transform.position = this._clientPosition;
        this._clientVelocity -= this._clientVelocity * this.DampingAmount * deltaTime;
        break;
      }
    }
  }

  public IProjectileImpactBehavior GetImpactBehavior()
  {
    return this._impactBehavior;
  }

  [uLink.RPC]
  private void RPCLaunch(
    Vector3 fromPosition,
    Quaternion initialRotation,
    Vector3 initialVelocity,
    uLink.NetworkViewID owner,
    uLink.NetworkMessageInfo info)
  {
    // An owner that receives the launch before it has launched itself asks the server to resync
    // instead.
    if (this._isOwner && !this._hasLaunched)
    {
      this.UnreliableRPC("ResyncBullets", uLink.RPCMode.Server);
    }
    else
    {
      if (this._hasLaunched)
        return;
      // Lateness of up to 1 s is ignored. Beyond that the full delay is fed in, so a launch 1.5 s
      // late runs about 94 catch-up ticks on its first Update.
      double initialTime = uLink.NetworkTime.serverTime - info.rawServerTimestamp <= 1.0 ? 0.0 : uLink.NetworkTime.serverTime - info.rawServerTimestamp;
      uLink.NetworkView networkView = Singleton<NetworkManager>.Instance.FindView(owner);
      GameObject source = null;
      // If the owner view is not found, the source stays null and no hits are skipped as
      // self-hits.
      if (networkView != null)
        source = networkView.gameObject;
      this.Launch(fromPosition, initialRotation, initialVelocity, source, false, (float) initialTime);
    }
  }

  [uLink.RPC]
  private void RPCDenied()
  {
  }

  private void SetDirection(Vector3 direction)
  {
    this._transform.rotation = Quaternion.LookRotation(direction);
  }

  public GameObject GetGameObject()
  {
    return this._gameObject;
  }

  /// <summary>
  /// Must come after OnNetInstantiate, which clears both values.
  /// </summary>
  public void SetData(bool isOwner, GameObject source)
  {
    this._isOwner = isOwner;
    this._sourceEntity = source;
  }
}
