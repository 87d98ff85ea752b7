/*
 * Tests the item catalogue, player and world storage, dropped stacks, crafting, usable devices and
 * held items, each running against a hosted server or a client world set up by TestWorld and
 * Session. ItemsWorld is the shared set of helpers: it hosts a session and accepts players, builds
 * message infos and bit streams so a test can call a request's receiver directly as a chosen
 * sender, and spawns, fills and finds storages. A test first hosts (through Join or Session.Host),
 * then adds players, then sends requests or sets slots. Next it advances frames with
 * TestWorld.Frames so timed work runs, and finally asserts on item counts, stack sizes and log
 * lines.
 */
using System.Linq;
using Assets.Scripts.Core;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// A hosted world with players joined past the licence check: the test runs the server-side steps
/// a join reaches (GameManager's AcceptPlayer, then the client's StructureBuildCompleted).
/// </summary>
internal static class ItemsWorld
{
    /// <summary>
    /// The host player's Steam id, which Join also makes admin; Remote builds its own ids so they
    /// never equal this one.
    /// </summary>
    public static readonly CSteamID SteamId = new CSteamID(76561190000000001UL);

    /// <summary>
    /// The server's own network player: Join accepts the host's player under it, and Info falls
    /// back to it as the sender.
    /// </summary>
    public static uLink.NetworkPlayer Server => uLink.NetworkPlayer.server;

    /// <summary>
    /// The shared item manager; every lookup by EItemCode in these tests goes through it.
    /// </summary>
    public static GlobalItemManager Items => Singleton<GlobalItemManager>.Instance;

    /// <summary>
    /// The host's own player (owned by the server), for the console words a client types.
    /// </summary>
    public static GameObject Join(int port, bool admin = true)
    {
        // Hosting comes first, so SetAdmin and Accept run against a live session; the tests that
        // type "g" commands keep admin at its default of true.
        Session.Host(port);
        if (admin)
        {
            Singleton<GameManager>.Instance.SetAdmin(SteamId);
        }
        return Accept(Server, SteamId, "Tester");
    }

    /// <summary>
    /// Another player, as if connected from elsewhere: the server's sends to it go nowhere, and
    /// the tests call its requests' receivers with it as the sender.
    /// </summary>
    public static GameObject Remote(int id)
    {
        // Each remote id gets its own Steam id and name by adding the id to a fixed base, e.g.
        // Remote(5) becomes base + 5 and "Remote5", so two remotes never collide.
        return Accept(new uLink.NetworkPlayer(id), new CSteamID(76561190000000000UL + (ulong)id), "Remote" + id);
    }

    /// <summary>
    /// Joins the player through Session and then clears the log, so a later TestWorld.Logged check
    /// sees only what the test itself caused, not the join's messages.
    /// </summary>
    private static GameObject Accept(uLink.NetworkPlayer player, CSteamID steamId, string name)
    {
        GameObject entity = Session.Join(player.id, steamId.m_SteamID, name);
        TestWorld.Log.Clear();
        return entity;
    }

    /// <summary>
    /// Lets a test call a receiver such as RPCMoveItem or AU as if a given player sent it; with no
    /// sender the server is used, which matches the host's own server-owned player from Join.
    /// </summary>
    public static uLink.NetworkMessageInfo Info(uLink.NetworkView view, uLink.NetworkPlayer? sender = null)
    {
        return new uLink.NetworkMessageInfo(sender ?? Server, 0, 0, 0, view);
    }

    public static IItem Item(EItemCode code)
    {
        return Items.GetItem((int)code);
    }

    /// <summary>
    /// An extension method, so storage.Count(EItemCode.Wood) reads like a member and totals that
    /// item across all slots.
    /// </summary>
    public static int Count(this IStorable storage, EItemCode code)
    {
        return storage.CountItem((int)code);
    }

    /// <summary>
    /// Passes on the bool from GiveItemServer; the tests ignore it and check counts instead.
    /// </summary>
    public static bool Give(IStorable storage, EItemCode code, int count)
    {
        return storage.GiveItemServer(new ItemInstance(Item(code), count));
    }

    /// <summary>
    /// The arguments as a request's stream arrives.
    /// </summary>
    public static uLink.BitStream Stream(params object[] values)
    {
        // The values are written one after another in argument order, so a receiver that reads
        // them in the same order gets them back.
        var stream = new uLink.BitStream(false);
        foreach (object value in values)
        {
            stream.Write(value);
        }
        // Wrapping the written bytes in a fresh stream gives a reader that starts at the first
        // value, as a received request does.
        return new uLink.BitStream(stream._data, false);
    }

