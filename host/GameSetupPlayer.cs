using Assets.Scripts.Core;
using uLink;
using UnityEngine;

/// <summary>
/// The scene's Player objects and network prefabs.
/// </summary>
public static partial class GameSetup
{
    private static void BuildPlayer()
    {
        Prefabs.Add(PlayerPrefab());
        new GameObject("PlayerSpawnPoint").AddComponent<PlayerSpawnPoint>().transform.position = new Vector3(10f, 0f, 10f);

        Manager<SkinnedMeshCombiner>();
        Manager<FirstPersonManager>(0, x => new GameObject("Arms").AddComponent<Animator>().transform.SetParent(x.transform, false));
        Manager<AudioClipManager>(0, x =>
        {
            x.SoundGroups = System.Array.ConvertAll((ESoundGroupType[])System.Enum.GetValues(typeof(ESoundGroupType)),
                type => new SoundGroupConfig { SoundType = type, Sounds = new[] { Clip(type.ToString()) } });
            // Each material's impact and mined sound, and the steps on each ground.
            x.MaterialSounds = System.Array.ConvertAll((EMaterialType[])System.Enum.GetValues(typeof(EMaterialType)),
                type => new MaterialSoundConfig { Material = type, ImpactSounds = new[] { Clip(type + "Impact") }, ImpactSoundMined = new[] { Clip(type + "Mined") } });
            x.GrassFootsteps = new[] { Clip("GrassStep") };
            x.RockFootsteps = new[] { Clip("RockStep") };
            x.SnowFootsteps = new[] { Clip("SnowStep") };
            x.WoodFootsteps = new[] { Clip("WoodStep") };
            x.DirtFootsteps = new[] { Clip("DirtStep") };
        });
        Manager<Non3DSoundManager>(0, x => x.BackgroundAmbientSource = x.gameObject.AddComponent<AudioSource>());

        // The plain pools: the player's ragdoll (dressed like the body) and the one-shot sources.
        GameObjectPool pool = Singleton<GameObjectPool>.Instance;
        int types = System.Enum.GetValues(typeof(EPooledObjectType)).Length;
        if (pool.Prefabs.Length < types)
        {
            System.Array.Resize(ref pool.Prefabs, types);
        }
        var ragdoll = new GameObject("PlayerRagdoll");
        ragdoll.SetActive(false);
        GameObject bone = Child(ragdoll, "Body");
        // The one body weighs what a player does (a passenger adds 80 to a vehicle).
        bone.AddComponent<Rigidbody>().mass = 80f;
        Beard(bone.transform);
        Backpack(bone.transform);
        ragdoll.AddComponent<CharacterMeshManager>();
        var oneShot = new GameObject("PooledAudioSource");
        oneShot.SetActive(false);
        oneShot.AddComponent<AudioSource>();
        oneShot.AddComponent<PooledAudioSource>();
        // As assets the templates never run, and their copies wake at once as Unity's do.
        foreach (GameObject template in new[] { ragdoll, oneShot })
        {
            Resources.Register("Pooled/" + template.name, template);
            pool.Prefabs[(int)System.Enum.Parse(typeof(EPooledObjectType), template.name)] = template;
        }
    }

