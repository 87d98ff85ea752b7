/*
 * Connects a player's EntityStats to death, respawn, audio, alerts and movement pace. Awake caches
 * sibling components. Start subscribes to stat events and starts a coroutine that calls SlowUpdate
 * every half second. On Die, the server drops loot by the configured mode and moves infamy from
 * victim to killer. It then queues a die network event, posts a death notice and schedules Respawn
 * after the RespawnTime value; the client shows its respawn timer instead. Other events are passed
 * to the server or client audio, alert and ambient managers. SlowUpdate feeds horizontal speed
 * into the Speed effect and pushes pace changes to the owning client. On the server it also
 * damages players below y -2000 and keeps inventory capacity in step with the StorageCapacity
 * effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;

public class PlayerStatManager : RefTrackedBehavior<PlayerStatManager>
{
    public bool Dead;
    private float _lastRunSpeed;
    public CharacterMotorSimple Motor;
    public NetworkEntityManagerBase EntityManager;
    private EntityStats _stats;
    private PlayerInventory _storage;
    private Vector3? _savedSpawn;
    private Quaternion _savedSpawnRotation;
    private WaitForSeconds _yieldObject;
    private PlayerAudioManager _audioManager;
    public Transform Transform;
    public ITrackedObject TrackedObject;
    /// <summary>
    /// Compared against EntityManager.EntityTime; while it is ahead, SlowUpdate does nothing.
    /// </summary>
    private int _statTriggerResumeTime;
    public WorldItemInteractServer InteractServer;
    private PlayerAudioManagerServer _audioManagerServer;
    public PlayerIdentity AttachedIdentity;

    public bool IsLoadTester;
    public bool IsOwner;

    public void Awake()
    {
        Motor = GetComponent<CharacterMotorSimple>();
        _stats = GetComponent<EntityStats>();
        EntityManager = GetComponent<NetworkEntityManagerBase>();
        _storage = GetComponent<PlayerInventory>();
        _audioManager = GetComponent<PlayerAudioManager>();
        _audioManagerServer = GetComponent<PlayerAudioManagerServer>();
        InteractServer = GetComponent<WorldItemInteractServer>();
        TrackedObject = gameObject.GetComponentByInterface<ITrackedObject>();
        Transform = transform;
        IsLoadTester = GetComponent<NetworkEntityManagerPlayerServerLoadTester>() != null;
    }

    public override void OnNetInstantiate()
    {
        // Ownership is cached before the base call runs.
        IsOwner = networkView.isMine;
        base.OnNetInstantiate();
    }

    public void Start()
    {
        // Without EntityStats, neither the event subscription nor the slow-update coroutine
        // starts. The yield object is created before the coroutine first yields it.
        if (_stats != null)
        {
            _stats.OnEventPublished += StatsOnEventPublished;
            _yieldObject = new WaitForSeconds(0.5f);
            StartCoroutine(SlowUpdateCR());
        }
    }

    /// <summary>
    /// Called by name through Invoke from the death handler, so renaming it breaks respawning.
    /// </summary>
    public void Respawn()
    {
        if (!Network.isServer)
        {
            return;
        }

        //Re-initialize our gauges, but not our effects.
        _stats.ReInitialize(false);
        Vector3? randomSpawnPoint = null;
        // A view the server does not own belongs to a connected player, who may respawn at a stake
        // point from their identity.
        if (!networkView.isMine)
        {
            randomSpawnPoint = AttachedIdentity.GetRandomStakePointWithOffset();
        }

        if (!randomSpawnPoint.HasValue)
        {
            randomSpawnPoint = Singleton<GameManager>.Instance.GetRandomSpawnPoint();
        }
        else
        {
            // Each stake-point respawn adds the configured increment to the RespawnTime effect, so
            // repeated stake respawns make the next death's delay longer.
            this._stats.GetFluidEffect(EEntityFluidEffectType.RespawnTime).AddValue(Singleton<GameManager>.Instance.ServerConfig.RespawnTimeCooldownIncrement, EntityEffectSourceData.None);
        }

        // The event is scheduled NetEventFutureTickOffset ticks ahead of the current entity time.
        // An admin-saved spawn overrides the chosen point and supplies its rotation; otherwise the
        // rotation is identity.
        EntityManager.AddEvent(new NetworkEventRespawn
        {
            ExecuteLate = true,
            ExecutionTime = EntityManager.EntityTime + Singleton<GameManager>.Instance.NetEventFutureTickOffset,
            TargetPosition = _savedSpawn ?? randomSpawnPoint.Value,
            TargetDirection = _savedSpawn.HasValue ? _savedSpawnRotation : Quaternion.identity
        }, true);
        // Pushes the pace value again after respawn.
        TriggerPaceChange();
    }
    

    [uLink.RPC]
    public void SaveSpawnpoint(uLink.NetworkMessageInfo info)
    {
        // Only an admin sender may save a spawn; the saved point is this player's current position
        // and rotation.
        if (!Singleton<GameManager>.Instance.GetIdentity(info.sender).IsAdmin)
        {
            return;
        }

        _savedSpawn = transform.position;
        _savedSpawnRotation = transform.rotation;
    }

    public void SuspendStatTriggers( int tillTime )
    {
        // Suspends every SlowUpdate step, including the speed, pace, fall-out and capacity work,
        // until the entity time reaches tillTime.
        _statTriggerResumeTime = tillTime;
    }
    private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        // Dead stops a second Die event from running the death sequence twice.
        if (!Dead && eventData.EventType == EEntityEventType.Die)
        {
            if (Network.isServer)
            {
                Dead = true;
                var mode = Singleton<GameManager>.Instance.ServerConfig.PlayerLootMode;
                switch (mode)
                {
                    case EServerPlayerLootMode.Everything:
                        _storage.DropAll();
                        break;
                    case EServerPlayerLootMode.BackpackOnly:
                        // Drops using the fixed slot arguments below rather than the whole
                        // inventory.
                        _storage.DropSlots(15,-1);
                        break;
                    case EServerPlayerLootMode.BackpackOnlyWithInfamy:
                        var infamyStat = _stats.GetFluidEffect(EEntityFluidEffectType.Infamy);
                        var dropChance = infamyStat.GetValue();
                        // Any positive infamy passes 1, otherwise 0. For example, infamy 0.3
                        // passes 1, while 0 or a negative value passes 0.
                        _storage.DropSlotsWithRandomDrops(15, -1, dropChance > 0 ? 1 : 0);
                        if (sourceData.EntitySource != null)
                        {
                            var enemyStats = sourceData.EntitySource.GetComponentInParent<EntityStats>();
                            var enemyPlayerManager = sourceData.EntitySource.GetComponentInParent<PlayerStatManager>();
                            // The killer is credited only when its parents carry both EntityStats
                            // and a PlayerStatManager, so non-player sources never gain infamy.
                            if (enemyStats && enemyPlayerManager)
                            {
                                var enemyInfamyStat = enemyStats.GetFluidEffect(EEntityFluidEffectType.Infamy);

                                // Example: a victim with infamy 3 drops to 2.2 and the killer
                                // gains 1. A victim with infamy 6 causes no transfer.
                                if (enemyInfamyStat != null && infamyStat != null && infamyStat.GetValue() <= 5f)
                                {
                                    enemyInfamyStat.AddValue(1, EntityEffectSourceData.None);
                                    infamyStat.AddValue(-0.8f, EntityEffectSourceData.None);
                                }
                            }
                        }                        
                        break;
                }

                // Impact velocity and hitbox come from the death source; the presets supply zero
                // velocity and Hitbox None.
                EntityManager.AddEvent(new NetworkEventDie() {ExecuteLate = true, ExecutionTime = -1, ImpactVector = sourceData.Velocity, Hitbox = sourceData.Hitbox }, true);

                var identity = Singleton<GameManager>.Instance.GetIdentity(networkView.owner);
                if (identity != null)
                {
                    Singleton<ChatManager>.Instance.AppendDeathNotice(identity.Name, sourceData);
                }

                // The delay is read at the moment of death, so it includes any increments from
                // earlier stake respawns.
                float time = _stats.GetFluidEffect(EEntityFluidEffectType.RespawnTime).GetValue();
                
                Invoke("Respawn", time);
                // Load-test players skip the analytics event.
                if (!IsLoadTester)
                {
                    var timeAlive = GetComponent<EntityStats>().GetFluidEffect(EEntityFluidEffectType.TimeAlive).GetValue();
                    Singleton<UnityAnalyticsIntegration>.Instance.CustomEvent(
                        "Player Died",
                        new Dictionary<string, object>()
                        {
                            {
                                "Death Source", UnityAnalyticsIntegration.ParseDeathSourceString(sourceData.SourceDescriptionKey)
                            },
                            {
                                "Time Alive", timeAlive
                            }
                        });
                }
               
            }
            else if (Network.isClient)
            {
                // The client branch shows the respawn timer but does not set Dead.
                Singleton<RespawnTimer>.Instance.SetData(_stats);
                Singleton<RespawnTimer>.Instance.Show();
            }
        }

        if (eventData.EventType == EEntityEventType.AlertMessage)
        {
            // If Data is not a string, text becomes null.
            var text = eventData.Data as string;
            if (Network.isServer)
            {
                Singleton<AlertManager>.Instance.GenericTextNotificationServer(text, networkView.owner);
            }
            else
            {
                Singleton<AlertManager>.Instance.GenericTextClient(text);
            }
        }


        // Only views not owned by the server (real remote players) get damage FX and a TakeDamage
        // message to their owner. A player already Dead plays the Dead effect instead.
        if (Network.isServer && eventData.EventType == EEntityEventType.Damaged && !networkView.isOwner)
        {
            _audioManagerServer.FXEventServer(Dead ? EPlayerEffectEvent.Dead : EPlayerEffectEvent.Damaged);
            EffectManagerServer.TakeDamageServer(sourceData.Velocity, sourceData.Value, networkView.owner);
        }    

        // PlayerAudioManagerServer will get the event trigger him self. Here we just need to pass the event to clients
        if (Network.isServer && eventData.EventType == EEntityEventType.EffectEvent && !networkView.isOwner)
        {
            // Data must hold a boxed EPlayerEffectEvent, or this cast throws. The same applies to
            // ESoundGroupType for SoundEvent and SetAmbientEffectLevelData below.
            _audioManagerServer.FXEventServer((EPlayerEffectEvent)eventData.Data);
        }

        if (!Network.isServer && eventData.EventType == EEntityEventType.EffectEvent)
        {
            _audioManager.FXEventClient((EPlayerEffectEvent)eventData.Data);
        }

        if (Network.isServer && eventData.EventType == EEntityEventType.SoundEvent && !networkView.isOwner)
        {
            _audioManagerServer.PlaySoundServerFootstepSource((ESoundGroupType)eventData.Data);
        }

        if (!Network.isServer && eventData.EventType == EEntityEventType.SoundEvent)
        {
            _audioManager.PlaySoundClientFootstepSource((ESoundGroupType) eventData.Data);
        }

        if (!Network.isServer && eventData.EventType == EEntityEventType.SetAmbientEffectLevel)
        {
            var effectData = (SetAmbientEffectLevelData) eventData.Data;
            Singleton<AmbientEffectManager>.Instance.SetAmbientEffectLevel(effectData.Effect, effectData.Level);
        }
    }

    public IEnumerator SlowUpdateCR()
    {
        while (true)
        {
            // The 0.5 delta matches the half-second WaitForSeconds, which is created once in Start
            // and reused each loop.
            SlowUpdate(0.5f);
            yield return _yieldObject;
        }
    }

    public void SlowUpdate(float delta)
    {
        //While we are an admin, move the stat trigger forward in time so we don't get any bad triggers.
        if( _statTriggerResumeTime > EntityManager.EntityTime )
        {
            return;
        }

        // Bandwidth figures are dumped only on the owning client in debug mode, in kilobytes per
        // second.
        if (Network.isClient && networkView.isOwner && InstantDebug.IsDebug)
        {
            var stats = Network.GetStatistics(NetworkPlayer.server);
            if (stats != null)
            {
                DebugHelper.Dump((stats.bytesReceivedPerSecond / 1024d).ToString("0.00") + " - IN", 89, DebugLoggingLevel.High);
                DebugHelper.Dump((stats.bytesSentPerSecond / 1024d).ToString("0.00") + " - OUT", 99, DebugLoggingLevel.High);
            }
        }
        var velocity = Motor.GetVelocity();
        // Vertical motion is removed: velocity (3, -10, 4) gives a flat speed of 5.
        velocity.y = 0;
        var flatSpeed = velocity.magnitude;

        var speedEffect = _stats.GetFluidEffect(EEntityFluidEffectType.Speed);
        if (speedEffect != null)
        {
            speedEffect.SetValue(flatSpeed);
        }
        TriggerPaceChange();
        if (Network.isServer && !Dead)
        {
            if (Transform.position.y < -2000)
            {
                // Re-fetches EntityStats, then applies a -1000 pure add to PlayerToCreatureDamage
                // for any living player below y -2000.
                _stats = GetComponent<EntityStats>();
                new EntityEffectFluid(EEntityFluidEffectType.PlayerToCreatureDamage, EEntityEffectFluidModifierType.AddValuePure,
                                      -1000,0,false,true,true,float.MinValue,float.MaxValue).Apply(_stats, EHitboxItem.None, 1f);
            }

            speedEffect = _stats.GetFluidEffect(EEntityFluidEffectType.StorageCapacity);
            // The effect value is truncated: 24.9 becomes a capacity of 24. ChangeCapacity is
            // called only when that differs from the current capacity.
            int capacity = (int)speedEffect.GetValue();
            if (capacity != _storage.Capacity)
            {
                _storage.ChangeCapacity(capacity);
            }
        }
    }

    public void TriggerPaceChange( bool force = false)
    {
        var speedEffect = this._stats.GetFluidEffect(EEntityFluidEffectType.Pace);
        if (speedEffect == null)
        {
            return;
        }

        var speed = speedEffect.GetVelocity();

        //Any pending velocity updates that might come from clients will conflict with our server state, so lets inform them.
        if (!networkView.isOwner && Network.isServer )
        {
            // Sends only when pace has moved more than 0.001 since the last sent value, or when
            // forced. On clients and on server-owned views nothing is sent.
            if (Math.Abs( _lastRunSpeed - speed) > 0.001f || force )
            {
                EntityManager.AddEvent(new NetworkEventChangePace()
                {
                    NewPace = this._stats.GetFluidEffect(EEntityFluidEffectType.Pace).GetVelocity(),
                    ExecutionTime = EntityManager.EntityTime + Singleton<GameManager>.Instance.NetEventFutureTickOffset
            }, true);
                // Updated only after a send, so small drifts accumulate until they pass the
                // threshold.
                _lastRunSpeed = speed;
            }
        }
    }
}