    /// <summary>
    /// Puts the item in hotbar slot 0 and presses hotbar button 1 until the equip event has run.
    /// </summary>
    public static EquippedHandlerServer Equip(GameObject player, IItem item, int count)
    {
        player.GetComponent<PlayerInventory>().Items[0] = new ItemInstance(item, count);
        // The slot is set directly, so Invalidate is needed for the inventory to take up the
        // change before the handler looks for it.
        player.GetComponent<PlayerInventory>().Invalidate();
        EquippedHandlerServer handler = player.GetComponent<EquippedHandlerServer>();
        // Bit 1 of HotbarButtons is the first hotbar button, which selects slot 0; the other tests
        // use 2 for the second slot.
        var input = new InputControls { HotbarButtons = 1 };
        // At most 50 steps of 0.02 s, each followed by one frame; if nothing is equipped by then,
        // the handler is still returned and the caller's own asserts fail.
        for (int i = 0; i < 50 && handler.GetEquippedItem() == null; i++)
        {
            handler.UpdateEquiptment(0.02f, ref input);
            TestWorld.Frames(1);
        }
        return handler;
    }

    /// <summary>
    /// The one storage lying in the world whose name starts so ("WorldItem(" or "WorldItemCache").
    /// </summary>
    public static Inventory Dropped(string prefix)
    {
        // Single throws when there are none or several matches. "WorldItem" also matches
        // "WorldItemCache", so tests that may have both kinds use "WorldItem(" to narrow the
        // match.
        return Object.FindObjectsOfType<Inventory>().Single(x => x.name.StartsWith(prefix));
    }

    public static T Spawn<T>(string prefab, Vector3 position, uLink.NetworkPlayer owner = default(uLink.NetworkPlayer)) where T : Component
    {
        // The owner defaults to a default NetworkPlayer; tests pass one only when the spawned
        // object must belong to a given player, as with the fresh "Player".
        return Singleton<NetworkManager>.Instance.NetInstantiate(owner, prefab, position, Quaternion.identity, 0).GetComponent<T>();
    }

    public static void Put(IStorable storage, int slot, EItemCode code, int count)
    {
        storage.Items[slot] = new ItemInstance(Item(code), count);
        // As in Equip, the direct slot write has to be followed by Invalidate.
        storage.Invalidate();
    }
}

public class ItemsTests
{
    /// <summary>
    /// Runs without hosting: it checks that every code except None resolves, that id 0 does not,
    /// and that the highest static id is RoachStripesMask.
    /// </summary>
    [Fact]
    public void CatalogueHoldsEveryItemCodeWithItsFiguresAndRegistersNewItemsFrom20000()
    {
        TestWorld.Start();
        GlobalItemManager items = ItemsWorld.Items;
        foreach (EItemCode code in System.Enum.GetValues(typeof(EItemCode)).Cast<EItemCode>().Where(x => x != EItemCode.None))
        {
            Assert.True(items.GetItem((int)code) != null, code + " missing");
        }
        Assert.Null(items.GetItem(0));
        Assert.Equal((int)EItemCode.RoachStripesMask, items.MaxStaticItemId());
        Assert.Equal("WorldItem", ItemsWorld.Item(EItemCode.Stone).GetWorldPrefabName());
        Assert.Equal(255, ItemsWorld.Item(EItemCode.Stone).MaxStackSize);
        foreach (EItemCode code in new[] { EItemCode.Wood, EItemCode.Coal, EItemCode.Gasoline })
        {
            Assert.True(((IFuelItem)ItemsWorld.Item(code)).GetBurnSpeed() > 0 && ((IFuelItem)ItemsWorld.Item(code)).GetBurnTemperature() > 0);
        }
        Assert.True(((ICoolantItem)ItemsWorld.Item(EItemCode.CrudeCoolant)).GetCoolantSpeed() > 0);

        // Asks for a stack size of 300 and an id of 0. The asserts below show that registration
        // hands out 20000, the first id after the static range, and that the stack size reads back
        // as 255.
        CoolantItem extra = new CoolantItem(0, "Items/Extra", "Extra").StackSize(300);
        items.RegisterItem(extra);
        Assert.Equal(20000, extra.ItemId);
        Assert.Equal(255, extra.MaxStackSize);
        Assert.Same(extra, items.GetItem(20000));
        // Registering the same item a second time logs the duplicate instead of adding another
        // entry.
        items.RegisterItem(extra);
        Assert.True(TestWorld.Logged("Item already registered: 20000"));
    }

    [Fact]
    public void GiveCommandFillsTheAdminsStorageInFullStacks()
    {
        GameObject player = ItemsWorld.Join(23100);
        PlayerInventory storage = player.GetComponent<PlayerInventory>();
        // Fills the admin's storage in full stacks: 600 wood is split as 255 + 255 + 90, the
        // figures asserted below.
        TestWorld.Run("g 21 600");
        TestWorld.Frames(10);
        Assert.Equal(600, storage.Count(EItemCode.Wood));
        Assert.Equal(new[] { 255, 255, 90 }, storage.Items.Where(x => x != null).Select(x => x.StackSize));

        // "plank" finds WoodPlank by name; an unknown name only logs, and the plank count stays at
        // 7.
        TestWorld.Run("g plank 7");
        TestWorld.Run("g nothing 1");
        TestWorld.Frames(5);
        Assert.Equal(7, storage.Count(EItemCode.WoodPlank));
        Assert.True(TestWorld.Logged("No items found under the name nothing"));
    }

