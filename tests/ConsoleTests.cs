/*
 * Drives the game's console end to end: each test starts a local world with TestWorld.Start or
 * hosts with Session.Host, types lines through TestWorld.Run or invokes RPCs by name through
 * Session.Call, and then checks the log, the shared ServerConfig, the game state or objects in the
 * scene. The tests share global singletons, PlayerPrefs and files in the working folder such as
 * banlist.txt, so each one begins by setting up its own session before running any command. Many
 * checks advance frames first, because hosting, saving, teleporting and pooling finish on later
 * frames rather than during the call. Each hosting test uses its own port.
 */
using System.IO;
using System.Linq;
using Assets.Scripts.Core;
using Steamworks;
using UnityEngine;
using Xunit;

public class ConsoleTests
{
    /// <summary>
    /// Read again on every access, so it follows whichever ServerConfig the current Session.Game
    /// holds after a test restarts or rehosts.
    /// </summary>
    private static ServerConfig Config => Session.Game.ServerConfig;

    /// <summary>
    /// Asks the log buffer for the entry at int.MaxValue with the flag set; the tests use this to
    /// read the newest line, with any colour tags still in its stored text.
    /// </summary>
    private static string NewestLine() => Singleton<ConsoleManager>.Instance.LogLines.GetTime(int.MaxValue, true).Text;

    [Fact]
    public void LineIsTrimmedEchoedRunAndKeptWithItsColour()
    {
        TestWorld.Start();
        // Outer spaces are dropped before the echo. The command word is matched without regard to
        // case, so "FooBar" is echoed as typed but reported unknown as "foobar".
        TestWorld.Run("  FooBar Baz ");
        Assert.True(TestWorld.Logged("> FooBar Baz"));
        Assert.Equal("Unknown command: foobar", NewestLine());
        // Unity log types are wrapped by severity: warnings in yellow and errors in red, while the
        // plain unknown-command line above carries no tag.
        Debug.LogWarning("careful");
        Assert.Equal("<color=yellow>careful</color>", NewestLine());
        Debug.LogError("broken");
        Assert.Equal("<color=red>broken</color>", NewestLine());
        // lowlod with no argument throws inside the command. The console catches the exception and
        // logs its message, so the test goes on.
        TestWorld.Run("lowlod");
        Assert.True(TestWorld.Logged("Exception executing command: Index was outside"));
    }

    // A line typed in the console panel shows once; autoexec's lines and their output show too.
    [Fact]
    public void PanelShowsATypedLineOnceAndAutoexecsLines()
    {
        TestWorld.Start();
        // The file is written before the rebuild below so that the new setup pass runs its single
        // line "hello" as if it were typed.
        File.WriteAllText(Path.Combine(TestWorld.Folder, "autoexec.cfg"), "hello\n");
        // Disconnecting and resetting the loop before GameSetup.Build lets the game be rebuilt
        // fresh, and that is the pass in which the autoexec output appears.
        uLink.Network.Disconnect();
        EngineLoop.Reset();
        GameSetup.Build(true);
        EngineLoop.RunFrame();
        ConsoleUIManager console = Singleton<ConsoleUIManager>.Instance;
        // onEndEdit is the panel's submit path. Invoking it stands in for pressing enter, and the
        // one frame that follows lets the panel refresh its text.
        console.Input.onEndEdit.Invoke("typed");
        TestWorld.Frames(1);

        string shown = console.LogText.text;
        Assert.Contains("> hello", shown);
        Assert.Contains("Unknown command: hello", shown);
        // Splitting the text into lines and requiring exactly one match fails if the typed line is
        // echoed twice.
        Assert.Single(shown.Split('\n'), x => x == "> typed");
    }

    /// <summary>
    /// With no map word the default DiemensLand is used. A given map name is stored lowercased, so
    /// ZoneTest becomes zonetest.
    /// </summary>
    [Theory]
    [InlineData("host 23001", "DiemensLand")]
    [InlineData("host 23002 ZoneTest", "zonetest")]
    public void HostStartsAServerOnTheMap(string line, string map)
    {
        TestWorld.Start();
        TestWorld.Run(line);
        // Two frames pass before the state reads Hosting.
        TestWorld.Frames(2);
        Assert.Equal(EGameState.Hosting, Session.Game.State);
        Assert.True(uLink.Network.isServer);
        Assert.Equal(map, Config.Map);
        // A connect is refused while hosting, whatever the address.
        TestWorld.Run("connect 127.0.0.1:23001");
        Assert.True(TestWorld.Logged("Already connected or hosting"));
    }