    /// <summary>
    /// The player: the server's entity, with the owner's and the proxies' variants.
    /// </summary>
    private static NetworkView PlayerPrefab()
    {
        // The server simulates every player on the cheap casts; it plays no footsteps, so needs no
        // ground material.
        GameObject server = Prefab("Player");
        PlayerBody<CharacterControllerFast>(server);
        Hitboxes(server);
        server.AddComponent<NetworkEntityManagerPlayerServer>();
        server.AddComponent<NetMovementServerPlayerOwned>();
        server.GetComponent<NetworkView>().observed = server.AddComponent<PlayerServerRPCRouter>();
        server.AddComponent<NetworkCullCellTrackerPlayerOwned>();
        PlayerInventory loot = server.AddComponent<PlayerInventory>();
        loot.StartingLoot = new[] { EItemCode.ConstructionHammer };
        loot.StartingItemLootConfig = ELootConfig.ConsumableLootCrate;
        server.AddComponent<WorkbenchLocal>();
        server.AddComponent<EquippedHandlerServer>().EquiptmentSlots = GearSlots;
        server.AddComponent<HitboxHistoryManager>();
        server.AddComponent<PlayerStatManager>();
        server.AddComponent<PlayerAudioManagerServer>();
        Emotes<EmoteManagerServer>(server);
        server.AddComponent<WorldItemInteractServer>();
        server.AddComponent<MemoryObject>();
        server.AddComponent<BiomeObject>();

        // The owner moves its one player on the character controller, which also names the ground
        // for its footsteps.
        GameObject owner = Prefab("PlayerOwner");
        PlayerBody<CharacterControllerSlow>(owner);
        // A jump's 5 m/s, less a tick of gravity (4.51), leaves the ground instead of snapping back.
        owner.GetComponent<CharacterControllerSlow>().MinLeavingVelocity = 4f;
        owner.AddComponent<NetMovementClientOwner>().OffsetTransform = owner.transform.Find("Body");
        owner.AddComponent<PlayerInventory>();
        owner.AddComponent<WorkbenchLocal>();
        owner.AddComponent<EquippedHandlerOwner>().EquiptmentSlots = GearSlots;
        owner.AddComponent<CharacterAnimationInputs>();
        owner.AddComponent<PlayerStatManager>();
        PlayerAudio(owner);
        Emotes<EmoteManagerOwner>(owner);
        owner.AddComponent<WorldItemInteractClient>();
        owner.AddComponent<FPSInputController>();
        owner.AddComponent<PlayerHudManager>();
        owner.AddComponent<RagdollManager>().TargetRoot = owner.transform.Find("Body");
        // The sky follows the biome at the focused player.
        owner.AddComponent<BiomeObject>();
        BiomeParticles(owner);

        // A proxy is placed by the server's updates and only asks its controller for the ground
        // under its footsteps.
        GameObject proxy = Prefab("PlayerProxy");
        PlayerBody<CharacterControllerSuperFast>(proxy);
        Hitboxes(proxy);
        proxy.AddComponent<NetworkEntityManagerPlayerProxy>();
        proxy.AddComponent<NetMovementProxy>();
        proxy.AddComponent<EquippedHandlerProxy>().EquiptmentSlots = GearSlots;
        proxy.AddComponent<CharacterAnimationInputs>();
        PlayerAudio(proxy);
        Emotes<EmoteManagerProxy>(proxy);
        proxy.AddComponent<DisplayProxyName>();
        proxy.AddComponent<RagdollManager>().TargetRoot = proxy.transform.Find("Body");
        proxy.AddComponent<SimpleProxyLod>();
        proxy.AddComponent<SimpleClientLod>();
        proxy.GetComponent<NetworkView>().observed = proxy.AddComponent<PlayerProxyRPCRouter>();

        NetworkInstantiateConfig config = server.AddComponent<NetworkInstantiateConfig>();
        config.OwnerObject = owner;
        config.ProxyObject = proxy;
        return server.GetComponent<NetworkView>();
    }

    private static readonly int[] GearSlots = { 8, 9, 10, 11, 12, 13, 14 };

    private static void PlayerAudio(GameObject player)
    {
        PlayerAudioManager audio = player.AddComponent<PlayerAudioManager>();
        // On a child of their own, so the voice (VoiceChatWorker) gets its own source on the player.
        GameObject sounds = Child(player, "Sounds");
        audio.FootstepSource = sounds.AddComponent<AudioSource>();
        audio.GunshotSource = sounds.AddComponent<AudioSource>();
        audio.ImpactSource = sounds.AddComponent<AudioSource>();
        // The body's animation events (footsteps, gun handling) reach the audio manager.
        player.transform.Find("Body").gameObject.AddComponent<PlayerAnimationEventSoundManager>();
    }

    /// <summary>
    /// What every variant has: stats, the motor with its controller, the camera points and the
    /// dressed body.
    /// </summary>
    private static void PlayerBody<TController>(GameObject player) where TController : Component
    {
        GameObject pivot = Child(player, "CamPivot");
        pivot.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        pivot.AddComponent<CamPivot>();
        GameObject third = Child(pivot, "CamPosition");
        third.transform.localPosition = new Vector3(0.5f, 0.3f, -3f);
        third.AddComponent<CamPosition>();

        // The body on the characters' layer (17), its one collider the character controller below:
        // the motor's and the interaction's casts leave it out. Shots and blades meet its flesh,
        // which no tool mines.
        player.layer = 17;
        player.AddComponent<MaterialConfig>().Material = EMaterialType.Flesh;

        GameObject body = Child(player, "Body");
        body.AddComponent<Animator>();
        PinIK(body);
        SkinnedMeshRenderer skin = body.AddComponent<SkinnedMeshRenderer>();
        Beard(body.transform);
        Backpack(body.transform);

        player.AddComponent<PlayerStatsBuilder>();
        EntityStats stats = player.AddComponent<EntityStats>();
        stats.Builder = player.GetComponent<PlayerStatsBuilder>();
        // The player's stats (time alive, respawn cool-down, zones' drains) tick on their own.
        stats.TickSelf = true;
        player.AddComponent<CharacterController>().center = Vector3.up;
        player.AddComponent<TController>();
        CharacterMotorSimple motor = player.AddComponent<CharacterMotorSimple>();
        motor.PlayerCamera = pivot.transform;
        // A jump rises about 1.5 m. A landing hurts by how far its clip passes the threshold, which
        // a drop of about 4 m reaches (not a wall's or a vehicle exit's 2 m); 10 m breaks a leg.
        motor.JumpImpulseVector = new Vector3(0f, 5f, 0f);
        motor.FallDamageMinClip = 600f;
        motor.FallDamageReduction = 600f;
        motor.FallDamageMultiplier = 0.15f;
        player.AddComponent<CharacterMeshManager>();
        SkinChanger skins = player.AddComponent<SkinChanger>();
        skins.SkinMeshPieces = new[] { skin };
        skins.SkinMaterials = System.Array.ConvertAll(new[] { "Skin0", "Skin1", "Skin2" }, x => new Material(Shader.Find("Standard")) { name = x });
        skins.BeardCodes = new[] { ECharacterMeshBodyPartItem.Beard, ECharacterMeshBodyPartItem.Moustache };
    }