    [Fact]
    public void WhatDoesNotFitIsSpawnedAsAWorldItemThatTheUserPicksUp()
    {
        GameObject player = ItemsWorld.Join(23102);
        PlayerInventory storage = player.GetComponent<PlayerInventory>();
        // With one slot, 255 of the 300 stones fit. The other 45 (300 − 255) are spawned as a
        // WorldItem above the player.
        storage.ChangeCapacity(1);
        ItemsWorld.Items.GiveItem(ItemsWorld.Item(EItemCode.Stone), 300, storage);
        TestWorld.Frames(10);
        Assert.Equal(255, storage.Count(EItemCode.Stone));
        Inventory dropped = ItemsWorld.Dropped("WorldItem");
        Assert.Equal(45, dropped.GetSlot(0).StackSize);
        Assert.True(dropped.transform.position.y > player.transform.position.y);

        // Capacity is raised before pickup so all 45 fit. AU is sent with the server as sender,
        // which matches the host's server-owned player that is touching the item.
        storage.ChangeCapacity(50);
        var user = player.GetComponent<WorldItemInteractServer>();
        dropped.GetComponent<BaseUsableDevice>().StartTouch(user);
        dropped.GetComponent<BaseUsableDevice>().AU(ItemsWorld.Info(dropped.networkView));
        TestWorld.Frames(3);
        Assert.Equal(300, storage.Count(EItemCode.Stone));
        // Unity's overloaded == reports a destroyed object as null, so this checks that the
        // emptied world item was removed.
        Assert.True(dropped == null);
    }

    [Fact]
    public void ItemTransitionsConsumeTheItemAndGiveTheResultOnceTheirTimeIsUp()
    {
        // Wood kept in a lit fire pit's heat burns to ash, one at a time, while coal keeps it lit.
        ItemsWorld.Join(23103, false);
        // Coal sits in slot 0 and wood in slot 1. After 1500 frames the wood is still untouched;
        // after 900 more, exactly one log has turned to ash and the coal has kept the pit powered.
        CampfireMachine pit = ItemsWorld.Spawn<CampfireMachine>("FirePit", Vector3.zero);
        IStorable fire = pit.GetComponent<IStorable>();
        ItemsWorld.Put(fire, 0, EItemCode.Coal, 10);
        ItemsWorld.Put(fire, 1, EItemCode.Wood, 2);
        pit.SetPowered(true);
        TestWorld.Frames(1500);
        Assert.Equal(2, fire.Count(EItemCode.Wood));
        TestWorld.Frames(900);
        Assert.True(pit.GetPowered());
        Assert.Equal(1, fire.Count(EItemCode.Wood));
        Assert.Equal(1, fire.Count(EItemCode.Ash));
    }

    [Fact]
    public void WoodInALockerOrADroppedBagRaisesNothing()
    {
        // Only hosting, with no player joined, so no toucher or user is present while the storages
        // sit for 1200 frames.
        Session.Host(23116);
        ItemsWorld.Give(ItemsWorld.Spawn<Inventory>("StorageLocker", new Vector3(5f, 0f, 5f)), EItemCode.Wood, 3);
        ItemsWorld.Give(ItemsWorld.Spawn<Inventory>("WorldItem", new Vector3(-5f, 0f, 5f)), EItemCode.Wood, 3);
        TestWorld.Frames(1200);
        // On failure the message prints the whole log so the exception can be seen.
        Assert.False(TestWorld.Logged("Exception"), string.Join("\n", TestWorld.Log));
    }

    [Fact]
    public void ADroppedItemShowsOnClientsOnceTheServersFirstUpdateComes()
    {
        // A client world: Session.Arrive creates the client's copy of a WorldItem with view id 41,
        // and its renderer stays hidden for the first frames.
        TestWorld.Start();
        GameObject item = Session.Arrive("WorldItem", 41);
        Renderer shown = item.GetComponentInChildren<Renderer>();
        TestWorld.Frames(2);
        Assert.False(shown.enabled);
        // The update carries an int, a position and a rotation, in that order, and is handed to
        // the proxy's "R" receiver as a received stream.
        var stream = new uLink.BitStream(false);
        stream.WriteInt32(100);
        stream.WriteVector3(new Vector3(3f, 0f, 3f));
        stream.WriteQuaternion(Quaternion.identity);
        Session.Call(item.GetComponent<NetworkEntityManagerWorldItemProxy>(), "R", 0, new uLink.BitStream(stream._data, false));
        Assert.True(shown.enabled);
    }

