/*
 * Defines a clip-fed projectile gun whose round count lives in the item instance's AuxData. The
 * server keeps a queue of network-spawned projectiles topped up to a preload amount. For each one
 * it sends the owner a preload event carrying the view id, and SetPreloadedProjectileOwner fills
 * the owner's own queue. Owner and server both run the same edge-triggered fire, clip and reload
 * logic each frame. On the server, ammo moves from storage into the clip late in the reload timer,
 * and an out-of-ammo alert is raised once per empty spell. Proxies only advance timers and play
 * effects through the Trigger*Proxy methods.
 */
using Assets.Scripts.Core;
using System.Collections.Generic;
using UnityEngine;

public class GunItem : WeaponBaseItem<GunItem, GunItemEquippedState>, INetSerialiable<EItemStateType>, IItem, IEquipTriggerFire, 
    IProjectileBasedWeapon, ITooltipShotpowerProvider
{

    /// <summary>
    /// Copied into TimeTillReady after every shot and used as the sprint lock length. It defaults
    /// to 0.
    /// </summary>
    protected float _refireTime;
    protected ESoundGroupType _fireSoundGroup;
    /// <summary>
    /// Launch velocity is the aim direction times this value, so the default of 40 gives a velocity
    /// vector of length 40.
    /// </summary>
    protected float _shotPower = 40;
    /// <summary>
    /// Target size of the server's projectile queue. The server spawns one projectile per update
    /// until the queue reaches it, so the default of 4 takes four updates to fill.
    /// </summary>
    protected int _preloadBulletAmount = 4;
    /// <summary>
    /// Subtracted from SightedVelocity on each owner-side shot.
    /// </summary>
    protected float _kickBackAmount = 4f;
    protected string _projectilePrefab = "BulletProjectile";
    protected Vector3 _muzzleFpsFlashOffset = new Vector3(0,0,0);
    protected Vector3 _muzzleFlashOffset = new Vector3(0,0,0);
    //clip
    protected int _clipSize = 5;
    /// <summary>
    /// Reload duration. The server moves ammo once less than 20% of it remains, which is at 2.4
    /// into the default of 3.
    /// </summary>
    protected float _reloadTime= 3F;
    protected EItemCode _ammoType = EItemCode.Bullet;

    public GunItem(int itemId, string nameKey, string iconName):base(itemId, nameKey, iconName)
    {
        AddTooltipPanel(EToolTipPanel.Damage);
        AddTooltipPanel(EToolTipPanel.Shotpower);
        AddTooltipPanel(EToolTipPanel.Ammunition);
        SetDescriptionTag("Items/Descriptions/Generic Gun");
    }

    /// <summary>
    /// Plays the fire animation, muzzle flash and sound for the handler's state without touching
    /// ammo.
    /// </summary>
    public void TriggerFireProxy(EquippedHandlerBase handler)
    {
        GunItemEquippedState state = EquippedState(handler);
        TriggerFire(state);
    }

    public GunItem SetMuzzleFlashOffset(float x, float y, float z)
    {
        _muzzleFlashOffset.x = x;
        _muzzleFlashOffset.y = y;
        _muzzleFlashOffset.z = z;
        return this;
    }
    
    public GunItem SetMuzzleFpsFlashOffset(float x, float y, float z)
    {
        _muzzleFpsFlashOffset.x = x;
        _muzzleFpsFlashOffset.y = y;
        _muzzleFpsFlashOffset.z = z;
        return this;
    }

    /// <summary>
    /// Cosmetic only: an animator trigger, a muzzle flash at both offsets, and a random clip from
    /// the fire sound group.
    /// </summary>
    protected void TriggerFire(GunItemEquippedState state)
    {
        state.Animator.SetTrigger("Fire");
        state.Animator.TriggerMuzzleFlash(_muzzleFlashOffset, _muzzleFpsFlashOffset);
        state.AudioManager.PlayGroupRandom(_fireSoundGroup, 1);
    } 
    
    
    public virtual void TriggerReloadProxy(EquippedHandlerBase handler)
    {
        GunItemEquippedState state = EquippedState(handler);
        TriggerReload(state);
    }
    
    
    public int GetClipSize()
    {
        return _clipSize;
    }

    /// <summary>
    /// Resolves the ammo enum to an item through the global item manager, using its integer value.
    /// </summary>
    public IItem GetAmmoType()
    {
        return Singleton<GlobalItemManager>.Instance.GetItem((int)_ammoType);
    }
    public GunItem SetAmmoType(EItemCode item)
    {
        _ammoType = item;
        return this;
    }
    
    protected  void TriggerReload(GunItemEquippedState state)
    {
        state.Animator.SetTrigger("SingleLoad");
    }

    /// <summary>
    /// Sends the projectile's view id as an equip network event. This event is how a server-side
    /// preloaded projectile is announced to the handler's owner.
    /// </summary>
    protected void PreloadOwner(GameObject projectile, EquippedHandlerBase handler)
    {
        handler.AddEquipNetworkEvent(new NetworkEventPreloadProjectile(){NetworkViewId = projectile.GetComponent<uLink.NetworkView>().viewID});
    }

    /// <summary>
    /// Owner side of preloading: tags the projectile with true and the handler's object, then
    /// queues it. Shots use projectiles in the order they arrived.
    /// </summary>
    public void SetPreloadedProjectileOwner(EquippedHandlerBase handler, IProjectile projectile)
    {
       GunItemEquippedState state =  EquippedState(handler);
        projectile.SetData(true, handler.gameObject);
        state.PreloadedProjectile.Enqueue(projectile);
    }

    public void DestroyProjectileBufferWithTimeout(EquippedHandlerBase handler)
    {
        GunItemEquippedState state = EquippedState(handler);
        DebugHelper.Dump("Bullet buffer corrupt, refreshing", 2345, DebugLoggingLevel.High);
        // The log line is written even on an early return. Because each rebuild sets TimeTillReady
        // to 0.5, further calls return early until that time runs out.
        if (state.TimeTillReady > 0)
            return;

        Queue<IProjectile> bulletQueue = state.PreloadedProjectile;
        // The server rotates the whole queue once and re-sends a preload event for each
        // projectile, so count and order are kept. With three queued, three events go out and the
        // queue ends as it began.
        if (uLink.Network.isServer)
        {
            int bulletCount = bulletQueue.Count;
            for (int i = 0; i < bulletCount; i++)
            {
                IProjectile proj = bulletQueue.Dequeue();
                PreloadOwner(proj.GetGameObject(), handler);
                state.PreloadedProjectile.Enqueue(proj);
            }
        }

        // The owner empties its queue, which later preload events refill through
        // SetPreloadedProjectileOwner.
        if (state.IsOwner)
        {
            state.PreloadedProjectile.Clear();
        }
        state.TimeTillReady = .5f;
    }

    #region OwnerBased

    /// <summary>
    /// Starts an empty queue sized for the preload amount and finds storage through the IStorable
    /// component. It also sets a 0.7 startup wait.
    /// </summary>
    protected override void EquipOwner(EquippedHandlerOwner player, GunItemEquippedState state, bool gearSlot = false)
    {
        state.PreloadedProjectile = new Queue<IProjectile>(_preloadBulletAmount);
      state.Storage = player.GetComponentByInterface<IStorable>();
        state.TimeTillReady =.7f;
    }

    protected override void OnReady(GunItemEquippedState state, float delta)
    {
        state.Character.State.HasSightedWeapon = true;
    }

    public override void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        GunItemEquippedState state = EquippedState(handler);

        if (!UpdateCommon(state, delta))
            return;
        
        // While a reload runs nothing else happens. When the timer passes zero, the HUD is
        // refreshed once with the current clip and storage counts.
        if (state.TimeTillReload > 0)
        {
            state.TimeTillReload -= delta;
            if (state.TimeTillReload <= 0)
            {
                InvalidateUI(_ammoType.ToString(), itemInstance.AuxData, _clipSize, state.Storage.CountItem((int) _ammoType));
            }
            return;
        }

        // The first frame that gets past the reload check after equip shows the HUD.
        if (!state.HasInitialized)
        {
            InvalidateUI(_ammoType.ToString(), itemInstance.AuxData, _clipSize, state.Storage.CountItem((int) _ammoType));
            state.HasInitialized = true;
        }

        // Reloads on request or whenever the clip is empty. ReloadClient refuses when the clip is
        // full or storage has no ammo.
        if (input.Reload || itemInstance.AuxData == 0)
        {
           ReloadClient(itemInstance, state);
            
        }
        // FirePrevious makes the trigger edge-triggered: holding Primary fires once, and the next
        // shot needs a release and a new press.
        if (input.Primary)
            {   
                if (!state.FirePrevious)
                {
                    // The owner predicts the shot by spending a round locally, updating the HUD
                    // and reloading when the last round is gone. For example, a clip of 5 fired
                    // five times reaches 0 and reloads at once.
                    if (itemInstance.AuxData != 0)
                    {
                        FireClient(handler, state);
                        itemInstance.AuxData -= 1;
                        InvalidateUI(_ammoType.ToString(), itemInstance.AuxData, _clipSize, state.Storage.CountItem((int) _ammoType));
                        
                        if(itemInstance.AuxData == 0)
                            ReloadClient(itemInstance, state);
                    }
                    else
                    {
                       // Dry fire plays a click sound, sets a 1.0 wait and attempts a reload.
                       state.TimeTillReady =1f;
                        state.AudioManager.PlayGroupRandom(ESoundGroupType.DryFire, 1);
                        ReloadClient(itemInstance, state);
                    }
                }
                state.FirePrevious = true;
            }
            else
            {
                state.FirePrevious = false;
            }
    }

    /// <summary>
    /// Starts the local reload animation, timer and sprint lock only if the clip is not full and
    /// storage holds at least one round. Otherwise it just sets a 1.0 wait. No ammo is moved here.
    /// </summary>
    protected virtual void ReloadClient(ItemInstance itemInstance, GunItemEquippedState state)
    {
        if (itemInstance.AuxData != _clipSize && state.Storage.HasItem((int) _ammoType, 1)) 
        {
            TriggerReload(state);
            state.TimeTillReload = _reloadTime;
            state.Character.DisableSprintTimeout(_reloadTime);
            state.TimeTillReady = -1;
        }
        else
        {
            state.TimeTillReady = 1f;
        }
    }
    

    /// <summary>
    /// Aims with the owner's own fire position and rotation. Nothing is launched if the queue is
    /// empty or the head projectile has no object, and such a head is still removed from the queue.
    /// </summary>
    protected virtual void FireClient(EquippedHandlerOwner handler, GunItemEquippedState state)
    {
        Vector3 pivot = state.OwnerMovement.ActualFireRotation * Vector3.forward;
        
       Vector3 campos  = state.OwnerMovement.ActualFirePosition;
        
        if (state.PreloadedProjectile.Count > 0)
        {
            IProjectile projectile = state.PreloadedProjectile.Dequeue();
            if (projectile == null || projectile.GetGameObject() == null)
                return;
            projectile.Launch(campos, Quaternion.identity, pivot * _shotPower,
                handler.gameObject, true);
            state.TimeTillReady = _refireTime;
            state.Character.DisableSprintTimeout(_refireTime);
            // Recoil: with a kickback of 4, SightedVelocity drops by 4 per shot.
            state.Character.State.SightedVelocity += -_kickBackAmount;
            TriggerFire(state);
        }
    }

    /// <summary>
    /// Fills the translated HUD format with {0} the translated ammo name, {1} the clip count, {2}
    /// the clip size and {3} the rounds in storage. Ammo names are looked up as AmmoType/ plus the
    /// enum name, e.g. AmmoType/Bullet.
    /// </summary>
    protected void InvalidateUI(string ammoType, int ammoCount, int clipSize, int reserveCount)
    {
        string format = LocalizationUtilities.TryTranslation("EquipmentHUD/Gun Context Format");
        string storage = LocalizationUtilities.TryTranslation(string.Format("AmmoType/{0}", ammoType));
        Singleton<EquipmentContextHUD>.Instance.SetTextRaw(string.Format(format, storage, ammoCount, clipSize, reserveCount));
    }

    /// <summary>
    /// Clears the sighted flag and the HUD text.
    /// </summary>
    protected override void UnEquipOwner(EquippedHandlerOwner player, GunItemEquippedState state, bool gearSlot = false)
    {
        state.Character.State.HasSightedWeapon = false;
        Singleton<EquipmentContextHUD>.Instance.SetTextRaw(string.Empty);
    }

    #endregion

    #region ProxyBased

    protected override void EquipProxy(EquippedHandlerProxy player, GunItemEquippedState state, bool gearSlot = false)
    {

        state.Character.State.HasSightedWeapon = true;

    }

    /// <summary>
    /// Proxies only advance the shared timers. Fire and reload effects reach them through the
    /// Trigger*Proxy methods.
    /// </summary>
    public override void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler,
        int slotNumber, bool gearSlot = false)
    {
        GunItemEquippedState state = EquippedState(handler);
        if (!UpdateCommon(state, delta))
            return;
    }

    protected override void UnEquipProxy(EquippedHandlerProxy player, GunItemEquippedState state, bool gearSlot = false)
    {
        state.Character.State.HasSightedWeapon = false;

    }

    #endregion

    #region ServerBased

    /// <summary>
    /// Takes storage from the handler, sets the same 0.7 startup wait as the owner and arms the
    /// out-of-ammo alert.
    /// </summary>
    protected override void EquipServer(EquippedHandlerServer player, GunItemEquippedState state, bool gearSlot = false)
    {
        state.PreloadedProjectile = new Queue<IProjectile>(_preloadBulletAmount);
        state.Storage = player.GetStorage();
        
        state.TimeTillReady = 0.7f;
        state.NotifyOnEmpty = true;
    }

    public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler,
        ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        GunItemEquippedState state = EquippedState(handler);

        // Runs before UpdateCommon, so the queue keeps filling even while the gun is not ready. At
        // most one projectile is spawned per update, placed at the origin and tagged false.
        if (state.PreloadedProjectile.Count < _preloadBulletAmount)
        {
            GameObject projectile = Singleton<NetworkManager>.Instance.NetInstantiate(_projectilePrefab, Vector3.zero, Quaternion.identity, GameManager.GetSceneTime());
            IProjectile projectIl =  projectile.GetComponentByInterface<IProjectile>();
            projectIl.SetData(false, handler.gameObject);
            state.PreloadedProjectile.Enqueue(projectIl);
            PreloadOwner(projectile, handler);
        }

        if (!UpdateCommon(state, delta))
            return;

        // Server reload window: with a reload time of 3, ammo moves once the timer falls below
        // 0.6. HasReloaded limits the transfer to once per reload.
        if (state.TimeTillReload > 0)
        {
            state.TimeTillReload -= delta;
            if (state.TimeTillReload <= 0)
            {
                return;
            }
            //lets delay the ammo loading until its mostly complete.
            else if(state.TimeTillReload < _reloadTime * .2f && !state.HasReloaded)
            {
                state.HasReloaded = true;
                // Storage sync is suspended around the transfer, and the new clip count is pushed
                // through AuxSync afterwards.
                state.Storage.SuspendSync();
                // Asks for just enough to fill the clip and adds the stack size of what is found.
                // For example, a clip of 5 holding 2 asks for 3. Nothing is added if no ammo is
                // found.
                ItemInstance ammoInstance = state.Storage.FindItem((int) _ammoType, _clipSize - itemInstance.AuxData);
                if (ammoInstance != null)
                {
                    itemInstance.AuxData += (byte) ammoInstance.StackSize;
                }
                state.Storage.ResumeSync();
                handler.AuxSync();
                return;
            }
            return;
        }

        // Pressing reload re-arms the out-of-ammo alert.
        if (input.Reload || itemInstance.AuxData == 0)
        {
            state.NotifyOnEmpty = state.NotifyOnEmpty || input.Reload;
            ReloadServer(handler, itemInstance, state);
        }

        if (input.Primary)
        {
            if (!state.FirePrevious)
            {
                // The authoritative shot launches the projectile, spends a round and sends a fire
                // event so other copies play the effects.
                if (itemInstance.AuxData != 0)
                {
                    FireServer(handler, state);
                    itemInstance.AuxData -= 1;
                    handler.AddEquipNetworkEvent(new NetworkEventTriggerFire());

                    if (itemInstance.AuxData == 0)
                        ReloadServer(handler, itemInstance, state);

                }
                else
                {
                    ReloadServer(handler, itemInstance, state);
                }
            }

            state.FirePrevious = true;
        }
        else
        {
            state.FirePrevious = false;
        }

    }

    /// <summary>
    /// A network event tells clients about the reload. Resetting HasReloaded lets the late-window
    /// ammo transfer run again.
    /// </summary>
    protected virtual void ReloadServer(EquippedHandlerServer handler, ItemInstance instance, GunItemEquippedState state)
    {
        if (instance.AuxData != _clipSize && state.Storage.HasItem((int)this._ammoType, 1))
        {
                handler.AddEquipNetworkEvent(new NetworkEventTriggerReload());
                state.TimeTillReload = _reloadTime;
                state.Character.DisableSprintTimeout(_reloadTime);
                state.HasReloaded = false;
                state.TimeTillReady = -1;
        }
        else
        {
            // The alert is sent only when the clip is not full, storage is empty and the alert is
            // armed. It then stays disarmed until a shot or a reload press re-arms it.
            if (instance.AuxData != _clipSize && state.NotifyOnEmpty)
            {
                Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Out of Ammo", handler.networkView.owner);
                state.NotifyOnEmpty = false;
            }
            state.TimeTillReady = 1f;
        }
    }

    /// <summary>
    /// Launches from the camera pivot and hands this gun's effects to the projectile's impact
    /// behaviour, so its hits carry them.
    /// </summary>
    protected virtual void FireServer(EquippedHandlerServer handler, GunItemEquippedState state)
    {
        var pivot  = state.CamPivot.rotation * Vector3.forward;
        var campos  = state.CamPivot.position;
        IProjectile projectile =  state.PreloadedProjectile.Dequeue();
        projectile.GetImpactBehavior().EntityEffects = _entityEffects;
            projectile.Launch(campos, Quaternion.identity, pivot * _shotPower,
                handler.gameObject, false);
            state.TimeTillReady = _refireTime;
            state.Character.DisableSprintTimeout(_refireTime);
            state.NotifyOnEmpty = true;
    }

    /// <summary>
    /// Net-destroys each projectile still queued, skipping any whose object is gone or when no
    /// network manager exists. The queue ends empty either way.
    /// </summary>
    protected override void UnEquipServer(EquippedHandlerServer player, GunItemEquippedState state, bool gearSlot = false)
    {
        state.Character.State.HasSightedWeapon = false;

        while (state.PreloadedProjectile.Count > 0)
        {
            MonoBehaviour go = (MonoBehaviour)state.PreloadedProjectile.Dequeue();
            if (Singleton<NetworkManager>.HasInstance() && go != null && go.gameObject != null)
            {
                Singleton<NetworkManager>.Instance.NetDestroy(go.gameObject.uLinkNetworkView());
            }
        }
    }

    #endregion

    #region 

    /// <summary>
    /// Chained configuration setters; each returns this.
    /// </summary>
    public GunItem ShotPower(float power)
    {
        _shotPower = power;
        return this;
    }
    
    public float GetShotPower()
    {
        return _shotPower;
    }

    public GunItem ProjectilePrefab(string prefab)
    {
        _projectilePrefab = prefab;
        return this;
    }

    public GunItem SetFireSoundGroup(ESoundGroupType soundGroup)
    {
        _fireSoundGroup = soundGroup;
        return this;
    }

    public GunItem RefireTime(float time)
    {
        _refireTime = time;
        return this;
    }

    public GunItem KickbackAmount(float amount)
    {
        _kickBackAmount = amount;
        return this;
    }

    public GunItem ClipSize(int size)
    {
        _clipSize = size;
        return this;
    }

    public GunItem ReloadTime(float reloadTime)
    {
        _reloadTime = reloadTime;
        return this;
    }

    public override string GetClassTag()
    {
        return "Tooltips/Ranged Weapon";
    }
    
    #endregion

}
