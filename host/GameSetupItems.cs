using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// The scene's Items objects and network prefabs: world items and dropped bags, the construction
/// managers, the build pieces with their ghosts, and the machines.
/// </summary>
public static partial class GameSetup
{
    private static void BuildItems()
    {
        Manager<RuntimeAssetManager>();
        Manager<AttachmentProximityManager>();
        Manager<ConstructionBrowserWindow>(0, x => x.Panel = new GameObject("ConstructionBrowserPanel"));
        Singleton<ConstructionManager>.Instance.OwnershipCellVisualisation = Manager<OwnershipCellVisuasiation>();

        Prefabs.Add(WorldItemPrefab("WorldItem", 1));
        Prefabs.Add(WorldItemPrefab("WorldItemCache", 50));
        Prefabs.Add(NetPrefab("StructureManager").AddComponent<StructureManager>().GetComponent<uLink.NetworkView>());
        Prefabs.Add(NetPrefab("ExposedPipeEffectObject").AddComponent<ExposedPipeEffect>().GetComponent<uLink.NetworkView>());

        // Passive pieces: a 2 m foundation and a 2 m wall, with their removal points.
        Attachments.Add(Piece("Foundation", Point(EStructureAttachmentPointType.AdjacentFoundation, 0, 0, 0, 0),
            Point(EStructureAttachmentPointType.RemovalPoint, 0, 0.25f, 0, 0),
            Point(EStructureAttachmentPointType.AdjacentFoundation, 2, 0, 0, 0), Point(EStructureAttachmentPointType.AdjacentFoundation, -2, 0, 0, 0),
            Point(EStructureAttachmentPointType.AdjacentFoundation, 0, 0, 2, 0), Point(EStructureAttachmentPointType.AdjacentFoundation, 0, 0, -2, 0),
            Point(EStructureAttachmentPointType.Wall, 1, 0.25f, 0, 90), Point(EStructureAttachmentPointType.Wall, -1, 0.25f, 0, 90),
            Point(EStructureAttachmentPointType.Wall, 0, 0.25f, 1, 0), Point(EStructureAttachmentPointType.Wall, 0, 0.25f, -1, 0)));
        Attachments.Add(Piece("Wall", Point(EStructureAttachmentPointType.Wall, 0, 0, 0, 0),
            Point(EStructureAttachmentPointType.RemovalPoint, 0, 1, 0, 0), Point(EStructureAttachmentPointType.Wall, 0, 2, 0, 0)));

        Prefabs.Add(Ghost<ConstructionPrefabFoundation>("FoundationConstructionItem", EStructureAttachmentPointType.AdjacentFoundation, "Foundation", null));
        Prefabs.Add(Ghost<ConstructionPrefab>("WallConstructionItem", EStructureAttachmentPointType.Wall, "Wall", null));
        Prefabs.Add(Ghost<RemovalConstructionItem>("RemovalConstructionItem", EStructureAttachmentPointType.RemovalPoint, null, null));
        Prefabs.Add(Ghost<ConstructionPrefabOwnershipStake>("OwnershipStakeConstructionItem", EStructureAttachmentPointType.Disabled, null, "OwnershipStake"));
        foreach (string placeable in new[] { "Workbench", "Campfire", "FirePit", "StorageLocker", "Blastfurnace", "Fridge", "AutomaticDrill" })
        {
            Prefabs.Add(Ghost<ConstructionPrefabGroundPlacement>(placeable + "ConstructionItem", EStructureAttachmentPointType.Disabled, null, placeable));
        }
        Prefabs.Add(Ghost<ConstructionPrefabGeneralSurfacePlacement>("TorchConstructionItem", EStructureAttachmentPointType.Torch, null, "Torch"));
        Prefabs.Add(Ghost<ConstructionPrefabAirPlacement>("WoodDoorDynamicConstructionItem", EStructureAttachmentPointType.Door, null, "WoodDoor"));

        GameObject stake = Dynamic("OwnershipStake", EItemCode.OwnershipStake);
        stake.AddComponent<OwnershipStake>();
        Prefabs.Add(stake.GetComponent<uLink.NetworkView>());

        Prefabs.Add(Storage<Inventory>(Dynamic("StorageLocker", EItemCode.StorageLocker), 30).GetComponent<uLink.NetworkView>());
        GameObject bench = Storage<Inventory>(Dynamic("Workbench", EItemCode.Workbench), 10);
        Workbench workbench = bench.AddComponent<Workbench>();
        workbench.Blade = Child(bench, "Blade").transform;
        workbench.SawDustParticles = Child(bench, "SawDust").AddComponent<ParticleSystem>();
        Prefabs.Add(bench.GetComponent<uLink.NetworkView>());

        foreach (string name in new[] { "Campfire", "FirePit", "Blastfurnace" })
        {
            GameObject fire = Machine<FuelSlotInventory>(name, (EItemCode)System.Enum.Parse(typeof(EItemCode), name));
            CampfireMachine campfire = fire.AddComponent<CampfireMachine>();
            campfire.SmokeParticleSystem = Child(fire, "Smoke").AddComponent<ParticleSystem>();
            campfire.FireAudio = fire.AddComponent<AudioSource>();
            Effector(fire, 10f);
            Prefabs.Add(fire.GetComponent<uLink.NetworkView>());
        }

        GameObject fridge = Machine<CoolantSlotInventory>("Fridge", EItemCode.Fridge);
        fridge.AddComponent<FridgeMachine>().RefrigerationTemperature = -5f;
        Effector(fridge, 3f);
        Prefabs.Add(fridge.GetComponent<uLink.NetworkView>());

        GameObject drill = Machine<FuelSlotInventory>("AutomaticDrill", EItemCode.AutomaticDrill);
        DrillMachine driller = drill.AddComponent<DrillMachine>();
        driller.LootConfig = ELootConfig.AutomaticDrill;
        driller.DrillBit = Child(drill, "DrillBit").transform;
        driller.FumeParticles = Child(drill, "Fumes").AddComponent<ParticleSystem>();
        driller.OnButton = Child(drill, "OnButton").AddComponent<OnOffButton>();
        driller.OffButton = Child(drill, "OffButton").AddComponent<OnOffButton>();
        driller.ParticleSystem = Child(drill, "Impact").AddComponent<ImpactSetParticleEffect>();
        driller.HydraulicSource = driller.ImpactSource = driller.PingSource = drill.AddComponent<AudioSource>();
        Prefabs.Add(drill.GetComponent<uLink.NetworkView>());

        GameObject torch = Dynamic("Torch", EItemCode.None);
        torch.AddComponent<FireTorchServer>();
        Child(torch, "Light").AddComponent<Light>();
        torch.AddComponent<AudioSource>();
        FireTorchClient flames = torch.AddComponent<FireTorchClient>();
        flames.Flames = Child(torch, "Flames").AddComponent<ParticleSystem>();
        flames.Sparks = Child(torch, "Sparks").AddComponent<ParticleSystem>();
        Prefabs.Add(torch.GetComponent<uLink.NetworkView>());

        GameObject door = Dynamic("WoodDoor", EItemCode.None);
        DoubleDoorServer doors = door.AddComponent<DoubleDoorServer>();
        doors.LeftSide = Child(door, "Left").transform;
        doors.RightSide = Child(door, "Right").transform;
        doors.LeftDoorTeleporter = Child(door, "LeftTeleporter");
        doors.RightDoorTeleporter = Child(door, "RightTeleporter");
        doors.ClosedTeleporter = Child(door, "ClosedTeleporter");
        doors.DoorCollider = door.AddComponent<MeshCollider>();
        doors.LeftDoorCollider = doors.LeftSide.gameObject.AddComponent<MeshCollider>();
        doors.RightDoorCollider = doors.RightSide.gameObject.AddComponent<MeshCollider>();
        doors.LeftSideRotationOpen = 90f;
        doors.RightSideRotationOpen = -90f;
        doors.UpdateNavMesh = true;
        doors.Bounds = new Bounds(Vector3.up, new Vector3(2f, 2f, 2f));
        Prefabs.Add(door.GetComponent<uLink.NetworkView>());
    }

