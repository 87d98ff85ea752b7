/*
 * Runs the player's server and client behaviour in one process. A host is started, players are
 * joined through CombatWorld, and their owner messages and requests go straight into the RPC
 * receivers with a constructed message info. Every error or exception logged in the process is
 * gathered in a static list that is cleared when a test hosts; tests that check it print up to
 * five distinct entries on failure. Client-side tests build the owner or proxy copy of the player
 * prefab and wake it as a spawn would, or run inside Session.HeldClient. Each hosting test uses a
 * port of its own.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's jobs. A client cannot pass the licence check, so players join "from
/// behind" it: the server accepts them as the master server's answer would, and their input and
/// requests arrive as the RPC receivers' calls.
/// </summary>
public class PlayerTests
{
    /// <summary>
    /// Shared by all tests in the class. Host empties it, so a test sees only errors logged since
    /// its own host started.
    /// </summary>
    private static readonly List<string> Errors = new List<string>();

    static PlayerTests()
    {
        // Registered once in the static constructor, so the handler never runs twice per message.
        // Errors mentioning the ban list are left out. Each kept entry carries at most six stack
        // lines, those containing /src/.
        Application.logMessageReceived += (text, stack, type) =>
        {
            if ((type == LogType.Exception || type == LogType.Error) && !text.Contains("ban list"))
            {
                Errors.Add(text + "\n" + string.Join("\n", stack.Split('\n').Where(x => x.Contains("/src/")).Take(6)));
            }
        };
    }

    private static void Host(int port)
    {
        Errors.Clear();
        Session.Host(port);
    }

    private static ulong SteamId(int player)
    {
        // A fixed base plus the player number, so SteamId(5) and SteamId(6) differ by one.
        // SetAdmin calls use it to pick which joined player is admin.
        return 76561198000000000UL + (ulong)player;
    }

    private static uLink.NetworkPlayer Owner(GameObject player)
    {
        return player.GetComponent<uLink.NetworkView>().owner;
    }

    /// <summary>
    /// The owner's "C" message: the server simulates up to the given tick with the input it had,
    /// then takes this input.
    /// </summary>
    private static void Send(GameObject player, int ticksAhead, InputControls input)
    {
        // The message holds the target tick, the entity's current time plus ticksAhead, followed
        // by the input. With ticksAhead 20 the server runs 20 ticks on the input it already had
        // before taking this one.
        var stream = new uLink.BitStream(false);
        stream.WriteInt32(player.GetComponent<NetworkEntityManagerBase>().EntityTime + ticksAhead);
        NetworkEntityManagerPlayerServer.WriteInput(stream, input);
        // The receiver gets a second stream built over the written bytes, so it reads them from
        // the start, and the message is stamped as coming from the player's owner.
        player.GetComponent<PlayerServerRPCRouter>().C(new uLink.BitStream(stream._data, false), ItemsWorld.Info(null, Owner(player)));
    }

    private static void Kill(GameObject player, GameObject killer = null)
    {
        // A -1000 change to the damage stat, credited to the killer when one is given.
        WorldTests.Stat(player, EEntityFluidEffectType.Damage).AddValue(-1000f, new EntityEffectSourceData { EntitySource = killer });
    }

    private static ItemInstance Hatchet()
    {
        return Singleton<GlobalItemManager>.Instance.ConstructItem(EItemCode.StoneHatchet, 1);
    }

    [Fact]
    public void JoinedPlayerWakesOnTheServer()
    {
        // After 50 frames player 5 is awake: owned by network player 5, at the spawn point (10, 0,
        // 10), named Tester5, with 100 health and no logged errors.
        Host(23400);
        GameObject player = CombatWorld.Join(5);
        TestWorld.Frames(50);

        Assert.NotNull(player);
        Assert.Equal(new uLink.NetworkPlayer(5), Owner(player));
        Assert.Equal(new Vector3(10f, 0f, 10f), player.transform.position);
        Assert.Equal("Tester5", player.GetComponent<PlayerStatManager>().AttachedIdentity.Name);
        Assert.Equal(100f, WorldTests.Stat(player, EEntityFluidEffectType.Health).GetValue());
        Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors.Distinct().Take(5)));
    }

    [Fact]
    public void OwnerInputWalksAndSprintsThePlayer()
    {
        // The first send gives the server the sprint input one tick ahead. The second runs 20
        // ticks on it, which must carry the player more than 0.3 m along z.
        Host(23401);
        GameObject player = CombatWorld.Join(5);
        var input = new InputControls { Forward = true, Sprint = true, DirectionVector = Vector3.forward };
        Send(player, 1, input);
        Vector3 start = player.transform.position;
        Send(player, 20, input);

        Assert.True(player.transform.position.z > start.z + 0.3f);
        // It stands on the ground and walks on it.
        Assert.True(player.GetComponent<CharacterMotorSimple>().State.IsGrounded);
        Assert.InRange(player.transform.position.y, 0f, 0.25f);
        Assert.True(player.GetComponent<CharacterMotorSimple>().State.IsSprinting);
    }

    [Fact]
    public void CrouchToggleHoldsUntilJumpStandsUp()
    {
        // Crouch is sent once, then only plain look input. The player is still crouched ten ticks
        // later, so crouch toggles instead of needing to be held. A single Jump then stands the
        // player up.
        Host(23402);
        GameObject player = CombatWorld.Join(5);
        var motor = player.GetComponent<CharacterMotorSimple>();
        var look = new InputControls { DirectionVector = Vector3.forward };
        Send(player, 1, new InputControls { Crouch = true, DirectionVector = Vector3.forward });
        Send(player, 1, look);
        Send(player, 10, look);
        Assert.True(motor.State.IsCrouching);

        Send(player, 1, new InputControls { Jump = true, DirectionVector = Vector3.forward });
        Send(player, 1, look);
        Assert.False(motor.State.IsCrouching);
        // Standing up took the jump: it stays on the ground.
        Assert.Equal(0f, motor.CurrentVelocity.y);
    }

    // A jump and a wall's 2 m drop land unharmed; a 10 m fall hurts, breaks the leg and slows the pace.
    [Theory]
    [InlineData(23403, 0f, false)]
    [InlineData(23404, 2f, false)]
    [InlineData(23418, 10f, true)]
    public void OnlyALongFallHurtsBreaksTheLegAndSlowsThePace(int port, float drop, bool hurt)
    {
        // Each case raises the player by drop before the ticks run, except the zero case, which
        // presses Jump once instead, so every case ends with a landing. The highest y over 60
        // ticks is tracked: a jump must peak between 1 and 2, and a drop between 0 and its height.
        // Only the 10 m case loses health, gets a broken leg and runs at 5 instead of 10.
        Host(port);
        GameObject player = CombatWorld.Join(5);
        var motor = player.GetComponent<CharacterMotorSimple>();
        var look = new InputControls { DirectionVector = Vector3.forward };
        // A few plain ticks settle the player on the ground before the drop or the jump.
        Send(player, 1, look);
        Send(player, 5, look);
        player.transform.position += Vector3.up * drop;
        Send(player, 1, new InputControls { Jump = drop == 0f, DirectionVector = Vector3.forward });
        float peak = 0f;
        for (int i = 0; i < 60; i++)
        {
            Send(player, 1, look);
            peak = Mathf.Max(peak, player.transform.position.y);
        }
        TestWorld.Frames(50);

        Assert.True(motor.State.IsGrounded);
        // A jump rises about a metre and a half, not twenty.
        Assert.InRange(peak, drop == 0f ? 1f : 0f, drop == 0f ? 2f : drop);
        Assert.Equal(hurt, WorldTests.Stat(player, EEntityFluidEffectType.Health).GetValue() < 100f);
        // Hurt by how far the landing passes the threshold, it survives the fall.
        Assert.True(WorldTests.Stat(player, EEntityFluidEffectType.Health).GetValue() > 0f);
        Assert.Equal(hurt, player.GetComponent<EntityStats>().GetBinaryEffect(EEntityBinaryEffectType.BrokenLeg) != null);
        Assert.Equal(hurt ? 5f : 10f, motor.RunSpeed);
        Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors.Distinct().Take(5)));
    }

    // After a 20 m fall the dead player stands on the ground and his death cache rests on it.
    [Fact]
    public void AfterATwentyMetreFallThePlayerAndHisDeathCacheRestOnTheGround()
    {
        Host(23800);
        GameObject player = CombatWorld.Join(5);
        // The hatchet in slot 16 leaves something to drop, so a WorldItemCache appears at death.
        // After 60 ticks and 100 frames the dead player stands 0 to 0.2 m up, and the cache sleeps
        // with its sphere collider's bottom within 1 cm of the ground.
        player.GetComponent<PlayerInventory>().GiveItemServer(Hatchet(), 16, 16);
        player.transform.position += Vector3.up * 20f;
        for (int i = 0; i < 60; i++)
        {
            Send(player, 1, new InputControls { DirectionVector = Vector3.forward });
        }
        TestWorld.Frames(100);

        Assert.True(player.GetComponent<PlayerStatManager>().Dead);
        Assert.InRange(player.transform.position.y, 0f, 0.2f);
        Rigidbody cache = ItemsWorld.Dropped("WorldItemCache").GetComponent<Rigidbody>();
        Assert.True(cache.IsSleeping());
        Assert.InRange(cache.GetComponent<SphereCollider>().bounds.min.y, 0f, 0.01f);
    }

    [Fact]
    public void DeadPlayerDropsTheBackpackAndRespawnsAtASpawnPoint()
    {
        Host(23405);
        GameObject player = CombatWorld.Join(5);
        // In BackpackOnly mode the hatchet in slot 0 stays and the one in slot 16 is dropped. The
        // player is moved 30 m below ground first, yet after 300 frames respawns at (10, 0, 10)
        // with 100 health. The death is logged by name and as an analytics event.
        Singleton<GameManager>.Instance.ServerConfig.PlayerLootMode = EServerPlayerLootMode.BackpackOnly;
        var inventory = player.GetComponent<PlayerInventory>();
        inventory.GiveItemServer(Hatchet(), 0, 0);
        inventory.GiveItemServer(Hatchet(), 16, 16);
        player.transform.position = new Vector3(40f, -30f, 40f);

        Singleton<GameManager>.Instance.KillPlayerServer(ItemsWorld.Info(null, Owner(player)));
        TestWorld.Frames(30);
        var stats = player.GetComponent<PlayerStatManager>();
        Assert.True(stats.Dead);
        Assert.NotNull(inventory.GetSlot(0));
        Assert.Null(inventory.GetSlot(16));
        Assert.True(TestWorld.Logged("Tester5 died"));
        Assert.True(TestWorld.Logged("Analytics event Player Died"));

        TestWorld.Frames(300);
        Assert.False(stats.Dead);
        Assert.Equal(new Vector3(10f, 0f, 10f), player.transform.position);
        Assert.Equal(100f, WorldTests.Stat(player, EEntityFluidEffectType.Health).GetValue());

        // On his own client, the camera watches the body of the dying player's ragdoll while a
        // blast throws it and where it rests, with the arms off, and the respawn brings the first
        // person back.
        Session.HeldClient(23860, () =>
        {
            // On the client, the owner arrives as view 900, and the die event is applied at once
            // with an upward and forward impact.
            GameObject owner = Session.Arrive("Player", 900, true);
            TestWorld.Frames(2);
            Transform camera = Singleton<CameraManager>.Instance.transform;
            Animator arms = Singleton<FirstPersonManager>.Instance.Animator;
            VehiclesTests.Event(owner.GetComponent<NetMovementClientOwner>(), new NetworkEventDie { ExecutionTime = -1, ImpactVector = new Vector3(0f, 20f, 40f) });
            // The only rigidbody whose parent's name starts with PlayerRagdoll is the body the
            // camera should watch.
            Rigidbody doll = Object.FindObjectsOfType<Rigidbody>().Single(x => x.transform.parent.name.StartsWith("PlayerRagdoll"));
            // Checks that the camera faces the doll within one degree and sits within near of the
            // doll's position plus RagdollOffset.
            System.Action<float> watched = near =>
            {
                Assert.True(Vector3.Angle(camera.forward, doll.position - camera.position) < 1f);
                Assert.True(Vector3.Distance(doll.position + Singleton<CameraManager>.Instance.RagdollOffset, camera.position) < near);
            };
            // In flight the camera glides about a metre behind the thrown body.
            TestWorld.Frames(15);
            watched(2f);
            TestWorld.Frames(200);
            Assert.True(doll.IsSleeping());
            // Resting more than 2 m from its parent shows the blast carried the body away.
            Assert.True(Vector3.Distance(doll.position, doll.transform.parent.position) > 2f);
            watched(0.05f);
            Assert.False(arms.enabled);

            VehiclesTests.Event(owner.GetComponent<NetMovementClientOwner>(), new NetworkEventRespawn { ExecutionTime = -1, TargetPosition = new Vector3(10f, 0f, 10f), TargetDirection = Quaternion.identity });
            TestWorld.Frames(2);
            // After the respawn the camera is back on the owner's CamPivot and the arms animate
            // again.
            Assert.Equal(owner.GetComponentInChildren<Assets.Scripts.Core.CamPivot>().transform.position, camera.position);
            Assert.True(arms.enabled);
        });
    }

    [Fact]
    public void KillerTakesInfamyFromAnInfamousVictim()
    {
        // In BackpackOnlyWithInfamy mode, a victim with 3 infamy killed by player 6 drops to 2.2,
        // and the killer ends with 1.
        Host(23406);
        GameObject victim = CombatWorld.Join(5);
        GameObject killer = CombatWorld.Join(6);
        Singleton<GameManager>.Instance.ServerConfig.PlayerLootMode = EServerPlayerLootMode.BackpackOnlyWithInfamy;
        WorldTests.Stat(victim, EEntityFluidEffectType.Infamy).SetValue(3f);

        Kill(victim, killer);
        TestWorld.Frames(30);

        Assert.Equal(2.2f, WorldTests.Stat(victim, EEntityFluidEffectType.Infamy).GetValue(), 3);
        Assert.Equal(1f, WorldTests.Stat(killer, EEntityFluidEffectType.Infamy).GetValue(), 3);
    }

    [Fact]
    public void FallingOutOfTheWorldKills()
    {
        Host(23409);
        GameObject player = CombatWorld.Join(5);
        // Placed 2100 m down, the player is dead within 60 frames.
        player.transform.position = new Vector3(0f, -2100f, 0f);
        TestWorld.Frames(60);

        Assert.True(player.GetComponent<PlayerStatManager>().Dead);
    }

    [Fact]
    public void FacepalmForcesThirdPersonAndEndsItself()
    {
        // While the facepalm runs, a change to first person is refused and the view stays third
        // person. After 260 more frames the emote has ended by itself and first person is back.
        Host(23410);
        GameObject player = CombatWorld.Join(5);
        var motor = player.GetComponent<CharacterMotorSimple>();
        player.GetComponent<PlayerServerRPCRouter>().RPCStartEmote(EEmoteType.Facepalm, ItemsWorld.Info(null, Owner(player)));
        TestWorld.Frames(10);
        motor.ChangePerspective(EPerspective.FirstPerson);
        Assert.Equal(EPerspective.ThirdPerson, motor.State.Perspective);

        TestWorld.Frames(260);
        Assert.Equal(EPerspective.FirstPerson, motor.State.Perspective);
    }

    [Fact]
    public void SurrenderIgnoresAnEarlyEndAndFreesMovementAfterItsExit()
    {
        // An end request one frame after start is ignored: 125 frames later the player is crouched
        // and can't move. A second end stands the player up at once, but movement returns only
        // after the exit, within 210 frames.
        Host(23411);
        GameObject player = CombatWorld.Join(5);
        var motor = player.GetComponent<CharacterMotorSimple>();
        var router = player.GetComponent<PlayerServerRPCRouter>();
        router.RPCStartEmote(EEmoteType.Surrender, ItemsWorld.Info(null, Owner(player)));
        TestWorld.Frames(1);
        router.RPCEndEmote(ItemsWorld.Info(null, Owner(player)));
        TestWorld.Frames(125);
        Assert.False(motor.CanMove);
        Assert.True(motor.State.IsCrouching);

        router.RPCEndEmote(ItemsWorld.Info(null, Owner(player)));
        TestWorld.Frames(1);
        Assert.False(motor.State.IsCrouching);
        Assert.False(motor.CanMove);
        TestWorld.Frames(210);
        Assert.True(motor.CanMove);

        // Started again during its exit, it still gives back the view from before it.
        router.RPCStartEmote(EEmoteType.Surrender, ItemsWorld.Info(null, Owner(player)));
        TestWorld.Frames(125);
        router.RPCEndEmote(ItemsWorld.Info(null, Owner(player)));
        TestWorld.Frames(1);
        router.RPCStartEmote(EEmoteType.Surrender, ItemsWorld.Info(null, Owner(player)));
        TestWorld.Frames(125);
        router.RPCEndEmote(ItemsWorld.Info(null, Owner(player)));
        TestWorld.Frames(210);
        Assert.Equal(EPerspective.FirstPerson, motor.State.Perspective);
        Assert.True(motor.CanMove);
    }

    [Theory]
    [InlineData(23412, true, 5, 1, true)]
    [InlineData(23413, false, 5, 1, false)]
    [InlineData(23414, true, 5, 3, false)]
    [InlineData(23415, true, 6, 1, false)]
    public void SkinChangeNeedsAnAdminOwnerAndAValidIndex(int port, bool admin, int sender, int skin, bool applied)
    {
        Host(port);
        GameObject player = CombatWorld.Join(5);
        CombatWorld.Join(6);
        // SetAdmin takes the sender's ID, so in the fourth case the admin is player 6, who doesn't
        // own the player. Applied means the first mesh piece uses SkinMaterials[1]. Skin index 3
        // is not applied even for the admin owner.
        if (admin)
        {
            Singleton<GameManager>.Instance.SetAdmin(new Steamworks.CSteamID(SteamId(sender)));
        }
        player.GetComponent<PlayerServerRPCRouter>().ChangeSkinServer(skin, ItemsWorld.Info(null, new uLink.NetworkPlayer(sender)));

        var skins = player.GetComponent<SkinChanger>();
        Assert.Equal(applied, skins.SkinMeshPieces[0].sharedMaterial == skins.SkinMaterials[1]);
    }

    [Theory]
    [InlineData(23416, 5, true)]
    [InlineData(23417, 6, false)]
    public void OnlyTheOwnerChangesItsBeard(int port, int sender, bool shown)
    {
        // No beard exists until ChangeBeardServer arrives from the owner, player 5. Sent by player
        // 6, it leaves the beard absent or inactive.
        Host(port);
        GameObject player = CombatWorld.Join(5);
        CombatWorld.Join(6);
        Assert.Null(player.transform.Find("Body/Beard"));

        player.GetComponent<PlayerServerRPCRouter>().ChangeBeardServer((int)ECharacterMeshBodyPartItem.Beard, 1, ItemsWorld.Info(null, new uLink.NetworkPlayer(sender)));

        Transform beard = player.transform.Find("Body/Beard");
        Assert.Equal(shown, beard != null && beard.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(23420, false)]
    public void PooledClipsPlayOnlyOffTheServer(int hostPort, bool plays)
    {
        // Port 0 means no host is started. A pooled clip creates a PooledAudioSource only off the
        // server; it sits at the requested position and is gone after 25 frames.
        TestWorld.Start();
        if (hostPort != 0)
        {
            TestWorld.Run("host " + hostPort);
        }
        Singleton<AudioClipManager>.Instance.PlayClipFromPool(ESoundGroupType.UIClickClips, new Vector3(1f, 2f, 3f));

        PooledAudioSource source = Object.FindObjectOfType<PooledAudioSource>();
        Assert.Equal(plays, source != null);
        if (plays)
        {
            Assert.Equal(new Vector3(1f, 2f, 3f), source.transform.position);
            TestWorld.Frames(25);
            Assert.Null(Object.FindObjectOfType<PooledAudioSource>());
        }
    }

    /// <summary>
    /// A client's copy of the player prefab (the owner's or a proxy), woken as its spawn would.
    /// </summary>
    private static GameObject ClientCopy(bool owner)
    {
        NetworkInstantiateConfigInternal config = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig("Player");
        GameObject copy = Object.Instantiate((owner ? config.Owner : config.Proxy).Prefab.gameObject);
        copy.SetActive(true);
        // DontRequireReceiver lets the message go out with no error even when no component handles
        // it.
        copy.SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
        return copy;
    }

    /// <summary>
    /// The client's side of a join: the server's "Accepted", then the player it focuses.
    /// </summary>
    private static GameObject ClientReady()
    {
        // The owner copy is built, the server's Accepted is replayed as sent by the server, and
        // the copy becomes the focused player; two frames pass before it is returned.
        GameObject owner = ClientCopy(true);
        Singleton<GameManager>.Instance.Accepted("map", ItemsWorld.Info(null, uLink.NetworkPlayer.server));
        Singleton<GameManager>.Instance.FocusedPlayer = owner;
        TestWorld.Frames(2);
        return owner;
    }

    [Fact]
    public void OwnerWalksOnItsCharacterControllerUntilARockStopsIt()
    {
        // With a rock at z 3, forty owner ticks of forward input leave the player between 1 and
        // 1.55 along z, still grounded on the ground. Moved 2 m up above the rock, one tick makes
        // the grounded material Stone.
        TestWorld.Start();
        GameObject owner = ClientReady();
        GameObject rock = Object.Instantiate(Resources.Load<GameObject>("Rock"));
        rock.SetActive(true);
        rock.transform.position = new Vector3(0f, 0f, 3f);
        var motor = owner.GetComponent<CharacterMotorSimple>();
        for (int i = 0; i < 40; i++)
        {
            motor.InputControls = new InputControls { Forward = true, DirectionVector = Vector3.forward };
            owner.GetComponent<NetMovementClientOwner>().Tick();
        }
        Assert.InRange(owner.transform.position.z, 1f, 1.55f);
        Assert.InRange(owner.transform.position.y, -0.01f, 0.1f);
        Assert.True(motor.State.IsGrounded);

        // Standing on the rock, its surface is the footsteps' ground.
        owner.transform.position = new Vector3(0f, 2f, 3f);
        owner.GetComponent<NetMovementClientOwner>().Tick();
        Assert.Equal(EMaterialType.Stone, owner.GetComponent<CharacterControllerSlow>().GetGroundedMaterial());
    }

    // On a client, the owner's own copy rises on a jump as the server's does.
    [Fact]
    public void OwnersJumpRisesOnItsClient()
    {
        Session.HeldClient(23050, () =>
        {
            GameObject owner = Session.Arrive("Player", 900, true);
            // The owner gets T with 0 from the server, and 20 frames settle it. Jump is held only
            // in the first three of the 50 frames, and the peak must lie between 1 and 2 m, as on
            // the server.
            owner.GetComponent<NetMovementClientOwner>().T(0, Session.Info(0));
            TestWorld.Frames(20);
            float peak = 0f;
            for (int i = 0; i < 50; i++)
            {
                Session.Game.CurrentPlayerInput.SetButton("Jump", i < 3);
                TestWorld.Frames(1);
                peak = Mathf.Max(peak, owner.transform.position.y);
            }
            Assert.InRange(peak, 1f, 2f);
        });
    }

    // The bodies' footstep animation events play the step of the ground underfoot.
    [Fact]
    public void FootstepsPlayTheGroundsStepForPlayersAndCreatures()
    {
        // For each position the player is put back there every tick for 20 ticks, so the grounded
        // state comes from that spot. The Footstep message on Body must then leave the named clip
        // as the footstep source's last one-shot.
        TestWorld.Start();
        GameObject owner = ClientReady();
        GameObject rock = Object.Instantiate(Resources.Load<GameObject>("Rock"));
        rock.SetActive(true);
        rock.transform.position = new Vector3(0f, 0f, 33f);
        AudioSource steps = owner.GetComponent<PlayerAudioManager>().FootstepSource;
        // Walking on the ground, then on top of the rock.
        foreach (var (at, step) in new[] { (new Vector3(5f, 0f, 33f), "DirtStep"), (new Vector3(0f, 2f, 33f), "RockStep") })
        {
            for (int i = 0; i < 20; i++)
            {
                owner.transform.position = at;
                owner.GetComponent<CharacterMotorSimple>().InputControls = new InputControls { Forward = true, DirectionVector = Vector3.forward };
                owner.GetComponent<NetMovementClientOwner>().Tick();
                TestWorld.Frames(1);
            }
            owner.transform.Find("Body").gameObject.SendMessage("Footstep");
            Assert.Equal(step, steps.LastOneShot?.name);
        }

        // A ShigiProxy on the ground plays DirtStep from its own sound manager's source.
        GameObject shigi = (GameObject)Object.Instantiate(Resources.Load("ShigiProxy"));
        TestWorld.Frames(1);
        shigi.transform.Find("Body").gameObject.SendMessage("Footstep");
        Assert.Equal("DirtStep", shigi.GetComponent<CreatureSoundManager>().GetAudioSource().clip.name);
    }

    // Looking steeply down, the builder's ghost goes on the ground before its feet, not on its
    // own chest (the owner's copy carries no hitboxes).
    [Fact]
    public void SteepLookPlacesAGroundGhostBeforeTheBuildersFeet()
    {
        // The eye is the owner copy's CamPivot. Euler(60, 0, 0) tips the forward vector 60°
        // downward, and after 30 frames the ghost must sit 0.5 to 1.5 m ahead at ground height.
        TestWorld.Start();
        Transform eye = ClientCopy(true).transform.Find("CamPivot");
        GameObject ghost = Object.Instantiate(Singleton<NetworkObjectPool>.Instance.GetPrefabConfig("WorkbenchConstructionItem").Owner.Prefab.gameObject);
        ghost.SetActive(true);
        ghost.GetComponent<ConstructionPrefab>().UpdateGhostData(eye.position, Quaternion.Euler(60f, 0f, 0f) * Vector3.forward, 0);
        TestWorld.Frames(30);
        Assert.InRange(ghost.transform.position.z, 0.5f, 1.5f);
        Assert.Equal(0f, ghost.transform.position.y, 2);
    }

    [Fact]
    public void AmbientSoundIsMutedUntilTheClientIsReady()
    {
        // The ambient source stays at volume 0 through two frames. Only after ClientReady does it
        // reach 1 and play.
        TestWorld.Start();
        AudioSource ambient = Singleton<Non3DSoundManager>.Instance.BackgroundAmbientSource;
        TestWorld.Frames(2);
        Assert.Equal(0f, ambient.volume);

        ClientReady();
        Assert.Equal(1f, ambient.volume);
        Assert.True(ambient.isPlaying);
    }

    [Fact]
    public void FirstPersonRigFollowsTheFocusedPlayersPivot()
    {
        // One frame after the pivot turns, the first-person rig has copied its rotation within
        // 0.01°.
        TestWorld.Start();
        GameObject owner = ClientReady();
        owner.transform.Find("CamPivot").rotation = Quaternion.Euler(10f, 70f, 0f);
        TestWorld.Frames(1);

        Assert.True(Quaternion.Angle(Quaternion.Euler(10f, 70f, 0f), Singleton<FirstPersonManager>.Instance.transform.rotation) < 0.01f);
    }

    [Fact]
    public void RagdollTakesTheBodysPlaceDressedAlike()
    {
        // The ragdoll appears at the proxy's position, wearing the beard the body had. The body
        // itself moves to local y -1000 while the doll is shown. Pushed 3 along z, after 200
        // frames it lies near the ground between 5.1 and 8 along z. GoNormal puts the body back at
        // local zero.
        TestWorld.Start();
        GameObject proxy = ClientCopy(false);
        proxy.transform.position = new Vector3(5f, 1f, 5f);
        proxy.GetComponent<PlayerProxyRPCRouter>().ChangeBeard((int)ECharacterMeshBodyPartItem.Beard, 0);
        var ragdolls = proxy.GetComponent<RagdollManager>();

        GameObject doll = ragdolls.GoRagdoll(null, new Vector3(0f, 0f, 3f));
        Transform body = proxy.transform.Find("Body");
        Assert.True(doll.activeSelf);
        Assert.Equal(new Vector3(5f, 1f, 5f), doll.transform.position);
        Assert.NotNull(doll.transform.Find("Body/Beard"));
        Assert.Equal(-1000f, body.localPosition.y);
        // Of a player's weight, the push lands it near where he died.
        TestWorld.Frames(200);
        Vector3 landed = doll.transform.Find("Body").position;
        Assert.True(landed.y > -0.01f && landed.y < 0.1f && landed.z > 5.1f && landed.z < 8f, "at " + landed);

        ragdolls.GoNormal();
        Assert.Equal(Vector3.zero, body.localPosition);
    }

    [Fact]
    public void DistantProxyAnimatesOnTheLowDetailRig()
    {
        // At 80 m, after 100 frames, the proxy uses the low-detail rig and the body's Animator is
        // off; back at 20 m it leaves it. At 700 m the skinned renderer turns off within 300
        // frames, and it turns on again at 20 m.
        TestWorld.Start();
        GameObject proxy = ClientCopy(false);
        var animation = proxy.GetComponent<CharacterAnimationInputs>();
        proxy.transform.position = new Vector3(80f, 0f, 0f);
        TestWorld.Frames(100);
        Assert.True(animation.UseLowLod);
        Assert.False(proxy.transform.Find("Body").GetComponent<Animator>().enabled);

        proxy.transform.position = new Vector3(20f, 0f, 0f);
        TestWorld.Frames(100);
        Assert.False(animation.UseLowLod);

        // Beyond 600 m the body is not drawn at all.
        SkinnedMeshRenderer skin = proxy.transform.Find("Body").GetComponent<SkinnedMeshRenderer>();
        proxy.transform.position = new Vector3(700f, 0f, 0f);
        TestWorld.Frames(300);
        Assert.False(skin.enabled);
        proxy.transform.position = new Vector3(20f, 0f, 0f);
        TestWorld.Frames(300);
        Assert.True(skin.enabled);
    }
}
