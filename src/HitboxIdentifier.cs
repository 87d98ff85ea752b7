/*
 * Marks a hit collider with a hitbox type, an antilag flag and a priority, and caches the
 * NetworkView and EntityStats found among its ancestors. Awake fills both caches, and the getters
 * repeat the lookup while a cache is still null.
 */
using UnityEngine;
using Assets.Scripts.Core.Pooling;
using Assets.Scripts.Core.World;
using Assets.Scripts.Utils.PropertyAttributes;
using Assets.Scripts.Core.Map;

public class HitboxIdentifier : RefTrackedBehavior<HitboxIdentifier>
{
    public EHitboxItem Item;
    public bool RequiresAntilag = true;
    public int Priority = 1;

    private uLink.NetworkView _networkView;
    public uLink.NetworkView NetworkView
    {
        get
        {
            return _networkView ?? (_networkView = transform.GetComponentInAncestors<uLink.NetworkView>());
        }
    }

    public EntityStats _stats;
    public EntityStats Stats
    {
        get { return _stats ?? (_stats = transform.GetComponentInAncestors<EntityStats>()); }
    }

    public void Awake()
    {
        _stats = transform.GetComponentInAncestors<EntityStats>();
        _networkView = transform.GetComponentInAncestors<uLink.NetworkView>();
    }
}
