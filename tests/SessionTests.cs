/*
 * Runs networking scenarios for the game, covering both hosting in the test process and child
 * processes. The Session helper fakes incoming network objects and RPCs by calling the receivers
 * through reflection, and replays the server's accept path for a player. It launches the start
 * program or a master-server program as child processes and collects their output into lists under
 * a lock. For held scenarios, a TCP listener on the master-server port accepts connections but
 * never answers, and MapHosts points the game's host names at a port through an environment
 * variable. SessionTests uses a distinct port per test.
 */
using System;
using Assets.Scripts.Core;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Steamworks;
using UnityEngine;
using Xunit;
using NetworkPlayer = uLink.NetworkPlayer;

/// <summary>
/// Hosting in the test process, other processes as clients or master server, and the server's
/// side of a join that has passed the licence check.
/// </summary>
internal static class Session
{
    public static GameManager Game => Singleton<GameManager>.Instance;

    public static NetworkManager Net => Singleton<NetworkManager>.Instance;

    /// <summary>
    /// The sender becomes a NetworkPlayer, the timestamps are zero and the view is null. RPC
    /// receivers take this info as their last argument.
    /// </summary>
    public static uLink.NetworkMessageInfo Info(int sender) => new uLink.NetworkMessageInfo(new NetworkPlayer(sender), 0, 0, 0, null);

    /// <summary>
    /// Two frames are enough to reach Hosting. Otherwise the assertion message dumps the whole game
    /// log.
    /// </summary>
    public static void Host(int port, bool headless = true)
    {
        TestWorld.Start(headless);
        TestWorld.Run("host " + port);
        TestWorld.Frames(2);
        Assert.True(EGameState.Hosting == Game.State, string.Join("\n", TestWorld.Log));
    }

    /// <summary>
    /// A network object as the server's instantiate message makes it on this client (owned: the
    /// owner's instantiate, which makes the owner's copy).
    /// </summary>
    public static GameObject Arrive(string prefab, int id, bool owned = false)
    {
        // The view id is owned by the server, as it is for objects the server creates.
        var view = new uLink.NetworkViewID(id, NetworkPlayer.server);
        // INS and OINS carry the prefab's numeric pool identifier, not its name.
        ushort identifier = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig(prefab).Identifier;
        if (owned)
        {
            Net.OINS(view, identifier, Vector3.zero, Quaternion.identity, 0, Info(0));
        }
        else
        {
            Net.INS(view, identifier, Vector3.zero, Quaternion.identity, 0, Info(0));
        }
        // The object is found again through the view the instantiate message registered.
        return Net.FindView(view).gameObject;
    }

    /// <summary>
    /// A network prefab that the set-up pools on the server.
    /// </summary>
    public static string PooledPrefab()
    {
        NetworkObjectPool pool = Singleton<NetworkObjectPool>.Instance;
        // The first prefab whose server config is pooled is chosen. First throws if no prefab is
        // pooled.
        return pool.NetworkPrefabObjects.First(x => pool.GetPrefabConfig(x.name).Server.IsPooled).name;
    }

