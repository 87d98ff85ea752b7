/*
 * Drives a melee swing on the owning client and on the server from one timer in the equipped
 * state. A primary press starts a swing only when TimeTillUse is zero or below. The timer then
 * counts down, and while it is inside the impact window a ray the blade's length is cast every
 * frame until something is struck. The owner plays the hit feedback locally and claims antilag
 * hits, while the server queues trigger and material-hit events and applies damage for hits that
 * need no antilag. Antilag hits are applied later through AntilagHitGrantedServer, and proxies
 * only run the shared update and start swings through TriggerFireProxy.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Entities.Effects;
using Assets.Scripts.Material;
using uLink;
using UnityEngine;

public class MeleeWeaponItem : WeaponBaseItem<MeleeWeaponItem, MeleeWeaponEquippedState>, INetSerialiable<EItemStateType>, IItem, IEquipTriggerFire, IEquipMaterialHit
{
    /// <summary>
    /// Extra delay added to every recovery time below. It is set by AddSwingDelay and is zero until
    /// then.
    /// </summary>
    private float _swindDelay;
    /// <summary>
    /// Upper bound of the hit window, measured on the remaining TimeTillUse rather than on elapsed
    /// time. With _useTime 0.6 the ray is cast while 0.2 &gt; remaining &gt; 0.1, which is from
    /// 0.4s to 0.5s into the swing.
    /// </summary>
    private float _pointOfImpact = 0.2f;
    /// <summary>
    /// Recovery after a swing that strikes nothing, before the swing delay is added.
    /// </summary>
    private float _resetTimer = .5f;
    private float _useTime = .6f;
    /// <summary>
    /// Ray length used both for the hit test and to push the antilag cast origin forward.
    /// </summary>
    private float _bladeLength = 3f;
    /// <summary>
    /// Recovery after a hit whose material matches _primaryEffectType; _badResetTime applies to
    /// every other hit. With no swing delay, a good hit is ready again after 0.3s, any other hit
    /// after 1.0s and a miss after 0.5s.
    /// </summary>
    private float _goodResetTime = .3f;
    private float _badResetTime = 1.0f;
    private float _pointOfPastHit = 0.1f;

    /// <summary>
    /// Compared with MaterialConfig.MinableEffect to decide whether a hit counts as good.
    /// </summary>
    private EEntityFluidEffectType _primaryEffectType = EEntityFluidEffectType.MineHealth;

    public MeleeWeaponItem(int itemId, string nameKey, string iconName) : base(itemId, nameKey, iconName)
    {
        AddTooltipPanel(EToolTipPanel.Damage);
        SetDescriptionTag("Items/Descriptions/Generic Melee Item");
    }

    /// <summary>
    /// Fluent setter that returns this so item definitions can chain calls.
    /// </summary>
    public MeleeWeaponItem SetPrimaryEffect(EEntityFluidEffectType type)
    {
        _primaryEffectType = type;
        return this;
    }

    protected override void EquipOwner(EquippedHandlerOwner player, MeleeWeaponEquippedState state, bool gearSlot = false)
    {

    }

    protected override void OnReady(MeleeWeaponEquippedState state, float delta)
    {
    }

    /// <summary>
    /// Owner-side frame update: starts swings from input, counts the timer down and raycasts from
    /// the movement's fire position during the hit window.
    /// </summary>
    public override void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        var state = EquippedState(handler);

        // When the shared update reports false, this frame does no swing work.
        if (!UpdateCommon(state, delta))
            return;

        // A new swing may start only once the previous one has run out, or has been ended by a
        // hit, which leaves TimeTillUse at -1.
        if (input.Primary && state.TimeTillUse <= 0)
            TriggerSwing(state);

        if (state.TimeTillUse > 0)
        {
            state.TimeTillUse -= delta;
            // Reaching zero here means the window passed with no hit, so the miss recovery
            // applies.
            if (state.TimeTillUse <=0)
                state.TimeTillReady = _resetTimer + _swindDelay;
            else if (state.TimeTillUse < _pointOfImpact && state.TimeTillUse > _pointOfPastHit)
            {
                Vector3 origin = state.OwnerMovement.ActualFirePosition;
                Vector3 dir = state.OwnerMovement.ActualFireRotation * Vector3.forward;
                
                var hit = RaycastScene(state,origin, dir, _bladeLength);
                if (hit != null)
                {
                    // Material is looked up on the collider or its ancestors. Objects without a
                    // MaterialConfig are treated as dirt and never count as good.
                    MaterialConfig config = hit.Value.collider.transform.GetComponentInAncestors<MaterialConfig>();
                    EMaterialType type;
                    bool good = false;
                    if (config == null)
                    {
                        type = EMaterialType.Dirt;
                    }
                    else
                    {
                        type = config.Material;

                        if (config.MinableEffect == _primaryEffectType)
                        {
                            good = true;
                        }
                           
                    }
                    // The puff direction is the swing direction reflected off the surface normal.
                    HitMaterial(handler, type, hit.Value.point,
                        Vector3.Reflect(dir, hit.Value.normal), good);
                    
                    // Hitboxes that need antilag are handed to the antilag claim, while
                    // EntityStats on an ancestor still receive effects directly on this path.
                    var antilag = hit.Value.transform.GetComponent<HitboxIdentifier>();
                    if (antilag != null && antilag.RequiresAntilag)
                    {
                        ClaimAntilagHit(handler, state, antilag);
                    }
                    var stats = hit.Value.transform.GetComponentInAncestors<EntityStats>();
                    if (stats != null)
                    {
                        ApplyEffects(handler, stats, hit.Value.point, hit.Value.normal, dir, EHitboxItem.None, 1f);
                    }

                    // Setting -1 ends the window so no further ray is cast this swing. It also
                    // skips the miss branch, so the recovery chosen below is not overwritten.
                    state.TimeTillUse = -1f;
                    state.TimeTillReady = _swindDelay + (good ? _goodResetTime : _badResetTime);
                    // Sprinting stays blocked for the whole recovery.
                    state.Character.DisableSprintTimeout(state.TimeTillReady);

                }
            }
        }
    }

    protected override void UnEquipOwner(EquippedHandlerOwner player, MeleeWeaponEquippedState state, bool gearSlot = false)
    {
    }

    protected override void EquipProxy(EquippedHandlerProxy player, MeleeWeaponEquippedState state, bool gearSlot = false)
    {

    }

    /// <summary>
    /// Proxies do no raycasting; their swing is started through TriggerFireProxy.
    /// </summary>
    public override void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
    {
        var state = EquippedState(handler);

        if (!UpdateCommon(state, delta))
            return;
    }
    
    protected override void UnEquipProxy(EquippedHandlerProxy player, MeleeWeaponEquippedState state, bool gearSlot = false)
    {
    }

    protected override void EquipServer(EquippedHandlerServer player, MeleeWeaponEquippedState state, bool gearSlot = false)
    {
    }

    /// <summary>
    /// Server-side update with the same timing as the owner. It casts from CamPivot and queues
    /// network events instead of playing hit feedback itself.
    /// </summary>
    public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        var state = EquippedState(handler);

        if (!UpdateCommon(state, delta))
            return;

        if (input.Primary && state.TimeTillUse <= 0)
        {
            TriggerSwing(state);
            // Queues a trigger-fire event on the handler alongside the local swing start.
            handler.AddEquipNetworkEvent(new NetworkEventTriggerFire(),true);
        }

        if (state.TimeTillUse > 0)
        {
            state.TimeTillUse -= delta;

            if (state.TimeTillUse <= 0)
                state.TimeTillReady = _resetTimer + _swindDelay;
            else if (state.TimeTillUse < _pointOfImpact && state.TimeTillUse > _pointOfPastHit)
            {
                Vector3 origin = state.CamPivot.position;
                Vector3 dir = state.CamPivot.rotation * Vector3.forward;
                
                var hit = RaycastScene(state, origin, dir, _bladeLength);
                if (hit != null)
                {
                    MaterialConfig config = hit.Value.collider.transform.GetComponentInAncestors<MaterialConfig>();
                    EMaterialType type;
                    bool good = false;
                    if (config == null)
                    {
                        type = EMaterialType.Dirt;
                    }
                    else
                    {
                        type = config.Material;
                        
                        if (config.MinableEffect == _primaryEffectType)
                        {
                            good = true;
                        }
                        
                    }
                    // The hit feedback is queued as an event with the same material, point,
                    // reflected direction and good flag that the owner passes to HitMaterial.
                    handler.AddEquipNetworkEvent(new NetworkEventMaterialHit()
                    {
                        Material = type,
                        Position = hit.Value.point,
                        Normal = Vector3.Reflect(dir, hit.Value.normal),
                        IsGood = good
                    },true);

                    Transform t = hit.Value.transform;
                    var antilag = t.GetComponent<HitboxIdentifier>();
                    EntityStats stats = t.GetComponentInAncestors<EntityStats>();
                    // Damage is applied here only for targets without a hitbox identifier, or with
                    // one that needs no antilag. Antilag hitboxes are left to
                    // AntilagHitGrantedServer.
                    if (antilag != null)
                    {
                        if (!antilag.RequiresAntilag && stats != null)
                        {
                            ApplyEffects(handler, stats, hit.Value.point, hit.Value.normal, dir, EHitboxItem.None, 1f);
                        }
                    }
                    else
                    {
                        if (stats != null)
                        {
                            ApplyEffects(handler, stats, hit.Value.point, hit.Value.normal, dir, EHitboxItem.None, 1f);
                            // Only targets without a hitbox identifier that carry a
                            // PlayerAudioManagerServer get the ArrowHit sound from this path.
                            PlayerAudioManagerServer other = stats.GetComponent<PlayerAudioManagerServer>();
                            if(other != null)
                                other.PlaySoundServerFootstepSource(ESoundGroupType.ArrowHit);
                        }
                    }

                    state.TimeTillUse = -1f;
                    state.TimeTillReady = _swindDelay + (good ? _goodResetTime : _badResetTime);
                    state.Character.DisableSprintTimeout(state.TimeTillReady);
                }
            }
        }
    }

    /// <summary>
    /// Applies the swing's effects once an antilag claim is granted, adding nowOffset to the
    /// recorded hit point.
    /// </summary>
    protected override void AntilagHitGrantedServer(EquippedHandlerBase handler, HitInfo raycastHit, Vector3 nowOffset, EntityStats hitStats, EHitboxItem hitbox, Vector3 bulletDir)
    {
        Debug.Log("Applying hit on " + hitbox);
        ApplyEffects(handler, hitStats, raycastHit.Point+nowOffset, raycastHit.Normal, bulletDir, hitbox, 1f);
    }

    /// <summary>
    /// Supplies the antilag cast: the direction comes from CamPivot, and the origin is moved
    /// _bladeLength along it, so it lies at the blade's reach rather than at the camera.
    /// </summary>
    protected override void GetAntilagCastDir(EquippedHandlerBase handler, out Vector3 bulletDir, out Vector3 origin)
    {
        var state = EquippedState(handler);
        bulletDir = state.CamPivot.rotation*Vector3.forward;
        origin = state.CamPivot.position + bulletDir*_bladeLength;
    }

    protected override void UnEquipServer(EquippedHandlerServer player, MeleeWeaponEquippedState state, bool gearSlot = false)
    {
    }

    /// <summary>
    /// Proxy entry point for a swing. It only starts the timer and animation, because proxies never
    /// cast.
    /// </summary>
    public void TriggerFireProxy(EquippedHandlerBase handler)
    {
        MeleeWeaponEquippedState state = EquippedState(handler);
        
        TriggerSwing(state);
    }
    /// <summary>
    /// Shared by every swing start: arms the timer with _useTime, blocks sprint for that long and
    /// fires the animator when one exists.
    /// </summary>
    private void TriggerSwing(MeleeWeaponEquippedState state)
    {
        state.TimeTillUse = _useTime;
        state.Character.DisableSprintTimeout(state.TimeTillUse);

        if (state.Animator != null)
            state.Animator.SetTrigger("Fire");
    }

    /// <summary>
    /// Plays the impact sound chosen by material and good flag, spawns a puff, and picks the good
    /// or bad hit animation.
    /// </summary>
    public void HitMaterial(EquippedHandlerBase handler, EMaterialType type, Vector3 position, Vector3 normal, bool isGood)
    {
        MeleeWeaponEquippedState state = EquippedState(handler);
        state.AudioManager.ImpactSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetMeleImpactSound(type, isGood));
        EffectManager.StandardPuff(type, position, normal);
        if (state.Animator != null)
            state.Animator.SetTrigger(isGood ? "SwingHitGood" : "SwingHitBad");
    }

    /// <summary>
    /// The delay is added to every recovery time but not to _useTime. It lengthens the wait before
    /// the next swing, not the swing itself.
    /// </summary>
    public MeleeWeaponItem AddSwingDelay(float delay)
    {
        _swindDelay = delay;
        return this;
    }

    public override string GetClassTag()
    {
        return "Tooltips/Melee Weapon";
    }
}
