/*
 * Server-side explosive that counts down in Update once armed. When the time passes, or when its
 * own stats publish a Die event, Explode removes nearby structure attachments, pushes and damages
 * objects in the blast sphere, then net-destroys itself. Damage is scaled by a falloff curve of
 * normalized distance. Each EntityStats is hit at most once per instance, tracked in a set that
 * OnNetInstantiate resets. Arming reaches clients through a buffered RPC.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ExplosiveDynamicObjectServer : HurtMonoBehavior {
    /// <summary>
    /// Absolute Time.time at which Update triggers Explode; it is only read while IsArmed.
    /// </summary>
    private float _explodeTime;
    /// <summary>
    /// Fetched in Awake only when DamageStructures is set, otherwise null; Explode and Update only
    /// use it under the same flag.
    /// </summary>
    private AttachmentAsyncScanner _attachmentScanner;

    public bool ArmOnStart;

    public float TimeTilExplosion = 30;
    public float ExplosionRadius = 10;
    public float StructureDamageRadius = 5;
    public bool DamageStructures;
    public float Damage = 50;
    /// <summary>
    /// Maps normalized distance (0 at the centre, 1 at ExplosionRadius) to a damage multiplier; the
    /// default gives full damage at the centre and none at the edge.
    /// </summary>
    public AnimationCurve DamageFalloff = AnimationCurve.Linear(0, 1, 1, 0);
    public float ExplosionRigidBodyForce = 5000;

    /// <summary>
    /// Stats already damaged by this explosion, so an object reached by both the collider pass and
    /// the tracker pass takes damage only once.
    /// </summary>
    private HashSet<EntityStats> _affectedObjects;
    protected EntityStats EntityStats;
    private MemoryObject _memoryObject;

    public bool Invulnerable;

    public bool IsArmed { get; private set; }

    void Awake() {
        _memoryObject = GetComponent<MemoryObject>();
        if(DamageStructures) {
            _attachmentScanner = GetComponent<AttachmentAsyncScanner>();
            // The range is set once here, so changing StructureDamageRadius later does not change
            // the scan.
            _attachmentScanner.SCAN_RANGE = StructureDamageRadius;
        }

        _affectedObjects = new HashSet<EntityStats>();
        EntityStats = GetComponent<EntityStats>();
        if(EntityStats)
            EntityStats.OnEventPublished += EntityStatsOnOnEventPublished;
    }

    void EntityStatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData) {
        // Death of this object's own stats detonates it after a random delay of 0.2 to 0.5
        // seconds, unless Invulnerable is set.
        if(eventData.EventType == EEntityEventType.Die && !Invulnerable)
            Invoke("Explode", 0.2f + UnityEngine.Random.value * 0.3f);
    }

    public virtual void OnNetInstantiate() {
        _affectedObjects.Clear();
        // Seeding the set with this object's own stats keeps the explosion from damaging itself.
        _affectedObjects.Add(EntityStats);
        if(ArmOnStart)
            ArmServer();
    }

    void Update() {
        var time = Time.time;
        CustomUpdate(time);
        if(IsArmed) {
            if(_explodeTime < time) {
                Explode();
            } else if(_explodeTime - 1 < time && DamageStructures && _attachmentScanner != null && !_attachmentScanner.IsActive()) {
                // Starts the scan for removal points once the last second before detonation
                // begins, and only while the scanner is idle, so Explode can read its results.
                // Example: armed at t=10 with TimeTilExplosion 30, the scan starts after t=39.
                _attachmentScanner.SetLocation(transform.position);
                _attachmentScanner.ActivateType(EStructureAttachmentPointType.RemovalPoint);
            }
        }
    }
    /// <summary>
    /// Hook for subclasses, called every frame before the arming check, whether or not the
    /// explosive is armed.
    /// </summary>
    protected virtual void CustomUpdate(float time) {}

    protected void SetExplodeTime(float t) {
        _explodeTime = t;
    }

    protected void ArmServer() {
        IsArmed = true;
        SetExplodeTime(Time.time + TimeTilExplosion);
        // Removing earlier buffered SyncArmed calls first leaves only the newest arm state for
        // clients that join later.
        RemoveRPCsByName("SyncArmed");
        RPC("SyncArmed", uLink.RPCMode.AllBuffered, IsArmed);
    }

    /// <summary>
    /// Clients are told to play the explosion before any server work. Both the collider pass and
    /// the tracker pass go through DoDamageToStats, which skips stats already hit.
    /// </summary>
    protected void Explode() {
        RPC("RPCDynamiteExplodeClient", uLink.RPCMode.Others);
        try {
            if(DamageStructures) {
                var list = _attachmentScanner.GetInRange();
                for(int i = 0; i < list.Count; i++) {
                    list[i].Structure.RemoveAttachmentServer(list[i].Cell);
                }
            }

            var pos = transform.position;
            var cols = Physics.OverlapSphere(pos, ExplosionRadius);
            //Objects hit
            for(int i = 0; i < cols.Length; i++) {
                float hitAmount;
                Vector3 normal;
                GetHitAmount(cols[i].transform.position, out hitAmount, out normal);

                //Velocity applies
                var provider = cols[i].transform.GetComponent<IVelocityProvider>();
                if(provider != null)
                    provider.ApplyForce(Vector3.ClampMagnitude(normal * hitAmount * 100f, 100f));

                //Rigidbodies take explosions.
                var rigidbody = cols[i].transform.GetComponentInAncestors<Rigidbody>();
                // Kinematic bodies are skipped; the explosion force uses an upwards modifier of 3.
                if(rigidbody != null && !rigidbody.isKinematic)
                    rigidbody.AddExplosionForce(ExplosionRigidBodyForce, pos, ExplosionRadius, 3);

                //Damage things with stats
                var stats = cols[i].transform.GetComponentInParent<EntityStats>();
                if(stats) {
                    DoDamageToStats(stats);
                    continue;
                }
            }

            //Damage tracked entities nearby
            var nearby = Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(transform.position, ExplosionRadius);
            // Tracked entities within the radius are damaged even if none of their colliders was
            // found in the sphere.
            for(int i = 0; i < nearby.Count; i++) {
                var thing = nearby[i];
                var stats = thing.GetEntityStats();
                if(!stats)
                    continue;
                DoDamageToStats(stats);
                var ai = thing.GetGameObject().GetComponentByInterface<IAIPerception>();
                // If the explosive has a live owner, any AI in range is made to perceive that
                // owner. The Equals(null) checks catch destroyed Unity objects held behind
                // interface references.
                if(ai != null && !ai.Equals(null) && _memoryObject.Owner!=null && !_memoryObject.Owner.Equals(null)) {
                    ai.ForcePercieve(_memoryObject.Owner);
                }
            }
        }
        finally {
            // Runs even if a damage step throws, so the explosive is removed either way.
            Singleton<NetworkManager>.Instance.NetDestroy(networkView);
        }
    }

    void DoDamageToStats(EntityStats stat) {
        if(_affectedObjects.Contains(stat))
            return;
        // The stats are marked before the falloff check, so a target too far away to take damage
        // is not evaluated again.
        _affectedObjects.Add(stat);

        var pos = transform.position;
        float hitAmount;
        Vector3 normal;
        GetHitAmount(stat.transform.position, out hitAmount, out normal);

        // With the default linear curve and radius 10, a target 9.6 away gives 0.04, below 0.05,
        // so it takes no damage. A target 5 away gives 0.5, dealing 25 of a Damage of 50.
        if(hitAmount < 0.05f)
            return;

        var data = new EntityEffectSourceData();
        data.EntitySource = gameObject;
        data.Location = pos;
        data.Normal = normal;
        data.SourceDescriptionKey = "EntityStats/Sources/Explosives";
        data.Velocity = normal * hitAmount * 100f;

        var dmgEffect = stat.GetFluidEffect(EEntityFluidEffectType.RadialDamageProxy);
        // Damage goes in as a negative value on the RadialDamageProxy fluid effect; stats without
        // that effect take none.
        if(dmgEffect != null)
            dmgEffect.AddValue(-Damage * hitAmount, data, true, true);
    }

    void GetHitAmount(Vector3 position, out float hitAmount, out Vector3 normal) {
        var pos = transform.position;
        var targetPos = (Vector3)position;
        normal = (targetPos - pos).normalized;
        float distance = Vector3.Distance(pos, targetPos);

        // Distance is clamped to the 0..1 fraction of ExplosionRadius before the curve is
        // evaluated, so targets beyond the radius get the curve's end value.
        hitAmount = DamageFalloff.Evaluate(Mathf.Clamp01(distance / ExplosionRadius));
    }

    void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere(transform.position, ExplosionRadius);
    }
}
