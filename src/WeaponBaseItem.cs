/*
 * Gives every hand item a shared generic base. TLeaf is the concrete class, so the chained setters
 * return it, and TState is the per-equip state kept on the handler. Equipping builds that state
 * from the handler's components; unequipping runs the hook, then destroys the state. Hit handling
 * runs in two halves: the owner's ClaimAntilagHit sends the target, hitbox and EntityTime. The
 * server's ClaimHit checks that claim against the target's hitbox history before calling
 * AntilagHitGrantedServer, where a subclass can call ApplyEffects.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// Base of items held in the hand. The IItem equip calls build the equipped state from the
/// handler's components and hand it to the typed Owner, Proxy and Server hooks; in gear slots they
/// do nothing. TimeTillReady gates the updates through UpdateCommon.
/// </summary>
public abstract class WeaponBaseItem<TLeaf, TState> : BaseItem<TLeaf, TState>, IWeaponBaseItem
    where TLeaf : WeaponBaseItem<TLeaf, TState>
    where TState : ItemBaseEquippedState, new()
{
    /// <summary>
    /// ApplyEffects applies these in the order they were added; GetEffects hands out this same
    /// list.
    /// </summary>
    protected List<IEntityEffect> _entityEffects = new List<IEntityEffect>();
    /// <summary>
    /// Zero unless AnimationWeaponType is called.
    /// </summary>
    private int _animationWeaponType;

    protected WeaponBaseItem(int itemId, string nameKey, string iconName) : base(itemId, nameKey, iconName)
    {
    }

    public TLeaf AddEffect(IEntityEffect effect)
    {
        _entityEffects.Add(effect);
        // The cast holds when the leaf class passes itself as TLeaf.
        return (TLeaf)this;
    }

    public List<IEntityEffect> GetEffects()
    {
        return _entityEffects;
    }

    /// <summary>
    /// The animator's weapon pose, set as the "WeaponType" int when the item is equipped.
    /// </summary>
    protected TLeaf AnimationWeaponType(int type)
    {
        _animationWeaponType = type;
        return (TLeaf)this;
    }

    #region IItem

    public void EquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false)
    {
        if (!gearSlot)
            EquipOwner(player, CreateState(player, true), false);
    }

    public void UnEquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false)
    {
        // Does nothing unless the handler's current state is of this item's TState.
        if (gearSlot || !(player.EquippedState is TState))
            return;
        UnEquipOwner(player, EquippedState(player), false);
        // The state is destroyed after the hook, so the hook still sees it.
        DestroyEquippedState(player);
    }

    public void EquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false)
    {
        if (!gearSlot)
            EquipProxy(player, CreateState(player, false), false);
    }

    public void UnEquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false)
    {
        if (gearSlot || !(player.EquippedState is TState))
            return;
        UnEquipProxy(player, EquippedState(player), false);
        DestroyEquippedState(player);
    }

    public void EquipServer(EquippedHandlerServer player, int slotNumber, bool gearSlot = false)
    {
        if (!gearSlot)
            EquipServer(player, CreateState(player, false), false);
    }

    public void UnEquipServer(EquippedHandlerServer player, int slotNumber, bool gearSlot = false)
    {
        if (gearSlot || !(player.EquippedState is TState))
            return;
        UnEquipServer(player, EquippedState(player), false);
        DestroyEquippedState(player);
    }

    /// <summary>
    /// Per-frame updates do nothing here; subclasses override them and can gate them with
    /// UpdateCommon.
    /// </summary>
    public virtual void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
    }

    public virtual void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
    {
    }

    public virtual void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
    }

    public string GetWorldPrefabName()
    {
        return GroundPrefabName;
    }

    public override string GetNameKey()
    {
        return NameKey;
    }

    public override string GetIconName()
    {
        return IconName;
    }

    public ESlotType GetSlotType()
    {
        // Hand items never report a gear slot.
        return ESlotType.None;
    }

    public override EEquipType GetEquipType()
    {
        return EEquipType.Equipable;
    }

    public override bool IsUnique()
    {
        return false;
    }

    /// <summary>
    /// No per-instance data is written or read.
    /// </summary>
    public void WriteToStream(uLink.BitStream stream, EItemStateType type)
    {
    }

    public void ReadFromStream(uLink.BitStream stream, EItemStateType type)
    {
    }

    #endregion

    #region Hooks

    protected virtual void EquipOwner(EquippedHandlerOwner player, TState state, bool gearSlot = false) { }
    protected virtual void UnEquipOwner(EquippedHandlerOwner player, TState state, bool gearSlot = false) { }
    protected virtual void EquipProxy(EquippedHandlerProxy player, TState state, bool gearSlot = false) { }
    protected virtual void UnEquipProxy(EquippedHandlerProxy player, TState state, bool gearSlot = false) { }
    protected virtual void EquipServer(EquippedHandlerServer player, TState state, bool gearSlot = false) { }
    protected virtual void UnEquipServer(EquippedHandlerServer player, TState state, bool gearSlot = false) { }

    /// <summary>
    /// Runs once when TimeTillReady counts down through zero.
    /// </summary>
    protected virtual void OnReady(TState state, float delta) { }

    /// <summary>
    /// The default grants nothing; a subclass that does not override it applies no antilag hit.
    /// </summary>
    protected virtual void AntilagHitGrantedServer(EquippedHandlerBase handler, HitInfo raycastHit, Vector3 nowOffset, EntityStats hitStats, EHitboxItem hitbox, Vector3 bulletDir) { }

    protected virtual void GetAntilagCastDir(EquippedHandlerBase handler, out Vector3 bulletDir, out Vector3 origin)
    {
        // The default casts along world +Z from the holder's position, not along where the holder
        // looks.
        bulletDir = Vector3.forward;
        origin = handler.transform.position;
    }

    #endregion

    private TState CreateState(EquippedHandlerBase handler, bool isOwner)
    {
        // Each lookup yields null when the component is absent, and the camera transforms are null
        // when no such child exists. A fresh state is built on every equip.
        TState state = CreateEquippedState(handler);
        state.IsOwner = isOwner;
        // EntityManager supplies the EntityTime that ClaimAntilagHit stamps.
        state.EntityManager = handler.GetComponent<NetworkEntityManagerBase>();
        state.Character = handler.GetComponent<CharacterMotorSimple>();
        state.PlayerStats = handler.GetComponent<EntityStats>();
        state.Animator = handler.GetComponent<CharacterAnimationInputs>();
        state.AudioManager = handler.GetComponent<PlayerAudioManager>();
        state.OwnerMovement = handler.GetComponent<NetMovementClientOwner>();
        CamPivot pivot = handler.GetComponentInChildren<CamPivot>();
        state.CamPivot = pivot != null ? pivot.transform : null;
        CamPosition camPosition = handler.GetComponentInChildren<CamPosition>();
        state.ThirdPersonCamPos = camPosition != null ? camPosition.transform : null;
        // The animator pose is set at equip time, from the value given to AnimationWeaponType.
        if (state.Animator != null)
            state.Animator.SetInt("WeaponType", _animationWeaponType);
        return state;
    }

    /// <summary>
    /// While TimeTillReady is above zero it counts down and the item waits. Crossing zero calls
    /// OnReady. Zero and negative values (a gun sets -1 while reloading) let the update run.
    /// </summary>
    protected bool UpdateCommon(TState state, float delta)
    {
        // Example: TimeTillReady 0.1 and delta 0.25 leave -0.15, call OnReady once and return
        // true. Later calls see a value at or below zero and skip OnReady.
        if (state.TimeTillReady <= 0)
            return true;
        state.TimeTillReady -= delta;
        if (state.TimeTillReady > 0)
            return false;
        OnReady(state, delta);
        return true;
    }

    /// <summary>
    /// The nearest non-trigger hit along the ray that is not part of the holder.
    /// </summary>
    protected RaycastHit? RaycastScene(TState state, Vector3 origin, Vector3 dir, float range)
    {
        RaycastHit? nearest = null;
        // RaycastAll returns hits in no set order, so the nearest is picked by distance; mask -1
        // takes every layer.
        RaycastHit[] hits = Physics.RaycastAll(origin, dir, range, -1);
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.isTrigger)
                continue;
            // Hits whose ancestors hold the holder's EntityStats are skipped; with no PlayerStats,
            // self-hits are not filtered.
            if (state.PlayerStats != null && hits[i].transform.GetComponentInAncestors<EntityStats>() == state.PlayerStats)
                continue;
            if (nearest == null || hits[i].distance < nearest.Value.distance)
                nearest = hits[i];
        }
        return nearest;
    }

    /// <summary>
    /// Owner side: asks the server to check a hit on a hitbox that needs rewinding.
    /// </summary>
    protected void ClaimAntilagHit(EquippedHandlerOwner handler, TState state, HitboxIdentifier hitbox)
    {
        // HitTime is the owner's tick when the claim is made, the time the server checks the hit
        // against.
        handler.AddEquipNetworkEvent(new NetworkEventClaimAntilagHit
        {
            Target = hitbox.NetworkView.viewID,
            Hitbox = hitbox.Item,
            HitTime = state.EntityManager.EntityTime
        });
    }

    /// <summary>
    /// Server side: rewinds the target's hitboxes to the claimed time and grants the hit when the
    /// cast from GetAntilagCastDir meets the claimed hitbox.
    /// </summary>
    public void ClaimHit(EquippedHandlerBase handler, uLink.NetworkView target, EHitboxItem hitbox, int hitTime, int playerTime)
    {
        HitboxHistoryManager history = target.GetComponent<HitboxHistoryManager>();
        EntityStats stats = target.GetComponent<EntityStats>();
        // Targets without hitbox history or stats cannot be hit this way.
        if (history == null || stats == null)
            return;
        Vector3 dir;
        Vector3 origin;
        GetAntilagCastDir(handler, out dir, out origin);
        HitInfo hit;
        Vector3 nowOffset;
        // The hit and nowOffset outputs of VerifyHit are handed to the grant hook.
        if (history.VerifyHit(hitTime, hitbox, origin, dir, out hit, out nowOffset))
            AntilagHitGrantedServer(handler, hit, nowOffset, stats, hitbox, dir);
    }

    protected void ApplyEffects(EquippedHandlerBase handler, EntityStats stats, Vector3 point, Vector3 normal, Vector3 dir, EHitboxItem hitbox, float multiplier)
    {
        // Every effect gets the weapon's name key as its description, plus the hit point, normal,
        // direction and hitbox.
        EntityEffectSourceData source = new EntityEffectSourceData
        {
            SourceDescriptionKey = NameKey,
            EntitySource = handler.gameObject,
            HasLocation = true,
            Location = point,
            Normal = normal,
            Velocity = dir,
            Hitbox = hitbox
        };
        // All effects get the same multiplier.
        for (int i = 0; i < _entityEffects.Count; i++)
            _entityEffects[i].Apply(stats, source, hitbox, multiplier);
    }
}