    /// <summary>
    /// The left hand pinned to the held prop by IK; on a server it also closes each tick's hitbox
    /// history once the pose is final.
    /// </summary>
    private static void PinIK(GameObject body)
    {
        body.AddComponent<RootMotion.FinalIK.LimbIK>();
        SetPinIKTargets pin = body.AddComponent<SetPinIKTargets>();
        pin.Wrist = Child(body, "WristL").transform;
        pin.PinTransform = Child(pin.Wrist.gameObject, "Pin").transform;
        pin.PropTarget = Child(body, "PropL").transform;
        pin.BendGoalTransform = Child(body, "ElbowGoalL").transform;
    }

    /// <summary>
    /// The one optional body part: a beard, parked until the owner picks it.
    /// </summary>
    private static void Beard(Transform body)
    {
        GameObject beard = Child(body.gameObject, "Beard");
        beard.AddComponent<SkinnedMeshRenderer>();
        RegisterBodyPartMesh part = beard.AddComponent<RegisterBodyPartMesh>();
        part.BodyPart = ECharacterMeshBodyPart.Beard;
        part.ItemCode = ECharacterMeshBodyPartItem.Beard;
        part.MaterialVariants = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
    }

    /// <summary>
    /// The one attachment: the backpack, hidden until one is worn.
    /// </summary>
    private static void Backpack(Transform body)
    {
        GameObject backpack = Child(body.gameObject, "Backpack");
        backpack.AddComponent<SkinnedMeshRenderer>();
        backpack.AddComponent<RegisterCharacterMesh>().AttachmentCode = ECharacterMeshAttachment.Backpack;
    }

    /// <summary>
    /// The hitboxes on their own layer (14), on the copies whose code reads them: the server's and
    /// the proxies' (the owner's own would only stand in its builder's and shooter's way).
    /// </summary>
    private static void Hitboxes(GameObject player)
    {
        Hitbox(player.transform, "Head", EHitboxItem.Head).transform.localPosition = new Vector3(0f, 1.7f, 0f);
        Hitbox(player.transform, "Chest", EHitboxItem.Chest).transform.localPosition = new Vector3(0f, 1.2f, 0f);
    }

    /// <summary>
    /// The emote player, which starts and ends emotes on the body's animator.
    /// </summary>
    private static void Emotes<T>(GameObject player) where T : EmoteManagerCommon
    {
        player.AddComponent<T>().Animators = new[] { player.transform.Find("Body").GetComponent<Animator>() };
    }

    private static HitboxIdentifier Hitbox(Transform player, string name, EHitboxItem item)
    {
        GameObject box = Child(player.gameObject, name);
        box.layer = 14;
        box.AddComponent<SphereCollider>().radius = item == EHitboxItem.Head ? 0.15f : 0.3f;
        box.AddComponent<EntityStatsTriggerProxy>();
        HitboxIdentifier hitbox = box.AddComponent<HitboxIdentifier>();
        hitbox.Item = item;
        return hitbox;
    }
}

/// <summary>
/// The player's stats: health with its damage routes, movement pace, storage, and the
/// death-related values that PlayerStatManager reads.
/// </summary>
public class PlayerStatsBuilder : EntityStatsBuilder
{
    public float MaxHealth = 100f;
    public float RunPace = 10f;
    public float BaseStorage = 25f;
    public float BaseRespawnTime = 5f;