    [Fact]
    public void ClientRequestsSplitMoveAndDropThroughThePlayersRouter()
    {
        // The host's player is owned by the server, so view.RPC to the server runs at once, and
        // the slots can be asserted right after each call with no frames in between.
        GameObject player = ItemsWorld.Join(23104);
        PlayerInventory storage = player.GetComponent<PlayerInventory>();
        uLink.NetworkView view = player.GetComponent<uLink.NetworkView>();
        ItemsWorld.Give(storage, EItemCode.Stone, 10);

        // Splitting slot 0's 10 stones leaves 5 in slot 0 and puts 5 in the first free slot, slot
        // 1.
        view.RPC("RPCSplitSlot", uLink.RPCMode.Server, (ushort)0);
        Assert.Equal(new[] { 5, 5 }, new[] { storage.GetSlot(0).StackSize, storage.GetSlot(1).StackSize });
        // The second argument is the target slot and the third the source. Moving 0 → 3 empties
        // slot 0; then 3 → 1 merges 5 + 5 into slot 1.
        view.RPC("RPCMoveItem", uLink.RPCMode.Server, view.viewID, 3, 0);
        Assert.Null(storage.GetSlot(0));
        view.RPC("RPCMoveItem", uLink.RPCMode.Server, view.viewID, 1, 3);
        Assert.Equal(10, storage.GetSlot(1).StackSize);

        view.RPC("RPCDropSlot", uLink.RPCMode.Server, (ushort)1, Vector3.zero, Vector3.forward);
        TestWorld.Frames(2);
        Assert.Equal(0, storage.Count(EItemCode.Stone));
        Inventory dropped = ItemsWorld.Dropped("WorldItem");
        Assert.Equal(10, dropped.GetSlot(0).StackSize);

        // Pulls the dropped stack straight back from the WorldItem's storage, returning all 10
        // stones.
        view.RPC("RPCAutoMoveItem", uLink.RPCMode.Server, dropped.networkView.viewID, 0, 0, 7);
        Assert.Equal(10, storage.Count(EItemCode.Stone));
    }

    // Dropped stacks leave spinning, land and rest on the ground, and stay on it when woken.
    [Fact]
    public void DroppedStacksRestOnTheGroundAndStayOnItWhenWoken()
    {
        GameObject player = ItemsWorld.Join(23790);
        uLink.NetworkView view = player.GetComponent<uLink.NetworkView>();
        // Ten single stones are dropped, each in a direction turned i × 18 − 90 degrees about up:
        // i = 0 gives −90° and i = 9 gives 72°, a 162° fan, with 5 frames between drops.
        for (int i = 0; i < 10; i++)
        {
            ItemsWorld.Give(player.GetComponent<PlayerInventory>(), EItemCode.Stone, 1);
            view.RPC("RPCDropSlot", uLink.RPCMode.Server, (ushort)0, Vector3.zero, Quaternion.AngleAxis(i * 18f - 90f, Vector3.up) * Vector3.forward);
            TestWorld.Frames(5);
        }
        Rigidbody[] dropped = Object.FindObjectsOfType<Rigidbody>().Where(x => x.name.StartsWith("WorldItem")).ToArray();
        Assert.Equal(10, dropped.Length);
        foreach (bool woken in new[] { false, true })
        {
            // When woken is false this picks no bodies, so the first pass checks the untouched
            // rest. The second pass wakes every stack and checks that each settles again.
            foreach (Rigidbody body in dropped.Where(x => woken))
            {
                body.WakeUp();
            }
            TestWorld.Frames(200);
            // A stack passes only if it is asleep and the bottom of its sphere lies no lower than
            // −0.01.
            Assert.All(dropped, x => Assert.True(x.IsSleeping() && x.GetComponent<SphereCollider>().bounds.min.y > -0.01f, "at " + x.GetComponent<SphereCollider>().bounds.min));
        }
    }

