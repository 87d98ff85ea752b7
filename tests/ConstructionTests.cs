/*
 * Exercises the server-side building flow from start to finish. A builder is hosted as remote
 * player 5, and a construction ghost is network-instantiated for that player and moved to a grid
 * cell as its client would report it. The ghost is then deployed. Outcomes are checked against the
 * attachment-point tables of the shared ConstructionManager singleton, the builder's
 * PlayerInventory, ownership stakes and the objects left in the scene. Most tests host on a port
 * of their own, and Place always waits three frames after moving a ghost, before anything else
 * runs. The later tests rebuild pieces or doors from client-side copies made with Session.Arrive
 * and check what those copies show or register.
 */
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using Xunit;

public class ConstructionTests
{
    /// <summary>
    /// Remote player 5: HostWithBuilder brings in ItemsWorld.Remote(5), Ghost instantiates ghosts
    /// owned by it, and Identity(5) names the same player in ownership and owner checks.
    /// </summary>
    private static readonly uLink.NetworkPlayer Builder = new uLink.NetworkPlayer(5);

    /// <summary>
    /// Every test reads the one ConstructionManager singleton, so attachment points registered in
    /// one step are visible to every later step of the same test.
    /// </summary>
    private static ConstructionManager Manager => Singleton<ConstructionManager>.Instance;

    /// <summary>
    /// Hosts a session on the given port and returns the remote player 5 object, whose inventory
    /// and interaction components the tests use as the builder.
    /// </summary>
    private static GameObject HostWithBuilder(int port)
    {
        Session.Host(port);
        return ItemsWorld.Remote(5);
    }

    /// <summary>
    /// The builder's ghost, placed as the builder's client reports it (RPC UpdatePosition).
    /// </summary>
    internal static T Ghost<T>(string name, Vector3 at) where T : ConstructionPrefab
    {
        // Spawned at the origin with no rotation; Place then moves it to the cell containing the
        // requested point.
        T ghost = Singleton<NetworkManager>.Instance.NetInstantiate(Builder, name, Vector3.zero, Quaternion.identity, 0).GetComponent<T>();
        Place(ghost, at);
        return ghost;
    }

    private static void Place(ConstructionPrefab ghost, Vector3 at)
    {
        // The point is reduced to its grid cell first, so the ghost lands on the cell's snapped
        // position rather than the exact point; both trailing arguments stay 0.
        ghost.UpdatePosition(ConstructionManager.GetCell(at), 0, 0);
        // Three frames pass before returning, so whatever the ghost does after a position update
        // has run before the caller deploys or asserts.
        TestWorld.Frames(3);
    }

    private static PlayerIdentity Identity(int player)
    {
        // Looks up the identity the GameManager holds for a player number; tests compare these by
        // reference with stake and owner records.
        return Singleton<GameManager>.Instance.GetIdentity(new uLink.NetworkPlayer(player));
    }

    private static bool Registered(EStructureAttachmentPointType type, float x, float y, float z)
    {
        // Checks presence only, and the coordinates go through GetCell, so any point inside the
        // same cell counts as the registered one.
        return Manager.AttachmentPoints[type].ContainsKey(ConstructionManager.GetCell(new Vector3(x, y, z)));
    }

