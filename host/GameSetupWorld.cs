using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// The scene's World objects and network prefabs: ground, sky, wind, biome points, weather zones, creatures,
/// resource nodes, plants, a loot cache, a vehicle, the spawners that fill the world and a teleporter.
/// </summary>
public static partial class GameSetup
{
    private static void BuildWorld()
    {
        new GameObject("Sky Dome").AddComponent<TOD_Sky>();
        // The ground: its top at y 0, on the terrain layer (21) that the code casts against.
        var ground = new GameObject("Ground") { layer = 21 };
        BoxCollider land = ground.AddComponent<BoxCollider>();
        land.center = new Vector3(0f, -5f, 0f);
        land.size = new Vector3(8000f, 10f, 8000f);
        ground.AddComponent<GroundMarker>();
        ground.AddComponent<Terrain>().terrainData = new TerrainData();
        // The terrain-quality option sets the ground's pixel error.
        ground.AddComponent<TerrainSettingsManager>();
        Manager<WindManager>(0, x => x.gameObject.AddComponent<WindZone>());
        Manager<SkyboxManager>();
        BiomePoint(EBiomePreset.StartingCoast, Vector3.zero);
        BiomePoint(EBiomePreset.HotDesert, new Vector3(1000f, 0f, 0f));

        Prefabs.Add(Weather("Rain", EWeatherPreset.Rain));
        Prefabs.Add(Weather("Sandstorm", EWeatherPreset.Sandstorm));
        Prefabs.Add(Shigi());
        Prefabs.Add(Yeti());
        Prefabs.Add(YetiRock());
        Prefabs.Add(Rock());
        Prefabs.Add(OwrongPlant());
        Prefabs.Add(LootCache());
        Prefabs.Add(Roach());
        Prefabs.Add(Tokar());
        Prefabs.Add(TokarPoison());
        Prefabs.Add(Rafaga());
        Prefabs.Add(Fir());
        Prefabs.Add(Cotton());
        Prefabs.Add(ExplodableRock());
        Prefabs.Add(ClayBlock());
        Spawners();
        Teleporter(new Vector3(-20f, 0f, 20f), new Vector3(-200f, 1f, 200f));
    }

    private static void BiomePoint(EBiomePreset biome, Vector3 position)
    {
        var point = new GameObject("Biome " + biome);
        point.transform.position = position;
        point.AddComponent<BiomeEffector>().BiomeType = biome;
    }

    /// <summary>
    /// Dust about the player that shows while it is in the desert.
    /// </summary>
    private static void BiomeParticles(GameObject player)
    {
        GameObject dust = Child(player, "BiomeParticles");
        dust.AddComponent<ParticleSystem>();
        dust.AddComponent<BiomeDrivenParticleEffect>().Biomes = new System.Collections.Generic.List<EBiomePreset> { EBiomePreset.HotDesert };
    }