    // Stacks thrown at a wall and the overflow of "g all" rest asleep on what is below them,
    // where their clients' copies come to rest too, and those on the player fall when he walks away.
    [Fact]
    public void ThrownAndOverflowingStacksComeToRestAndFallWhenThePlayerWalksAway()
    {
        GameObject player = ItemsWorld.Join(23802);
        uLink.NetworkView view = player.GetComponent<uLink.NetworkView>();
        // A wall is placed 3 units ahead along z. The twenty drops aimed from −10° to +9° head at
        // it, so they bounce off before landing.
        Singleton<ConstructionManager>.Instance.GetStructureCellManager(new Vector3(0f, 0f, 3f)).AttachPassiveObject("Wall", new Vector3(0f, 0f, 3f), Quaternion.identity);
        for (int i = 0; i < 20; i++)
        {
            ItemsWorld.Give(player.GetComponent<PlayerInventory>(), EItemCode.Stone, 1);
            view.RPC("RPCDropSlot", uLink.RPCMode.Server, (ushort)0, Vector3.zero, Quaternion.AngleAxis(i - 10f, Vector3.up) * Vector3.forward);
            TestWorld.Frames(3);
        }
        // Twice over, so that stacks pile up on stacks that are still settling.
        TestWorld.Run("g all");
        TestWorld.Run("g all");
        (Vector3, byte[])[] rests = null;
        // The first pass leaves the player where he stands. The second moves him 8 units along x,
        // so stacks lying on him lose their support and have to fall and settle again.
        foreach (Vector3 walk in new[] { Vector3.zero, Vector3.right * 8f })
        {
            player.transform.position += walk;
            TestWorld.Frames(400);
            Rigidbody[] stacks = Object.FindObjectsOfType<Rigidbody>().Where(x => x.name.StartsWith("WorldItem")).ToArray();
            // Each rests asleep on something right below it, or on a stack it was made inside.
            foreach (Rigidbody stack in stacks)
            {
                Collider ball = stack.GetComponent<SphereCollider>();
                // A stack counts as held if a 0.3 sphere cast from its centre hits something
                // within 0.05 below it, or if it overlaps another body's collider whose centre is
                // lower.
                bool held = Physics.SphereCast(ball.bounds.center, 0.3f, Vector3.down, out RaycastHit _, 0.05f)
                    || Physics.OverlapSphere(ball.bounds.center, 0.3f).Any(x => x != ball && x.attachedRigidbody != null && x.bounds.center.y < ball.bounds.center.y);
                Assert.True(stack.IsSleeping() && held, walk + " at " + stack.position);
            }
            // Where the settled stacks lie, and their last rest updates, which their clients are sent.
            rests = rests ?? stacks.Select(x => x.GetComponent<uLink.NetworkView>()).Select(x => (x.transform.position, Session.Net.GetNetworkGroupData(x, out bool _).Views.First(y => y.NetworkView == x).BufferedRPCs.Last(y => y.RPCName == "R").Stream.Stream._data)).ToArray();
        }

        // The rests were stored only on the first pass, before the walk. A fresh client world then
        // replays each stored "R" stream onto a new copy, with ids starting at 1000.
        TestWorld.Start();
        var shown = rests.Select((rest, i) => (Session.Arrive("WorldItem", 1000 + i), rest.Item1)).ToArray();
        for (int i = 0; i < rests.Length; i++)
        {
            Session.Call(shown[i].Item1.GetComponent<NetworkEntityManagerWorldItemProxy>(), "R", 0, new uLink.BitStream(rests[i].Item2, false));
        }
        // The server leaves a move of under 5.5 cm after a rest unsent.
        System.Func<(GameObject, Vector3), bool> there = x => (x.Item1.transform.position - x.Item2).magnitude < 0.06f;
        Assert.True(Session.WaitFor(() => shown.All(there), 5), string.Join("\n", shown.Where(x => !there(x)).Select(x => x.Item1.transform.position + " for " + x.Item2)));
    }

    [Fact]
    public void RequestsOfOthersAreRefusedUntilTheyTouchTheStorageAndWhileDeadOrOutOfRange()
    {
        // Remote 5 sends every request here through a message info naming player 5, on a host with
        // no player of its own.
        Session.Host(23105);
        GameObject other = ItemsWorld.Remote(5);
        PlayerInventory storage = other.GetComponent<PlayerInventory>();
        uLink.NetworkMessageInfo info = ItemsWorld.Info(other.GetComponent<uLink.NetworkView>(), new uLink.NetworkPlayer(5));
        Inventory bag = ItemsWorld.Spawn<Inventory>("WorldItemCache", Vector3.zero);
        ItemsWorld.Give(bag, EItemCode.Stone, 10);

        // Until player 5 touches the cache, the auto-move is refused and no stone moves. After
        // StartTouch the same request takes all 10.
        storage.RPCAutoMoveItem(ItemsWorld.Stream(bag.networkView.viewID, 0, 0, 7), info);
        Assert.Equal(0, storage.Count(EItemCode.Stone));
        bag.GetComponent<BaseUsableDevice>().StartTouch(other.GetComponent<WorldItemInteractServer>());
        storage.RPCAutoMoveItem(ItemsWorld.Stream(bag.networkView.viewID, 0, 0, 7), info);
        Assert.Equal(10, storage.Count(EItemCode.Stone));

        // Slot numbers past the storage are refused with a log line instead of changing any slot.
        storage.RPCSplitSlot(ItemsWorld.Stream((ushort)60), info);
        Assert.True(TestWorld.Logged("Client trying to split slot out of range: 60"));
        storage.RPCMoveItem(ItemsWorld.Stream(other.GetComponent<uLink.NetworkView>().viewID, 50, 0), info);
        Assert.True(TestWorld.Logged("Client trying to move item with slot out of range"));

        // While the player is dead, both the split and the drop-all are refused: slot 0 keeps its
        // 10 stones and slot 1 stays empty.
        other.GetComponent<PlayerStatManager>().Dead = true;
        storage.RPCSplitSlot(ItemsWorld.Stream((ushort)0), info);
        storage.RPCDropAll(ItemsWorld.Stream(), info);
        Assert.Equal(10, storage.GetSlot(0).StackSize);
        Assert.Null(storage.GetSlot(1));
    }