    [Fact]
    public void GridCellsRotationKeysAndOwnershipCellsRoundTrip()
    {
        TestWorld.Start();
        // 1.1 and 0.45 snap to 1 and 0.5 while -2 is already on the grid, so the cell decodes back
        // to (1, -2, 0.5).
        Assert.Equal(new Vector3(1f, -2f, 0.5f), ConstructionManager.GetVectorFromCell(ConstructionManager.GetCell(new Vector3(1.1f, -2f, 0.45f))));
        sbyte key = ConstructionManager.GetRotationKey(Quaternion.Euler(0f, 90f, 180f));
        Assert.Equal(36, key);
        // The round trip through the key restores the rotation to within a tenth of a degree.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 180f), ConstructionManager.GetQuaternionFromKey(key)) < 0.1f);
        // A hair short of a whole turn is no turn, not a quarter turn carried into the next axis.
        Assert.Equal(0, ConstructionManager.GetRotationKey(Quaternion.Euler(0f, -0.01f, 0f)));
        Assert.Equal(12497501, ConstructionManager.GetOwnershipCell(new Vector3(50f, 0f, -10f)));

        // (1,0,1) and (39,0,39) share one structure cell manager and (41,0,1) gets another, so a
        // manager boundary lies between x = 39 and x = 41.
        StructureManager first = Manager.GetStructureCellManager(new Vector3(1f, 0f, 1f));
        Assert.Same(first, Manager.GetStructureCellManager(new Vector3(39f, 0f, 39f)));
        Assert.NotSame(first, Manager.GetStructureCellManager(new Vector3(41f, 0f, 1f)));
        long cell = ConstructionManager.GetCell(new Vector3(2f, 0f, 2f));
        Manager.RegisterAttachmentPoint(cell, EStructureAttachmentPointType.Wall, first, 4);
        // A second registration of the same cell and type, from the other manager, does not
        // replace the first: the entry still points at first afterwards.
        Manager.RegisterAttachmentPoint(cell, EStructureAttachmentPointType.Wall, Manager.GetStructureCellManager(new Vector3(41f, 0f, 1f)), 0);
        Assert.Same(first, Manager.AttachmentPoints[EStructureAttachmentPointType.Wall][cell].Structure);
        // One unregister call leaves the cell with no Wall entry at all.
        Manager.UnRegisterAttachmentPoint(cell, EStructureAttachmentPointType.Wall);
        Assert.False(Registered(EStructureAttachmentPointType.Wall, 2f, 0f, 2f));
    }

    [Fact]
    public void DeployingAPieceTakesItsCostAndOffersItsAttachmentPoints()
    {
        GameObject builder = HostWithBuilder(23120);
        PlayerInventory storage = builder.GetComponent<PlayerInventory>();
        ConstructionPrefab ghost = Ghost<ConstructionPrefab>("WallConstructionItem", new Vector3(4f, 0f, 4f));
        // With no planks in the inventory the deploy is refused.
        Assert.False(ghost.Deploy());

        ItemsWorld.Give(storage, EItemCode.WoodPlank, 7);
        // 7 planks given and 2 left afterwards: a wall costs 5.
        Assert.True(ghost.Deploy());
        Assert.Equal(2, storage.Count(EItemCode.WoodPlank));
        // A wall deployed at (4,0,4) offers its removal point one unit up and a Wall point two
        // units up at the same x and z, and exactly one ConstructionAttachment exists.
        Assert.True(Registered(EStructureAttachmentPointType.RemovalPoint, 4f, 1f, 4f));
        Assert.True(Registered(EStructureAttachmentPointType.Wall, 4f, 2f, 4f));
        Assert.Single(Object.FindObjectsOfType<ConstructionAttachment>());

        ItemsWorld.Give(storage, EItemCode.WoodPlank, 10);
        // The cell already holding the wall refuses a second one.
        Place(ghost, new Vector3(4f, 0f, 4f));
        Assert.False(ghost.Deploy());
        // The second spot refuses too, and the final count shows neither failed attempt charged
        // anything: 2 + 10 = 12.
        Place(ghost, new Vector3(0.25f, 0f, 0f));
        Assert.False(ghost.Deploy());
        Assert.Equal(12, storage.Count(EItemCode.WoodPlank));
    }

    [Fact]
    public void AClaimedCellTakesOnlyItsAuthorisedBuilders()
    {
        GameObject builder = HostWithBuilder(23121);
        ItemsWorld.Give(builder.GetComponent<PlayerInventory>(), EItemCode.WoodPlank, 10);
        // The stake at (30,0,30) claims the ownership cell that also holds (1,0,1), so it is the
        // owner stake returned for that point.
        OwnershipStake stake = ItemsWorld.Spawn<OwnershipStake>("OwnershipStake", new Vector3(30f, 0f, 30f));
        Assert.Same(stake, Manager.GetOwnerStake(new Vector3(1f, 0f, 1f)));

        ConstructionPrefab ghost = Ghost<ConstructionPrefab>("WallConstructionItem", new Vector3(2f, 0f, 2f));
        // Player 5 is not yet on the stake's list, so building inside the claim is refused.
        Assert.False(ghost.Deploy());
        stake.Authorize(Identity(5), builder);
        // Re-placed before the second attempt, which passes now that Authorize has added player 5.
        Place(ghost, new Vector3(2f, 0f, 2f));
        Assert.True(ghost.Deploy());
    }