    /// <summary>
    /// Runs an RPC receiver as uLink does for a message from this player.
    /// </summary>
    public static void Call(object target, string rpc, int sender, params object[] args)
    {
        // The search includes non-public methods, so private RPC receivers can be called.
        MethodInfo method = target.GetType().GetMethod(rpc, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        try
        {
            // The sender's message info goes after the caller's arguments, matching the receiver
            // signature.
            method.Invoke(target, args.Append(Info(sender)).ToArray());
        }
        catch (TargetInvocationException e)
        {
            // Rethrowing the inner exception lets tests see the receiver's own exception instead
            // of the reflection wrapper.
            throw e.InnerException;
        }
    }

    /// <summary>
    /// What the server does once the licence check accepts a player (GameManager.AcceptPlayer),
    /// then the client's "structures built"; gives the spawned player entity.
    /// </summary>
    public static GameObject Join(int player, ulong steamId, string name, bool admin = false)
    {
        // AcceptPlayer is private, so it is reached through reflection with the player, the steam
        // id and the name.
        typeof(GameManager).GetMethod("AcceptPlayer", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(Game, new object[] { new NetworkPlayer(player), new CSteamID(steamId), name });
        if (admin)
        {
            Game.SetAdmin(new CSteamID(steamId));
        }
        TestWorld.Frames(3);
        // The client's structures-built message is played as sent by this same player, which lets
        // the server spawn its entity.
        Call(Singleton<ConstructionManager>.Instance, "StructureBuildCompleted", player);
        TestWorld.Frames(2);
        // The spawned entity's starting loot is cleared before it is returned.
        return Unpacked(GameManager.GetPlayerEntity(new NetworkPlayer(player)));
    }

    /// <summary>
    /// The tests start a player with an empty backpack, not with the prefab's starting loot.
    /// </summary>
    public static GameObject Unpacked(GameObject player)
    {
        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        // Every inventory slot is reset to its default value in place.
        Array.Clear(inventory.Items, 0, inventory.Items.Length);
        inventory.Invalidate();
        return player;
    }

    /// <summary>
    /// Runs frames in real time until the condition holds.
    /// </summary>
    public static bool WaitFor(Func<bool> condition, int seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        // The condition is checked before any frame runs, so a condition that already holds
        // returns true at once.
        while (!condition())
        {
            // A timeout returns false instead of throwing, so callers can assert with their own
            // message. Some callers use WaitFor(() => false, 1) as a one-second pause that still
            // runs frames.
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            TestWorld.Frames(1);
            Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>
    /// This process as a client of a dedicated server (the start program on port + 1), held at the
    /// licence check, connected, by a master server on port that never answers.
    /// </summary>
    public static void HeldClient(int port, System.Action test, bool headless = true)
    {
        // The listener accepts connections but sends nothing, so a client checking its licence
        // through this port stays held.
        var silent = new TcpListener(IPAddress.Loopback, port);
        silent.Start();
        MapHosts(port);
        var output = new List<string>();
        // The server is given a steam id built from the port; port 23030, for example, appends 31.
        // It hosts on port + 1.
        Process server = Server(output, "76561190000000" + (port - 23000 + 1), "host " + (port + 1));
        try
        {
            // The test waits until the server's output shows it has started before this process
            // connects.
            Assert.True(WaitFor(() => Has(output, "started on")), string.Join("\n", output));
            TestWorld.Start(headless);
            TestWorld.Run("connect 127.0.0.1:" + (port + 1));
            Assert.True(WaitFor(() => Game.State == EGameState.Connected));
            test();
        }
        finally
        {
            // In the finally block, the host map is cleared first, then the listener is stopped
            // and the server killed, even if the test failed.
            MapHosts(0);
            silent.Stop();
            Stop(server);
        }
    }

    /// <summary>
    /// This process hosts on port + 1 and the start program connects to it as a client, held at the
    /// licence check by a master server on port that never answers; the test gets its output.
    /// </summary>
    public static void HostWithHeldClient(int port, string steamId, Action<Process, List<string>> test)
    {
        var silent = new TcpListener(IPAddress.Loopback, port);
        silent.Start();
        MapHosts(port);
        var output = new List<string>();
        // The client stays null if Host fails, so the finally block only stops a process that was
        // actually started.
        Process client = null;
        try
        {
            Host(port + 1);
            client = Client(output, steamId, "connect 127.0.0.1:" + (port + 1));
            test(client, output);
        }
        finally
        {
            MapHosts(0);
            silent.Stop();
            if (client != null)
            {
                Stop(client);
            }
        }
    }

    /// <summary>
    /// The start program as a client of this test's server; its output is collected.
    /// </summary>
    public static Process Client(List<string> output, string steamId, params string[] lines)
    {
        return Start(output, steamId, false, lines);
    }

    /// <summary>
    /// The start program as a dedicated server (-batchmode); its output is collected.
    /// </summary>
    public static Process Server(List<string> output, string steamId, params string[] lines)
    {
        return Start(output, steamId, true, lines);
    }

    private static Process Start(List<string> output, string steamId, bool headless, string[] lines)
    {
        Process process = TestWorld.StartProgram(steamId, headless, lines);
        // Output events arrive on another thread, so each line is added under the list's lock.
        // Null data, sent when the stream ends, is stored as an empty string.
        process.OutputDataReceived += (s, e) => { lock (output) { output.Add(e.Data ?? string.Empty); } };
        // Output events are only raised after BeginOutputReadLine starts the asynchronous reads.
        process.BeginOutputReadLine();
        return process;
    }

    public static bool Has(List<string> output, string text)
    {
        // The lock is the same one the output handler takes, so the list is never read while a
        // line is being added.
        lock (output)
        {
            return output.Any(x => x.Contains(text));
        }
    }

    /// <summary>
    /// The master-server replacement on this port, with masterserver.example and updates.example
    /// sent to it.
    /// </summary>
    public static Process MasterServer(int port)
    {
        string dll = Path.Combine(AppContext.BaseDirectory, "MasterServer.dll");
        // The master-server program runs under dotnet from the test output folder, with the port
        // as its only argument.
        var info = new ProcessStartInfo("dotnet", dll + " " + port) { RedirectStandardOutput = true, UseShellExecute = false };
        Process process = Process.Start(info);
        // Reading the first output line blocks until the program reports that it is listening, so
        // no request is sent before it is ready.
        Assert.Contains("listening", process.StandardOutput.ReadLine());
        MapHosts(port);
        return process;
    }

    public static void MapHosts(int port)
    {
        // Port 0 removes the variable. Any other port maps both host names to the loopback address
        // on that port.
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", port == 0 ? null : "masterserver.example=127.0.0.1:" + port + ",updates.example=127.0.0.1:" + port);
    }

    public static void Stop(Process process)
    {
        // The process is killed only if it is still running, but WaitForExit runs in both cases so
        // it has fully exited before the test goes on.
        if (!process.HasExited)
        {
            process.Kill();
        }
        process.WaitForExit();
    }
}

public class SessionTests
{
    [Fact]
    public void SpawnedObjectGetsAViewAndGoesBackToThePoolOnDestroy()
    {
        Session.Host(23020);
        // The prefab name is upper-cased here, so the lookup must ignore case.
        GameObject first = Session.Net.NetInstantiate(Session.PooledPrefab().ToUpper(), new Vector3(1, 2, 3), Quaternion.identity, 0);
        uLink.NetworkView view = first.GetComponent<uLink.NetworkView>();
        // Past the scene's fixed ids (1-10) and what the world's spawners placed on hosting.
        int id = view.viewID.id;
        Assert.True(id > 10);
        Assert.Equal(new Vector3(1, 2, 3), first.transform.position);
        Assert.Same(view, Session.Net.FindView(view.viewID));

        Session.Net.NetDestroy(view);
        // Destroying a pooled object deactivates it and unregisters its view id.
        Assert.False(first.activeSelf);
        Assert.Null(Session.Net.FindView(new uLink.NetworkViewID(id, NetworkPlayer.server)));
        GameObject second = Session.Net.NetInstantiate(Session.PooledPrefab(), Vector3.zero, Quaternion.identity, 0);
        // The next instantiate reuses the same pooled object but gives it a new view id.
        Assert.Same(first, second);
        Assert.NotEqual(id, second.GetComponent<uLink.NetworkView>().viewID.id);
        // An unknown prefab gives null, not an exception.
        Assert.Null(Session.Net.NetInstantiate("NoSuchPrefab", Vector3.zero, Quaternion.identity, 0));
    }

    [Fact]
    public void ClientRefusedByTheLicenceCheck()
    {
        Session.Host(23021);
        var output = new List<string>();
        // The client uses a steam id the host's licence check refuses.
        Process client = Session.Client(output, "76561190000000111", "connect 127.0.0.1:23021");
        try
        {
            Assert.True(Session.WaitFor(() => Session.Has(output, "Licence check failed")), string.Join("\n", output));
            // The start program is a display client: Steam's client and crash reporting started.
            Assert.True(Session.Has(output, "Steam client Initialized"));
            Assert.True(Session.Has(output, "Crash reporting started for project YOUR_UNITY_PROJECT_ID, version 18, user 76561190000000111"));
            Assert.False(Session.Has(output, "Exception"), string.Join("\n", output));
            // The host logs that the client connected and began authenticating before it was
            // refused.
            Assert.True(TestWorld.Logged("connected, authenticating"));
            // After the refusal the connection is dropped and no player is counted.
            Assert.True(Session.WaitFor(() => uLink.Network.connections.Length == 0));
            Assert.Equal(0, Session.Game.GetPlayerCount());
        }
        finally
        {
            Session.Stop(client);
        }
    }

    [Fact]
    public void BannedPlayerIsTurnedAwayBeforeAuthentication()
    {
        Session.Host(23022);
        TestWorld.Run("ban 76561190000000112");
        var output = new List<string>();
        Process client = Session.Client(output, "76561190000000112", "connect 127.0.0.1:23022");
        try
        {
            Assert.True(Session.WaitFor(() => Session.Has(output, "Banned from server")), string.Join("\n", output));
            // The ban stops the connection before any licence check message reaches the client.
            Assert.False(Session.Has(output, "Licence check"));
        }
        finally
        {
            Session.Stop(client);
        }
    }

    [Fact]
    public void JoinedPlayerSpawnsOnceItsStructuresAreBuilt()
    {
        Session.Host(23023);
        var identity = new PlayerIdentity(new CSteamID(76561190000000113), "ann");
        // The identity is mapped to player 4 by hand, with no real connection behind it.
        identity.ConnectedNetworkPlayer = new NetworkPlayer(4);
        Session.Game.GetIdentityMap()[new NetworkPlayer(4)] = identity;
        ConstructionManager construction = Singleton<ConstructionManager>.Instance;
        construction.StartCoroutine(construction.InitClientStructures(identity));
        TestWorld.Frames(5);
        // The client-structures coroutine stays waiting until player 4 reports that its structures
        // are built.
        Assert.False(identity.IsLoaded);
        Session.Call(construction, "StructureBuildCompleted", 4);
        Assert.True(identity.IsLoaded);

        Session.Call(construction, "StructureBuildCompleted", 9);
        // Player 9 has no identity, so the call only logs a failure.
        Assert.True(TestWorld.Logged("StructureBuildCompleted failed, no identity"));

        GameObject entity = Session.Join(5, 76561190000000114, "bob");
        Assert.NotNull(entity);
        // The full join path gives an entity whose view is owned by the joining player.
        Assert.Equal(new NetworkPlayer(5), entity.GetComponent<uLink.NetworkView>().owner);
        Assert.True(Session.Game.GetIdentity(76561190000000114).IsLoaded);
    }

    [Fact]
    public void ClientBuildsStructureMeshesThenAsksToSpawn()
    {
        TestWorld.Start();
        ConstructionManager construction = Singleton<ConstructionManager>.Instance;
        construction.BuildStructures();
        TestWorld.Frames(5);
        // Loading progress reaches 0.8 within 5 frames, then 0.9 after 60 more, when the client
        // asks to spawn.
        Assert.Equal(0.8f, Session.Game.LoadingProgress);
        TestWorld.Frames(60);
        Assert.Equal(0.9f, Session.Game.LoadingProgress);
        Assert.True(TestWorld.Logged("Requesting Spawn"));
    }

    [Fact]
    public void ClientInAGroupGetsItsObjectsAndLosesThemOnLeaving()
    {
        // The licence check is held while the test drives the server.
        Session.HostWithHeldClient(23024, "76561190000000115", (client, output) =>
        {
            Assert.True(Session.WaitFor(() => uLink.Network.connections.Length == 1));
            NetworkPlayer player = uLink.Network.connections[0];
            // Another player's entity is created, owned by player 7, and its object group is read
            // from its view.
            GameObject other = Session.Net.NetInstantiate(new NetworkPlayer(7), "Player", new Vector3(5, 0, 5), Quaternion.identity, 0);
            int group = Session.Net.GetObjectGroup(other.GetComponent<uLink.NetworkView>());
            Session.Net.InitPlayer(player);
            // Each try clears the output, sends "lowlod 1" to the client's input and waits up to 5
            // seconds for its reply. It then checks for the expected text, retrying for up to 10
            // seconds while group changes reach the client.
            Func<string, bool> proxies = text => Session.WaitFor(() =>
            {
                lock (output)
                {
                    output.Clear();
                }
                client.StandardInput.WriteLine("lowlod 1");
                Session.WaitFor(() => Session.Has(output, "players to Low lod"), 5);
                return Session.Has(output, text);
            }, 10);
            Assert.True(proxies("Set -1 players"));
            Session.Net.AddPlayerToGroup(player, group);
            // The expected reply changes when the player joins the object's group. It changes back
            // when the player leaves or the object is destroyed.
            Assert.True(proxies("Set 0 players"));
            Session.Net.RemovePlayerFromGroup(player, group);
            Assert.True(proxies("Set -1 players"));
            Session.Net.AddPlayerToGroup(player, group);
            Assert.True(proxies("Set 0 players"));
            Session.Net.NetDestroy(other.GetComponent<uLink.NetworkView>());
            Assert.True(proxies("Set -1 players"));

            // The server stops while a spawn still waits to go to the player.
            Session.Net.RemovePlayerFromGroup(player, group);
            Session.Net.NetInstantiate(new NetworkPlayer(7), "Player", new Vector3(5, 0, 5), Quaternion.identity, 0);
            Session.Net.AddPlayerToGroup(player, group);
            Session.Game.Disconnect();
            TestWorld.Frames(10);
            // A spawn still queued for the player when the server disconnects must not raise an
            // exception in the deferred spawn loop.
            Assert.False(TestWorld.Logged("Exception in deferred spawn loop"), string.Join("\n", TestWorld.Log));
        });
    }

    [Fact]
    public void AJoiningClientGetsThePiecesBuiltBeforeAndWhileItIsThere()
    {
        // The licence check is held; the test accepts the client after a piece was built.
        Session.HostWithHeldClient(23033, "76561190000000119", (client, output) =>
        {
            ConstructionManager construction = Singleton<ConstructionManager>.Instance;
            // This piece is built before the client is accepted.
            construction.GetStructureCellManager(new Vector3(10f, 0f, 10f)).AttachPassiveObject("Foundation", new Vector3(10f, 0f, 10f), Quaternion.identity);
            // The test waits for the client to send its auth ticket, then pauses for one second
            // while frames run.
            Assert.True(Session.WaitFor(() => Session.Has(output, "Auth ticket")));
            Session.WaitFor(() => false, 1);
            // The real connection is accepted under the client's own steam id.
            typeof(GameManager).GetMethod("AcceptPlayer", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Session.Game, new object[] { uLink.Network.connections[0], new CSteamID(76561190000000119), "ann" });
            Assert.True(Session.WaitFor(() => Session.Game.GetIdentity(76561190000000119).IsLoaded), string.Join("\n", output));
            // The client built the one cell's pieces it was sent ("." a structure manager).
            lock (output)
            {
                // This is an element match: some output line must be exactly ".".
                Assert.Contains(".", output);
            }
            // A piece far away, in a cell whose manager is spawned while the client is there.
            construction.GetStructureCellManager(new Vector3(1000f, 0f, 1000f)).AttachPassiveObject("Foundation", new Vector3(1000f, 0f, 1000f), Quaternion.identity);
            // Here WaitFor is expected to time out: in 5 seconds, no command may name an unknown
            // structure manager.
            Assert.False(Session.WaitFor(() => Session.Has(output, "RPCStructureCommand for unknown"), 5), string.Join("\n", output));
        });
    }

    // A client 250 m from the centre holds its own gun's preloads (to fire and claim
    // with) and another player's arrows.
    [Fact]
    public void AFarClientGetsItsOwnPreloadsAndAnotherPlayersShots()
    {
        Session.HostWithHeldClient(23052, "76561190000000150", (client, output) =>
        {
            Assert.True(Session.WaitFor(() => uLink.Network.connections.Length == 1));
            NetworkPlayer far = uLink.Network.connections[0];
            // Accepted under another id, so its own join stays held at the licence check.
            EquippedHandlerServer own = Session.Join(far.id, 76561190000000151, "ann").GetComponent<EquippedHandlerServer>();
            // The joined player is moved to x = 250 and the other player is placed 2 m away.
            own.transform.position = new Vector3(250f, 0f, 0f);
            EquippedHandlerServer other = CombatWorld.Player(new Vector3(252f, 0f, 0f));
            CombatWorld.Hold(own, EItemCode.BoltAction, 1);
            CombatWorld.Hold(other, EItemCode.Bow, 1);
            // Its cells are now those around x=250.
            TestWorld.Frames(60);
            CombatWorld.Think(own, 4);
            CombatWorld.Think(other, 4);
            var shots = UnityEngine.Object.FindObjectsOfType<NetworkEntityManagerProjectileServer>();
            // After two Think calls of 4, eight projectile servers are expected.
            Assert.Equal(8, shots.Length);
            // Every shot's group must include the far client as a subscriber, including shots from
            // its own gun.
            Assert.All(shots, x => Assert.Contains(far, Session.Net.GetNetworkGroupData(x.networkView, out bool _).SubscribedPlayers));
        });
    }

    [Fact]
    public void ALootCacheArrivesOnAClientWithoutRollingLoot()
    {
        TestWorld.Start();
        GameObject cache = Session.Arrive("LootCache", 41);
        TestWorld.Frames(2);
        // The client copy keeps its Inventory but loses GiveLootOnSpawn, so it never tries to give
        // loot.
        Assert.NotNull(cache.GetComponent<Inventory>());
        Assert.Null(cache.GetComponent<GiveLootOnSpawn>());
        Assert.False(TestWorld.Logged("Can't give items from client to server"), string.Join("\n", TestWorld.Log));
    }

    [Fact]
    public void BufferedRpcsAreKeptForLateJoinersUntilRemoved()
    {
        Session.Host(23026);
        GameObject entity = Session.Join(3, 76561190000000116, "ann");
        uLink.NetworkView view = entity.GetComponent<uLink.NetworkView>();
        // Counts the buffered RPCs with this name on the entity's view in its group data.
        Func<string, int> buffered = name => Session.Net.GetNetworkGroupData(view, out bool _).Views
            .First(x => x.NetworkView == view).BufferedRPCs.Count(x => x.RPCName == name);
        Assert.Equal(1, buffered("UpdateName"));
        Session.Call(Session.Game, "ChangeNameServer", 3, "bob");
        Assert.Equal("bob", Session.Game.GetIdentity(76561190000000116).Name);
        // The rename replaces the buffered UpdateName instead of adding a second one.
        Assert.Equal(1, buffered("UpdateName"));

        HurtMonoBehavior sender = entity.GetComponent<HurtMonoBehavior>();
        sender.RPC("Probe", uLink.RPCMode.OthersBuffered, 1);
        sender.RPC("Probe", uLink.RPCMode.Others, 2);
        // Only the OthersBuffered call is buffered; the plain Others call is not.
        Assert.Equal(1, buffered("Probe"));
        sender.RemoveAllRPCs();
        // RemoveAllRPCs clears every buffered RPC on the view, including UpdateName.
        Assert.Equal(0, buffered("Probe") + buffered("UpdateName"));
    }

    [Fact]
    public void WorldItemsKeepTheirRestStateForLateJoinersAndGoWhenLost()
    {
        Session.Host(23032);
        GameObject resting = Session.Net.NetInstantiate("WorldItem", new Vector3(3, 0, 3), Quaternion.identity, 0);
        // This item is placed 5000 units below the world and is expected to be destroyed.
        GameObject lost = Session.Net.NetInstantiate("WorldItem", new Vector3(4, -5000, 4), Quaternion.identity, 0);
        TestWorld.Frames(300);
        uLink.NetworkView view = resting.GetComponent<uLink.NetworkView>();
        List<string> buffered = Session.Net.GetNetworkGroupData(view, out bool _).Views.First(x => x.NetworkView == view).BufferedRPCs.Select(x => x.RPCName).ToList();
        // After 300 frames, the resting item's buffered RPCs are exactly "CUR" and "R", whatever
        // order they were buffered in.
        Assert.Equal(new[] { "CUR", "R" }, buffered.OrderBy(x => x));
        Assert.True(lost == null);
    }

    [Fact]
    public void PrefabsAndInstancesAreFoundAndReused()
    {
        TestWorld.Start();
        NetworkObjectPool pool = Singleton<NetworkObjectPool>.Instance;
        NetworkInstantiateConfigInternal player = pool.GetPrefabConfig("PLAYER");
        Assert.Same(player, pool.GetPrefabConfig(player.Identifier));
        // Identifier 0 matches no prefab.
        Assert.Null(pool.GetPrefabConfig(0));
        RuntimeAssetManager assets = Singleton<RuntimeAssetManager>.Instance;
        // Prefab lookups ignore case: the lower-case name loads the same object as the player's
        // server prefab.
        Assert.Same(player.Server.Prefab.gameObject, assets.LoadPrefab("player"));
        Assert.Same(assets.LoadPrefab("Effects/Nothing"), assets.LoadPrefab("Effects/Nothing"));

        ClassInstancePool instances = Singleton<ClassInstancePool>.Instance;
        List<Scratch> taken = Enumerable.Range(0, 5).Select(x => instances.GetNewInstance<Scratch>()).ToList();
        instances.ReleaseInstance(taken[2]);
        // A released instance is handed out first by the next request.
        Assert.Same(taken[2], instances.GetNewInstance<Scratch>());
        // The other four were not released, so the request after that gets a new object.
        Assert.DoesNotContain(instances.GetNewInstance<Scratch>(), taken);
    }

    private class Scratch
    {
    }

    [Fact]
    public void OwnersEventsRunOnTheServerAtTheirTime()
    {
        Session.Host(23027);
        GameObject entity = Session.Join(3, 76561190000000117, "ann");
        var manager = entity.GetComponent<NetworkEntityManagerBase>();
        // Event types are sorted by full name in ordinal order. The byte written below is the
        // teleport type's index in this list.
        List<Type> types = typeof(NetworkEvent).Assembly.GetTypes().Where(x => x.IsSubclassOf(typeof(NetworkEvent)) && !x.IsAbstract)
            .OrderBy(x => x.FullName, StringComparer.Ordinal).ToList();
        Func<Vector3, uLink.BitStream> teleport = target =>
        {
            var stream = new uLink.BitStream(false);
            // The stream starts with the entity time, then the type byte, then the event, which is
            // due 10 ticks later.
            stream.WriteInt32(manager.EntityTime);
            stream.WriteByte((byte)types.IndexOf(typeof(NetworkEventTeleport)));
            new NetworkEventTeleport { ExecutionTime = manager.EntityTime + 10, TargetPosition = target, Recipients = ENetworkEventRecipients.Server }.WriteStream(stream);
            // The written bytes are wrapped again as a stream the receiver can read.
            return new uLink.BitStream(stream._data, false);
        };
        var router = entity.GetComponent<PlayerServerRPCRouter>();
        // Player 4 does not own the entity, so its teleport to x = 30 is ignored. The owner's
        // teleport is not applied at once, but within 80 frames.
        Session.Call(router, "NE", 4, teleport(new Vector3(30, 0, 30)));
        Session.Call(router, "NE", 3, teleport(new Vector3(20, 0, 20)));
        Assert.NotEqual(20f, entity.transform.position.x);
        TestWorld.Frames(80);
        Assert.Equal(20f, entity.transform.position.x, 1);
    }

    [Fact]
    public void ServerMovesThePlayerByItsOwnersInput()
    {
        Session.Host(23028);
        GameObject entity = Session.Join(3, 76561190000000118, "ann");
        var manager = entity.GetComponent<NetworkEntityManagerBase>();
        Vector3 start = entity.transform.position;
        var router = entity.GetComponent<PlayerServerRPCRouter>();
        Func<int, int, float> input = (sender, ticks) =>
        {
            var stream = new uLink.BitStream(false);
            stream.WriteInt32(manager.EntityTime + ticks);
            NetworkEntityManagerPlayerServer.WriteInput(stream, new InputControls { Forward = true, DirectionVector = Vector3.right });
            Session.Call(router, "C", sender, new uLink.BitStream(stream._data, false));
            // Returns the horizontal distance the entity has moved from its start position.
            return Vector2.Distance(new Vector2(start.x, start.z), new Vector2(entity.transform.position.x, entity.transform.position.z));
        };
        // One tick ahead is not enough to move. Player 4's input is ignored because the entity
        // belongs to player 3.
        Assert.Equal(0f, input(3, 1));
        Assert.Equal(0f, input(4, 20));
        // Twenty ticks of the owner's forward input move the entity more than 1 unit.
        Assert.True(input(3, 20) > 1f);
    }

    [Fact]
    public void ProxyInterpolatesBetweenServerUpdates()
    {
        TestWorld.Start();
        GameObject proxy = Session.Arrive("Player", 40);
        var router = proxy.GetComponent<PlayerProxyRPCRouter>();
        foreach (int tick in new[] { 100, 110 })
        {
            var stream = new uLink.BitStream(false);
            stream.WriteInt32(tick);
            stream.WriteVector3(Vector3.forward);
            // The two updates put x at 0 for tick 100 and at 10 for tick 110.
            stream.WriteVector3(new Vector3(tick - 100, 0, 0));
            stream.WriteByte(5);
            stream.WriteByte(4);
            Session.Call(router, "P", 0, new uLink.BitStream(stream._data, false));
        }
        var seen = new List<float>();
        for (int i = 0; i < 60; i++)
        {
            TestWorld.Frames(1);
            seen.Add(proxy.transform.position.x);
        }
        Assert.Contains(seen, x => x > 1f && x < 9f);
        // The proxy must pass through some point strictly between the two positions, never move
        // backwards, and never go past 10.
        Assert.True(seen.Zip(seen.Skip(1), (a, b) => b >= a).All(x => x) && seen.Last() <= 10f);
    }

    [Fact]
    public void ObjectsAreStrippedByRole()
    {
        // A door's client copy drops the server's part; the server keeps it.
        TestWorld.Start();
        Assert.Null(Session.Arrive("WoodDoor", 41).GetComponent<DoubleDoorServer>());
        // The same process then hosts, and the server's copy of the door keeps DoubleDoorServer.
        Session.Host(23029);
        Assert.NotNull(Session.Net.NetInstantiate("WoodDoor", Vector3.zero, Quaternion.identity, 0).GetComponent<DoubleDoorServer>());

        // A built piece is copied locally, fakes its spawn and shows a second later.
        Singleton<ConstructionManager>.Instance.GetStructureCellManager(new Vector3(10f, 0f, 10f)).AttachPassiveObject("Foundation", new Vector3(10f, 0f, 10f), Quaternion.identity);
        TestWorld.Frames(2);
        Renderer renderer = UnityEngine.Object.FindObjectOfType<ConstructionAttachment>().GetComponentInChildren<Renderer>();
        // The renderer is off two frames after the build and on after another 50.
        Assert.False(renderer.enabled);
        TestWorld.Frames(50);
        Assert.True(renderer.enabled);
    }

    [Fact]
    public void HostedGameIsListedWithTheMasterServerUntilItCloses()
    {
        Process master = Session.MasterServer(23030);
        try
        {
            // Returns the first listed game, or null when the list is empty, so the test expects
            // this to be the only game listed.
            var listed = () =>
            {
                var list = new MasterServerInterface.ReqObjListGames();
                Await(MasterServerInterface.ListGames(list));
                return list.Games.FirstOrDefault();
            };
            TestWorld.Start();
            TestWorld.Run("servername Test Game");
            // Hosts on port 23031 with the map "zonetest"; both are read back from the listing.
            TestWorld.Run("host 23031 zonetest");
            Assert.True(Session.WaitFor(() => listed()?.Name == "Test Game"));
            var game = listed();
            Assert.Equal(23031, game.Port);
            Assert.Equal("zonetest", game.Map);
            Assert.Equal(Guid.Empty, game.GameId);
            var refresh = new MasterServerInterface.ReqObjRefreshGame { PublicGameId = game.PublicGameId };
            Await(MasterServerInterface.RefreshGame(refresh));
            Assert.Equal("Test Game", refresh.Game.Name);

            var join = new MasterServerInterface.ReqObjJoinPlayer { GameId = Guid.NewGuid() };
            Await(MasterServerInterface.JoinPlayer(join));
            // A random game id is accepted, but the player is neither valid nor an admin.
            Assert.True(join.Success);
            Assert.False(join.ValidPlayer);
            Assert.False(join.IsAdmin);
            var official = new MasterServerInterface.ReqGetOfficialServers();
            Await(MasterServerInterface.GetOfficialServerList(official));
            Assert.Contains("127.0.0.1:12871", official.ServerList);

            Session.Game.Disconnect();
            // After the disconnect, the game leaves the listing within WaitFor's default 20
            // seconds.
            Assert.True(Session.WaitFor(() => listed() == null));
        }
        finally
        {
            Session.MapHosts(0);
            Session.Stop(master);
        }
    }

    /// <summary>
    /// Runs a request coroutine on the GameManager and runs frames until it finishes. The assertion
    /// fails if that takes more than 10 seconds.
    /// </summary>
    private static void Await(System.Collections.IEnumerator routine)
    {
        bool done = false;
        Session.Game.StartCoroutine(Then(routine, () => done = true));
        Assert.True(Session.WaitFor(() => done, 10));
    }

    private static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, Action after)
    {
        // Yielding the nested routine makes Unity finish it before the callback runs.
        yield return routine;
        after();
    }
}