    [Fact]
    public void SyncIsBatchedWhileSuspendedAndSavesRoundTrip()
    {
        Session.Host(23106);
        GameObject player = ItemsWorld.Remote(5);
        PlayerInventory storage = player.GetComponent<PlayerInventory>();
        int invalidated = 0;
        storage.Invalidated += (sender, e) => invalidated++;
        // Giving 600 wood fills three slots, yet over 10 frames the Invalidated event fires only
        // once.
        ItemsWorld.Items.GiveItem(ItemsWorld.Item(EItemCode.Wood), 600, storage);
        TestWorld.Frames(10);
        Assert.Equal(1, invalidated);

        var stream = new uLink.BitStream(false);
        // The serialized bytes are loaded into a separate WorldItemCache. Its capacity and its
        // three stacks (255, 255, 90) come back the same.
        storage.Serialize(stream);
        Inventory copy = ItemsWorld.Spawn<Inventory>("WorldItemCache", Vector3.zero);
        copy.DeSerialize(new uLink.BitStream(stream._data, false));
        Assert.Equal(storage.Capacity, copy.Capacity);
        Assert.Equal(new[] { 255, 255, 90 }, Enumerable.Range(0, 3).Select(i => copy.GetSlot(i).StackSize));
    }

    [Fact]
    public void DeathDropsTakeTheBackpackSlotsAndWhatAlwaysDrops()
    {
        Session.Host(23107);
        GameObject player = ItemsWorld.Remote(5);
        PlayerInventory storage = player.GetComponent<PlayerInventory>();
        storage.Items[0] = new ItemInstance(ItemsWorld.Item(EItemCode.Spear), 1);
        storage.Items[1] = new ItemInstance(ItemsWorld.Item(EItemCode.Stone), 20);
        storage.Items[20] = new ItemInstance(ItemsWorld.Item(EItemCode.Bow), 1);
        // With an argument of 15, the drop takes the stone in slot 1 and the bow in slot 20, but
        // not the spear in slot 0. The cache's capacity equals the two stacks taken.
        var cache = (Inventory)storage.DropSlots(15);
        Assert.Equal(2, cache.Capacity);
        Assert.Equal(20, cache.Count(EItemCode.Stone));
        Assert.Equal(1, cache.Count(EItemCode.Bow));
        Assert.Equal(1, storage.Count(EItemCode.Spear));
        // With nothing left to drop, a second call returns null and no cache is made.
        Assert.Null(storage.DropSlots(15));
    }

    [Fact]
    public void AdminSnapshotIsReplayedAsStartingLoot()
    {
        GameObject player = ItemsWorld.Join(23108);
        PlayerInventory storage = player.GetComponent<PlayerInventory>();
        ItemsWorld.Give(storage, EItemCode.Flint, 12);
        // Saves the admin's current items as the spawn snapshot; the flint count read after
        // GiveStartingLoot is checked against the 12 saved.
        player.GetComponent<uLink.NetworkView>().RPC("SaveSpawnItems", uLink.RPCMode.Server);
        storage.FindItem((int)EItemCode.Flint, 12);
        storage.GiveStartingLoot();
        Assert.Equal(12, storage.Count(EItemCode.Flint));

        // A new player gets the prefab's starting loot; a loot cache rolls its own on spawn.
        PlayerInventory fresh = ItemsWorld.Spawn<PlayerInventory>("Player", Vector3.zero, new uLink.NetworkPlayer(9));
        Assert.Equal(1, fresh.Count(EItemCode.ConstructionHammer));
        Assert.InRange(fresh.Count(EItemCode.MouldyOwrong), 1, 3);
        Inventory cache = ItemsWorld.Spawn<Inventory>("LootCache", Vector3.zero);
        Assert.InRange(cache.Count(EItemCode.MouldyOwrong), 1, 3);
    }

    [Fact]
    public void CraftingTakesTheMaterialsOnceAndGivesTheItemAfterItsCraftTime()
    {
        GameObject player = ItemsWorld.Join(23109);
        PlayerInventory storage = player.GetComponent<PlayerInventory>();
        WorkbenchLocal bench = player.GetComponent<WorkbenchLocal>();
        // Recipe 0 takes 5 wood and 5 flint at the moment it is queued (12 → 7 and 10 → 5). The
        // hatchet is not there after 240 frames but is after 260.
        Assert.Equal(76, bench.RecipeDefinitions.Count);
        ItemsWorld.Give(storage, EItemCode.Wood, 12);
        ItemsWorld.Give(storage, EItemCode.Flint, 10);
        bench.SetRecipeIndex(0);
        bench.StartCraftingSelected();
        Assert.Equal(7, storage.Count(EItemCode.Wood));
        Assert.Equal(5, storage.Count(EItemCode.Flint));
        Assert.Single(bench.ItemQueue);
        TestWorld.Frames(240);
        Assert.Equal(0, storage.Count(EItemCode.StoneHatchet));
        TestWorld.Frames(20);
        Assert.Equal(1, storage.Count(EItemCode.StoneHatchet));
        Assert.Empty(bench.ItemQueue);
    }

