/*
 * Exercises the platform layer: the Steam client's rich presence and join callbacks, and the Steam
 * game server with its auth tickets. It also follows voice chat from recording, through the relay,
 * to a proxy's playback. The diagnostics are covered too: the per-frame performance CSV, the
 * on-screen dump overlay, and the dumpview and dumpleaks console commands. Most tests start a
 * world with TestWorld.Start and read results from the log, from Steam's state or from files in
 * the test folder.
 */
using System;
using System.IO;
using System.Linq;
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Steam client and game server, voice chat and the diagnostics.
/// </summary>
public class PlatformTests
{
    [Fact]
    public void SteamClientShowsTheServerInRichPresenceAndRunsJoinRequests()
    {
        // Joining sets connect to "+connect" plus the address and status to In a Server; leaving
        // removes connect and sets In Menu. Posted Steam callbacks are handled on the next frame,
        // and each becomes a logged connect command. The join request's string loses its "+"
        // prefix, and the server change request's address is used as it stands.
        TestWorld.Start(false);
        SteamworksManagerClient steam = Singleton<SteamworksManagerClient>.Instance;
        Assert.True(steam.InitializedClient);
        steam.ClientJoinedServer("127.0.0.1", 23601);
        Assert.Equal("+connect 127.0.0.1:23601", SteamFriends.RichPresence["connect"]);
        Assert.Equal("In a Server", SteamFriends.RichPresence["status"]);
        steam.ClientDisconnectedFromServer();
        Assert.False(SteamFriends.RichPresence.ContainsKey("connect"));
        Assert.Equal("In Menu", SteamFriends.RichPresence["status"]);

        SteamAPI.PostCallback(new GameRichPresenceJoinRequested_t { m_rgchConnect = "+connect 127.0.0.1:23602" });
        SteamAPI.PostCallback(new GameServerChangeRequested_t { m_rgchServer = "127.0.0.1:23603" });
        TestWorld.Frames(1);
        uLink.Network.Disconnect();
        Assert.True(TestWorld.Logged("> connect 127.0.0.1:23602"));
        Assert.True(TestWorld.Logged("> connect 127.0.0.1:23603"));
    }

    [Fact]
    public void HostingPublishesTheSteamGameServerAndChecksTickets()
    {
        // Hosting on 23610 brings up the Steam game server on that port in secure authentication
        // mode, logged on and sending heartbeats, under the name set by servername.
        TestWorld.Start();
        TestWorld.Run("host 23610");
        TestWorld.Run("servername Test Server");
        TestWorld.Frames(2);
        Assert.True(GameServer.Initialized);
        Assert.Equal((ushort)23610, GameServer.GamePort);
        Assert.Equal(EServerMode.eServerModeAuthenticationAndSecure, GameServer.ServerMode);
        Assert.True(SteamGameServer.LoggedOn && SteamGameServer.HeartbeatsEnabled);
        Assert.Equal("Test Server", SteamGameServer.ServerName);

        SteamworksManagerClient steam = Singleton<SteamworksManagerClient>.Instance;
        CSteamID user = steam.GetSteamId();
        byte[] ticket = steam.RequestAuthTicket();
        // A ticket is accepted only for the Steam ID it was issued to, so the ID one higher is
        // refused. The validation response is logged a frame later.
        Assert.False(steam.BeginAuthSession(ticket, new CSteamID(user.m_SteamID + 1)));
        Assert.True(steam.BeginAuthSession(ticket, user));
        TestWorld.Frames(1);
        Assert.True(TestWorld.Logged("Got validate auth ticket repsonse k_EAuthSessionResponseOK"));

        // Disconnecting logs the server off and ends every auth session.
        Singleton<GameManager>.Instance.Disconnect();
        Assert.False(SteamGameServer.LoggedOn);
        Assert.Empty(SteamGameServer.Sessions);
    }