    /// <summary>
    /// A weather zone: the server applies its effects, the clients show it.
    /// </summary>
    private static uLink.NetworkView Weather(string name, EWeatherPreset type)
    {
        // Walk-through triggers on layer 24, which the movement casts leave out.
        GameObject server = NetPrefab(name);
        server.layer = 24;
        var area = server.AddComponent<SphereCollider>();
        area.radius = 150f;
        area.isTrigger = true;
        // The zone drifts over the world on the server; its body lets the still world meet its trigger.
        server.AddComponent<Rigidbody>().isKinematic = true;
        server.AddComponent<SimpleWander>();
        var zone = server.AddComponent<WeatherEffectorServer>();
        zone.WeatherType = type;
        zone.LifeTimeRange = new Vector2(300f, 600f);

        GameObject proxy = NetPrefab(name + "Proxy");
        proxy.layer = 24;
        var shownArea = proxy.AddComponent<SphereCollider>();
        shownArea.radius = 150f;
        shownArea.isTrigger = true;
        var shown = proxy.AddComponent<WeatherEffectorClient>();
        shown.WeatherType = type;
        shown.LifeTimeRange = zone.LifeTimeRange;
        // What a client shows of the zone, each by the focused player's weight in it: falling
        // particles around the player, the zone's sound, fog on the camera and its wind; a rain
        // storm also strikes lightning.
        bool rain = type == EWeatherPreset.Rain;
        GameObject particles = Child(proxy, "Particles");
        particles.AddComponent<ParticleSystem>();
        particles.AddComponent<SkyboxClientEffectSimpleParticle>().FollowPlayer = true;
        Child(proxy, "Sound").AddComponent<SkyboxClientEffectAudio>().Clip = Clip(name);
        Child(proxy, "Fog").AddComponent<SkyboxClientEffectGlobalFog>().FogColor = rain ? new Color(0.5f, 0.5f, 0.55f) : new Color(0.84f, 0.71f, 0.42f);
        Child(proxy, "Wind").AddComponent<SkyboxClientEffectWind>().Wind = new Vector3(rain ? 2f : 8f, 0f, 0f);
        if (rain)
        {
            GameObject lightning = Child(proxy, "Lightning");
            lightning.transform.localPosition = new Vector3(0f, 100f, 0f);
            lightning.AddComponent<Light>();
            lightning.AddComponent<AudioSource>();
            lightning.AddComponent<SkyboxClientEffectLightning>();
        }
        server.GetComponent<NetworkInstantiateConfig>().ProxyObject = proxy;
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// The server side of an animal: stats, death and loot, tracking, perception, biome effects.
    /// </summary>
    private static GameObject Animal(string name, ELootConfig loot, float health, ESoundGroupType attackSound, ESoundGroupType alertSound)
    {
        GameObject server = NetPrefab(name);
        var builder = Stats<EntityStatsBuilderAnimalNode>(server);
        builder.InitialParametersBuilder.Parameters = new[]
        {
            new InitParamPair { Key = "Health", Value = health }, new InitParamPair { Key = "Energy", Value = 100f },
            new InitParamPair { Key = "Pace", Value = 1f }, new InitParamPair { Key = "Bravery", Value = 10f },
            new InitParamPair { Key = "Intimidation", Value = 5f }, new InitParamPair { Key = "Prestige", Value = 5f }
        };
        server.AddComponent<AnimalStatManager>().LootConfig = loot;
        server.AddComponent<MemoryObject>();
        server.AddComponent<AIPerception>();
        server.AddComponent<BiomeObject>();

        GameObject proxy = NetPrefab(name + "Proxy");
        proxy.AddComponent<AnimalStatManagerClient>();
        proxy.AddComponent<RafagaAnimationInputs>();
        proxy.AddComponent<CreatureSetRandomParams>();
        GameObject body = Child(proxy, "Body");
        proxy.GetComponent<RafagaAnimationInputs>().Animator = body.AddComponent<Animator>();
        body.AddComponent<CreatureAnimationEventSoundManager>();
        var sounds = proxy.AddComponent<CreatureSoundManager>();
        sounds.Source = proxy.AddComponent<AudioSource>();
        sounds.AttackSound = attackSound;
        sounds.AlertSound = alertSound;
        server.GetComponent<NetworkInstantiateConfig>().ProxyObject = proxy;

        // The fleshy body on the creatures' layer (19), and the head, heart and stomach that the
        // builder's hits are bound to standing out of its front, on both copies: a client claims
        // its hits on them, the server checks the claim through their history (no creature part
        // writes rows, so against where they are now). The body is a hitbox too (Spine), which the
        // server's own bullet leaves to the claim, so a shot takes one hit from it as from a player;
        // a blade on it counts where the server's meets it. On a client they are the skeleton's
        // (Body), which a ragdoll sends away from where the animal died.
        foreach (GameObject obj in new[] { server, proxy.transform.Find("Body").gameObject })
        {
            obj.layer = 19;
            obj.AddComponent<CapsuleCollider>().center = Vector3.up;
            obj.AddComponent<HitboxIdentifier>().RequiresAntilag = false;
            obj.AddComponent<MaterialConfig>().Material = EMaterialType.Flesh;
            Hitbox(obj.transform, "Head", EHitboxItem.Head).transform.localPosition = new Vector3(0f, 1.6f, 0.6f);
            Hitbox(obj.transform, "Heart", EHitboxItem.Heart).transform.localPosition = new Vector3(0f, 1.1f, 0.5f);
            Hitbox(obj.transform, "Stomach", EHitboxItem.Stomach).transform.localPosition = new Vector3(0f, 0.6f, 0.5f);
        }
        server.AddComponent<HitboxHistoryManager>();
        return server;
    }

    /// <summary>
    /// A thrown attack: the server loads and launches the projectile and tells the proxies which
    /// one it loaded (RPC PP), so that they launch their copy the same way.
    /// </summary>
    private static void RangedAttack(GameObject server, string projectile, Vector3 launchPosition)
    {
        foreach (GameObject obj in new[] { server, server.GetComponent<NetworkInstantiateConfig>().ProxyObject })
        {
            var attack = obj.AddComponent<RangedCreatureAttackBehavior>();
            attack.Projectile = projectile;
            attack.LaunchPosition = launchPosition;
            attack.InaccuracyRange = 2f;
        }
    }

    /// <summary>
    /// On a client the dead animal's body gives way to a pooled ragdoll of its kind, one body of the
    /// animal's mass.
    /// </summary>
    private static void Ragdoll(GameObject server, EPooledObjectType type, float mass)
    {
        GameObject proxy = server.GetComponent<NetworkInstantiateConfig>().ProxyObject;
        RagdollManager ragdolls = proxy.AddComponent<RagdollManager>();
        ragdolls.RagdollType = type;
        ragdolls.TargetRoot = proxy.transform.Find("Body");

        GameObjectPool pool = Singleton<GameObjectPool>.Instance;
        if (pool.Prefabs.Length <= (int)type)
        {
            System.Array.Resize(ref pool.Prefabs, (int)type + 1);
        }
        var doll = new GameObject(type.ToString());
        doll.SetActive(false);
        Child(doll, "Body").AddComponent<Rigidbody>().mass = mass;
        pool.Prefabs[(int)type] = doll;
    }

    private static uLink.NetworkView Shigi()
    {
        GameObject server = Animal("Shigi", ELootConfig.Shigi, 100f, ESoundGroupType.ShigiSqueak, ESoundGroupType.ShigiClick);
        server.GetComponent<NetworkInstantiateConfig>().PoolServer = true;
        var attack = server.AddComponent<MeleeCreatureAttackBehavior>();
        attack.AttackSpherePosition = new Vector3(0f, 0.5f, 1f);
        attack.AttackSphereRadius = 1f;
        server.AddComponent<CreatureAttackEffects>().Damage = 10f;
        Ragdoll(server, EPooledObjectType.ShigiRagdoll, 60f);
        return server.GetComponent<uLink.NetworkView>();
    }

    private static uLink.NetworkView Yeti()
    {
        GameObject server = Animal("Yeti", ELootConfig.Yeti, 800f, ESoundGroupType.YetiAttack, ESoundGroupType.YetiIdle);
        RangedAttack(server, "YetiRock", new Vector3(0f, 2f, 0.5f));
        server.AddComponent<CreatureAttackEffects>().Damage = 30f;
        Ragdoll(server, EPooledObjectType.YetiRagdoll, 400f);
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// The yeti's rock flies undamped on the arc its thrower aims for, on the server and on the
    /// clients' copies.
    /// </summary>
    private static uLink.NetworkView YetiRock()
    {
        uLink.NetworkView rock = Projectile<RockProjectileImpactBehaviour>("YetiRock");
        var flight = rock.GetComponent<NetworkEntityManagerProjectileServer>();
        flight.GravityVector = new Vector3(0f, -25f, 0f);
        flight.DampingAmount = 0f;
        var shown = rock.GetComponent<NetworkInstantiateConfig>().ProxyObject.GetComponent<NetworkEntityManagerProjectileClient>();
        shown.GravityVector = flight.GravityVector;
        shown.DampingAmount = 0f;
        // A rock stays done once it has landed (its impact has no reset), so none is reused.
        NetworkInstantiateConfig config = rock.GetComponent<NetworkInstantiateConfig>();
        config.PoolServer = false;
        config.PoolProxy = false;
        return rock;
    }

    /// <summary>
    /// A small animal that spits poison: where the spit lands, a poison zone opens.
    /// </summary>
    private static uLink.NetworkView Tokar()
    {
        GameObject server = Animal("Tokar", ELootConfig.Tokar, 60f, ESoundGroupType.TokarSpit, ESoundGroupType.TokarAlert);
        RangedAttack(server, "TokarSpit", new Vector3(0f, 0.5f, 0.5f));
        server.AddComponent<CreatureAttackEffects>().Damage = 5f;
        Ragdoll(server, EPooledObjectType.TokarRagdoll, 40f);
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// The server's zone poisons and hurts whoever is inside, fading over its life; clients show
    /// it through a projector.
    /// </summary>
    private static uLink.NetworkView TokarPoison()
    {
        // A walk-through trigger on layer 24.
        GameObject server = NetPrefab("TokarPoison");
        server.layer = 24;
        var trigger = server.AddComponent<SphereCollider>();
        trigger.radius = 3f;
        trigger.isTrigger = true;
        var hurt = server.AddComponent<EffectZoneBuilderFluidEffect>();
        hurt.FluidEffectType = EEntityFluidEffectType.Health;
        hurt.ModifierType = EEntityEffectFluidModifierType.Continuous;
        hurt.Value = -5f;
        server.AddComponent<EffectZoneBuilderBinaryEffect>().EffectType = EEntityBinaryEffectType.Poisoned;
        // The toxin the zone gives per second, which tints a player's screen while inside.
        var toxin = server.AddComponent<EffectZoneBuilderFluidEffect>();
        toxin.FluidEffectType = EEntityFluidEffectType.Toxin;
        toxin.Value = 1f;
        server.AddComponent<EffectZone>();
        server.AddComponent<TokarPoison>().WeightOverLifetime = AnimationCurve.Linear(0f, 1f, 1f, 0f);

        GameObject proxy = NetPrefab("TokarPoisonProxy");
        Child(proxy, "Decal").AddComponent<Projector>().material = new Material(Shader.Find("Standard"));
        proxy.AddComponent<TokarPoison>().WeightOverLifetime = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        server.GetComponent<NetworkInstantiateConfig>().ProxyObject = proxy;
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// A flyer: it moves through the aerial motor, and its animation flaps.
    /// </summary>
    private static uLink.NetworkView Rafaga()
    {
        GameObject server = Animal("Rafaga", ELootConfig.Rafaga, 50f, ESoundGroupType.RafagaKar, ESoundGroupType.RafagaKar);
        server.AddComponent<CharacterControllerAerial>();
        server.AddComponent<CharacterMotorAerialSimple>();
        return server.GetComponent<uLink.NetworkView>();
    }

    private static uLink.NetworkView Rock()
    {
        GameObject server = NetPrefab("Rock");
        SphereCollider shape = server.AddComponent<SphereCollider>();
        shape.center = Vector3.up;
        shape.radius = 1f;
        Surface(server, EMaterialType.Stone);
        Stats<EntityStatsBuilderResourceNode>(server);
        server.AddComponent<ResourceNode>().LootConfig = ELootConfig.PlainRock;
        server.AddComponent<RockResourceNode>();
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// Felled with an axe, or mined with a pickaxe, for wood; it burns and overheats as a plant does.
    /// </summary>
    private static uLink.NetworkView Fir()
    {
        GameObject server = NetPrefab("Fir");
        CapsuleCollider trunk = server.AddComponent<CapsuleCollider>();
        trunk.center = new Vector3(0f, 5f, 0f);
        trunk.height = 10f;
        Surface(server, EMaterialType.Wood);
        Stats<EntityStatsBuilderFir>(server).InitialParametersBuilder.Parameters = new[]
        {
            new InitParamPair { Key = "ComfortableTemperatureMin", Value = -40f }, new InitParamPair { Key = "ComfortableTemperatureMax", Value = 60f },
            new InitParamPair { Key = "IgnitionPoint", Value = 90f }
        };
        // Mined out, its wood pool raises Die, and the fir goes as a dead plant does.
        server.AddComponent<ResourceNode>().LootConfig = ELootConfig.Tree;
        server.AddComponent<PlantStatManager>();
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// A plant picked by hand for its fibre.
    /// </summary>
    private static uLink.NetworkView Cotton()
    {
        GameObject server = NetPrefab("Cotton");
        // On the world items' layer (13): the look ray takes it, walkers pass through.
        server.layer = 13;
        server.AddComponent<CapsuleCollider>().center = Vector3.up;
        Stats<EntityStatsBuilderVegetation>(server).InitialParametersBuilder.Parameters = new[] { new InitParamPair { Key = "IgnitionPoint", Value = 200f } };
        server.AddComponent<PlantStatManager>();
        var usable = server.AddComponent<BaseUsableDevice>();
        var pickup = server.AddComponent<LootOnPickup>();
        pickup.LootConfig = ELootConfig.Cotton;
        server.AddComponent<BaseUsableDeviceClient>();
        ServerPartOnly(server, usable, pickup);
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// A boulder that gives all its loot at once when broken, settled on the ground beneath it.
    /// </summary>
    private static uLink.NetworkView ExplodableRock()
    {
        GameObject server = NetPrefab("ExplodableRock");
        // Built Z-up: the alignment below turns the boulder's Z to the ground's normal.
        SphereCollider shape = server.AddComponent<SphereCollider>();
        shape.center = Vector3.forward;
        shape.radius = 2f;
        Surface(server, EMaterialType.Stone);
        Stats<EntityStatsBuilderResourceNodeOneRoll>(server);
        server.AddComponent<ResourceNodeOneRoll>().LootConfig = ELootConfig.ExplodableRock1;
        server.AddComponent<RockResourceNode>();
        var align = server.AddComponent<AlignToCommonHits>();
        align.Points = new[] { new Vector3(1f, 1f, 0f), new Vector3(-1f, 1f, 0f), new Vector3(0f, 1f, 1f), new Vector3(0f, 1f, -1f) };
        align.Mask = 1 << 21;
        align.RayDistance = 3f;
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// A clay deposit that grows back: mined out, it stays and refills.
    /// </summary>
    private static uLink.NetworkView ClayBlock()
    {
        GameObject server = NetPrefab("ClayBlock");
        // Built Z-up: the alignment below turns the block's Z to the ground's normal.
        server.AddComponent<BoxCollider>().center = new Vector3(0f, 0f, 0.5f);
        Surface(server, EMaterialType.Dirt);
        Stats<EntityStatsBuilderRenewableResourceNode>(server);
        var node = server.AddComponent<ResourceNode>();
        node.LootConfig = ELootConfig.ClayBlock;
        node.Indestructable = true;
        server.AddComponent<AlignToSurface>().Mask = 1 << 21;
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// What a tool meets: the mining effect of a pickaxe or an axe is the good hit.
    /// </summary>
    private static void Surface(GameObject obj, EMaterialType material)
    {
        var config = obj.AddComponent<MaterialConfig>();
        config.Material = material;
        config.MinableEffect = EEntityFluidEffectType.MineHealth;
    }

    private static uLink.NetworkView OwrongPlant()
    {
        GameObject server = NetPrefab("OwrongPlant");
        // On the world items' layer (13): the look ray takes it, walkers pass through.
        server.layer = 13;
        SphereCollider shape = server.AddComponent<SphereCollider>();
        shape.center = new Vector3(0f, 0.5f, 0f);
        shape.radius = 0.5f;
        var plant = server.AddComponent<GrowingPlantServer>();
        plant.GrowTime = 60f;
        var usable = server.AddComponent<GrowingPlantUsable>();
        server.AddComponent<BaseUsableDeviceClient>();
        ServerPartOnly(server, plant, usable);
        return server.GetComponent<uLink.NetworkView>();
    }

    private static uLink.NetworkView LootCache()
    {
        GameObject server = NetPrefab("LootCache");
        // The LootSpawner's crate is the same without a roll of its own: the spawner fills it.
        GameObject spawned = NetPrefab("LootCacheSpawned");
        // A client's copy is the same crate without the server's loot roll, with the client's usable.
        GameObject proxy = NetPrefab("LootCacheProxy");
        foreach (GameObject copy in new[] { server, spawned, proxy })
        {
            copy.layer = 27;
            copy.AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
            copy.AddComponent<Inventory>().DefaultCapacity = 10;
            Stats<EntityStatsBuilderMachine>(copy);
            copy.AddComponent<CommonStatManager>();
            if (copy != proxy)
            {
                copy.AddComponent<BaseUsableDevice>();
                copy.GetComponent<Inventory>().ProxiesRequireSync = true;
                copy.GetComponent<NetworkInstantiateConfig>().ProxyObject = proxy;
            }
        }
        Usable(proxy, "VehicleWindow");
        server.AddComponent<GiveLootOnSpawn>().LootConfig = ELootConfig.ConsumableLootCrate;
        Prefabs.Add(spawned.GetComponent<uLink.NetworkView>());
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// A four-wheeled vehicle: gear slots 0 (engine), 1 (gearbox), 2 (suspension), 3 (paint) and 4
    /// (paint mask), cargo in the rest of its storage, the driver's seat on the body. The server
    /// drives it; a client's copy follows the server's updates and shows its parts and paint.
    /// </summary>
    private static uLink.NetworkView Roach()
    {
        GameObject server = NetPrefab("Roach");
        VehicleController4Wheel seat = RoachBody(server);
        server.AddComponent<NetMovementServerRigidBody>();
        server.AddComponent<NetworkEntityManagerWorldItemServer>();
        server.AddComponent<NetworkCullCellTrackerServerOwned>();
        Stats<EntityStatsBuilderRoach>(server);
        // Weather reaches it: rain's dampness changes its traction.
        server.AddComponent<BiomeObject>();
        var gear = server.AddComponent<EquippedHandlerServer>();
        gear.EquiptmentSlots = new[] { 0, 1, 2, 3, 4 };
        gear.UsesEquippedItem = false;
        var wheels = new CustomWheelCollider[4];
        for (int i = 0; i < wheels.Length; i++)
        {
            GameObject wheel = Child(server, "Wheel" + i);
            wheel.transform.localPosition = new Vector3(i % 2 == 0 ? -1f : 1f, 0f, i < 2 ? 1.5f : -1.5f);
            wheels[i] = wheel.AddComponent<CustomWheelCollider>();
            wheels[i].IsFront = i < 2;
        }
        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i].AxleSibling = wheels[i ^ 1];
        }
        server.AddComponent<VehicleMotor4Wheel>().WheelArray = wheels;
        server.AddComponent<VehicleStatManager>();
        // Using the body opens its storage; the driver's door is a usable of its own, with its own
        // network view.
        server.AddComponent<BaseUsableDevice>();
        var usable = server.transform.Find("DriverDoor").gameObject.AddComponent<VehicleUsable>();
        usable.TargetObject = seat;
        usable.InteractionVerb = EInteractionVerb.Drive;

        GameObject proxy = NetPrefab("RoachProxy");
        RoachBody(proxy);
        // The server moves it; its updates place the copy.
        proxy.GetComponent<Rigidbody>().isKinematic = true;
        proxy.AddComponent<NetMovementRigidBodyProxy>();
        proxy.AddComponent<NetworkEntityManagerWorldItemProxy>().Renderer = proxy.transform.Find("Body").GetComponent<Renderer>();
        proxy.AddComponent<EquippedHandlerProxy>().EquiptmentSlots = gear.EquiptmentSlots;
        server.GetComponent<NetworkInstantiateConfig>().ProxyObject = proxy;
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// What each copy of the vehicle holds: its body, storage, part and paint meshes, seat, door and
    /// the parts that open its window.
    /// </summary>
    private static VehicleController4Wheel RoachBody(GameObject obj)
    {
        obj.AddComponent<Rigidbody>().mass = 500f;
        // The body on the vehicles' layer (16), its floor at the wheels' centres.
        obj.layer = 16;
        BoxCollider body = obj.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 0.5f, 0f);
        body.size = new Vector3(2f, 1f, 4f);
        RestrictedInventory storage = obj.AddComponent<RestrictedInventory>();
        storage.DefaultCapacity = 10;
        storage.ProxiesRequireSync = true;
        storage.Restrictions = new[]
        {
            new RestrictedInventory.SlotRestriction { SlotNumber = 0, SlotType = ESlotType.Engine },
            new RestrictedInventory.SlotRestriction { SlotNumber = 1, SlotType = ESlotType.Gearbox },
            new RestrictedInventory.SlotRestriction { SlotNumber = 2, SlotType = ESlotType.Suspension },
            new RestrictedInventory.SlotRestriction { SlotNumber = 3, SlotType = ESlotType.Paint },
            new RestrictedInventory.SlotRestriction { SlotNumber = 4, SlotType = ESlotType.RoachPaintMask }
        };
        // Cargo starts after the five gear slots (a serialised field of the prefab).
        typeof(Inventory).GetField("_startingFreeSlots", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(storage, 5);
        // The painted shell: its material takes the paint slot's colour (channel 0) and the mask.
        MeshRenderer shell = Child(obj, "Body").AddComponent<MeshRenderer>();
        shell.sharedMaterial = new Material(Shader.Find("Standard"));
        shell.gameObject.AddComponent<RegisterVehicleMesh>().PaintableMaterials = new Renderer[] { shell };
        GameObject engine = Child(obj, "Engine");
        engine.AddComponent<MeshRenderer>();
        engine.AddComponent<RegisterVehicleMesh>().AttachmentCode = EVehicleAttachment.Engine;
        obj.AddComponent<VehicleAttachmentManager>().PaintSlots = new[] { 3 };
        var seat = obj.AddComponent<VehicleController4Wheel>();
        seat.SeatOffset = new Vector3(0f, 1f, 0f);
        obj.AddComponent<VehiclePlayerAnimator>();
        obj.AddComponent<VehicleClientSimple>();
        obj.AddComponent<GenericDeviceUsableInterfaceClient>().WindowName = "VehicleWindow";
        // The driver's door sticks out of the body's left side, on the vehicles' layer that the
        // look rays take.
        GameObject door = Child(obj, "DriverDoor");
        door.layer = 16;
        door.transform.localPosition = new Vector3(-1f, 1f, 0f);
        door.AddComponent<SphereCollider>();
        door.AddComponent<BaseUsableDeviceClient>();
        obj.AddComponent<NestedNetworkViews>().ChildObjects = new[] { door };
        return seat;
    }

    /// <summary>
    /// The server's spawners: loot caches at their points, a shigi herd, rocks and trees around the
    /// start, cotton by its probability over the terrain.
    /// </summary>
    private static void Spawners()
    {
        var loot = new GameObject("LootSpawner").AddComponent<LootSpawner>();
        loot.Spawns.Add(new LootSpawner.LootProbablityPair { LootConfig = ELootConfig.CommonLootCrate, Probability = 1f, CacheObject = Prefabs.Find(x => x.name == "LootCacheSpawned").gameObject });
        foreach (Vector3 point in new[] { new Vector3(30f, 2f, 30f), new Vector3(-30f, 2f, 30f), new Vector3(30f, 2f, -30f) })
        {
            new GameObject("LootSpawnPoint").AddComponent<LootSpawnPoint>().transform.position = point;
        }

        var herd = new GameObject("ShigiSpawner").AddComponent<MultiSpawner>();
        herd.Objects = new[] { Prefabs.Find(x => x.name == "Shigi").gameObject };
        herd.Spawns.Add(new MultiSpawner.Spawn { Position = new Vector3(100f, 0f, 100f), Range = 40f });
        herd.SpawnedLimit = 5f;

        var nodes = new GameObject("ResourceSpawner").AddComponent<ResourceSpawner>();
        nodes.Objects = new[] { "Fir", "Rock", "ExplodableRock", "ClayBlock" }.Select(name => Prefabs.Find(x => x.name == name).gameObject).ToArray();
        nodes.UseRange = true;
        nodes.SpawnRange = 200f;
        nodes.SpawnedLimit = 20f;

        var plants = new GameObject("CottonSpawner").AddComponent<ProbabilityBasedResourceSpawner>();
        plants.Object = Prefabs.Find(x => x.name == "Cotton").gameObject;
        plants.SpawnOnStart = true;
    }

    /// <summary>
    /// A pad whose trigger sends whoever walks in to the target.
    /// </summary>
    private static void Teleporter(Vector3 position, Vector3 target)
    {
        // On the walk-through triggers' layer (24).
        var pad = new GameObject("Teleporter") { layer = 24 };
        pad.transform.position = position;
        var trigger = pad.AddComponent<BoxCollider>();
        trigger.center = Vector3.up;
        trigger.size = new Vector3(2f, 2f, 2f);
        trigger.isTrigger = true;
        var destination = new GameObject("TeleporterTarget");
        destination.transform.position = target;
        pad.AddComponent<Teleporter>().TargetLocation = destination.transform;
    }
}
