/*
 * Owns an entity's fluid effects, its per-hitbox fluid overrides and its binary effects, and keeps
 * the owning client in step with the server. The first ReInitialize fills the dictionaries through
 * Builder.Build. Later calls reset the effects and, on the server, strip binary effects and tell
 * the owner by RPC to do the same. Think ticks fluid effects while metabolism is active and, on
 * the server, expires binary effects and queues the removed types. WriteOwnerUpdate serialises
 * changes and that queue in a byte layout that ReadOwnerUpdate and ReadSaveDataServer read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meldatec.EntityEffects;
using Meldatec.EntityEffects.FluidEffectComponents;
using UnityEngine;
using uLink;
using Utility;
using Network = uLink.Network;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

public class EntityStats : RefTrackedBehavior<EntityStats>, ISlowUpdatable {
    /// <summary>
    /// Awake only logs when this is unset; the first ReInitialize still calls Builder.Build on it.
    /// </summary>
    public EntityStatsBuilder Builder;

    /// <summary>
    /// Chooses the path in ReInitialize: the first call builds, and every later call resets.
    /// </summary>
    private bool _initialized;

    private readonly Dictionary<EEntityFluidEffectType, IEntityFluidEffect> _fluidEffects;
    /// <summary>
    /// Holds one inner dictionary per EHitboxItem, created in the constructor, mapping a base fluid
    /// type to that hitbox's override effect.
    /// </summary>
    private readonly Dictionary<EHitboxItem, Dictionary<EEntityFluidEffectType, IEntityFluidEffect>> _hitboxBoundfluidEffects;
    private readonly Dictionary<EEntityBinaryEffectType, BinaryEffectInstance> _binaryEffects;
    /// <summary>
    /// Binary effect types removed since the last WriteOwnerUpdate. They are sent to the owner,
    /// then cleared there, and PurgeBinaryEffects also drops them from _binaryEffects.
    /// </summary>
    private readonly List<EEntityBinaryEffectType> _removedBinaryItems;

    /// <summary>
    /// Returned by GetThinksPerSecond.
    /// </summary>
    public float TickRate = 1f;

    /// <summary>
    /// Gates only the fluid effect ticking in Think; binary effect expiry on the server runs even
    /// while this is false.
    /// </summary>
    public bool _active;
    /// <summary>
    /// Read in NetworkStart to decide whether to register this component with
    /// LoadBalancerGuaranteed or deregister it.
    /// </summary>
    public bool TickSelf;

    public EntityStats() {
        _initialized = false;
        _fluidEffects = new Dictionary<EEntityFluidEffectType, IEntityFluidEffect>(new EEntityFluidEffectTypeComparer());
        _binaryEffects = new Dictionary<EEntityBinaryEffectType, BinaryEffectInstance>(new EEntityBinaryEffectTypeComparer());
        _removedBinaryItems = new List<EEntityBinaryEffectType>();
        _hitboxBoundfluidEffects = new Dictionary<EHitboxItem, Dictionary<EEntityFluidEffectType, IEntityFluidEffect>>(new EHitboxItemComparer());
        // Pre-creating an entry for every hitbox lets AddFluidEffectHitboxBound and
        // GetFluidEffectForHitbox index by hitbox without a missing-key check.
        foreach (EHitboxItem type in Enum.GetValues(typeof(EHitboxItem))) {
            _hitboxBoundfluidEffects[type] = new Dictionary<EEntityFluidEffectType, IEntityFluidEffect>(new EEntityFluidEffectTypeComparer());
        }
    }

    public event EventPublished OnEventPublished;

    public void Awake() {
        if (!Builder) {
            Debug.LogError("Attempted to build Builder but it was null");
        }

        // Runs the build path, because _initialized is still false at this point.
        ReInitialize(true);
    }

    protected override void NetworkStart() {
        // After Awake has built the effects, this call takes the reset path, so only effects with
        // ResetOnRespawn are reset.
        ReInitialize(false);
        if (TickSelf) {
            LoadBalancerGuaranteed.Instance.RegisterItem(this);
        } else {
            LoadBalancerGuaranteed.Instance.DeRegisterItem(this);
        }
    }

    public override void OnNetDestroy() {
        base.OnNetDestroy();
        LoadBalancerGuaranteed.Instance.DeRegisterItem(this);
    }

    public float SlowUpdate(float tickSizes) {
        Think(tickSizes);
        // Returns a fixed 10 whatever tickSizes is.
        return 10f;
    }

    public void ReInitialize(bool isInstantiating) {
        // Metabolism is stopped for the rebuild or reset and restarted at the end, so fluid
        // effects are not ticked in between.
        StopMetabolism();
        if (!_initialized) {
            Builder.Build(this);
            _initialized = true;

            // The tick list is captured once, after Build. Fluid effects added later are in
            // _fluidEffects but are not ticked by Think.
            _fluidEffectList = _fluidEffects.Select(x => x.Value).ToList();
        } else {
            if (Network.isServer) {
                foreach (var effect in _binaryEffects) {
                    // Calls Remove again until it returns true, before the owner is told to
                    // reinitialize.
                    while (!effect.Value.Remove()) { }
                }
                // RPCReInitializeClient returns at once on a server, so this call cannot recurse
                // back into the server.
                this.RPC("RPCReInitializeClient", networkView.owner);
            }

            _binaryEffects.Clear();
            // Clearing the queue means no stale removals are sent for effects that were wiped
            // here.
            _removedBinaryItems.Clear();

            foreach (var effect in _fluidEffects) {
                // isInstantiating forces a reset of every fluid effect, including those whose
                // ResetOnRespawn is false.
                if (effect.Value.ResetOnRespawn || isInstantiating) {
                    effect.Value.Reset();
                }
            }
        }
        StartMetabolism();
    }

    [uLink.RPC]
    public void RPCReInitializeClient(NetworkMessageInfo info) {
        if (Network.isServer) {
            return;
        }

        ReInitialize(false);
    }


    List<IEntityFluidEffect> _fluidEffectList = null;
    protected void Think(float deltaTime) {
        if (_active) {
            for (int i = 0; i < _fluidEffectList.Count; i++) {
                _fluidEffectList[i].Think(deltaTime);
            }

            // False on a server that owns the view and on any client; true only on a server whose
            // view is owned elsewhere.
            NeedsOwnerUpdate = !((Network.isServer && networkView.isOwner) || (Network.isClient));
            NeedsProxyUpdate = Network.isClient;
        }

        if (Network.isServer) {
            PurgeBinaryEffects(deltaTime);
        }
    }

    #region Updates

    public bool NeedsOwnerUpdate;
    public bool NeedsProxyUpdate;

    /// <summary>
    /// Layout: a count byte, then a key byte and effect data for each fluid effect; a count byte,
    /// then a key byte, definition data and a float expiry for each binary effect; a count byte,
    /// then a key byte for each removed type. Counts and keys are cast to byte, so a count above
    /// 255 wraps. The counting pass and the writing pass must select the same entries, or the
    /// reader loses alignment.
    /// </summary>
    public void WriteOwnerUpdate(BitStream stream, bool force = false) {
        var enumerator = _fluidEffects.GetEnumerator();
        var updateCount = 0;

        if (force) {
            updateCount = _fluidEffects.Count;
        } else {
            while (enumerator.MoveNext()) {
                if (enumerator.Current.Value.NeedsOwnerUpdate()) {
                    updateCount++;
                }
            }
        }

        // A fresh enumerator restarts from the beginning for the writing pass.
        enumerator = _fluidEffects.GetEnumerator();

        stream.WriteByte((byte) updateCount);

        while (enumerator.MoveNext()) {
            if (enumerator.Current.Value.NeedsOwnerUpdate() || force) {
                stream.WriteByte((byte) enumerator.Current.Key);
                enumerator.Current.Value.WriteToOwnerStream(stream);
            }
        }

        var binaryEnumerator = _binaryEffects.GetEnumerator();
        updateCount = 0;
        if (force) {
            updateCount = _binaryEffects.Count;
        } else {
            while (binaryEnumerator.MoveNext()) {
                if (binaryEnumerator.Current.Value.NeedsOwnerUpdate) {
                    updateCount++;
                }
            }
        }

        stream.WriteByte((byte) updateCount);
        binaryEnumerator = _binaryEffects.GetEnumerator();
        while (binaryEnumerator.MoveNext()) {
            if (binaryEnumerator.Current.Value.NeedsOwnerUpdate || force) {
                var instance = binaryEnumerator.Current.Value;
                stream.WriteByte((byte) binaryEnumerator.Current.Key);
                instance.EffectDefinition.WriteToOwnerStream(stream);
                stream.WriteSingle(instance.ExpireTime);
                // Cleared after writing, so each binary change is sent once; a forced write also
                // clears it.
                binaryEnumerator.Current.Value.NeedsOwnerUpdate = false;
            }
        }
        stream.WriteByte((byte) _removedBinaryItems.Count);
        for (int i = 0; i < _removedBinaryItems.Count; i++) {
            stream.WriteByte((byte) _removedBinaryItems[i]);
        }
        // Once written, removals are not sent again.
        _removedBinaryItems.Clear();
        NeedsOwnerUpdate = false;
    }

    /// <summary>
    /// Must read in exactly the order WriteOwnerUpdate writes.
    /// </summary>
    public void ReadOwnerUpdate(BitStream stream) {
        var length = stream.ReadByte();
        for (int count = 0; count < length; count++) {
            var type = (EEntityFluidEffectType) stream.ReadByte();
            IEntityFluidEffect feItem;
            if (_fluidEffects.TryGetValue(type, out feItem)) {
                feItem.ReadFromOwnerStream(stream);
            } else {
                // An unknown fluid type throws; the rest of the stream cannot be read because that
                // effect's data length is unknown.
                throw new Exception("Didnt find fluid effect: " + type);
            }
        }

        length = stream.ReadByte();
        for (int count = 0; count < length; count++) {
            var type = (EEntityBinaryEffectType) stream.ReadByte();
            BinaryEffectInstance item;
            if (_binaryEffects.TryGetValue(type, out item)) {
                item.EffectDefinition.ReadFromOwnerStream(stream);
                float expireTime = stream.ReadSingle();
                item.ExpireTime = expireTime;
            } else {
                // A binary effect the client lacks is rebuilt from the stream as a
                // StandardEntityBinaryEffect, without calling Apply, and is announced with a "+"
                // alert.
                var def = new StandardEntityBinaryEffect(string.Empty);
                def.ReadFromOwnerStream(stream);
                item = new BinaryEffectInstance(this, def);
                item.ExpireTime = stream.ReadSingle();
                _binaryEffects[type] = item;
                // For example, a type named X gives the key EntityStats/BinaryEffects/X, the same
                // form that PurgeBinaryEffects uses for "-" alerts.
                string translationKey = string.Format("EntityStats/BinaryEffects/{0}", type);
                Singleton<AlertManager>.Instance.GenericTextClient(string.Format("+{0}", LocalizationUtilities.TryTranslation(translationKey)));
            }
        }

        // Removed types trigger a "-" alert even if the client never had them; Remove on a missing
        // key does nothing.
        length = stream.ReadByte();
        for (int count = 0; count < length; count++) {
            var type = (EEntityBinaryEffectType) stream.ReadByte();
            string translationKey = string.Format("EntityStats/BinaryEffects/{0}", type);
            Singleton<AlertManager>.Instance.GenericTextClient(string.Format("-{0}", LocalizationUtilities.TryTranslation(translationKey)));
            _binaryEffects.Remove(type);
        }
    }
    /// <summary>
    /// Reads the same layout as ReadOwnerUpdate, but binary effects new to this entity are stored
    /// without a "+" alert. Removals still raise a "-" alert.
    /// </summary>
    public void ReadSaveDataServer(BitStream stream) {
        var length = stream.ReadByte();
        for (int count = 0; count < length; count++) {
            var type = (EEntityFluidEffectType) stream.ReadByte();
            IEntityFluidEffect feItem;
            if (_fluidEffects.TryGetValue(type, out feItem)) {
                feItem.ReadFromOwnerStream(stream);
            } else {
                throw new Exception("Didnt find fluid effect: " + type);
            }
        }

        length = stream.ReadByte();
        for (int count = 0; count < length; count++) {
            var type = (EEntityBinaryEffectType) stream.ReadByte();
            BinaryEffectInstance item;
            if (_binaryEffects.TryGetValue(type, out item)) {
                item.EffectDefinition.ReadFromOwnerStream(stream);
                float expireTime = stream.ReadSingle();
                item.ExpireTime = expireTime;
            } else {
                var def = new StandardEntityBinaryEffect(string.Empty);
                def.ReadFromOwnerStream(stream);
                item = new BinaryEffectInstance(this, def);
                item.ExpireTime = stream.ReadSingle();
                _binaryEffects[type] = item;
            }
        }

        length = stream.ReadByte();
        for (int count = 0; count < length; count++) {
            var type = (EEntityBinaryEffectType) stream.ReadByte();
            string translationKey = string.Format("EntityStats/BinaryEffects/{0}", type);
            Singleton<AlertManager>.Instance.GenericTextClient(string.Format("-{0}", LocalizationUtilities.TryTranslation(translationKey)));
            _binaryEffects.Remove(type);
        }
    }

    private void UpdateProxy() { }

    #endregion

    #region Effect handling

    /// <summary>
    /// Every binary effect sees each event first. Apply and remove events then act on this entity
    /// with EHitboxItem.None and are not forwarded; other events go to OnEventPublished.
    /// </summary>
    public void HandleEvent(EntityEventData newEvent, EntityEffectSourceData sourceData = null) {
        // A null sourceData is replaced with EntityEffectSourceData.None, so effects and
        // subscribers always receive an object.
        sourceData = sourceData ?? EntityEffectSourceData.None;

        var enumerator = _binaryEffects.GetEnumerator();
        while (enumerator.MoveNext()) {
            enumerator.Current.Value.EffectDefinition.HandleEvent(newEvent);
        }

        if (newEvent.EventType == EEntityEventType.ApplyEntityEffect) {
            var effect = newEvent.Data as IEntityEffect;
            if (effect != null) {
                effect.Apply(this, sourceData, EHitboxItem.None);
            }
        } else if (newEvent.EventType == EEntityEventType.RemoveEntityEffect) {
            var effect = newEvent.Data as IEntityEffect;
            if (effect != null) {
                effect.Remove(this, sourceData, EHitboxItem.None);
            }
        } else if (OnEventPublished != null) {
            // An exception from a subscriber is logged instead of propagating back into the fluid
            // effect that published the event.
            try {
                OnEventPublished(newEvent, sourceData);
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so changes made by callers alter this entity's
    /// state.
    /// </summary>
    public Dictionary<EEntityFluidEffectType, IEntityFluidEffect> GetFluidEffects() {
        return _fluidEffects;
    }
    public Dictionary<EEntityBinaryEffectType, BinaryEffectInstance> GetBinaryEffects() {
        return _binaryEffects;
    }

    public void AddFluidEffect(EEntityFluidEffectType type, IEntityFluidEffect effect) {
        // Routes the effect's events into HandleEvent. A second call for the same type replaces
        // the dictionary entry, but the earlier effect stays subscribed.
        effect.OnEventPublished += HandleEvent;
        effect.SetType(type);
        _fluidEffects[type] = effect;
    }

    public void AddFluidEffectHitboxBound(EEntityFluidEffectType type, IEntityFluidEffect effect, EHitboxItem hitBox, EEntityFluidEffectType baseType) {
        effect.OnEventPublished += HandleEvent;
        _fluidEffects[type] = effect;
        effect.SetType(type);
        if (effect.FriendlyName == null) {
            effect.FriendlyName = type.ToString();
        }
        // Stored under both its own type and (hitBox, baseType), so
        // GetFluidEffectForHitbox(baseType, hitBox) returns it.
        _hitboxBoundfluidEffects[hitBox][baseType] = effect;
    }

    public void AddBinaryEffect(EEntityBinaryEffectType type, IEntityBinaryEffect effect) {
        BinaryEffectInstance instance;
        if (_binaryEffects.TryGetValue(type, out instance)) {
            // An existing type is stacked instead of replaced, and Apply is not called again.
            instance.Stack(effect);
        } else {
            instance = new BinaryEffectInstance(this, effect);
            _binaryEffects[type] = instance;
            // A removal still queued for the owner must not take the new instance with it.
            _removedBinaryItems.Remove(type);
            instance.Apply();
        }
    }

    /// <summary>
    /// Only a positive ExpireTime counts down; 0 or less means the effect does not expire. Example:
    /// 1.5 with delta 1 gives 0.5, then the next tick gives -0.5, which triggers the alert and
    /// removal.
    /// </summary>
    private void PurgeBinaryEffects(float delta) {
        var enumerator = _binaryEffects.GetEnumerator();
        while (enumerator.MoveNext()) {
            var kvp = enumerator.Current;
            var validate = kvp.Value;
            if (validate.ExpireTime > 0) {
                validate.ExpireTime -= delta;

                if (validate.ExpireTime <= 0) {
                    string translationKey = string.Format("EntityStats/BinaryEffects/{0}", kvp.Key);
                    Singleton<AlertManager>.Instance.GenericTextClient(string.Format("-{0}", LocalizationUtilities.TryTranslation(translationKey)));
                    // Setting -1 stops further countdown and repeated alerts, even if
                    // TryRemoveBinaryEffect fails.
                    validate.ExpireTime = -1;
                    TryRemoveBinaryEffect(kvp.Key);
                }
            }
        }
        // Dictionary removal waits until the enumeration is finished, since removing during it
        // would invalidate the enumerator. The queue is cleared only by WriteOwnerUpdate, so
        // entries removed earlier are removed again as a no-op.
        for (int i = 0; i < _removedBinaryItems.Count; i++) {
            var type = _removedBinaryItems[i];
            _binaryEffects.Remove(type);
        }
    }

    public void RemoveBinaryEffect(EEntityBinaryEffectType effectType) {
        // The entry is dropped at once only when the instance's Remove succeeds, and the type is
        // queued for the owner.
        if (TryRemoveBinaryEffect(effectType)) {
            _binaryEffects.Remove(effectType);
        }
    }

    private bool TryRemoveBinaryEffect(EEntityBinaryEffectType effectType) {
        BinaryEffectInstance instance;
        if (_binaryEffects.TryGetValue(effectType, out instance)) {
            // A failed Remove leaves both the dictionary and the queue unchanged.
            if (instance.Remove()) {
                _removedBinaryItems.Add(effectType);
                return true;
            }
        }
        return false;
    }

    public IEntityFluidEffect GetFluidEffect(EEntityFluidEffectType effectType) {
        IEntityFluidEffect res;
        _fluidEffects.TryGetValue(effectType, out res);
        return res;
    }

    /// <summary>
    /// Prefers the hitbox's override for the base type and falls back to the general effect.
    /// Returns null when neither exists.
    /// </summary>
    public IEntityFluidEffect GetFluidEffectForHitbox(EEntityFluidEffectType effectType, EHitboxItem hitbox) {
        IEntityFluidEffect res;
        if (_hitboxBoundfluidEffects[hitbox].TryGetValue(effectType, out res)) {
            return res;
        }
        _fluidEffects.TryGetValue(effectType, out res);
        return res;
    }

    public BinaryEffectInstance GetBinaryEffect(EEntityBinaryEffectType binaryEffectType) {
        BinaryEffectInstance res;
        _binaryEffects.TryGetValue(binaryEffectType, out res);
        return res;
    }

    #endregion

    #region ISlowUpdatable

    public void StopMetabolism() {
        _active = false;
    }

    public void StartMetabolism() {
        _active = true;
    }

    public float GetThinksPerSecond() {
        return TickRate;
    }

    public HurtMonoBehavior GetBehavior() {
        return this;
    }
    #endregion

}