    [Fact]
    public void HeldVoiceKeySendsTheRecordedChunksToTheNearPlayerOnly()
    {
        Session.Host(23620);
        GameObject speaker = CombatWorld.Join(5);
        GameObject near = CombatWorld.Join(6);
        GameObject far = CombatWorld.Join(7);
        // Player 6 stands 10 m from the speaker and player 7 stands 200 m away. After the key is
        // held, the relay's failed sends name 6 at least once, and never 7 or the speaker, 5.
        near.transform.position = speaker.transform.position + new Vector3(10f, 0f, 0f);
        far.transform.position = speaker.transform.position + new Vector3(200f, 0f, 0f);
        TestWorld.Frames(1);

        // The speaker's own client: its local player, whose messages to the server reach the
        // server's copy of that player (one process here stands for both ends of the link).
        GameObject owner = Object.Instantiate(Singleton<NetworkObjectPool>.Instance.GetPrefabConfig("Player").Owner.Prefab.gameObject);
        owner.GetComponent<uLink.NetworkView>().observed = speaker.GetComponent<PlayerServerRPCRouter>();
        owner.SetActive(true);
        // 150 frames let the microphone start; nothing is relayed before the key is held.
        TestWorld.Frames(150);
        Assert.True(TestWorld.Logged("Successfully started microphone Microphone"));
        Assert.False(TestWorld.Logged("ReceiveFromServer"));

        // Back in the game from the host's menu, the player holds the voice key.
        Singleton<MainMenuEvents>.Instance.ResumeButton.onClick.Invoke();
        Player input = ReInput.players.GetPlayer(0);
        // The key is held for 50 frames, and 50 more run after release before the log is counted.
        input.SetButton("VoiceChat", true);
        TestWorld.Frames(50);
        input.SetButton("VoiceChat", false);
        TestWorld.Frames(50);
        // The relay's packets to the joined players (who have no connection here) are refused by
        // uLink, which names each one.
        int relayed = TestWorld.Log.Count(x => x.StartsWith("uLink: RPC ReceiveFromServer not sent, 6 "));
        Assert.NotEqual(0, relayed);
        Assert.DoesNotContain(TestWorld.Log, x => x.StartsWith("uLink: RPC ReceiveFromServer not sent, 7 ") || x.StartsWith("uLink: RPC ReceiveFromServer not sent, 5 "));
        Object.Destroy(owner);
    }

    /// <summary>
    /// Builds a voice message in the layout the proxy router reads. It holds a UInt64 packet index,
    /// the sample rate in kHz as one byte, then each short copied as two bytes in machine byte
    /// order by Buffer.BlockCopy.
    /// </summary>
    private static uLink.BitStream VoicePacket(ulong index, byte kiloHertz, params short[] samples)
    {
        var stream = new uLink.BitStream(false);
        stream.WriteUInt64(index);
        stream.WriteByte(kiloHertz);
        byte[] pcm = new byte[samples.Length * 2];
        Buffer.BlockCopy(samples, 0, pcm, 0, pcm.Length);
        stream.WriteBytes(pcm);
        return stream;
    }

    [Fact]
    public void RelayedVoiceIsPlayedOnTheSpeakersProxyAndLatePacketsDropped()
    {
        // Packet 2 arrives before packet 1, so packet 1 is late and dropped. The clip holds only
        // packet 2's samples: 16384 and -16384 play as 0.5 and -0.5, and the third slot stays 0
        // instead of packet 1's 8192. Rate byte 16 gives a 16000 Hz clip, and playback has stopped
        // within 30 frames.
        TestWorld.Start();
        uLink.NetworkView player = Singleton<NetworkObjectPool>.Instance.NetworkPrefabObjects.First(x => x.name == "Player");
        GameObject proxy = Object.Instantiate(player.GetComponent<NetworkInstantiateConfig>().ProxyObject);
        proxy.SetActive(true);
        PlayerProxyRPCRouter router = proxy.GetComponent<PlayerProxyRPCRouter>();
        // Message info naming the server as sender, as a relayed packet would carry.
        var info = new uLink.NetworkMessageInfo(uLink.NetworkPlayer.server, 0, 0, 0, proxy.GetComponent<uLink.NetworkView>());

        router.ReceiveFromServer(VoicePacket(2, 16, 16384, -16384), info);
        router.ReceiveFromServer(VoicePacket(1, 16, 8192, 8192), info);
        AudioSource source = proxy.GetComponent<AudioSource>();
        float[] played = new float[3];
        source.clip.GetData(played, 0);
        Assert.True(source.isPlaying);
        Assert.Equal(16000, source.clip.frequency);
        Assert.Equal(new[] { 0.5f, -0.5f, 0f }, played);

        TestWorld.Frames(30);
        Assert.False(source.isPlaying);
    }