    /// <summary>
    /// A storage lying in the world, moved by physics; using it gives its contents to the user.
    /// Clients get the proxy, which follows the server's movement and shows the use prompt.
    /// </summary>
    private static uLink.NetworkView WorldItemPrefab(string name, int capacity)
    {
        GameObject obj = Storage<Inventory>(NetPrefab(name), capacity);
        obj.AddComponent<Rigidbody>();
        // On the world items' layer (13), which the look ray takes.
        obj.layer = 13;
        SphereCollider shape = obj.AddComponent<SphereCollider>();
        shape.center = new Vector3(0f, 0.3f, 0f);
        shape.radius = 0.3f;
        obj.GetComponent<Inventory>().DestroyOnEmpty = true;
        obj.AddComponent<WorldItemUsableServer>();
        obj.AddComponent<NetMovementServerRigidBody>();
        obj.AddComponent<NetworkEntityManagerWorldItemServer>();

        GameObject proxy = Prefab(name + "Proxy");
        proxy.AddComponent<Rigidbody>().isKinematic = true;
        proxy.layer = 13;
        SphereCollider shown = proxy.AddComponent<SphereCollider>();
        shown.center = shape.center;
        shown.radius = shape.radius;
        proxy.AddComponent<Inventory>().DefaultCapacity = capacity;
        proxy.AddComponent<BaseUsableDeviceClient>();
        proxy.AddComponent<NetMovementRigidBodyProxy>();
        proxy.AddComponent<NetworkEntityManagerWorldItemProxy>();
        proxy.GetComponent<uLink.NetworkView>().observed = proxy.AddComponent<WorldItemRPCRouter>();
        Resources.Register("NetworkPrefabs/" + proxy.name, proxy);
        obj.GetComponent<NetworkInstantiateConfig>().ProxyObject = proxy;
        return obj.GetComponent<uLink.NetworkView>();
    }

