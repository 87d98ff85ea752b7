/*
 * While powered, applies a set of entity effects on the server to every entity within Range, each
 * scaled by a falloff curve of distance. It removes those effects from entities that leave range
 * or when the zone is switched off. The effects come from every IEffectZoneBuilder on the object,
 * collected once in Awake, and power is set by the owning machine through SetPowered. Two hash
 * sets are swapped each tick, so last tick's set, minus entities hit again, becomes the list to
 * clean up.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using EntitySystem;
using UnityEngine;
using Network = uLink.Network;

public class DistanceFalloffEffectorZone : SlowUpdater
{
    public float Range;
    public AnimationCurve FalloffCurve;
    private Transform _transform;

    public IEntityEffect[] Effects;
    private EntityEffectSourceData _sourceData;
    public bool IsPowered;

    public HashSet<EntityStats> _currentlyAffected;
    public HashSet<EntityStats> _lastAffected;
    private float _rangeSquared;
    public Vector3 EffectLocationOffset = Vector3.zero;

    public DistanceFalloffEffectorZone()
    {
        _currentlyAffected = new HashSet<EntityStats>();
        _lastAffected = new HashSet<EntityStats>();
    }

    public void Awake()
    {
        // Range is squared once here, so changing Range later does not change the distance test or
        // the curve input.
        _rangeSquared = Range * Range;
        _transform = transform;

        var components = this.GetComponentsByInterface<IEffectZoneBuilder>();
        Effects = new IEntityEffect[components.Length];
        for (int i = 0; i < components.Length; i++)
        {
            var builder = (IEffectZoneBuilder)components[i];
            Effects[i] = builder.GetEffect();
        }


        // Source data is built once with the position at Awake, so a zone that moves keeps
        // reporting that location.
        _sourceData = new EntityEffectSourceData()
        {
            EntitySource = gameObject,
            HasLocation = true,
            Location = _transform.position,
            Normal = Vector3.up,
            Value = 1f,
            Velocity = Vector3.up,
        };

    }

    public void SetPowered(bool powered)
    {
        IsPowered = powered;
    }

    public override float SlowUpdate(float tickSizes)
    {
        if (!Network.isServer)
            return 2f;

        // After the swap, _lastAffected holds last tick's entities, and the other set is emptied
        // to collect this tick's.
        SwapBuffers();
        _currentlyAffected.Clear();

        if (IsPowered)
        {
            var nearestNeighbours = Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(_transform.position, Range);

            for (int i = 0; i < nearestNeighbours.Count; i++)
            {
                EntityStats stats = nearestNeighbours[i].GetEntityStats();
                if (stats == null) continue;

                float distSquared = Vector3.SqrMagnitude(stats.transform.position - _transform.position);
                if (distSquared < _rangeSquared)
                {
                    // Entities still in range are taken out of the leftover set. Only those that
                    // left range, or all of them when unpowered, then lose their effects below.
                    _lastAffected.Remove(stats);
                    // The curve input is the squared-distance ratio in [0,1). For example, an
                    // entity at half of Range gives 0.25, not 0.5.
                    float weight = FalloffCurve.Evaluate(distSquared / _rangeSquared);
                    ApplyAll(stats, weight);
                    _currentlyAffected.Add(stats);
                }
            }
        }

        // Nothing was applied this tick and nothing needs removal.
        if (_currentlyAffected.Count == 0 && _lastAffected.Count == 0)
            return 10f;
        
        foreach (EntityStats entityStats in _lastAffected)
        {
            // Null entries are skipped.
            if (entityStats != null)
                RemoveAll(entityStats);
        }

        return 10f;
    }

    private void ApplyAll(EntityStats stats, float weight)
    {
        for (int i = 0; i < Effects.Length; i++)
            Effects[i].Apply(stats, _sourceData, EHitboxItem.None, weight);
    }

    private void RemoveAll(EntityStats stats)
    {
        for (int i = 0; i < Effects.Length; i++)
            Effects[i].Remove(stats, _sourceData, EHitboxItem.None);
    }

    private void SwapBuffers()
    {
        HashSet<EntityStats> temp = _currentlyAffected;
        _currentlyAffected = _lastAffected;
        _lastAffected = temp;
    }

    public override void OnNetDestroy()
    {
        // Effects are stripped from the entities hit in the latest tick so none keep them after
        // the zone is gone.
        foreach (EntityStats entityStats in _currentlyAffected)
        {
            if (entityStats != null)
                RemoveAll(entityStats);
        }

        _currentlyAffected.Clear();
        _lastAffected.Clear();
        base.OnDestroy();
    }
}
