/*
 * Drives the game world headlessly through TestWorld and checks world behaviour from outside: the
 * day clock and its console words, wind and sky, biome lookup, weather zones, the server director,
 * harvesting and the world spawners. Most tests call Host first, which starts a fresh world,
 * clears any biome override and hosts on a port given only to that test. Spawn, Input, LookAndUse,
 * Mine and Swing then act as the server or a client would, and a fixed number of frames runs
 * before each assertion. Fixed frame counts stand in for waiting, so effects that build up over
 * time need enough frames before they are read.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Scripts.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// World jobs: the clock and its console words, sky and wind, biomes, weather, world spawning,
/// harvest nodes and plants.
/// </summary>
public class WorldTests
{
    internal static void Host(int port)
    {
        // Run with no biome name, setbiome clears the override (see
        // SetBiomeForcesTheFirstMatchingBiomeEverywhere), so biome lookups use the real map.
        TestWorld.Start();
        TestWorld.Run("setbiome");
        TestWorld.Run("host " + port);
        // Two frames let the hosting change take effect before the caller acts on it.
        TestWorld.Frames(2);
    }

    internal static GameObject Spawn(string prefab, Vector3 position)
    {
        // Server-owned spawn, stamped with the current scene time; the two frames that follow run
        // before the caller reads the object's components.
        GameObject spawned = Singleton<NetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, prefab, position, Quaternion.identity, GameManager.GetSceneTime());
        TestWorld.Frames(2);
        return spawned;
    }

    /// <summary>
    /// A player owned by a client (not connected: a client joins only past the licence check), as
    /// the server holds it.
    /// </summary>
    internal static GameObject Rider(int client, Vector3 position)
    {
        GameObject player = Singleton<NetworkManager>.Instance.NetInstantiate(new uLink.NetworkPlayer(client), "Player", position, Quaternion.identity, GameManager.GetSceneTime());
        TestWorld.Frames(2);
        return Session.Unpacked(player);
    }

    internal static IEntityFluidEffect Stat(GameObject entity, EEntityFluidEffectType type)
    {
        // Reads one fluid effect from the entity's EntityStats; tests compare its velocity (a
        // rate) or its value.
        return entity.GetComponent<EntityStats>().GetFluidEffect(type);
    }

    /// <summary>
    /// Player 5's input message ("C") as its client sends it: the server runs to that many ticks
    /// ahead with the input it had, then takes this one.
    /// </summary>
    private static void Input(GameObject player, int ahead, InputControls input)
    {
        var stream = new uLink.BitStream(false);
        // The first field is the tick this input is for: ahead of the entity's current time, so
        // the server steps the player forward to reach it.
        stream.WriteInt32(player.GetComponent<NetworkEntityManagerBase>().EntityTime + ahead);
        NetworkEntityManagerPlayerServer.WriteInput(stream, input);
        // The written bytes are passed on in a new stream, in the form the router takes a received
        // message in.
        Session.Call(player.GetComponent<PlayerServerRPCRouter>(), "C", 5, new uLink.BitStream(stream._data, false));
    }

    /// <summary>
    /// Player 5 looks at the thing and presses Use on it.
    /// </summary>
    private static void LookAndUse(GameObject player, GameObject thing)
    {
        // Aims from the camera pivot, not the body, to the centre of the collider's bounds, so the
        // look ray meets the thing's collider.
        var look = new InputControls { DirectionVector = thing.GetComponent<Collider>().bounds.center - player.GetComponentInChildren<CamPivot>().transform.position };
        // Two ticks of the same look: ahead by 1, then by 10, so the server has stepped the player
        // with this direction before Use is pressed.
        Input(player, 1, look);
        Input(player, 10, look);
        var usable = thing.GetComponent<BaseUsableDevice>();
        // Calls the use handler directly, with message info naming player 5 as sender, as the
        // network would deliver it.
        usable.AU(new uLink.NetworkMessageInfo(new uLink.NetworkPlayer(5), 0, 0, 0, usable.networkView));
        TestWorld.Frames(2);
    }

    [Fact]
    public void SetTimeThenTimeShowsTheTimeOfDay()
    {
        Host(23300);
        // A value of 0.5 is half the day: 0.5 × 24 h = 12:00.
        TestWorld.Run("settime 0.5");
        TestWorld.Run("time");
        // The clock runs on in real time; the float offset may land a hair before noon.
        Assert.Matches("Day 0 (12:00:0|11:59:5)", TestWorld.Log.Last());
    }

    [Fact]
    public void FreezeTimeHoldsTheClock()
    {
        Host(23301);
        // 0.25 × 24 h = 06:00. After 1.1 s of real time a running clock would read about 06:01,
        // which the pattern rejects.
        TestWorld.Run("settime 0.25");
        TestWorld.Run("freezetime");
        Thread.Sleep(1100);
        TestWorld.Frames(1);
        TestWorld.Run("time");
        // A running clock moves about a game minute in a real second.
        Assert.Matches("Day 0 0(6:00:0|5:59:5)", TestWorld.Log.Last());
    }

    [Fact]
    public void TimeWordsAreRefusedOffTheServer()
    {
        TestWorld.Start();
        // Without hosting, neither word is run on the server, so each logs the refusal once.
        TestWorld.Run("settime 0.5");
        TestWorld.Run("freezetime");
        Assert.Equal(2, TestWorld.Log.Count(x => x.Contains("SetTime must be executed on the server!")));
        // 15 × 60 = 900 s is the default day length; the refused words leave it alone.
        Assert.Equal(15 * 60f, Singleton<TimeManager>.Instance.DayLength);
    }

    [Fact]
    public void SetBiomeForcesTheFirstMatchingBiomeEverywhere()
    {
        TestWorld.Start();
        // Here "desert" gives HotDesert. The override answers for any position, such as the far
        // point below.
        TestWorld.Run("setbiome desert");
        var data = new BiomeCellData();
        BiomeManager.Instance.FillGenerateBiomeData(new Vector2(-900f, 300f), data);
        Assert.Equal(EBiomePreset.HotDesert, BiomeManager.Instance.OverridePreset);
        // Four biome slots: a forced biome fills only the first and takes the whole weight of 255.
        Assert.Equal(new byte[] { (byte)EBiomePreset.HotDesert, 0, 0, 0 }, data.Biome);
        Assert.Equal(255, data.Weights[0]);

        TestWorld.Run("setbiome");
        Assert.Equal(EBiomePreset.None, BiomeManager.Instance.OverridePreset);
    }

    // A client takes the server's clock parameters (a client joins only past the licence
    // check, so the receiver is called as the RPC would call it); the server ignores them.
    private static void ReceiveClock(float offset, float dayLength, float nightLength)
    {
        TimeManager clock = Singleton<TimeManager>.Instance;
        var info = new uLink.NetworkMessageInfo(uLink.NetworkPlayer.server, 0, 0, 0, clock.networkView);
        // The RPC receiver is private, so it is found and invoked by reflection with the same
        // arguments: server time, offset, day and night lengths, then the message info.
        typeof(TimeManager).GetMethod("RPCUpdateClientClock", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(clock, new object[] { uLink.NetworkTime.serverTime, offset, dayLength, nightLength, info });
    }

    [Fact]
    public void ClientClockFollowsTheServersParameters()
    {
        TestWorld.Start();
        // An offset of 18 × 3600 = 64800 s puts the clock at 18:00. The very long day and night
        // keep it from moving while the test reads it.
        ReceiveClock(18 * 3600f, 9999999f, 9999999f);
        TestWorld.Run("time");
        Assert.Matches("Day 0 (18:00:0|17:59:5)", TestWorld.Log.Last());
        Assert.Equal(9999999f, Singleton<TimeManager>.Instance.NightLength);

        Host(23310);
        ReceiveClock(0f, 100f, 100f);
        // Once hosting, the received lengths of 100 s are ignored and the day stays at the default
        // 900 s.
        Assert.Equal(15 * 60f, Singleton<TimeManager>.Instance.DayLength);
    }

    [Fact]
    public void TimeWordsInTheFrameOfHostingTakeEffect()
    {
        TestWorld.Start();
        // Both time words run in the same frame as host, before any frame has passed, and must
        // still act on the server clock.
        TestWorld.Run("host 23311");
        TestWorld.Run("freezetime");
        TestWorld.Run("settime 0.5");
        TestWorld.Frames(2);
        TestWorld.Run("time");
        Assert.Matches("Day 0 (12:00:0|11:59:5)", TestWorld.Log.Last());
        Assert.False(TestWorld.Logged("Exception executing command") || TestWorld.Logged("format settime"));
    }

    [Fact]
    public void DayFollowsTheBiasedHours()
    {
        Host(23302);
        // Default lengths give 900 s of day and 420 s of night: hours 3.82 to 20.18 are day.
        TestWorld.Run("settime 0.17");
        Assert.True(Singleton<TimeManager>.Instance.GetIsDay());
        // 0.15 × 24 = 3.6 h, still before 3.82, so night.
        TestWorld.Run("settime 0.15");
        Assert.False(Singleton<TimeManager>.Instance.GetIsDay());
        // 0.83 × 24 = 19.92 h, just before day ends at 20.18.
        TestWorld.Run("settime 0.83");
        Assert.True(Singleton<TimeManager>.Instance.GetIsDay());
        // 0.86 × 24 = 20.64 h, after 20.18, so night.
        TestWorld.Run("settime 0.86");
        Assert.False(Singleton<TimeManager>.Instance.GetIsDay());
    }

    [Fact]
    public void WindZoneFollowsTheAmbientWind()
    {
        TestWorld.Start();
        var wind = Singleton<WindManager>.Instance;
        // The wind vector (3, 0, 4) has length 5; normalised, it is the (0.6, 0, 0.8) the zone
        // should face.
        wind.AmbientWind = new Vector3(3f, 0f, 4f);
        // Ten frames give the manager time to copy the wind into the WindZone.
        TestWorld.Frames(10);
        var zone = wind.GetComponent<WindZone>();
        Assert.Equal(6f, zone.windMain, 3);
        Assert.Equal(3f, zone.windTurbulence, 3);
        Assert.Equal(15f, zone.windPulseFrequency, 3);
        Assert.True(Vector3.Distance(new Vector3(0.6f, 0f, 0.8f), zone.transform.forward) < 0.01f);

        // At zero wind the strength drops to 0, but the zone keeps its last heading, because a
        // zero vector has no direction to turn to.
        wind.AmbientWind = Vector3.zero;
        TestWorld.Frames(10);
        Assert.Equal(0f, zone.windMain);
        Assert.True(Vector3.Distance(new Vector3(0.6f, 0f, 0.8f), zone.transform.forward) < 0.01f);
    }

    [Fact]
    public void DisplayClientsSkyFollowsItsPlayersHeight()
    {
        // A world that is not hosting, so the calls below come in as a client would receive them.
        TestWorld.Start(false);
        // The server's replies to a joining client: its own player spawned, accepted, focused.
        ushort prefab = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig("Player").Identifier;
        // View id 900 places the client's own player at height 250. The Spawned call below names
        // the same id.
        Singleton<NetworkManager>.Instance.OINS(new uLink.NetworkViewID(900, uLink.NetworkPlayer.server), prefab, new Vector3(0f, 250f, 0f), Quaternion.identity, 0, default(uLink.NetworkMessageInfo));
        Singleton<GameManager>.Instance.Accepted("DiemensLand", default(uLink.NetworkMessageInfo));
        Singleton<GameManager>.Instance.Spawned(900, default(uLink.NetworkMessageInfo));
        TestWorld.Frames(10);
        Assert.Equal(EGameState.ClientReady, Singleton<GameManager>.Instance.GameState);
        // For a player at height 250, the sky's zero level should be 0.25.
        Assert.Equal(0.25f, UnityEngine.Object.FindObjectOfType<TOD_Sky>().World.ZeroLevel);
        Assert.False(TestWorld.Logged("Exception"));
    }

    [Fact]
    public void SkyboxTurnsItselfOffWhileHosting()
    {
        TestWorld.Start();
        var sky = Singleton<SkyboxManager>.Instance;
        Assert.True(sky.gameObject.activeSelf);
        // Hosting switches the skybox object off within two frames.
        TestWorld.Run("host 23303");
        TestWorld.Frames(2);
        Assert.False(sky.gameObject.activeSelf);

        // Back from hosting, a joining client's sky follows its player again.
        Singleton<GameManager>.Instance.Disconnect();
        ushort prefab = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig("Player").Identifier;
        Singleton<NetworkManager>.Instance.OINS(new uLink.NetworkViewID(900, uLink.NetworkPlayer.server), prefab, new Vector3(0f, 250f, 0f), Quaternion.identity, 0, default(uLink.NetworkMessageInfo));
        Singleton<GameManager>.Instance.Accepted("DiemensLand", default(uLink.NetworkMessageInfo));
        Singleton<GameManager>.Instance.Spawned(900, default(uLink.NetworkMessageInfo));
        TestWorld.Frames(10);
        Assert.Equal(0.25f, UnityEngine.Object.FindObjectOfType<TOD_Sky>().World.ZeroLevel);
    }

    [Fact]
    public void BiomesBlendBetweenTheirPoints()
    {
        TestWorld.Start();
        // Clears any override so the biome map itself answers.
        TestWorld.Run("setbiome");
        var data = new BiomeCellData();
        BiomeManager.Instance.FillGenerateBiomeData(new Vector2(10f, 10f), data);
        // Near the origin only StartingCoast counts, with full weight in the first slot.
        Assert.Equal(new byte[] { (byte)EBiomePreset.StartingCoast, 0, 0, 0 }, data.Biome);
        Assert.Equal(255, data.Weights[0]);

        // Nearer the desert point: both biomes, the heavier one first.
        BiomeManager.Instance.FillGenerateBiomeData(new Vector2(610f, 10f), data);
        Assert.Equal(new byte[] { (byte)EBiomePreset.HotDesert, (byte)EBiomePreset.StartingCoast, 0, 0 }, data.Biome);
        Assert.True(data.Weights[0] > data.Weights[1]);
        // The two byte weights should add up to about the full 255; the range of 253 to 255 allows
        // for rounding each weight.
        Assert.InRange(data.Weights[0] + data.Weights[1], 253, 255);

        // Off the grid the nearest edge cell answers.
        BiomeManager.Instance.FillGenerateBiomeData(new Vector2(9000f, 0f), data);
        Assert.Equal((byte)EBiomePreset.HotDesert, data.Biome[0]);
    }

    [Fact]
    public void BiomeObjectTakesTheTemperatureOfItsBiomeAndHour()
    {
        Host(23304);
        // Noon at x = 1000, a desert position (it is also used for the desert in
        // BiomeParticlesFollowThePlayersBiome).
        TestWorld.Run("settime 0.5");
        GameObject animal = Spawn("Shigi", new Vector3(1000f, 0f, 0f));
        // In the desert at noon, the outside temperature pushes at a rate of 25.
        Assert.Equal(25f, Stat(animal, EEntityFluidEffectType.ExternalTemperature).GetVelocity(), 2);

        // Back on the coast at noon: the desert's warmth is gone.
        animal.transform.position = new Vector3(5f, 0f, 5f);
        // Sixty frames let the entity pick up its new biome before the rate is read.
        TestWorld.Frames(60);
        Assert.Equal(0f, Stat(animal, EEntityFluidEffectType.ExternalTemperature).GetVelocity(), 2);

        TestWorld.Run("settime 0");
        TestWorld.Frames(60);
        // The same coast spot at hour 0 gives −5, so the hour alone moves the value.
        Assert.Equal(-5f, Stat(animal, EEntityFluidEffectType.ExternalTemperature).GetVelocity(), 2);
    }

    [Fact]
    public void BiomeParticlesFollowThePlayersBiome()
    {
        TestWorld.Start(false);
        TestWorld.Run("setbiome");
        // A client-side player owned by this client, which the dust effect follows.
        GameObject owner = Session.Arrive("Player", 900, owned: true);
        var dust = owner.GetComponentInChildren<BiomeDrivenParticleEffect>();
        owner.transform.position = new Vector3(1000f, 0f, 0f);
        TestWorld.Frames(60);
        // A full amount of 1 in the desert switches emission on.
        Assert.Equal(1f, dust.LastAmount, 2);
        Assert.True(dust.GetComponent<ParticleSystem>().enableEmission);

        owner.transform.position = new Vector3(10f, 0f, 10f);
        TestWorld.Frames(60);
        // On the coast the emission rate falls to 0.
        Assert.Equal(0f, dust.GetComponent<ParticleSystem>().emissionRate);
    }

    [Fact]
    public void SandstormHeatsEntitiesInsideUntilTheyDie()
    {
        Host(23305);
        TestWorld.Run("settime 0.5");
        // The animal stands 75 units from the storm's centre at a coast position, where noon alone
        // gives a rate of 0.
        GameObject animal = Spawn("Shigi", new Vector3(75f, 0f, 0f));
        var storm = Spawn("Sandstorm", Vector3.zero).GetComponent<WeatherEffectorServer>();
        Assert.InRange(storm.TotalDuration, 300f, 600f);

        // Setting TimeAlive to half the duration puts the storm in mid-life; the 10 measured next
        // comes from the storm alone.
        storm.TimeAlive = storm.TotalDuration / 2f;
        TestWorld.Frames(60);
        Assert.Equal(10f, Stat(animal, EEntityFluidEffectType.ExternalTemperature).GetVelocity(), 2);

        animal.GetComponent<EntityStats>().HandleEvent(new EntityEventData { EventType = EEntityEventType.Die });
        // The death event clears the storm's heat at once, with no frames run.
        Assert.Equal(0f, Stat(animal, EEntityFluidEffectType.ExternalTemperature).GetVelocity(), 2);
    }

    [Fact]
    public void RainWetsAPlayerUnderIt()
    {
        Host(23319);
        GameObject player = CombatWorld.Join(5);
        var rain = Spawn("Rain", player.transform.position + new Vector3(75f, 0f, 0f)).GetComponent<WeatherEffectorServer>();
        // Mid-life again, with the player 75 units from the rain's centre.
        rain.TimeAlive = rain.TotalDuration / 2f;
        TestWorld.Frames(60);
        // After 60 frames under the rain, dampness has reached 0.05.
        Assert.Equal(0.05f, Stat(player, EEntityFluidEffectType.Dampness).GetValue(), 3);
    }

    [Fact]
    public void ClientZoneDrawsTheServersDurationAndWindFromTheSeed()
    {
        Host(23313);
        // The seed is taken to be the rounded-up game time at the moment of the spawn on the next
        // line.
        int seed = Mathf.CeilToInt(Time.time);
        var storm = Spawn("Sandstorm", Vector3.zero).GetComponent<WeatherEffectorServer>();

        // Starting the world again makes the code below run as a client, which receives the
        // server's sync message.
        TestWorld.Start();
        var shown = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("SandstormProxy"))).GetComponent<WeatherEffectorClient>();
        var spawnTime = (float)uLink.NetworkTime.serverTime - 100f;
        // The client gets only the seed and the spawn time, 100 s in the past, and must draw the
        // same duration and wind as the server.
        shown.RPCServerSyncClient(seed, spawnTime, new uLink.NetworkMessageInfo(uLink.NetworkPlayer.server, 0, 0, 0, shown.networkView));
        Assert.Equal(storm.TotalDuration, shown.TotalDuration);
        Assert.Equal(storm.LocalWind, shown.LocalWind);
        // TimeAlive comes from server time minus spawn time, here about 100 s.
        Assert.InRange(shown.TimeAlive, 99f, 101f);
    }

    [Fact]
    public void RainOverAClientShowsItsEffectsAndPushesWind()
    {
        TestWorld.Start(false);
        Session.Arrive("Player", 900, owned: true);
        Singleton<GameManager>.Instance.Accepted("DiemensLand", default(uLink.NetworkMessageInfo));
        Singleton<GameManager>.Instance.Spawned(900, default(uLink.NetworkMessageInfo));
        var rain = Session.Arrive("Rain", 901).GetComponent<WeatherEffectorClient>();
        // The rain zone's sync puts its spawn 150 s back, so it is well under way.
        rain.RPCServerSyncClient(7, (float)uLink.NetworkTime.serverTime - 150f, default(uLink.NetworkMessageInfo));
        // A thousand frames give the wind, fog, particles and sound time to build up.
        TestWorld.Frames(1000);
        Assert.True(Singleton<WindManager>.Instance.GetComponent<WindZone>().windMain > 1f);
        Assert.True(Camera.main.GetComponent<LegacyGlobalFog>().enabled);
        Assert.True(rain.GetComponentInChildren<ParticleSystem>().emissionRate > 1f);
        Assert.Contains(Singleton<Non3DSoundManager>.Instance.GetComponents<AudioSource>(), x => x.clip != null && x.clip.name == "Rain");
        // A strike leaves the lightning's light on.
        Assert.True(rain.GetComponentInChildren<Light>().enabled);
    }

    [Fact]
    public void WeatherZoneEndsAfterItsDuration()
    {
        Host(23306);
        var rain = Spawn("Rain", Vector3.zero).GetComponent<WeatherEffectorServer>();
        // One second past its duration; within 60 frames the zone is destroyed or switched off,
        // and either counts as ended.
        rain.TimeAlive = rain.TotalDuration + 1f;
        TestWorld.Frames(60);
        Assert.True(rain == null || !rain.gameObject.activeInHierarchy);
    }

    /// <summary>
    /// Test event that only counts how often the director triggers it.
    /// </summary>
    private class CountingEvent : IDirectorEvent
    {
        public int Triggered;

        public void Trigger()
        {
            Triggered++;
        }
    }

    [Fact]
    public void DirectorRunsQueuedEventsOnlyWhileHosting()
    {
        TestWorld.Start();
        var early = new CountingEvent();
        // Before hosting, the director refuses to queue the event and logs that it could not.
        Singleton<ServerDirector>.Instance.EnqueueEvent(early);
        Assert.True(TestWorld.Logged("Could not queue event in Director"));

        TestWorld.Run("host 23307");
        TestWorld.Frames(2);
        var queued = new CountingEvent();
        Singleton<ServerDirector>.Instance.EnqueueEvent(queued);
        TestWorld.Frames(3);
        // The event refused earlier stays dropped and is never triggered after hosting starts.
        Assert.Equal(0, early.Triggered);
        // The event queued while hosting runs exactly once within three frames.
        Assert.Equal(1, queued.Triggered);
    }

    private static void Mine(GameObject node, GameObject harvester, float amount)
    {
        // The hit names the harvester as source and gives a location, which is where the loot
        // drops if the harvester is out of reach.
        var hit = new EntityEffectSourceData { EntitySource = harvester, Location = node.transform.position, HasLocation = true };
        // A negative amount takes that much MineHealth from the node, as a tool hit would.
        new EntityEffectFluid(EEntityFluidEffectType.MineHealth, EEntityEffectFluidModifierType.AddValuePure, amount).Apply(node.GetComponent<EntityStats>(), hit);
        TestWorld.Frames(60);
    }

    [Fact]
    public void MiningRollsLootIntoTheHarvestersStorage()
    {
        Host(23308);
        GameObject rock = Spawn("Rock", Vector3.zero);
        var storage = Spawn("LootCache", new Vector3(2f, 0f, 0f)).GetComponent<Inventory>();
        // -250 against 100 per roll: two rolls of 5 to 10 stone.
        Mine(rock, storage.gameObject, -250f);
        // Two rolls of 5 to 10 each give between 10 and 20 stone.
        Assert.InRange(storage.Count(EItemCode.Stone), 10, 20);

        // Out of reach the roll drops at the hit point.
        storage.transform.position = new Vector3(5f, 0f, 0f);
        int before = storage.Count(EItemCode.Stone);
        Mine(rock, storage.gameObject, -100f);
        Assert.Equal(before, storage.Count(EItemCode.Stone));
        // One roll of 5 to 10 stone lands as a WorldItem instead.
        Assert.InRange(ItemsWorld.Dropped("WorldItem").Count(EItemCode.Stone), 5, 10);
    }

    [Fact]
    public void MinedOutNodeIsRemoved()
    {
        Host(23309);
        GameObject rock = Spawn("Rock", Vector3.zero);
        var storage = Spawn("LootCache", new Vector3(1f, 0f, 0f)).GetComponent<Inventory>();
        // A hit of −400 uses up the rock, which is then destroyed or switched off.
        Mine(rock, storage.gameObject, -400f);
        TestWorld.Frames(10);
        Assert.True(rock == null || !rock.activeInHierarchy);
    }

    [Fact]
    public void RipePlantIsHarvestedOnceByLookAndUse()
    {
        Host(23312);
        GameObject player = CombatWorld.Join(5);
        GameObject plant = Spawn("OwrongPlant", player.transform.position + Vector3.forward * 2f);
        var storage = player.GetComponentByInterface<IStorable>();
        LookAndUse(player, plant);
        // Before it is ripe, Use leaves the plant standing and gives nothing.
        Assert.True(plant.activeInHierarchy);
        Assert.Equal(0, storage.Count(EItemCode.MouldyOwrong));

        // Three thousand frames let the plant ripen.
        TestWorld.Frames(3000);
        LookAndUse(player, plant);
        Assert.InRange(storage.Count(EItemCode.MouldyOwrong), 1, 3);
        // The ripe harvest gives 1 to 3 items and removes the plant, so it can be harvested only
        // once.
        Assert.False(plant.activeInHierarchy);
        Assert.False(TestWorld.Logged("Player denied permission"));
    }

    /// <summary>
    /// Whole swings of the held tool, each let go before the next.
    /// </summary>
    private static void Swing(EquippedHandlerServer player, int times)
    {
        for (int i = 0; i < times; i++)
        {
            // Twenty ticks with primary held make one swing; a single tick without it releases the
            // button.
            CombatWorld.Think(player, 20, primary: true);
            CombatWorld.Think(player, 1);
        }
    }

    [Fact]
    public void AxeSwingsFellAFirForItsWood()
    {
        Host(23314);
        EquippedHandlerServer player = CombatWorld.Player(Vector3.zero);
        CombatWorld.Hold(player, EItemCode.StoneHatchet, 1);
        GameObject fir = Spawn("Fir", new Vector3(0f, 0f, 1.5f));
        // 25 a swing against 100 a roll and 1000 of wood: nine rolls, and the fortieth swing fells it.
        Swing(player, 40);
        TestWorld.Frames(60);
        // Nine rolls of 8 to 15 wood each: 9 × 8 = 72 to 9 × 15 = 135.
        Assert.InRange(player.GetStorage().CountItem((int)EItemCode.Wood), 9 * 8, 9 * 15);
        Assert.False(fir.activeInHierarchy);
        Assert.False(TestWorld.Logged("Exception"));
    }

    [Fact]
    public void BrokenBoulderGivesAllItsLootAtOnce()
    {
        Host(23315);
        EquippedHandlerServer player = CombatWorld.Player(Vector3.zero);
        CombatWorld.Hold(player, EItemCode.StonePickaxe, 1);
        GameObject boulder = Spawn("ExplodableRock", new Vector3(0f, 0f, 2.5f));
        // Sixteen swings break the boulder; nothing drops per hit, and all its loot arrives at
        // once when it breaks.
        Swing(player, 16);
        TestWorld.Frames(5);
        Assert.InRange(player.GetStorage().CountItem((int)EItemCode.Stone), 10, 20);
        Assert.False(boulder.activeInHierarchy);
    }

    [Fact]
    public void AlignedBoulderAndClayStandInsideTheirColliders()
    {
        Host(23321);
        Transform boulder = Spawn("ExplodableRock", new Vector3(5f, 0f, 5f)).transform;
        Transform clay = Spawn("ClayBlock", new Vector3(-5f, 0f, 5f)).transform;
        // Once aligned, the collider's centre sits 1 unit above the boulder's position and 0.5
        // above the clay's.
        Assert.True(Vector3.Distance(boulder.position + Vector3.up, boulder.GetComponent<Collider>().bounds.center) < 0.01f);
        Assert.True(Vector3.Distance(clay.position + Vector3.up * 0.5f, clay.GetComponent<Collider>().bounds.center) < 0.01f);
    }

    [Fact]
    public void CottonPickedByLookAndUseGivesItsFibreAndIsGone()
    {
        Host(23316);
        GameObject player = CombatWorld.Join(5);
        GameObject cotton = Spawn("Cotton", player.transform.position + Vector3.forward * 2f);
        LookAndUse(player, cotton);
        // Picking gives 1 to 3 WeakString straight into the player's inventory.
        Assert.InRange(player.GetComponent<PlayerInventory>().CountItem((int)EItemCode.WeakString), 1, 3);
        Assert.False(cotton.activeInHierarchy);
    }

    [Fact]
    public void SpawnersFillTheWorldOnTheGroundOnceAPlayerIsIn()
    {
        Host(23317);
        // The spawners start filling only once a player has joined. The 3200 frames give them time
        // to finish.
        CombatWorld.Join(5);
        TestWorld.Frames(3200);
        Transform[] caches = UnityEngine.Object.FindObjectsOfType<BaseUsableDevice>().Where(x => x.name.StartsWith("LootCache")).Select(x => x.transform).ToArray();
        Assert.NotEmpty(caches);
        // Every loot cache stands within 2.1 units of some loot spawn point.
        Assert.All(caches, x => Assert.Contains(RefTrackedBehavior<LootSpawnPoint>.GetAll(), p => Vector3.Distance(p.transform.position, x.position) < 2.1f));
        // Each holds just the spawner's roll (none of a crate's own), with nothing dropped beside it.
        Assert.All(caches, x => Assert.True(x.GetComponent<Inventory>().Count(EItemCode.Wood) + x.GetComponent<Inventory>().Count(EItemCode.Stone) > 0 && x.GetComponent<Inventory>().Count(EItemCode.MouldyOwrong) == 0));
        // The caches leave no WorldItem lying on the ground.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Inventory>(), x => x.name.StartsWith("WorldItem"));
        Assert.InRange(UnityEngine.Object.FindObjectOfType<MultiSpawner>().GetSpawnedCount(), 1, 5);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ResourceNode>(), x => x.name.StartsWith("Fir"));
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<LootOnPickup>());
        // Every spawned entity with a parent sits on the ground, between −0.01 and 0.51 in height.
        Assert.All(UnityEngine.Object.FindObjectsOfType<EntityStats>().Where(x => x.transform.parent != null), x => Assert.InRange(x.transform.position.y, -0.01f, 0.51f));
    }

    [Fact]
    public void PlayerWalkingIntoTheTeleporterArrivesAtItsTarget()
    {
        Host(23318);
        GameObject player = CombatWorld.Join(5);
        // Start 3 units short of the pad, on its south side, so walking forward along +z leads
        // onto it.
        player.transform.position = UnityEngine.Object.FindObjectOfType<Teleporter>().transform.position - new Vector3(0f, 0f, 3f);
        // The owner walks forward a tick at a time: the pad is no wall, its trigger sends the walker on.
        for (int i = 0; i < 20; i++)
        {
            Input(player, 1, new InputControls { Forward = true, DirectionVector = Vector3.forward });
            TestWorld.Frames(1);
        }
        // The teleporter's target is near (−200, 1, 200); arriving within 5 units passes, and a
        // failure prints the player's position.
        Assert.True(Vector3.Distance(new Vector3(-200f, 1f, 200f), player.transform.position) < 5f, player.transform.position.ToString());
    }
}