    [Fact]
    public void CraftingRefusesMissingMaterialsAndAFullQueueAndACancelRefunds()
    {
        GameObject player = ItemsWorld.Join(23110);
        PlayerInventory storage = player.GetComponent<PlayerInventory>();
        WorkbenchLocal bench = player.GetComponent<WorkbenchLocal>();
        // With no wood, recipe 2 cannot start and nothing is queued.
        bench.SetRecipeIndex(2);
        bench.StartCraftingSelected();
        Assert.Empty(bench.ItemQueue);

        ItemsWorld.Give(storage, EItemCode.Wood, 100);
        // Four starts are tried, but the queue holds only three. Each start takes 20 wood, so 100
        // − 3 × 20 = 40 is left.
        for (int i = 0; i < 4; i++)
        {
            bench.StartCraftingSelected();
        }
        Assert.Equal(3, bench.ItemQueue.Count);
        Assert.Equal(40, storage.Count(EItemCode.Wood));

        // Cancelling entry 1 refunds its 20 wood (40 → 60); index 5 is past the queue and changes
        // nothing. The two crafts left yield 2 × 40 = 80 planks.
        bench.ClientCancelItem(1);
        bench.ClientCancelItem(5);
        TestWorld.Frames(2);
        Assert.Equal(2, bench.ItemQueue.Count);
        Assert.Equal(60, storage.Count(EItemCode.Wood));
        TestWorld.Frames(60);
        Assert.Equal(80, storage.Count(EItemCode.WoodPlank));
    }

    [Fact]
    public void AWorldBenchCraftsFromItsOwnStorageForTouchingPlayersOnly()
    {
        Session.Host(23115);
        GameObject player = ItemsWorld.Remote(5);
        Workbench bench = ItemsWorld.Spawn<Workbench>("Workbench", player.transform.position);
        IStorable storage = bench.GetComponent<IStorable>();
        ItemsWorld.Give(storage, EItemCode.Wood, 20);
        var info = ItemsWorld.Info(bench.networkView, new uLink.NetworkPlayer(5));
        // Before player 5 touches the bench, both requests are ignored and the queue stays empty.
        bench.RPCSetRecipeIndex(2, info);
        bench.RPCStartCraftingSelected(info);
        Assert.Empty(bench.ItemQueue);
        bench.GetComponent<BaseUsableDevice>().StartTouch(player.GetComponent<WorldItemInteractServer>());
        // After touching, the recipe is taken from the bench's own storage, so all 20 wood go from
        // there and 40 planks land back in it.
        bench.RPCSetRecipeIndex(2, info);
        bench.RPCStartCraftingSelected(info);
        Assert.Equal(0, storage.Count(EItemCode.Wood));
        TestWorld.Frames(30);
        Assert.Equal(40, storage.Count(EItemCode.WoodPlank));
    }

    [Fact]
    public void DevicesAreUsedOnlyByTouchingPlayersAndExclusiveOnesByOneAtATime()
    {
        Session.Host(23111);
        GameObject first = ItemsWorld.Remote(5);
        GameObject second = ItemsWorld.Remote(6);
        // The locker is placed far from the remotes, so in the first part of this test only
        // touching gives access.
        BaseUsableDevice usable = ItemsWorld.Spawn<BaseUsableDevice>("StorageLocker", new Vector3(60f, 0f, 60f));
        usable.ExclusiveUse = true;
        int begun = 0;
        int ended = 0;
        usable.OnBeginUseEvent += x => begun++;
        usable.OnEndUseEvent += x => ended++;
        var info5 = ItemsWorld.Info(usable.networkView, new uLink.NetworkPlayer(5));
        var info6 = ItemsWorld.Info(usable.networkView, new uLink.NetworkPlayer(6));

        // Without a touch, use is denied and logged.
        usable.AU(info5);
        Assert.True(TestWorld.Logged("Player denied permission to StorageLocker"));
        usable.StartTouch(first.GetComponent<WorldItemInteractServer>());
        usable.StartTouch(second.GetComponent<WorldItemInteractServer>());
        // The device is exclusive, so while player 5 uses it player 6's request does not begin a
        // use: begun stays 1.
        usable.AU(info5);
        usable.AU(info6);
        Assert.Equal(1, begun);
        Assert.Same(first.GetComponent<WorldItemInteractServer>(), usable.GetCurrentUser());
        // Ending player 5's use frees the device for player 6. Then EndTouch by player 6 ends that
        // use as well, so ended reaches 2 and no user is left.
        usable.AEU(info5);
        usable.AU(info6);
        Assert.Equal(2, begun);
        usable.EndTouch(second.GetComponent<WorldItemInteractServer>());
        Assert.Equal(2, ended);
        Assert.Null(usable.GetCurrentUser());

        // Raising MinDistanceDontDeny to 200 lets player 5 use the device again after EndTouch,
        // with no touch.
        usable.MinDistanceDontDeny = 200f;
        usable.EndTouch(first.GetComponent<WorldItemInteractServer>());
        usable.AU(info5);
        Assert.Equal(3, begun);
        // Near enough but not touching: the exclusive device is still held by the first.
        usable.AU(info6);
        Assert.Equal(3, begun);
    }

