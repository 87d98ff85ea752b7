using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// The scene's World objects and network prefabs: ground, sky, wind, biome points, weather zones, creatures,
/// a resource node, a plant, a loot cache and a vehicle.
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
    }

    private static void BiomePoint(EBiomePreset biome, Vector3 position)
    {
        var point = new GameObject("Biome " + biome);
        point.transform.position = position;
        point.AddComponent<BiomeEffector>().BiomeType = biome;
    }

    /// <summary>
    /// A weather zone: the server applies its effects, the clients show it.
    /// </summary>
    private static uLink.NetworkView Weather(string name, EWeatherPreset type)
    {
        GameObject server = NetPrefab(name);
        server.AddComponent<SphereCollider>().radius = 150f;
        var zone = server.AddComponent<WeatherEffectorServer>();
        zone.WeatherType = type;
        zone.LifeTimeRange = new Vector2(300f, 600f);

        GameObject proxy = NetPrefab(name + "Proxy");
        proxy.AddComponent<SphereCollider>().radius = 150f;
        var shown = proxy.AddComponent<WeatherEffectorClient>();
        shown.WeatherType = type;
        shown.LifeTimeRange = zone.LifeTimeRange;
        server.GetComponent<NetworkInstantiateConfig>().ProxyObject = proxy;
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// The server side of an animal: stats, death and loot, tracking, perception, biome effects.
    /// </summary>
    private static GameObject Animal(string name, ELootConfig loot, float health)
    {
        GameObject server = NetPrefab(name);
        // On the creatures' layer (19).
        server.layer = 19;
        server.AddComponent<CapsuleCollider>().center = Vector3.up;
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
        Child(proxy, "Body").AddComponent<Animator>();
        server.GetComponent<NetworkInstantiateConfig>().ProxyObject = proxy;
        return server;
    }

    private static uLink.NetworkView Shigi()
    {
        GameObject server = Animal("Shigi", ELootConfig.Shigi, 100f);
        server.GetComponent<NetworkInstantiateConfig>().PoolServer = true;
        var attack = server.AddComponent<MeleeCreatureAttackBehavior>();
        attack.AttackSpherePosition = new Vector3(0f, 0.5f, 1f);
        attack.AttackSphereRadius = 1f;
        return server.GetComponent<uLink.NetworkView>();
    }

    private static uLink.NetworkView Yeti()
    {
        GameObject server = Animal("Yeti", ELootConfig.Yeti, 800f);
        var attack = server.AddComponent<RangedCreatureAttackBehavior>();
        attack.Projectile = "YetiRock";
        attack.LaunchPosition = new Vector3(0f, 2f, 0.5f);
        attack.InaccuracyRange = 2f;
        return server.GetComponent<uLink.NetworkView>();
    }

    private static uLink.NetworkView YetiRock()
    {
        GameObject server = NetPrefab("YetiRock");
        var flight = server.AddComponent<NetworkEntityManagerProjectileServer>();
        flight.GravityVector = new Vector3(0f, -25f, 0f);
        flight.DampingAmount = 0f;
        server.AddComponent<RockProjectileImpactBehaviour>();
        return server.GetComponent<uLink.NetworkView>();
    }

    private static uLink.NetworkView Rock()
    {
        GameObject server = NetPrefab("Rock");
        Stats<EntityStatsBuilderResourceNode>(server);
        server.AddComponent<ResourceNode>().LootConfig = ELootConfig.PlainRock;
        return server.GetComponent<uLink.NetworkView>();
    }

    private static uLink.NetworkView OwrongPlant()
    {
        GameObject server = NetPrefab("OwrongPlant");
        server.AddComponent<GrowingPlantServer>().GrowTime = 60f;
        server.AddComponent<GrowingPlantUsable>();
        return server.GetComponent<uLink.NetworkView>();
    }

    private static uLink.NetworkView LootCache()
    {
        GameObject server = NetPrefab("LootCache");
        server.layer = 27;
        server.AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
        server.AddComponent<BaseUsableDevice>();
        server.AddComponent<Inventory>().DefaultCapacity = 10;
        server.AddComponent<GiveLootOnSpawn>().LootConfig = ELootConfig.ConsumableLootCrate;
        return server.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// A four-wheeled vehicle: gear slots 0 (engine), 1 (gearbox) and 2 (suspension), cargo in the
    /// rest of its storage, the driver's seat on the body.
    /// </summary>
    private static uLink.NetworkView Roach()
    {
        GameObject server = NetPrefab("Roach");
        server.AddComponent<Rigidbody>().mass = 500f;
        // The body on the vehicles' layer (16), its floor at the wheels' centres.
        server.layer = 16;
        BoxCollider body = server.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 0.5f, 0f);
        body.size = new Vector3(2f, 1f, 4f);
        server.AddComponent<NetworkEntityManagerEventsOnly>();
        server.AddComponent<NetworkCullCellTrackerServerOwned>();
        RestrictedInventory storage = server.AddComponent<RestrictedInventory>();
        storage.DefaultCapacity = 10;
        storage.Restrictions = new[]
        {
            new RestrictedInventory.SlotRestriction { SlotNumber = 0, SlotType = ESlotType.Engine },
            new RestrictedInventory.SlotRestriction { SlotNumber = 1, SlotType = ESlotType.Gearbox },
            new RestrictedInventory.SlotRestriction { SlotNumber = 2, SlotType = ESlotType.Suspension }
        };
        // Cargo starts after the three gear slots (a serialised field of the prefab).
        typeof(Inventory).GetField("_startingFreeSlots", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(storage, 3);
        Stats<EntityStatsBuilderRoach>(server);
        GameObject engine = Child(server, "Engine");
        engine.AddComponent<MeshRenderer>();
        engine.AddComponent<RegisterVehicleMesh>().AttachmentCode = EVehicleAttachment.Engine;
        server.AddComponent<VehicleAttachmentManager>();
        var gear = server.AddComponent<EquippedHandlerServer>();
        gear.EquiptmentSlots = new[] { 0, 1, 2 };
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
        var seat = server.AddComponent<VehicleController4Wheel>();
        seat.SeatOffset = new Vector3(0f, 1f, 0f);
        server.AddComponent<VehicleStatManager>();
        server.AddComponent<VehiclePlayerAnimator>();
        server.AddComponent<VehicleClientSimple>();
        // Using the body opens its storage; the driver's door is a usable of its own, with its own
        // network view.
        server.AddComponent<BaseUsableDevice>();
        server.AddComponent<GenericDeviceUsableInterfaceClient>().WindowName = "VehicleWindow";
        GameObject door = Child(server, "DriverDoor");
        door.transform.localPosition = new Vector3(-1f, 1f, 0f);
        door.AddComponent<SphereCollider>();
        var usable = door.AddComponent<VehicleUsable>();
        usable.TargetObject = seat;
        usable.InteractionVerb = EInteractionVerb.Drive;
        door.AddComponent<BaseUsableDeviceClient>();
        server.AddComponent<NestedNetworkViews>().ChildObjects = new[] { door };
        // The server keeps the vehicle's cell; a client's copy drops that tracker.
        RemoveOnNetwork remove = server.AddComponent<RemoveOnNetwork>();
        remove.RemoveWhenClient = true;
        remove.ComponentsToDestroy = new Component[] { server.GetComponent<NetworkCullCellTrackerServerOwned>() };
        return server.GetComponent<uLink.NetworkView>();
    }
}