    [Fact]
    public void FoundationsNeedGroundUnderThem()
    {
        GameObject builder = HostWithBuilder(23122);
        ItemsWorld.Give(builder.GetComponent<PlayerInventory>(), EItemCode.WoodPlank, 10);
        // At y = 0 the foundation ghost refuses to deploy, while an air-placement door at the same
        // point succeeds and yields exactly one DoubleDoorServer.
        Assert.False(Ghost<ConstructionPrefabFoundation>("FoundationConstructionItem", new Vector3(4f, 0f, 4f)).Deploy());
        Assert.True(Ghost<ConstructionPrefabAirPlacement>("WoodDoorDynamicConstructionItem", new Vector3(4f, 0f, 4f)).Deploy());
        Assert.Single(Object.FindObjectsOfType<DoubleDoorServer>());
    }

    [Fact]
    public void TheGhostSnapsToTheAttachmentPointInViewAndTheServerMovesIt()
    {
        HostWithBuilder(23123);
        // A Foundation attached directly at (10,0,10) registers a Wall point at (11,0.25,10), one
        // unit along x and a quarter unit up.
        Manager.GetStructureCellManager(new Vector3(10f, 0f, 10f)).AttachPassiveObject("Foundation", new Vector3(10f, 0f, 10f), Quaternion.identity);
        Assert.True(Registered(EStructureAttachmentPointType.Wall, 11f, 0.25f, 10f));
        ConstructionPrefab ghost = Singleton<NetworkManager>.Instance.NetInstantiate(Builder, "WallConstructionItem", Vector3.zero, Quaternion.identity, 0).GetComponent<ConstructionPrefab>();
        Vector3 eye = new Vector3(11f, 1.6f, 6f);
        // The look ray runs from the eye to that wall point; UpdateGhostData snaps the ghost onto
        // it and turns it to 90 degrees of yaw, and both are checked without waiting any frames.
        ghost.UpdateGhostData(eye, new Vector3(11f, 0.25f, 10f) - eye, 0);
        Assert.True((ghost.transform.position - new Vector3(11f, 0.25f, 10f)).magnitude < 0.01f);
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(ghost.transform.eulerAngles.y, 90f)) < 0.1f);
    }

    [Fact]
    public void RemovalTakesPiecesAwayAndRefundsBuiltDevices()
    {
        GameObject builder = HostWithBuilder(23124);
        PlayerInventory storage = builder.GetComponent<PlayerInventory>();
        // A Wall attached straight to the manager at (4,0,4) gives the removal point at (4,1,4)
        // used below, as the deploy test also shows.
        Manager.GetStructureCellManager(new Vector3(4f, 0f, 4f)).AttachPassiveObject("Wall", new Vector3(4f, 0f, 4f), Quaternion.identity);
        Inventory locker = ItemsWorld.Spawn<Inventory>("StorageLocker", new Vector3(8f, 0f, 8f));
        ItemsWorld.Give(locker, EItemCode.Stone, 20);

        RemovalConstructionItem removal = Ghost<RemovalConstructionItem>("RemovalConstructionItem", new Vector3(4f, 1f, 4f));
        // The removal ghost on that point takes the wall away; one frame later its removal point
        // and the scene's only ConstructionAttachment are gone.
        Assert.True(removal.Deploy());
        TestWorld.Frames(1);
        Assert.False(Registered(EStructureAttachmentPointType.RemovalPoint, 4f, 1f, 4f));
        Assert.Empty(Object.FindObjectsOfType<ConstructionAttachment>());
        // With nothing left there, a second removal on the same point fails.
        Place(removal, new Vector3(4f, 1f, 4f));
        Assert.False(removal.Deploy());

        Place(removal, new Vector3(8f, 1f, 8f));
        Assert.True(removal.Deploy());
        TestWorld.Frames(3);
        // Unity's overloaded == reports a destroyed object as null, so this confirms the locker
        // itself was destroyed.
        Assert.True(locker == null);
        // Player 5 gets one StorageLocker item back, and the locker's 20 Stone end up in a dropped
        // WorldItemCache.
        Assert.Equal(1, storage.Count(EItemCode.StorageLocker));
        Assert.Equal(20, ItemsWorld.Dropped("WorldItemCache").Count(EItemCode.Stone));

        // Foundations either side of the x=40 ownership-cell edge: the first one's manager holds
        // their common wall point, which stays when that Foundation is removed.
        ItemsWorld.Give(storage, EItemCode.WoodPlank, 10);
        Manager.GetStructureCellManager(new Vector3(38f, 0f, 10f)).AttachPassiveObject("Foundation", new Vector3(38f, 0f, 10f), Quaternion.identity);
        Manager.GetStructureCellManager(new Vector3(40f, 0f, 10f)).AttachPassiveObject("Foundation", new Vector3(40f, 0f, 10f), Quaternion.identity);
        // The removal ghost at (38,0.25,10) takes away the west Foundation; after one frame the
        // Wall point at (39,0.25,10) between the two is still registered.
        Place(removal, new Vector3(38f, 0.25f, 10f));
        Assert.True(removal.Deploy());
        TestWorld.Frames(1);
        Assert.True(Registered(EStructureAttachmentPointType.Wall, 39f, 0.25f, 10f));
        // A wall ghost spawned at the origin is steered onto the surviving point by look, as in
        // the snapping test, and deploys there.
        ConstructionPrefab wall = Ghost<ConstructionPrefab>("WallConstructionItem", Vector3.zero);
        Vector3 eye = new Vector3(39f, 1.6f, 6f);
        wall.UpdateGhostData(eye, new Vector3(39f, 0.25f, 10f) - eye, 0);
        Assert.True((wall.transform.position - new Vector3(39f, 0.25f, 10f)).magnitude < 0.01f);
        TestWorld.Frames(3);
        Assert.True(wall.Deploy());

        // A client's copies, sent the same pieces and the removal.
        TestWorld.Start();
        // View ids 41 and 42 give the west and east managers, one on each side of the x = 40 edge.
        StructureManager west = Session.Arrive("StructureManager", 41).GetComponent<StructureManager>();
        StructureManager east = Session.Arrive("StructureManager", 42).GetComponent<StructureManager>();
        int foundation = Singleton<NetworkObjectPool>.Instance.GetAttachmentId("Foundation");
        // Each add command carries the Foundation attachment id, the target cell, rotation key 0,
        // a zero byte and a final false; the command with id 0 and true is the removal.
        west.RPCStructureCommand(foundation, ConstructionManager.GetCell(new Vector3(38f, 0f, 10f)), (sbyte)0, (byte)0, false);
        east.RPCStructureCommand(foundation, ConstructionManager.GetCell(new Vector3(40f, 0f, 10f)), (sbyte)0, (byte)0, false);
        west.RPCStructureCommand(0, ConstructionManager.GetCell(new Vector3(38f, 0.25f, 10f)), (sbyte)0, (byte)0, true);
        Assert.True(Registered(EStructureAttachmentPointType.Wall, 39f, 0.25f, 10f));
        // On the client the shared point also survives the removal, but it now belongs to east,
        // the manager of the Foundation that remains.
        Assert.Same(east, Manager.AttachmentPoints[EStructureAttachmentPointType.Wall][ConstructionManager.GetCell(new Vector3(39f, 0.25f, 10f))].Structure);
    }

    [Fact]
    public void ConstructionItemsSpawnTheirGhostAndDeployOnPrimary()
    {
        GameObject builder = HostWithBuilder(23125);
        // The Workbench item is equipped, and ten updates of 0.1 s bring up its ghost as the only
        // ConstructionPrefab in the scene.
        EquippedHandlerServer handler = ItemsWorld.Equip(builder, ItemsWorld.Item(EItemCode.Workbench), 2);
        var input = new InputControls();
        for (int i = 0; i < 10; i++)
        {
            handler.UpdateEquiptment(0.1f, ref input);
        }
        ConstructionPrefab ghost = Object.FindObjectsOfType<ConstructionPrefab>().Single();
        Assert.StartsWith("WorkbenchConstructionItem", ghost.name);
        // The workbench ghost has UseResourceCost off, unlike the hammer's wall ghost in the next
        // test.
        Assert.False(ghost.UseResourceCost);
        Place(ghost, new Vector3(20f, 0f, 20f));
        input.Primary = true;
        // One update with Primary held deploys the ghost.
        handler.UpdateEquiptment(0.1f, ref input);

        // The server's Workbench is the one that is not a WorkbenchLocal, and it records player
        // 5's identity as owner.
        Workbench bench = Object.FindObjectsOfType<Workbench>().Single(x => !(x is WorkbenchLocal));
        Assert.Same(Identity(5), bench.GetComponent<DynamicStructureManager>().OwnerIdentity);
        // The builder's Workbench count is checked to be 1 after the deploy.
        Assert.Equal(1, builder.GetComponent<PlayerInventory>().Count(EItemCode.Workbench));
    }

    [Fact]
    public void TheBuildToolSwapsItsPieceOnRequest()
    {
        GameObject builder = HostWithBuilder(23126);
        EquippedHandlerServer handler = ItemsWorld.Equip(builder, ItemsWorld.Item(EItemCode.ConstructionHammer), 1);
        var input = new InputControls();
        for (int i = 0; i < 10; i++)
        {
            handler.UpdateEquiptment(0.1f, ref input);
        }
        // The hammer starts with the removal ghost.
        Assert.IsType<RemovalConstructionItem>(Object.FindObjectsOfType<ConstructionPrefab>().Single());
        ((ConstructionItem)handler.GetEquippedItem().Item).ChangePrefabServer(handler, (int)EConstructionPrefab.WallConstructionItem);
        handler.UpdateEquiptment(0.2f, ref input);
        TestWorld.Frames(2);
        ConstructionPrefab ghost = Object.FindObjectsOfType<ConstructionPrefab>().Single();
        Assert.StartsWith("WallConstructionItem", ghost.name);
        Assert.True(ghost.UseResourceCost);

        // Each piece the browser offers comes as the event its button sends.
        foreach (EConstructionPrefab piece in System.Enum.GetValues(typeof(EConstructionPrefab)))
        {
            // The same swap is driven by the network event instead of a direct call: update, two
            // frames, update again, and then the single ghost must be a clone of the requested
            // prefab.
            handler.AddEquipNetworkEvent(new NetworkEventChangeConstructionPrefab { Prefab = piece });
            handler.UpdateEquiptment(0.2f, ref input);
            TestWorld.Frames(2);
            handler.UpdateEquiptment(0.2f, ref input);
            // Unity names an instantiated clone with "(Clone)" after the prefab name, so the "("
            // makes the prefix match this piece exactly rather than a longer name that starts with
            // it.
            Assert.StartsWith(piece + "(", Object.FindObjectsOfType<ConstructionPrefab>().Single().name);
        }
        // No exception may have been logged during any of the swaps.
        Assert.False(TestWorld.Logged("Exception"));
    }

    [Fact]
    public void TrussesGoOnWallsAndFloorsOnTrusses()
    {
        GameObject builder = HostWithBuilder(23119);
        ItemsWorld.Give(builder.GetComponent<PlayerInventory>(), EItemCode.WoodPlank, 20);
        // The wall's Wall point at (4,2,4) takes the truss, the floor then deploys at (4,2.2,5),
        // and the floor registers an AdjacentFloor point 2 units along x.
        Manager.GetStructureCellManager(new Vector3(4f, 0f, 4f)).AttachPassiveObject("Wall", new Vector3(4f, 0f, 4f), Quaternion.identity);
        Assert.True(Ghost<ConstructionPrefab>("TrussConstructionItem", new Vector3(4f, 2f, 4f)).Deploy());
        Assert.True(Ghost<ConstructionPrefab>("FloorConstructionItem", new Vector3(4f, 2.2f, 5f)).Deploy());
        Assert.True(Registered(EStructureAttachmentPointType.AdjacentFloor, 6f, 2.2f, 5f));
    }

    [Fact]
    public void StakesAuthoriseTouchingPlayersAndKeepTheirNamesInSaves()
    {
        GameObject builder = HostWithBuilder(23127);
        // Message info as if sent by remote player 5 over the builder's network view; the server
        // calls below act for that sender.
        var info = ItemsWorld.Info(builder.GetComponent<uLink.NetworkView>(), Builder);
        PlayerIdentity identity = Identity(5);
        OwnershipStake stake = ItemsWorld.Spawn<OwnershipStake>("OwnershipStake", new Vector3(30f, 0f, 30f));
        // Without a touch first, the authorise request is ignored.
        stake.AuthorizeServer(info);
        Assert.Empty(stake.AuthorizedPlayers);

        // Touching the stake through the builder's interaction component makes the next request
        // count.
        stake.GetComponent<BaseUsableDevice>().StartTouch(builder.GetComponent<WorldItemInteractServer>());
        stake.AuthorizeServer(info);
        stake.ChangeTerritoryNameServer("Home", info);
        Assert.Equal(new[] { identity }, stake.AuthorizedPlayers);
        // The client string lists authorised players by name, which for player 5 is "Remote5".
        Assert.Equal("Remote5", stake.AuthorizedPlayersClient);
        Assert.Equal("Home", stake.TerritoryName);

        var stream = new uLink.BitStream(false);
        // Serialize writes into the stream, and its raw bytes are read into a second stake
        // elsewhere, which restores both the identity and the territory name.
        stake.Serialize(stream);
        OwnershipStake copy = ItemsWorld.Spawn<OwnershipStake>("OwnershipStake", new Vector3(70f, 0f, 30f));
        copy.DeSerialize(new uLink.BitStream(stream._data, false));
        Assert.Equal(new[] { identity }, copy.AuthorizedPlayers);
        Assert.Equal("Home", copy.TerritoryName);
        // Deauthorise empties the list again.
        stake.DeauthorizeServer(info);
        Assert.Empty(stake.AuthorizedPlayers);
        // Removing the stake's structure clears its claim two frames later.
        stake.GetComponent<DynamicStructureManager>().RemoveAttachmentServer(Vector3.zero);
        TestWorld.Frames(2);
        Assert.Null(Manager.GetOwnerStake(new Vector3(30f, 0f, 30f)));
    }

    [Fact]
    public void AStakeCannotGoOnClaimedLandAndItsPlacerIsAuthorised()
    {
        HostWithBuilder(23128);
        ItemsWorld.Spawn<OwnershipStake>("OwnershipStake", new Vector3(30f, 0f, 30f));
        ConstructionPrefab ghost = Ghost<ConstructionPrefabOwnershipStake>("OwnershipStakeConstructionItem", new Vector3(31f, 0f, 31f));
        // Cost is switched off, so only the claim decides the outcome.
        ghost.UseResourceCost = false;
        // (31,0,31) lies in the claim of the stake at (30,0,30), so the new stake is refused; at
        // (90,0,90) it deploys and lists only its placer.
        Assert.False(ghost.Deploy());
        Place(ghost, new Vector3(90f, 0f, 90f));
        Assert.True(ghost.Deploy());
        Assert.Equal(new[] { Identity(5) }, Manager.GetOwnerStake(new Vector3(90f, 0f, 90f)).AuthorizedPlayers);
    }

    [Fact]
    public void DoorsOpenForTheirBuilderOrTheStakesPlayersOnly()
    {
        GameObject builder = HostWithBuilder(23129);
        GameObject other = ItemsWorld.Remote(6);
        DoubleDoorServer door = ItemsWorld.Spawn<DoubleDoorServer>("WoodDoor", new Vector3(50f, 0f, 50f));
        door.GetComponent<DynamicStructureManager>().OwnerIdentity = Identity(5);
        BaseUsableDevice usable = door.GetComponent<BaseUsableDevice>();
        // Graph updates queued so far, so the door can be shown to add exactly one.
        int updates = AstarPath.active.GraphUpdates.Count;

        // Player 6 touches and asks, but without ownership or a stake the door stays shut.
        usable.StartTouch(other.GetComponent<WorldItemInteractServer>());
        usable.AU(ItemsWorld.Info(door.networkView, new uLink.NetworkPlayer(6)));
        Assert.False(door.IsOpen);
        usable.StartTouch(builder.GetComponent<WorldItemInteractServer>());
        // The owner's request opens it; 110 frames let the left side swing to 90 degrees and leave
        // one graph update centred a unit above the door's base.
        usable.AU(ItemsWorld.Info(door.networkView, Builder));
        Assert.True(door.IsOpen);
        TestWorld.Frames(110);
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(door.LeftSide.localEulerAngles.y, 90f)) < 1f);
        Assert.Equal(new Vector3(50f, 1f, 50f), AstarPath.active.GraphUpdates.Last().center);
        Assert.Equal(updates + 1, AstarPath.active.GraphUpdates.Count);

        OwnershipStake stake = ItemsWorld.Spawn<OwnershipStake>("OwnershipStake", new Vector3(45f, 0f, 45f));
        // Once a stake around the door authorises player 6, a request from player 5, who is not on
        // the stake, leaves the door as it is, and player 6's request closes it.
        stake.Authorize(Identity(6), other);
        usable.AU(ItemsWorld.Info(door.networkView, Builder));
        Assert.True(door.IsOpen);
        usable.AU(ItemsWorld.Info(door.networkView, new uLink.NetworkPlayer(6)));
        Assert.False(door.IsOpen);

        GarageDoorServer garage = ItemsWorld.Spawn<GarageDoorServer>("GarageDoorWood", new Vector3(45f, 0f, 46f));
        garage.GetComponent<BaseUsableDevice>().StartTouch(other.GetComponent<WorldItemInteractServer>());
        // A garage door in the same claim opens for player 6 and swings its Door child to -90
        // degrees about x.
        garage.GetComponent<BaseUsableDevice>().AU(ItemsWorld.Info(garage.networkView, new uLink.NetworkPlayer(6)));
        Assert.True(garage.IsOpen);
        TestWorld.Frames(110);
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(garage.Door.localEulerAngles.x, -90f)) < 1f);
    }

    [Fact]
    public void AClientsDoorSwingsAsTheServerSays()
    {
        TestWorld.Start();
        // The client copy with view id 41 carries no server component; DOP(true), as from the
        // server, drives it.
        GameObject door = Session.Arrive("WoodDoor", 41);
        TestWorld.Frames(1);
        Assert.Null(door.GetComponent<DoubleDoorServer>());
        var shown = door.GetComponent<DoubleDoorClient>();
        shown.DOP(true);
        TestWorld.Frames(10);
        // Ten frames in, the sound plays, the left side sits at 90 degrees and the offered verb is
        // DoorOpen.
        Assert.True(door.GetComponent<AudioSource>().isPlaying);
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(shown.LeftSide.localEulerAngles.y, 90f)) < 1f);
        Assert.Equal(EInteractionVerb.DoorOpen, door.GetComponent<BaseUsableDeviceClient>().DisplayData.InteractionVerb);

        GameObject garage = Session.Arrive("GarageDoorMetal", 42);
        // The metal garage starts its sound within 2 frames and finishes its -90 degree swing
        // within 10.
        garage.GetComponent<GarageDoorClient>().DOP(true);
        TestWorld.Frames(2);
        Assert.True(garage.GetComponent<AudioSource>().isPlaying);
        TestWorld.Frames(8);
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(garage.transform.Find("Door").localEulerAngles.x, -90f)) < 1f);
    }

    [Fact]
    public void FoundationGhostValidatesJustAboveTheGround()
    {
        Session.Host(23260);
        var ghost = ItemsWorld.Spawn<ConstructionPrefabFoundation>("FoundationConstructionItem", Vector3.zero);
        // Half a unit up passes the check, and five units up fails.
        Assert.True(ghost.ValidatePosition(new Vector3(0f, 0.5f, 0f), Quaternion.identity));
        Assert.False(ghost.ValidatePosition(new Vector3(0f, 5f, 0f), Quaternion.identity));
    }

    [Fact]
    public void TheFirstFoundationIsPlacedByLookOnBareGround()
    {
        GameObject builder = HostWithBuilder(23262);
        ItemsWorld.Give(builder.GetComponent<PlayerInventory>(), EItemCode.WoodPlank, 5);
        ConstructionPrefab ghost = Singleton<NetworkManager>.Instance.NetInstantiate(Builder, "FoundationConstructionItem", Vector3.zero, Quaternion.identity, 0).GetComponent<ConstructionPrefab>();
        Vector3 eye = new Vector3(10f, 1.6f, 10f);
        // Nothing is built near (10,0.5,14), so the ghost follows the look ray alone and rests on
        // that point three frames later.
        ghost.UpdateGhostData(eye, (new Vector3(10f, 0.5f, 14f) - eye).normalized, 0);
        TestWorld.Frames(3);
        Assert.True((ghost.transform.position - new Vector3(10f, 0.5f, 14f)).magnitude < 0.01f);
        Assert.True(ghost.Deploy());
        // The Wall point sits one unit to either side of the foundation and a quarter unit above
        // it, at 0.75; the side depends on the ghost's turn, so either is accepted.
        Assert.True(Registered(EStructureAttachmentPointType.Wall, 11f, 0.75f, 14f) || Registered(EStructureAttachmentPointType.Wall, 9f, 0.75f, 14f));
    }

    // The builder's client shows its campfire ghost valid looking 55 degrees down, at the free
    // ground about 1.1 m ahead of its feet.
    [Fact]
    public void CampfireGhostIsValidLookingSteeplyDownAtFreeGround()
    {
        TestWorld.Start();
        // The eye is taken from the local player's camera pivot.
        Vector3 eye = UITests.Player().GetComponentInChildren<CamPivot>().transform.position;
        var ghost = Session.Arrive("CampfireConstructionItem", 42, true).GetComponent<ConstructionPrefab>();
        // Two look updates, the first followed by 3 frames and the second by none, so the check
        // sees the result of the latest update.
        foreach (int frames in new[] { 3, 0 })
        {
            ghost.UpdateGhostData(eye, Quaternion.Euler(55f, 0f, 0f) * Vector3.forward, 0);
            TestWorld.Frames(frames);
        }
        Assert.True(ghost.GhostVersion.activeSelf);
    }

    [Fact]
    public void SurfaceGhostGoesOnTheBuiltPieceInView()
    {
        HostWithBuilder(23261);
        Manager.GetStructureCellManager(new Vector3(4f, 0f, 4f)).AttachPassiveObject("Wall", new Vector3(4f, 0f, 4f), Quaternion.identity);
        ConstructionPrefab ghost = Singleton<NetworkManager>.Instance.NetInstantiate(Builder, "TorchConstructionItem", Vector3.zero, Quaternion.identity, 0).GetComponent<ConstructionPrefab>();
        // From (4,1.6,2) looking along +z, the ray meets the wall at (4,0,4).
        ghost.UpdateGhostData(new Vector3(4f, 1.6f, 2f), Vector3.forward, 0);
        // On the wall's near face, turned out of it.
        Assert.True((ghost.transform.position - new Vector3(4f, 1.6f, 3.9f)).magnitude < 0.01f);
        // Its forward points back toward the eye, along -z.
        Assert.True(Vector3.Angle(ghost.transform.forward, Vector3.back) < 0.1f);
        TestWorld.Frames(3);
        ghost.UseResourceCost = false;
        // With cost off, the deploy puts the FireTorchServer at the ghost's position on the face.
        Assert.True(ghost.Deploy());
        Assert.True((Object.FindObjectsOfType<FireTorchServer>().Single().transform.position - new Vector3(4f, 1.6f, 3.9f)).magnitude < 0.01f);
    }
}