    [Fact]
    public void HotbarAndMouseWheelPickTheHeldItemAndDropItemDropsIt()
    {
        Session.Host(23112);
        GameObject player = ItemsWorld.Remote(5);
        PlayerInventory storage = player.GetComponent<PlayerInventory>();
        // The spear sits in slot 0 (hotbar 1) and the bow in slot 1.
        EquippedHandlerServer handler = ItemsWorld.Equip(player, ItemsWorld.Item(EItemCode.Spear), 1);
        storage.Items[1] = new ItemInstance(ItemsWorld.Item(EItemCode.Bow), 1);
        storage.Invalidate();
        Assert.Equal(EItemCode.Spear, Held(handler, new InputControls()));
        Assert.Equal(EItemCode.Bow, Held(handler, new InputControls { MouseWheelDown = true }));
        Assert.Equal(EItemCode.Spear, Held(handler, new InputControls { MouseWheelUp = true }));
        // Bit 1 << 4 selects a hotbar slot that is empty, so nothing is held. A value of 2 selects
        // slot 1, the bow.
        Assert.Equal(EItemCode.None, Held(handler, new InputControls { HotbarButtons = 1 << 4 }));
        Assert.Equal(EItemCode.Bow, Held(handler, new InputControls { HotbarButtons = 2 }));

        // DropItem drops the held bow into a WorldItem; "WorldItem(" keeps a WorldItemCache from
        // matching.
        Held(handler, new InputControls { DropItem = true });
        Assert.Equal(0, storage.Count(EItemCode.Bow));
        Assert.Equal(1, ItemsWorld.Dropped("WorldItem(").Count(EItemCode.Bow));
        Assert.Null(handler.GetEquippedItem());
    }

    /// <summary>
    /// Applies the input for one 0.02 s step, then runs ten more frames with no input so the switch
    /// can finish. Returns None when nothing is held.
    /// </summary>
    private static EItemCode Held(EquippedHandlerServer handler, InputControls input)
    {
        handler.UpdateEquiptment(0.02f, ref input);
        var none = new InputControls();
        for (int i = 0; i < 10; i++)
        {
            TestWorld.Frames(1);
            handler.UpdateEquiptment(0.02f, ref none);
        }
        return handler.GetEquippedItem() == null ? EItemCode.None : (EItemCode)handler.GetEquippedItem().Item.ItemId;
    }

    [Fact]
    public void EatingTakesOneFromTheStackAfterItsCountdownAndAppliesItsEffects()
    {
        Session.Host(23113);
        GameObject player = ItemsWorld.Remote(5);
        IEntityFluidEffect health = player.GetComponent<EntityStats>().GetFluidEffect(EEntityFluidEffectType.Health);
        // Health starts at 50 so the food's effect shows: after eating it reads 55.
        health.SetValue(50f, EntityEffectSourceData.None);
        EquippedHandlerServer handler = ItemsWorld.Equip(player, ItemsWorld.Item(EItemCode.MouldyOwrong), 3);
        var input = new InputControls { Primary = true };
        // Primary is held for 14 steps of 0.1 s (1.4 s) with no bite taken. After 10 more steps
        // (2.4 s in all) one of the three is eaten.
        for (int i = 0; i < 14; i++)
        {
            handler.UpdateEquiptment(0.1f, ref input);
        }
        Assert.Equal(3, handler.GetEquippedItem().StackSize);
        for (int i = 0; i < 10; i++)
        {
            handler.UpdateEquiptment(0.1f, ref input);
        }
        Assert.Equal(2, handler.GetEquippedItem().StackSize);
        Assert.Equal(55f, health.GetValue());
    }

    [Fact]
    public void AWornBackpackOpensMoreStorageUntilTakenOff()
    {
        Session.Host(23114);
        GameObject player = ItemsWorld.Remote(5);
        PlayerInventory storage = player.GetComponent<PlayerInventory>();
        var info = ItemsWorld.Info(player.GetComponent<uLink.NetworkView>(), new uLink.NetworkPlayer(5));
        Held(player.GetComponent<EquippedHandlerServer>(), new InputControls { HotbarButtons = 1 });
        // Without a backpack the storage has 25 slots.
        Assert.Equal(25, storage.Capacity);
        ItemsWorld.Give(storage, EItemCode.BackPack, 1);
        // The backpack is moved from slot 0 to slot 14; 60 frames later capacity is 50.
        storage.RPCMoveItem(ItemsWorld.Stream(player.GetComponent<uLink.NetworkView>().viewID, 14, 0), info);
        Assert.Equal(EItemCode.BackPack, (EItemCode)storage.GetSlot(14).Item.ItemId);
        TestWorld.Frames(60);
        Assert.Equal(50, storage.Capacity);

        // Slot 40 lies inside the larger capacity only. Moving the backpack on to slot 15 brings
        // capacity back to 25, and the 5 stones are still counted.
        storage.Items[40] = new ItemInstance(ItemsWorld.Item(EItemCode.Stone), 5);
        storage.RPCMoveItem(ItemsWorld.Stream(player.GetComponent<uLink.NetworkView>().viewID, 15, 14), info);
        TestWorld.Frames(60);
        Assert.Equal(25, storage.Capacity);
        Assert.Equal(5, storage.Count(EItemCode.Stone));
    }
}