    [Theory]
    [InlineData("connect", "Invalid format, host must be of the format 192.168.1.1:123")]
    [InlineData("connect 127.0.0.1:port", "Invalid format, host must be of the format 192.168.1.1:123")]
    [InlineData("host", "Invalid format. Expected: host <port> <map> <loadgame>")]
    [InlineData("host 12x", "Invalid format. Expected: host <port> <map> <loadgame>")]
    public void BadSessionWordsExplainTheForm(string line, string message)
    {
        TestWorld.Start();
        TestWorld.Run(line);
        Assert.True(TestWorld.Logged(message));
        Assert.Equal(EGameState.Ready, Session.Game.State);
    }

    [Fact]
    public void ConnectToNoServerFallsBackToReady()
    {
        TestWorld.Start();
        TestWorld.Run("connect 127.0.0.1:23003");
        // The state moves to Connecting at once. With nothing listening on the port, the attempt
        // fails later, so the test polls with a limit of 10 for the return to Ready.
        Assert.Equal(EGameState.Connecting, Session.Game.State);
        Assert.True(Session.WaitFor(() => Session.Game.State == EGameState.Ready, 10));
        Assert.True(TestWorld.Logged("Failed to connect"));
    }

    [Fact]
    public void BanUnbanAndAddAdmin()
    {
        TestWorld.Start();
        // ban works without hosting: it writes the id to banlist.txt, updates BanManager in memory
        // and announces the ban in red chat.
        TestWorld.Run("ban 76561190000000042");
        Assert.Contains("76561190000000042", File.ReadAllLines("banlist.txt"));
        Assert.True(Singleton<BanManager>.Instance.IsBanned(76561190000000042));
        Assert.True(TestWorld.Logged("Chat: <color=#FF0000>Player Banned</color>"));

        TestWorld.Run("unban 76561190000000042");
        Assert.True(TestWorld.Logged("User unbanned"));
        Assert.False(Singleton<BanManager>.Instance.IsBanned(76561190000000042));
        Assert.DoesNotContain("76561190000000042", File.ReadAllLines("banlist.txt"));
        // A second unban of the same id reports "User not found".
        TestWorld.Run("unban 76561190000000042");
        Assert.True(TestWorld.Logged("User not found"));

        TestWorld.Run("addadmin 76561190000000043");
        Assert.True(Session.Game.GetIdentity(76561190000000043).IsAdmin);
        // A negative number is refused, because the command wants a steamid64.
        TestWorld.Run("ban -5");
        Assert.True(TestWorld.Logged("Invalid format, you must enter steamid64"));
        // kick is refused unless the game is the server.
        TestWorld.Run("kick 7656 spam");
        Assert.True(TestWorld.Logged("Must be executed on the server"));
    }

    [Fact]
    public void KickAndAdminMessageWhileHosting()
    {
        Session.Host(23004);
        // Joins a fake player with net id 3 and name "cat". kick finds the target by id and logs
        // the target's name with the reason.
        Session.Join(3, 76561190000000044, "cat");
        TestWorld.Run("adminmessage Hello There");
        Assert.True(TestWorld.Logged("Chat: <color=#FF0000>Hello There</color>"));
        TestWorld.Run("kick 76561190000000044 Spamming");
        Assert.True(TestWorld.Logged("Kicking cat: Spamming"));
        TestWorld.Run("kick 999 Spamming");
        Assert.True(TestWorld.Logged("No player found with id 999"));
        // A kick with no reason word is refused.
        TestWorld.Run("kick 7656");
        Assert.True(TestWorld.Logged("Must supply a reason"));
    }