    [Fact]
    public void PerformanceLogWritesOneCsvRowPerFrame()
    {
        // The scene's analyser, enabled before the scene starts.
        TestWorld.Start();
        // The scene is rebuilt so the analyser can be enabled after the build but before its first
        // frame.
        uLink.Network.Disconnect();
        EngineLoop.Reset();
        GameSetup.Build(true);
        GameObject obj = Object.FindObjectOfType<PerformanceAnalyser>().gameObject;
        obj.GetComponent<PerformanceAnalyser>().Enabled = true;
        // Row count: this frame writes one, the next 29 frames write 29, and the frame that
        // destroys the object writes one more, giving 1 + 29 + 1 = 31.
        EngineLoop.RunFrame();
        TestWorld.Frames(29);
        Object.Destroy(obj);
        TestWorld.Frames(1);
        // Exactly one file ending in dump.csv is expected in the test folder. Each row has ten
        // comma-separated fields, and the last field of the final row reads near 50.
        string[] rows = File.ReadAllLines(Directory.GetFiles(TestWorld.Folder, "*dump.csv").Single());
        // Destroy takes effect at the end of the frame, so that frame writes a row too.
        Assert.Equal(31, rows.Length);
        Assert.All(rows, x => Assert.Equal(10, x.Split(',').Length));
        Assert.Equal(50f, float.Parse(rows.Last().Split(',')[9]), 1);
    }

    [Fact]
    public void DumpedValuesShowInTheOverlayOfADisplayBuildWhileDebugIsOn()
    {
        // Runs with headless false for the overlay. Values dumped with High show, while the "gone"
        // in slot 4, with the default level and then None, does not. The 60 FPS line dumped before
        // debug was on still shows once debug is on. Carriage returns are removed before
        // comparing, so line-ending style doesn't matter. Turning debug off disables the text.
        TestWorld.Start(false);
        Text output = Singleton<InstantDebug>.Instance.Output;
        "60 FPS".Dump(0, DebugLoggingLevel.High);
        "gone".Dump(4);
        "gone".Dump(4, DebugLoggingLevel.None);
        TestWorld.Run("debug 1");
        "Lost microphone".Dump(3, DebugLoggingLevel.High);
        Assert.True(output.enabled);
        Assert.Equal("60 FPS\nLost microphone\n", output.text.Replace("\r", string.Empty));
        TestWorld.Run("debug 0");
        Assert.False(output.enabled);
    }

    [Fact]
    public void DumpViewListsAViewsRowsInOrder()
    {
        // dumpview prints a view's rows as one log entry starting with VIEWID and its id, in the
        // order they were added, even with frames between them. A view with no rows prints no such
        // entry.
        TestWorld.Start();
        ViewLogger logger = Singleton<NetworkManager>.Instance.Logger;
        logger.AddLogRow(42, "Net instantiating Player");
        TestWorld.Frames(5);
        logger.AddLogRow(42, "Deferred destroy");
        TestWorld.Run("dumpview 42");
        TestWorld.Run("dumpview 43");
        string dump = TestWorld.Log.Single(x => x.StartsWith("VIEWID: 42"));
        Assert.True(dump.IndexOf("| Net instantiating Player") < dump.IndexOf("| Deferred destroy"));
        Assert.True(TestWorld.Logged("Format: dumpview <viewsubid>"));
        Assert.False(TestWorld.Logged("VIEWID: 43"));
    }

    [Fact]
    public void DumpLeaksCountsLeasedStreamsPerTag()
    {
        // A stream leased from the pool with tag 9 and never returned is counted as 1 under that
        // tag in the dumpleaks report, which also lists the generic pools and the stream counts.
        TestWorld.Start();
        Singleton<NetworkManager>.Instance.BitStreamPool.GetStream(true, 9);
        TestWorld.Run("dumpleaks");
        string dump = TestWorld.Log.Single(x => x.StartsWith("Ref tracked behaviors"));
        Assert.Contains("Tag 9 : 1", dump);
        Assert.Contains("Generic Pools", dump);
        Assert.True(TestWorld.Logged("BitStream Counts"));
    }
}