    public override void Build(EntityStats entity)
    {
        entity.AddFluidEffect(EEntityFluidEffectType.Health, new StandardEntityFluidEffect(MaxHealth, 0f).MaxValue(MaxHealth).MinValue(0f).AddEventTrigger(
            new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die, null).SetHighPriority().SetupMaxValue(0f))
            .AddEventTrigger(Ambient(EAmbientEffect.Health, 0f, 25f, 0.25f, 1f)));
        entity.AddFluidEffect(EEntityFluidEffectType.Damage, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true).RaiseEventOnImpact(EEntityEventType.Damaged));
        entity.AddFluidEffect(EEntityFluidEffectType.RadialDamageProxy, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
        entity.AddFluidEffect(EEntityFluidEffectType.DamageProxyBody, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
        // A weapon's head hit counts double.
        EntityFluidEffectProxy head = new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true);
        head.AddImpactMultiplier(entity, 1f);
        entity.AddFluidEffectHitboxBound(EEntityFluidEffectType.DamageProxyHead, head, EHitboxItem.Head, EEntityFluidEffectType.Damage);
        // A weapon also hits with PlayerToCreatureDamage, which its impact multiplier cancels; the fall
        // out of the world applies it pure (no multipliers), so that reaches Health.
        EntityFluidEffectProxy creatureHit = new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true);
        creatureHit.AddImpactMultiplier(entity, -1f);
        entity.AddFluidEffect(EEntityFluidEffectType.PlayerToCreatureDamage, creatureHit);
        entity.AddFluidEffect(EEntityFluidEffectType.CreatureToPlayerDamage, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
        entity.AddFluidEffect(EEntityFluidEffectType.FallDamageProxy, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
        entity.AddFluidEffect(EEntityFluidEffectType.BodyTemperature, new StandardEntityFluidEffect(0f, 0f).MaxValue(100f).MinValue(-100f));
        // The toxin taken in per second while in a poison zone.
        entity.AddFluidEffect(EEntityFluidEffectType.Toxin, new StandardEntityFluidEffect(0f, 0f).VelocityStat().MinVelocity(0f)
            .AddEventTrigger(Ambient(EAmbientEffect.Poison, 0.01f, float.MaxValue, 1f)));
        // The heat around the player (a fire, a sandstorm's heart) shows on the screen.
        entity.AddFluidEffect(EEntityFluidEffectType.ExternalTemperature, new StandardEntityFluidEffect(0f, 0f).VelocityStat().MaxVelocity(100f).MinVelocity(-100f)
            .AddEventTrigger(Ambient(EAmbientEffect.Heat, 10f, float.MaxValue, 1f)));
        entity.AddFluidEffect(EEntityFluidEffectType.Speed, new StandardEntityFluidEffect(0f, 0f).MinValue(0f));
        entity.AddFluidEffect(EEntityFluidEffectType.Pace, new StandardEntityFluidEffect(0f, RunPace).VelocityStat().MinVelocity(0f).MaxVelocity(20f));
        entity.AddFluidEffect(EEntityFluidEffectType.StorageCapacity, new StandardEntityFluidEffect(BaseStorage, 0f).MinValue(BaseStorage));
        entity.AddFluidEffect(EEntityFluidEffectType.TimeAlive, new StandardEntityFluidEffect(0f, 1f));
        entity.AddFluidEffect(EEntityFluidEffectType.Infamy, new StandardEntityFluidEffect(0f, 0f).MinValue(0f).SetResetOnSpawn(false));
        // A stake respawn adds to the time; it cools back down at the server's configured speed.
        float cooldown = Singleton<GameManager>.HasInstance() ? Singleton<GameManager>.Instance.ServerConfig.RespawnTimeCooldownSpeed : 1f;
        entity.AddFluidEffect(EEntityFluidEffectType.RespawnTime, new StandardEntityFluidEffect(BaseRespawnTime, -cooldown).MinValue(BaseRespawnTime).SetResetOnSpawn(false));
        // The weather's inputs while a zone covers the player: rain's dampness, a storm's wind.
        entity.AddFluidEffect(EEntityFluidEffectType.Dampness, new StandardEntityFluidEffect(0f, 0f).VelocityStat());
        entity.AddFluidEffect(EEntityFluidEffectType.Wind, new StandardEntityFluidEffect(0f, 0f).VelocityStat());
    }

    /// <summary>
    /// On the owner's client: sets a screen effect to level while the stat is within [min, max], and
    /// to endLevel once it leaves.
    /// </summary>
    private static EventTriggerGroup Ambient(EAmbientEffect effect, float min, float max, float level, float endLevel = 0f)
    {
        return new EventTriggerGroup().SetRunClientSide().Add(new FluidEventTriggerDefinition()
            .SetupStartEvent(EEntityEventType.SetAmbientEffectLevel, new SetAmbientEffectLevelData(effect, level))
            .SetupEndEvent(EEntityEventType.SetAmbientEffectLevel, new SetAmbientEffectLevelData(effect, endLevel))
            .SetupMinValue(min).SetupMaxValue(max));
    }
}
