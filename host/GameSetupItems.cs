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
        Manager<ConstructionBrowserWindow>(0, x =>
        {
            x.Panel = new GameObject("ConstructionBrowserPanel");
            foreach (EConstructionPrefab piece in System.Enum.GetValues(typeof(EConstructionPrefab)))
            {
                UnityEngine.UI.Button button = Child(x.Panel, piece.ToString()).AddComponent<UnityEngine.UI.Button>();
                button.onClick.AddListener(() => x.SelectPrefab((int)piece));
            }
        });
        Singleton<ConstructionManager>.Instance.OwnershipCellVisualisation = Manager<OwnershipCellVisuasiation>();

        Prefabs.Add(WorldItemPrefab("WorldItem", 1));
        Prefabs.Add(WorldItemPrefab("WorldItemCache", 50));
        // Every player holds every cell's structure manager before its pieces are sent to it. The
        // server save holds the managers with their pieces.
        GameObject structures = NetPrefab("StructureManager");
        structures.AddComponent<StructureManager>();
        structures.AddComponent<GameObjectSerializer>();
        structures.GetComponent<NetworkInstantiateConfig>().AddToDefaultGroup = true;
        structures.GetComponent<NetworkInstantiateConfig>().RequiresInstantSpawn = true;
        Prefabs.Add(structures.GetComponent<uLink.NetworkView>());
        Prefabs.Add(NetPrefab("ExposedPipeEffectObject").AddComponent<ExposedPipeEffect>().GetComponent<uLink.NetworkView>());

        // Passive pieces: a 2 m foundation and a 2 m wall, with their removal points.
        Attachments.Add(Solid(Piece("Foundation", Point(EStructureAttachmentPointType.AdjacentFoundation, 0, 0, 0, 0),
            Point(EStructureAttachmentPointType.RemovalPoint, 0, 0.25f, 0, 0),
            Point(EStructureAttachmentPointType.AdjacentFoundation, 2, 0, 0, 0), Point(EStructureAttachmentPointType.AdjacentFoundation, -2, 0, 0, 0),
            Point(EStructureAttachmentPointType.AdjacentFoundation, 0, 0, 2, 0), Point(EStructureAttachmentPointType.AdjacentFoundation, 0, 0, -2, 0),
            Point(EStructureAttachmentPointType.Wall, 1, 0.25f, 0, 90), Point(EStructureAttachmentPointType.Wall, -1, 0.25f, 0, 90),
            Point(EStructureAttachmentPointType.Wall, 0, 0.25f, 1, 0), Point(EStructureAttachmentPointType.Wall, 0, 0.25f, -1, 0)), new Vector3(2f, 0.25f, 2f)));
        Attachments.Add(Solid(Piece("Wall", Point(EStructureAttachmentPointType.Wall, 0, 0, 0, 0),
            Point(EStructureAttachmentPointType.RemovalPoint, 0, 1, 0, 0), Point(EStructureAttachmentPointType.Wall, 0, 2, 0, 0)), new Vector3(2f, 2f, 0.2f)));

        Prefabs.Add(Ghost<ConstructionPrefabFoundation>("FoundationConstructionItem", EStructureAttachmentPointType.AdjacentFoundation, "Foundation", null));
        Prefabs.Add(Ghost<ConstructionPrefab>("WallConstructionItem", EStructureAttachmentPointType.Wall, "Wall", null));
        uLink.NetworkView removal = Ghost<RemovalConstructionItem>("RemovalConstructionItem", EStructureAttachmentPointType.RemovalPoint, null, null);
        // It reaches into the piece it takes away, which must not make it invalid.
        removal.GetComponent<BoxCollider>().enabled = false;
        Prefabs.Add(removal);
        Prefabs.Add(Ghost<ConstructionPrefabOwnershipStake>("OwnershipStakeConstructionItem", EStructureAttachmentPointType.Disabled, null, "OwnershipStake"));
        // The other pieces: walls and doorways stand on wall points, trusses on top of walls, floors
        // on trusses and floors, ramps and roofs on trusses; doorways offer a door point, garage
        // doorways a garage door point, each with its removal point in the lintel.
        Passive<ConstructionPrefabFoundation>("RampFoundation", EStructureAttachmentPointType.AdjacentFoundation, new Vector3(2f, 0.25f, 2f), 0f,
            Point(EStructureAttachmentPointType.RemovalPoint, 0, 0.25f, 0, 0));
        foreach (string wall in new[] { "MetalWall", "StoneWall" })
        {
            Passive<ConstructionPrefab>(wall, EStructureAttachmentPointType.Wall, new Vector3(2f, 2f, 0.2f), 0f,
                Point(EStructureAttachmentPointType.RemovalPoint, 0, 1, 0, 0), Point(EStructureAttachmentPointType.Wall, 0, 2, 0, 0));
        }
        Passive<ConstructionPrefab>("ShortWall", EStructureAttachmentPointType.Wall, new Vector3(2f, 1f, 0.2f), 0f,
            Point(EStructureAttachmentPointType.RemovalPoint, 0, 0.5f, 0, 0), Point(EStructureAttachmentPointType.Wall, 0, 1, 0, 0));
        foreach (string material in new[] { "Wooden", "Metal", "Stone" })
        {
            // Solid only in the lintel over the opening.
            Passive<ConstructionPrefab>("Doorway" + material, EStructureAttachmentPointType.Wall, new Vector3(2f, 0.5f, 0.2f), 1.5f, Point(EStructureAttachmentPointType.RemovalPoint, 0, 1.75f, 0, 0),
                Point(EStructureAttachmentPointType.Door, 0, 0, 0, 0), Point(EStructureAttachmentPointType.Wall, 0, 2, 0, 0));
            Passive<ConstructionPrefab>("GarageDoorway" + material, EStructureAttachmentPointType.Wall, new Vector3(2f, 0.5f, 0.2f), 1.5f, Point(EStructureAttachmentPointType.RemovalPoint, 0, 1.75f, 0, 0),
                Point(EStructureAttachmentPointType.GarageDoor, 0, 0, 0, 0), Point(EStructureAttachmentPointType.Wall, 0, 2, 0, 0));
        }
        Passive<ConstructionPrefab>("Truss", EStructureAttachmentPointType.Wall, new Vector3(2f, 0.2f, 0.2f), 0f, Point(EStructureAttachmentPointType.RemovalPoint, 0, 0.1f, 0, 0),
            Point(EStructureAttachmentPointType.AdjacentTruss, 0, 0.2f, 0, 0), Point(EStructureAttachmentPointType.AdjacentFloor, 0, 0.2f, 1, 0));
        Passive<ConstructionPrefab>("Floor", EStructureAttachmentPointType.AdjacentFloor, new Vector3(2f, 0.1f, 2f), 0f, Point(EStructureAttachmentPointType.RemovalPoint, 0, 0.05f, 0, 0),
            Point(EStructureAttachmentPointType.AdjacentFloor, 2, 0, 0, 0), Point(EStructureAttachmentPointType.AdjacentFloor, -2, 0, 0, 0),
            Point(EStructureAttachmentPointType.AdjacentFloor, 0, 0, 2, 0), Point(EStructureAttachmentPointType.AdjacentFloor, 0, 0, -2, 0));
        // Ramps and roofs slope, which no plain box fits: they stay without a solid.
        foreach (string top in new[] { "RampTruss", "SteepRampTruss", "Roof" })
        {
            Passive<ConstructionPrefab>(top, EStructureAttachmentPointType.AdjacentTruss, Vector3.zero, 0f, Point(EStructureAttachmentPointType.RemovalPoint, 0, 1, 1, 0));
        }
        foreach (string door in new[] { "MetalDoor", "StoneDoor" })
        {
            Prefabs.Add(Ghost<ConstructionPrefabAirPlacement>(door + "DynamicConstructionItem", EStructureAttachmentPointType.Door, null, door));
        }
        foreach (string material in new[] { "Wood", "Metal", "Stone" })
        {
            Prefabs.Add(Ghost<ConstructionPrefabAirPlacement>("GarageDoor" + material + "DynamicConstructionItem", EStructureAttachmentPointType.GarageDoor, null, "GarageDoor" + material));
        }
        foreach (string placeable in new[] { "Workbench", "Campfire", "FirePit", "StorageLocker", "Blastfurnace", "Fridge", "AutomaticDrill" })
        {
            Prefabs.Add(Ghost<ConstructionPrefabGroundPlacement>(placeable + "ConstructionItem", EStructureAttachmentPointType.Disabled, null, placeable));
        }
        uLink.NetworkView torchGhost = Ghost<ConstructionPrefabGeneralSurfacePlacement>("TorchConstructionItem", EStructureAttachmentPointType.Torch, null, "Torch");
        // Turned to face out of the surface it is fixed to, the torch takes a little space in front.
        BoxCollider bracket = torchGhost.GetComponent<BoxCollider>();
        bracket.center = new Vector3(0f, 0f, 0.25f);
        bracket.size = new Vector3(0.2f, 0.2f, 0.3f);
        Prefabs.Add(torchGhost);
        Prefabs.Add(Ghost<ConstructionPrefabAirPlacement>("WoodDoorDynamicConstructionItem", EStructureAttachmentPointType.Door, null, "WoodDoor"));

        GameObject stake = Dynamic("OwnershipStake", EItemCode.OwnershipStake);
        stake.AddComponent<OwnershipStake>();
        Prefabs.Add(stake.GetComponent<uLink.NetworkView>());

        GameObject locker = Storage<Inventory>(Dynamic("StorageLocker", EItemCode.StorageLocker), 30);
        Stats<EntityStatsBuilderMachine>(locker);
        Usable(locker, "VehicleWindow");
        Prefabs.Add(locker.GetComponent<uLink.NetworkView>());
        GameObject bench = Storage<Inventory>(Dynamic("Workbench", EItemCode.Workbench), 10);
        Stats<EntityStatsBuilderMachine>(bench);
        Usable(bench, "WorkbenchWindow");
        Workbench workbench = bench.AddComponent<Workbench>();
        workbench.Blade = Child(bench, "Blade").transform;
        workbench.SawDustParticles = Child(bench, "SawDust").AddComponent<ParticleSystem>();
        Prefabs.Add(bench.GetComponent<uLink.NetworkView>());

        foreach (string name in new[] { "Campfire", "FirePit", "Blastfurnace" })
        {
            GameObject fire = Machine<FuelSlotInventory>(name, (EItemCode)System.Enum.Parse(typeof(EItemCode), name));
            // A lit fire heats itself to its fuel's temperature within seconds.
            fire.GetComponent<EntityStatsBuilderMachine>().BodyTemperatureChaseSpeed = 20f;
            CampfireMachine campfire = fire.AddComponent<CampfireMachine>();
            campfire.SmokeParticleSystem = Child(fire, "Smoke").AddComponent<ParticleSystem>();
            campfire.FireAudio = fire.AddComponent<AudioSource>();
            campfire.FireAudio.clip = Clip(name + "Fire");
            Usable(fire, "CampfireWindow");
            if (name == "Campfire")
            {
                // A campfire burns down: once out, it drops what it holds and is gone, so it
                // cannot be put out.
                fire.AddComponent<DestroyWhenUnpowered>();
                campfire.Extinguishable = false;
            }
            else
            {
                campfire.WindowTitle = name == "FirePit" ? "Machines/Fire Pit" : "Machines/Blast Furnace";
            }
            Effector(fire, 10f);
            Prefabs.Add(fire.GetComponent<uLink.NetworkView>());
        }

        GameObject fridge = Machine<CoolantSlotInventory>("Fridge", EItemCode.Fridge);
        fridge.AddComponent<FridgeMachine>().RefrigerationTemperature = -5f;
        // Its usable swings the door open on the clients while someone uses it.
        Object.DestroyImmediate(fridge.GetComponent<BaseUsableDevice>());
        fridge.AddComponent<GenericDeviceUsableInterfaceServer>().HasOpenAnimation = true;
        fridge.AddComponent<AudioSource>();
        FridgeInteractionVisuals swing = fridge.AddComponent<FridgeInteractionVisuals>();
        swing.Door = Child(fridge, "Door").transform;
        swing.RotationSpeed = 90f;
        swing.OpeningSound = Clip("FridgeOpen");
        swing.ClosingSound = Clip("FridgeClose");
        Usable(fridge, "GenericFuelMachineWindow");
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
        Usable(drill, "GenericFuelMachineWindow");
        Prefabs.Add(drill.GetComponent<uLink.NetworkView>());

        GameObject torch = Dynamic("Torch", EItemCode.None);
        torch.AddComponent<FireTorchServer>();
        Child(torch, "Light").AddComponent<Light>();
        torch.AddComponent<AudioSource>().clip = Clip("TorchFire");
        torch.AddComponent<BaseUsableDeviceClient>();
        FireTorchClient flames = torch.AddComponent<FireTorchClient>();
        flames.Flames = Child(torch, "Flames").AddComponent<ParticleSystem>();
        flames.Sparks = Child(torch, "Sparks").AddComponent<ParticleSystem>();
        Prefabs.Add(torch.GetComponent<uLink.NetworkView>());

        foreach (string name in new[] { "WoodDoor", "MetalDoor", "StoneDoor" })
        {
            Prefabs.Add(DoubleDoor(name));
        }
        foreach (string material in new[] { "Wood", "Metal", "Stone" })
        {
            Prefabs.Add(GarageDoor("GarageDoor" + material));
        }
    }

    /// <summary>
    /// Two leaves swinging open about their hinges; the teleporters carry walkers through.
    /// </summary>
    private static uLink.NetworkView DoubleDoor(string name)
    {
        GameObject door = Dynamic(name, EItemCode.None);
        DoubleDoorServer doors = door.AddComponent<DoubleDoorServer>();
        // Leaves 1 m wide and 1.5 m high, filling a doorway from their hinges at its sides.
        UsableRedirectServer left = Leaf(door, "Left", new Vector3(-1f, 0f, 0f), new Vector3(0.5f, 0.75f, 0f), new Vector3(1f, 1.5f, 0.1f));
        UsableRedirectServer right = Leaf(door, "Right", new Vector3(1f, 0f, 0f), new Vector3(-0.5f, 0.75f, 0f), new Vector3(1f, 1.5f, 0.1f));
        doors.LeftSide = left.transform;
        doors.RightSide = right.transform;
        doors.LeftDoorTeleporter = Child(door, "LeftTeleporter");
        doors.RightDoorTeleporter = Child(door, "RightTeleporter");
        doors.ClosedTeleporter = Child(door, "ClosedTeleporter");
        doors.DoorCollider = door.AddComponent<MeshCollider>();
        doors.LeftDoorCollider = left.GetComponent<MeshCollider>();
        doors.RightDoorCollider = right.GetComponent<MeshCollider>();
        // The leaves' colliders are the open door's: off while it is closed.
        doors.LeftDoorCollider.enabled = false;
        doors.RightDoorCollider.enabled = false;
        doors.LeftSideRotationOpen = 90f;
        doors.RightSideRotationOpen = -90f;
        doors.UpdateNavMesh = true;
        doors.Bounds = new Bounds(Vector3.up, new Vector3(2f, 2f, 2f));
        door.AddComponent<AudioSource>();
        door.AddComponent<BaseUsableDeviceClient>();
        DoubleDoorClient shown = door.AddComponent<DoubleDoorClient>();
        shown.OpenSound = Clip(name + "Open");
        shown.CloseSound = Clip(name + "Close");
        shown.LeftSide = doors.LeftSide;
        shown.RightSide = doors.RightSide;
        shown.DoorCollider = doors.DoorCollider;
        shown.LeftDoorCollider = doors.LeftDoorCollider;
        shown.RightDoorCollider = doors.RightDoorCollider;
        shown.LeftSideRotationOpen = doors.LeftSideRotationOpen;
        shown.RightSideRotationOpen = doors.RightSideRotationOpen;
        ServerPartOnly(door, doors, left, right);
        return door.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// One leaf rolling up about its top edge.
    /// </summary>
    private static uLink.NetworkView GarageDoor(string name)
    {
        GameObject door = Dynamic(name, EItemCode.None);
        // 2 m wide and 1.5 m high, hinged at a doorway's top.
        UsableRedirectServer leaf = Leaf(door, "Door", new Vector3(0f, 1.5f, 0f), new Vector3(0f, -0.75f, 0f), new Vector3(2f, 1.5f, 0.1f));
        GarageDoorServer garage = door.AddComponent<GarageDoorServer>();
        garage.Door = leaf.transform;
        garage.RotationOpen = -90f;
        garage.Teleporter = Child(door, "Teleporter");
        garage.Bounds = new Bounds(Vector3.up, new Vector3(4f, 2f, 2f));
        door.AddComponent<AudioSource>();
        door.AddComponent<BaseUsableDeviceClient>();
        GarageDoorClient shown = door.AddComponent<GarageDoorClient>();
        shown.MoveSound = Clip(name + "Move");
        shown.ClunkSound = Clip(name + "Clunk");
        shown.Door = garage.Door;
        shown.RotationOpen = garage.RotationOpen;
        ServerPartOnly(door, garage, leaf);
        return door.GetComponent<uLink.NetworkView>();
    }

    /// <summary>
    /// A door's moving leaf on the devices' layer (27), hinged here: its collider is the box of its
    /// mesh, and looking at it touches the door.
    /// </summary>
    private static UsableRedirectServer Leaf(GameObject door, string name, Vector3 hinge, Vector3 center, Vector3 size)
    {
        GameObject leaf = Child(door, name);
        leaf.layer = 27;
        leaf.transform.localPosition = hinge;
        leaf.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(center, size) };
        leaf.AddComponent<MeshCollider>();
        leaf.AddComponent<UsableRedirectClient>();
        return leaf.AddComponent<UsableRedirectServer>();
    }

    /// <summary>
    /// The parts that hold the server's authority go from a client's copy.
    /// </summary>
    private static void ServerPartOnly(GameObject obj, params Component[] server)
    {
        RemoveOnNetwork remove = obj.AddComponent<RemoveOnNetwork>();
        remove.RemoveWhenClient = true;
        remove.ComponentsToDestroy = server;
    }

    /// <summary>
    /// On a client, using the device opens the named window.
    /// </summary>
    private static void Usable(GameObject obj, string window)
    {
        obj.AddComponent<GenericDeviceUsableInterfaceClient>().WindowName = window;
    }

    /// <summary>
    /// A storage lying in the world, moved by physics; using it gives its contents to the user.
    /// Clients get the proxy, which follows the server's movement and shows the use prompt.
    /// </summary>
    private static uLink.NetworkView WorldItemPrefab(string name, int capacity)
    {
        GameObject obj = Storage<Inventory>(NetPrefab(name), capacity);
        // The proxy's router has no RPCSyncItems: a world item's slots are not sent to its users.
        obj.GetComponent<Inventory>().ProxiesRequireSync = false;
        // The stats its items' transitions read.
        Stats<EntityStatsBuilderMachine>(obj);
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
        MeshRenderer mesh = Child(proxy, "Mesh").AddComponent<MeshRenderer>();
        mesh.enabled = false;
        proxy.AddComponent<NetworkEntityManagerWorldItemProxy>().Renderer = mesh;
        proxy.GetComponent<uLink.NetworkView>().observed = proxy.AddComponent<WorldItemRPCRouter>();
        Resources.Register("NetworkPrefabs/" + proxy.name, proxy);
        obj.GetComponent<NetworkInstantiateConfig>().ProxyObject = proxy;
        return obj.GetComponent<uLink.NetworkView>();
    }

    private static GameObject Storage<T>(GameObject obj, int capacity) where T : Inventory
    {
        obj.AddComponent<T>().DefaultCapacity = capacity;
        obj.GetComponent<T>().ProxiesRequireSync = true;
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
        // Tracked, so the fires' heat finds it, and under the weather.
        obj.AddComponent<MemoryObject>();
        obj.AddComponent<BiomeObject>();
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

    /// <summary>
    /// A blank placeholder sound, as the audio clip manager's groups have.
    /// </summary>
    private static AudioClip Clip(string name)
    {
        return AudioClip.Create(name, 4410, 1, 44100, false);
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
        // A kinematic trigger on the triggers' layer (12): what it meets makes it invalid. For a
        // solid piece it fills most of the piece, so the pieces beside it stay out of it; with no
        // passive piece, most of the 1 m block (Dynamic) it spawns, which is built after its ghost.
        obj.layer = 12;
        BoxCollider space = obj.AddComponent<BoxCollider>();
        space.isTrigger = true;
        BoxCollider piece = passive == null ? null : Resources.Load<GameObject>(passive).GetComponent<BoxCollider>();
        space.center = piece != null ? piece.center : new Vector3(0f, 0.5f, 0f);
        space.size = piece != null ? piece.size * 0.8f : Vector3.one * 0.8f;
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
            // The first foundation stands where the builder looks, with no attachment point in view.
            foundation.IsSeedItem = true;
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
        // Shown after its build puff; each peer copies it locally, so it fakes the spawn.
        Child(obj, "Mesh").AddComponent<MeshRenderer>();
        obj.AddComponent<DisableRenderForTime>().EnableTime = 1f;
        obj.AddComponent<FakeNetworkInstantiate>();
        Resources.Register(name, obj);
        return piece;
    }

    /// <summary>
    /// A passive piece and the ghost that builds it, named after it.
    /// </summary>
    private static void Passive<T>(string name, EStructureAttachmentPointType type, Vector3 solid, float bottom, params AttachmentPoint[] points) where T : ConstructionPrefab
    {
        ConstructionAttachment piece = Piece(name, Point(type, 0, 0, 0, 0), points);
        if (solid != Vector3.zero)
        {
            Solid(piece, solid, bottom);
        }
        Attachments.Add(piece);
        Prefabs.Add(Ghost<T>(name + "ConstructionItem", type, name, null));
    }

    /// <summary>
    /// A built piece is a box of this size over its pivot (from bottom up), on the built structures'
    /// layer (22) that walkers, shots and the surface ghosts' look ray meet.
    /// </summary>
    private static ConstructionAttachment Solid(ConstructionAttachment piece, Vector3 size, float bottom = 0f)
    {
        piece.gameObject.layer = 22;
        BoxCollider box = piece.gameObject.AddComponent<BoxCollider>();
        box.size = size;
        box.center = new Vector3(0f, bottom + size.y / 2f, 0f);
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