    private static GameObject Storage<T>(GameObject obj, int capacity) where T : Inventory
    {
        obj.AddComponent<T>().DefaultCapacity = capacity;
        if (obj.GetComponent<BaseUsableDevice>() == null)
        {
            obj.AddComponent<BaseUsableDevice>();
        }
        return obj;
    }

    /// <summary>
    /// A built piece that is a network object: removable at its removal point 1 m up, refunding its
    /// item.
    /// </summary>
    private static GameObject Dynamic(string name, EItemCode refund)
    {
        GameObject obj = NetPrefab(name);
        // A 1 m block on the devices' layer (27).
        obj.layer = 27;
        obj.AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
        obj.AddComponent<BaseUsableDevice>();
        DynamicStructureManager structure = obj.AddComponent<DynamicStructureManager>();
        structure.RemovalAttachmentPoint = Point(EStructureAttachmentPointType.RemovalPoint, 0, 1, 0, 0);
        structure.LocalAttachmentPoint = Point(EStructureAttachmentPointType.Disabled, 0, 0, 0, 0);
        structure.RefundItem = refund;
        structure.RefundStackSize = refund == EItemCode.None ? 0 : 1;
        return obj;
    }

    /// <summary>
    /// A machine: a built piece with machine stats and a storage whose slot 0 takes its fuel.
    /// </summary>
    private static GameObject Machine<T>(string name, EItemCode refund) where T : Inventory
    {
        GameObject obj = Storage<T>(Dynamic(name, refund), 6);
        Stats<EntityStatsBuilderMachine>(obj);
        return obj;
    }

    /// <summary>
    /// Stats built by T that tick on their own.
    /// </summary>
    private static T Stats<T>(GameObject obj) where T : EntityStatsBuilder
    {
        T builder = obj.AddComponent<T>();
        EntityStats stats = obj.AddComponent<EntityStats>();
        stats.Builder = builder;
        stats.TickSelf = true;
        return builder;
    }

    private static void Effector(GameObject obj, float range)
    {
        DistanceFalloffEffectorZone zone = obj.AddComponent<DistanceFalloffEffectorZone>();
        zone.Range = range;
        zone.FalloffCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
    }

    /// <summary>
    /// The ghost a construction item places: it builds the passive piece or spawns the active one.
    /// </summary>
    private static uLink.NetworkView Ghost<T>(string name, EStructureAttachmentPointType type, string passive, string active) where T : ConstructionPrefab
    {
        GameObject obj = NetPrefab(name);
        // A kinematic trigger on the triggers' layer (12): what it meets makes it invalid.
        obj.layer = 12;
        BoxCollider space = obj.AddComponent<BoxCollider>();
        space.isTrigger = true;
        space.center = new Vector3(0f, 0.5f, 0f);
        space.size = new Vector3(1.9f, 0.9f, 1.9f);
        obj.AddComponent<Rigidbody>().isKinematic = true;
        T ghost = obj.AddComponent<T>();
        ghost.GhostVersion = Child(obj, "Ghost");
        ghost.GhostInvalidVersion = Child(obj, "GhostInvalid");
        ghost.LocalAttachmentPoints = new[] { Point(type, 0, 0, 0, 0) };
        ghost.PassiveAttachmentPrefabs = passive == null ? new string[0] : new[] { passive };
        ghost.ActiveAttachmentPrefabs = active == null ? new string[0] : new[] { active };
        ghost.DisplayName = "ConstructionItems/" + name;
        if (ghost is ConstructionPrefabFoundation foundation)
        {
            foundation.GroundcastPositions = new[] { Child(obj, "Cast1").transform, Child(obj, "Cast2").transform, Child(obj, "Cast3").transform };
            foundation.PositiveGroundCastDistance = 1f;
        }
        if (ghost is ConstructionPrefabGroundPlacement ground)
        {
            ground.ExpectedNormal = Vector3.up;
            ground.MaxAngleVariance = 30f;
        }
        return obj.GetComponent<uLink.NetworkView>();
    }

    private static ConstructionAttachment Piece(string name, AttachmentPoint local, params AttachmentPoint[] points)
    {
        var obj = new GameObject(name);
        obj.SetActive(false);
        ConstructionAttachment piece = obj.AddComponent<ConstructionAttachment>();
        piece.LocalAttachmentPoints = new[] { local };
        piece.AttachmentPoints = points;
        Resources.Register(name, obj);
        return piece;
    }

    private static AttachmentPoint Point(EStructureAttachmentPointType type, float x, float y, float z, float yaw)
    {
        return new AttachmentPoint { Type = type, Position = new Vector3(x, y, z), Rotation = Quaternion.Euler(0f, yaw, 0f) };
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// A network prefab whose server, owner and proxy versions are the same object. As an asset it
    /// never runs, its copies wake, and Resources.Load finds it by name.
    /// </summary>
    private static GameObject NetPrefab(string name)
    {
        GameObject obj = Prefab(name);
        obj.AddComponent<NetworkInstantiateConfig>();
        Resources.Register(name, obj);
        return obj;
    }
}
