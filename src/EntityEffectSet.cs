using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Climate effects on one entity stat, keyed by time (weather lifetime or day fraction): Apply
/// uses the effect with the largest key not above the time, scaled by weight. With a raycast
/// direction, an entity covered in that direction (roof above, shelter upwind) gets weight 0.
/// </summary>
public class EntityEffectSet
{
    private const float RaycastDistance = 20f;

    private readonly List<KeyValuePair<double, EntityEffectFluid>> _effects = new List<KeyValuePair<double, EntityEffectFluid>>();
    private Vector3 _raycastDir;
    private Vector3 _raycastOffset;
    private int _layerMask = Physics.DefaultRaycastLayers;

    public EClimateEffectorEffectType Type { get; private set; }

    public EntityEffectSet AddEffect(EntityEffectFluid effect, double key)
    {
        // One key for the whole set, so a later key's effect replaces the earlier one on the stat.
        effect.SourceKey = this;
        _effects.Add(new KeyValuePair<double, EntityEffectFluid>(key, effect));
        return this;
    }

    public EntityEffectSet SetRaycastDir(Vector3 direction)
    {
        _raycastDir = direction;
        return this;
    }

    public EntityEffectSet SetRaycastOffset(Vector3 offset)
    {
        _raycastOffset = offset;
        return this;
    }

    public EntityEffectSet SetLayerMask(int layerMask)
    {
        _layerMask = layerMask;
        return this;
    }

    public EntityEffectSet SetType(EClimateEffectorEffectType type)
    {
        Type = type;
        return this;
    }

    public void Apply(EntityStats stats, float weight, float lifetimeWeight)
    {
        if (stats == null || _effects.Count == 0)
        {
            return;
        }
        int index = -1;
        for (int i = 0; i < _effects.Count; i++)
        {
            if (_effects[i].Key <= lifetimeWeight && (index < 0 || _effects[i].Key >= _effects[index].Key))
            {
                index = i;
            }
        }
        // Before the first key nothing applies; weight 0 clears what an earlier call left.
        if (index < 0)
        {
            index = 0;
            weight = 0f;
        }
        if (weight > 0f && _raycastDir != Vector3.zero
            && Physics.Raycast(new Ray(stats.transform.position + _raycastOffset, _raycastDir.normalized), RaycastDistance, _layerMask))
        {
            weight = 0f;
        }
        _effects[index].Value.Apply(stats, null, EHitboxItem.None, weight);
    }
}