    [Fact]
    public void RconRunsOnlyForAdminsAndSendsTheLogBack()
    {
        Session.Host(23005);
        Session.Join(3, 76561190000000045, "admin", true);
        Session.Join(4, 76561190000000046, "guest");
        ConsoleManager console = Singleton<ConsoleManager>.Instance;
        // The reply that RPC AppendServerLog carries back to the sender.
        System.Func<string> reply = () => typeof(ConsoleManager).GetField("_tempCapture", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(console).ToString();
        // Runs the RCON RPC as if player 3, an admin, had sent it. The command runs on the server,
        // and the captured reply starts with the line echoed after SVR>>>.
        Session.Call(console, "RCON", 3, "servername My Server");
        Assert.Equal("My Server", Config.GameName);
        Assert.Contains("SVR>>> servername My Server", reply());
        // dumpview with a bad argument throws, and the exception text ends up in the captured
        // reply.
        Session.Call(console, "RCON", 3, "dumpview x");
        Assert.Contains("Exception: ", reply());

        // Player 4 joined without admin rights, so its RCON changes nothing and the name set above
        // stays.
        Session.Call(console, "RCON", 4, "servername Guest Server");
        Assert.Equal("My Server", Config.GameName);

        // The client-side rcon word needs a connection, which a hosting server does not count as.
        TestWorld.Run("rcon servername x");
        Assert.True(TestWorld.Logged("Must be connect to a server"));
    }

    [Fact]
    public void ServerIdentityAndCapacityWords()
    {
        TestWorld.Start();
        TestWorld.Run("servername My Server");
        TestWorld.Run("maxplayers 100");
        TestWorld.Run("targetfps 30");
        TestWorld.Run("queryport 27016");
        TestWorld.Run("loadbalancerframebudget 20");
        // The values are limited on the way in: maxplayers 100 is stored as 60, and
        // loadbalancerframebudget 20 is stored as 50. queryport sets MasterServerPort.
        Assert.Equal("My Server", Config.GameName);
        Assert.Equal(60, Config.MaxPlayers);
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(27016, Config.MasterServerPort);
        Assert.Equal(50, Config.FrameBudget);
        // Given no argument, a word prints its current value as "name = value".
        TestWorld.Run("queryport");
        Assert.True(TestWorld.Logged("queryport = 27016"));

        // While hosting, max players can only be lowered. After hosting at 20, raising to 30 is
        // refused and lowering to 10 is taken.
        TestWorld.Run("maxplayers 20");
        TestWorld.Run("host 23006");
        TestWorld.Frames(2);
        TestWorld.Run("maxplayers 30");
        Assert.True(TestWorld.Logged("Can't increase max players while a server is running"));
        TestWorld.Run("maxplayers 10");
        Assert.Equal(10, Config.MaxPlayers);
    }

    [Fact]
    public void ServerRuleWords()
    {
        TestWorld.Start();
        TestWorld.Run("autobackupinterval 30");
        TestWorld.Run("combatlogtimeout 5");
        // Loot mode 3 maps to EServerPlayerLootMode.Everything. spawncooldown takes the speed
        // first and then the increment.
        TestWorld.Run("playerlootmode 3");
        TestWorld.Run("spawncooldown 2 7");
        Assert.Equal(30f, Config.AutoBackupInterval);
        Assert.Equal(5f, Config.CombatLogTimeout);
        Assert.Equal(EServerPlayerLootMode.Everything, Config.PlayerLootMode);
        Assert.Equal(2f, Config.RespawnTimeCooldownSpeed);
        Assert.Equal(7f, Config.RespawnTimeCooldownIncrement);
        TestWorld.Run("autobackupinterval");
        Assert.True(TestWorld.Logged("autobackupinterval = 30"));
        // A loot mode of 9 is refused with the usage message.
        TestWorld.Run("playerlootmode 9");
        Assert.True(TestWorld.Logged("Invalid use of playerlootmode"));

        TestWorld.Run("host 23007");
        TestWorld.Frames(2);
        // Respawn values are locked while hosting, so the speed stays 2.
        TestWorld.Run("spawncooldown 3 3");
        Assert.Equal(2f, Config.RespawnTimeCooldownSpeed);
        Assert.True(TestWorld.Logged("Cannot change respawn vars while hosting"));
    }

    [Fact]
    public void SaveQuitAndChangeLevel()
    {
        TestWorld.Start();
        TestWorld.Run("saveserver");
        Assert.True(TestWorld.Logged("Must be executed on the server"));
        TestWorld.Run("host 23008");
        TestWorld.Frames(2);
        // The save finishes over several frames, so five frames pass before the file is checked at
        // GameSerializer.GetSavePath.
        TestWorld.Run("saveserver mysave");
        TestWorld.Frames(5);
        Assert.True(File.Exists(GameSerializer.GetSavePath("mysave")));

        // changelevel keeps the game Hosting and stores the new map, lowercased.
        TestWorld.Run("changelevel zonetest");
        TestWorld.Frames(2);
        Assert.Equal(EGameState.Hosting, Session.Game.State);
        Assert.Equal("zonetest", Config.Map);

        // "quit 1" followed by cancelquit leaves no quit requested, even 100 frames later.
        TestWorld.Run("quit 1");
        TestWorld.Run("cancelquit");
        TestWorld.Frames(100);
        Assert.False(Application.IsQuitRequested);
        // A plain quit requests exit within 10 frames and writes an autosave named after the
        // current map, so after changelevel zonetest it is autosave_zonetest.
        TestWorld.Run("quit");
        TestWorld.Frames(10);
        Assert.True(Application.IsQuitRequested);
        Assert.True(File.Exists(GameSerializer.GetSavePath("autosave_zonetest")));
    }

    [Fact]
    public void ItemWordsNeedAJoinedClientAndGiveOnlyToAdmins()
    {
        TestWorld.Start();
        TestWorld.Run("g 1 5");
        TestWorld.Run("itemlist");
        // Both words are refused without a joined client, so the message appears exactly twice.
        // That count holds only if Start left no such line in the log.
        Assert.Equal(2, TestWorld.Log.FindAll(x => x.Contains("Must be client connected to a server.")).Count);

        Session.Host(23010);
        GameObject admin = Session.Join(3, 76561190000000047, "admin", true);
        GameObject guest = Session.Join(4, 76561190000000048, "guest");
        GlobalItemManager items = Singleton<GlobalItemManager>.Instance;
        foreach (int player in new[] { 3, 4 })
        {
            // Both players send the same GiveItemRPC stream. Only the admin's inventory gains item
            // id 1, and empty slots are null, hence the null checks.
            Session.Call(items, "GiveItemRPC", player, ItemsWorld.Stream(false, 1, 2));
        }
        Assert.Contains(admin.GetComponent<Inventory>().Items, x => x != null && x.Item.ItemId == 1);
        Assert.DoesNotContain(guest.GetComponent<Inventory>().Items, x => x != null && x.Item.ItemId == 1);
    }

    [Fact]
    public void SpawnTeleportAndCreativeWords()
    {
        TestWorld.Start();
        TestWorld.Run("creativemode 1");
        Assert.True(ConstructionItem.CreativeMode);
        TestWorld.Run("creativemode 0");
        Assert.False(ConstructionItem.CreativeMode);
        // kill and teleport both need a connection, so each logs "Not connected to a server" once,
        // making two in all.
        TestWorld.Run("kill");
        TestWorld.Run("teleport ann bob");
        Assert.Equal(2, TestWorld.Log.FindAll(x => x.Contains("Not connected to a server")).Count);

        Session.Host(23011);
        GameObject ann = Session.Join(3, 76561190000000049, "Ann", true);
        GameObject bob = Session.Join(4, 76561190000000050, "Bob");
        bob.transform.position = new Vector3(40, 0, 40);
        // The players joined as "Ann" and "Bob" but are named here in lowercase, so names are
        // matched without regard to case.
        TestWorld.Run("teleport ann bob");
        TestWorld.Run("teleport ann nobody");
        TestWorld.Frames(50);
        Assert.True(TestWorld.Logged("Teleported ann to bob"));
        Assert.True(TestWorld.Logged("No player named nobody"));
        // After 50 frames the teleported player stands at the target's x and z, compared to one
        // decimal place.
        Assert.Equal(40f, ann.transform.position.x, 1);
        Assert.Equal(40f, ann.transform.position.z, 1);

        // The guest's spawn request is ignored and the admin's goes through, which leaves exactly
        // one WorldItemUsableServer at (6, 0, 6).
        Session.Call(Session.Net, "SpawnPrefabServer", 4, "WorldItem", new Vector3(5, 0, 5));
        Session.Call(Session.Net, "SpawnPrefabServer", 3, "WorldItem", new Vector3(6, 0, 6));
        Assert.Single(Object.FindObjectsOfType<WorldItemUsableServer>());
        Assert.Equal(new Vector3(6, 0, 6), Object.FindObjectOfType<WorldItemUsableServer>().transform.position);
    }

    [Fact]
    public void WorldMaintenanceWords()
    {
        Session.Host(23012);
        Session.Net.NetInstantiate("WorldItem", Vector3.zero, Quaternion.identity, 0);
        Session.Net.NetInstantiate("WorldItem", Vector3.one, Quaternion.identity, 0);
        // destroyall takes the prefab name in lowercase and reports how many objects it removed.
        // One frame lets both destructions finish.
        TestWorld.Run("destroyall worlditem");
        TestWorld.Frames(1);
        Assert.True(TestWorld.Logged("Destroyed 2 objects"));
        Assert.Empty(Object.FindObjectsOfType<WorldItemUsableServer>());
        // Nothing has spawned creatures, so refreshai removes 0.
        TestWorld.Run("refreshai");
        Assert.True(TestWorld.Logged("Removed 0 creatures"));

        RestrictedInventory cargo = Session.Net.NetInstantiate("Roach", Vector3.zero, Quaternion.identity, 0).GetComponent<RestrictedInventory>();
        Assert.NotNull(cargo);
        // stockvehicles fills every restricted slot of the vehicle's RestrictedInventory.
        TestWorld.Run("stockvehicles");
        Assert.All(cargo.Restrictions, x => Assert.NotNull(cargo.Items[x.SlotNumber]));
    }

    [Fact]
    public void AppearanceAndLodWords()
    {
        TestWorld.Start();
        TestWorld.Run("changeskin 2");
        Assert.True(TestWorld.Logged("Must be client connected to a server."));
        // Names must be 3 to 13 characters long, so "ab" is refused.
        TestWorld.Run("changename ab");
        Assert.True(TestWorld.Logged("Names must be between 3 and 13 characters"));
        TestWorld.Run("changename Alice");
        // A valid name set offline leaves no PlayerName preference behind.
        Assert.False(PlayerPrefs.HasKey("PlayerName"));

        CharacterAnimationInputs inputs = Session.Arrive("Player", 50).GetComponent<CharacterAnimationInputs>();
        // lowlod 1 switches the character's animation inputs to low LOD and logs the change, and
        // lowlod 0 switches them back.
        TestWorld.Run("lowlod 1");
        Assert.True(inputs.UseLowLod);
        Assert.True(TestWorld.Logged("players to Low lod"));
        TestWorld.Run("lowlod 0");
        Assert.False(inputs.UseLowLod);
    }

    [Fact]
    public void DiagnosticWords()
    {
        TestWorld.Start();
        // A MeshFilter with no mesh assigned is what find reports as a missing mesh.
        new GameObject("Empty").AddComponent<MeshFilter>();
        TestWorld.Run("find");
        Assert.True(TestWorld.Logged("Found missing mesh"));
        TestWorld.Run("unloadassets");
        Assert.True(TestWorld.Logged("current Mono memory allocated"));
        TestWorld.Run("playerid");
        Assert.True(TestWorld.Logged(Session.Game.LocalIdentifier.ToString()));
        TestWorld.Run("debug 1");
        Assert.True(InstantDebug.IsDebug);
        // debug accepts 1 here but refuses 2 with its usage message.
        TestWorld.Run("debug 2");
        Assert.True(TestWorld.Logged("Invalid use of debug"));
        TestWorld.Run("serverstatus");
        Assert.True(TestWorld.Logged("Not connected to a server"));

        // After one frame, the server pool for the pooled prefab holds 3 objects.
        TestWorld.Run("expandpools 3");
        TestWorld.Frames(1);
        Assert.Equal(3, Singleton<NetworkObjectPool>.Instance.GetPrefabConfig(Session.PooledPrefab()).Server.Pool.Count);
        Session.Host(23013);
        // The status line reads name | map | players/max. With nothing changed since Start, it
        // shows "Unnamed server", DiemensLand and 0 of 50.
        Session.Call(Session.Game, "GetServerStatus", 0);
        Assert.True(TestWorld.Logged("Unnamed server | DiemensLand | 0/50 players"));
    }

    [Fact]
    public void PreferenceAndIntegrationWords()
    {
        TestWorld.Start();
        PlayerPrefs.SetString("My Key", "x");
        PlayerPrefs.SetString("Other", "y");
        // The rest of the line is the key, so a key containing a space can be named. A second
        // delete of the same key reports that it is missing.
        TestWorld.Run("deletepreference My Key");
        Assert.False(PlayerPrefs.HasKey("My Key"));
        TestWorld.Run("deletepreference My Key");
        Assert.True(TestWorld.Logged("No key with name 'My Key' found!"));
        TestWorld.Run("deleteprefs");
        Assert.False(PlayerPrefs.HasKey("Other"));
        Assert.True(TestWorld.Logged("Deleted all player preferences."));

        // slack with no argument turns notifications on. analytics 1 turns analytics on, and 2
        // turns it off.
        TestWorld.Run("slack");
        Assert.True(Session.Game.EnableSlackNotifications);
        TestWorld.Run("analytics 1");
        Assert.True(Singleton<UnityAnalyticsIntegration>.Instance.AnalyticsEnabled);
        TestWorld.Run("analytics 2");
        Assert.False(Singleton<UnityAnalyticsIntegration>.Instance.AnalyticsEnabled);
    }

    [Fact]
    public void BanListReadsTheFileAndTheGlobalList()
    {
        TestWorld.Start();
        File.WriteAllLines("banlist.txt", new[] { "76561190000000051", "junk", "76561190000000052" });
        BanManager bans = Singleton<BanManager>.Instance;
        // Load skips the "junk" line and still loads the two valid ids around it.
        bans.Load();
        Assert.True(bans.IsBanned(76561190000000052));
        Assert.False(bans.IsBanned(76561190000000053));
        TestWorld.Run("ban 76561190000000053");
        // Saving rewrites the file from the ids held in memory: the 2 valid ids plus the new one
        // make 3 lines, and the junk line is not kept.
        Assert.Equal(3, File.ReadAllLines("banlist.txt").Length);
        // With no master server reachable, fetching the global list fails and logs the failure.
        Assert.True(Session.WaitFor(() => TestWorld.Logged("Failed to fetch global ban list!"), 10));

        // Starts a local master server on port 23014, which the next Start fetches the global list
        // from.
        System.Diagnostics.Process master = Session.MasterServer(23014);
        try
        {
            TestWorld.Start();
            Assert.True(Session.WaitFor(() => Singleton<BanManager>.Instance.IsBanned(76561190000000001), 10));
        }
        finally
        {
            // The hosts mapping is cleared and the process stopped even if the wait fails, so
            // later tests cannot reach this server.
            Session.MapHosts(0);
            Session.Stop(master);
        }
    }

    [Fact]
    public void SpawnKitAndSpawnPointAreKeptForAdminsOnly()
    {
        Session.Host(23015);
        foreach (bool admin in new[] { true, false })
        {
            int player = admin ? 3 : 4;
            // Runs the admin first and the guest second, as players 3 and 4, each with its own id
            // made by adding the player number.
            GameObject entity = Session.Join(player, 76561190000000054 + (ulong)player, "p" + player, admin);
            Inventory inventory = entity.GetComponent<Inventory>();
            Session.Call(Singleton<GlobalItemManager>.Instance, "GiveItemRPC", player, ItemsWorld.Stream(false, 1, 2));
            entity.transform.position = new Vector3(7, 0, 7);
            // Both saves are made at (7, 0, 7) while the player holds item 1. The inventory is
            // then emptied and the player moved away before respawning.
            Session.Call(entity.GetComponent<PlayerServerRPCRouter>(), "SaveSpawnItems", player);
            Session.Call(entity.GetComponent<PlayerServerRPCRouter>(), "SaveSpawnpoint", player);
            inventory.Items = new ItemInstance[Inventory.MAX_ITEMS];
            entity.transform.position = new Vector3(50, 0, 50);
            entity.GetComponent<PlayerStatManager>().Respawn();
            TestWorld.Frames(60);
            // After 60 frames only the admin returns within 0.1 of x = 7 with item 1; the guest's
            // saved kit and spawn point are not used.
            Assert.Equal(admin, Mathf.Abs(entity.transform.position.x - 7f) < 0.1f);
            Assert.Equal(admin, inventory.Items.Any(x => x != null && x.Item.ItemId == 1));
        }
    }
}
