using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// Vehicle jobs: seats, parts and their stats.
/// </summary>
public class VehiclesTests
{
    private static void Use(GameObject vehicle, GameObject player)
    {
        vehicle.GetComponentInChildren<VehicleUsable>().OnBeginUse(player.GetComponent<WorldItemInteractServer>());
        TestWorld.Frames(60);
    }

    /// <summary>
    /// The owner's input messages ("C") as client 5 sends them: the server takes the input, then
    /// runs ten ticks with it.
    /// </summary>
    private static void Send(GameObject player, InputControls input)
    {
        foreach (int ahead in new[] { 1, 10 })
        {
            var stream = new uLink.BitStream(false);
            stream.WriteInt32(player.GetComponent<NetworkEntityManagerBase>().EntityTime + ahead);
            NetworkEntityManagerPlayerServer.WriteInput(stream, input);
            player.GetComponent<PlayerServerRPCRouter>().C(new uLink.BitStream(stream._data, false), ItemsWorld.Info(null, new uLink.NetworkPlayer(5)));
        }
    }

    [Fact]
    public void PlayerGetsInByTheDoorDrivesSteersAndGetsOutWhileAClientFollows()
    {
        Session.Host(23330);
        GameObject player = ItemsWorld.Remote(5);
        GameObject roach = WorldTests.Spawn("Roach", player.transform.position + new Vector3(3f, 0f, 0f));
        TestWorld.Run("stockvehicles");
        // It settles on its wheels.
        TestWorld.Frames(150);
        ItemsWorld.Put(roach.GetComponent<Inventory>(), 5, EItemCode.Gasoline, 2);
        var seat = roach.GetComponent<VehicleController4Wheel>();
        Transform door = roach.transform.Find("DriverDoor");

        // The look ray meets the driver's door, whose use seats the player.
        Send(player, new InputControls { DirectionVector = door.position - player.GetComponentInChildren<Assets.Scripts.Core.CamPivot>().transform.position });
        door.GetComponent<VehicleUsable>().AU(ItemsWorld.Info(door.GetComponent<uLink.NetworkView>(), new uLink.NetworkPlayer(5)));
        TestWorld.Frames(20);
        Assert.Same(player, seat.Passenger);

        // The fitted vehicle drives and turns; the server's updates are kept for a client.
        Vector3 start = roach.transform.position;
        var updates = new System.Collections.Generic.List<byte[]>();
        for (int i = 0; i < 20; i++)
        {
            Send(player, new InputControls { DirectionVector = Vector3.forward, Forward = true, StrafeRight = i >= 10 });
            TestWorld.Frames(5);
            var update = new uLink.BitStream(false);
            update.WriteInt32(roach.GetComponent<NetworkEntityManagerBase>().EntityTime);
            roach.GetComponent<NetMovementServerRigidBody>().WriteProxyUpdate(update);
            updates.Add(update._data);
        }
        Assert.True(roach.transform.position.z - start.z > 2f, "moved " + (roach.transform.position - start));
        float heading = roach.transform.eulerAngles.y;
        Assert.InRange(heading, 10f, 90f);

        // Use gets the rider out beside the vehicle, unharmed.
        Send(player, new InputControls { DirectionVector = Vector3.forward, Use = true });
        TestWorld.Frames(100);
        Assert.Null(seat.Passenger);
        Assert.Null(player.transform.parent);
        Assert.Equal(100f, CombatWorld.Health(player.transform));

        // A client's copy follows those updates and turns with them; the owner gets into it.
        Vector3 end = roach.transform.position;
        Session.HeldClient(23060, () =>
        {
            GameObject shown = Session.Arrive("Roach", 41);
            foreach (byte[] update in updates)
            {
                Session.Call(shown.GetComponent<NetworkEntityManagerWorldItemProxy>(), "P", 0, new uLink.BitStream(update, false));
            }
            Assert.True(Session.WaitFor(() => (shown.transform.position - end).magnitude < 0.5f, 10), "shown at " + shown.transform.position + ", server at " + end);
            // The copy is shown a tick or two behind the last update.
            Assert.Equal(heading, shown.transform.eulerAngles.y, 5f);
            GameObject owner = Session.Arrive("Player", 900, true);
            Event(owner.GetComponent<NetMovementClientOwner>(), new NetworkEventEnterVehicle { Vehicle = shown.GetComponent<uLink.NetworkView>(), ExecutionTime = -1 });
            Assert.Same(shown.transform, owner.transform.parent);
            Assert.False(TestWorld.Logged("NetworkEventEnterVehicle failed"), string.Join("\n", TestWorld.Log));
        });
    }

    /// <summary>
    /// A network event as the server sends it ("NE") to a client's copy.
    /// </summary>
    internal static void Event(Component copy, NetworkEvent evt)
    {
        var types = typeof(NetworkEvent).Assembly.GetTypes().Where(x => x.IsSubclassOf(typeof(NetworkEvent)) && !x.IsAbstract)
            .OrderBy(x => x.FullName, System.StringComparer.Ordinal).ToList();
        var stream = new uLink.BitStream(false);
        stream.WriteInt32(100);
        stream.WriteByte((byte)types.IndexOf(evt.GetType()));
        evt.WriteStream(stream);
        Session.Call(copy, "NE", 0, new uLink.BitStream(stream._data, false));
    }

    private static void Fit(Inventory storage, int slot, IItem item, int count = 1)
    {
        storage.Items[slot] = item == null ? null : new ItemInstance(item, count);
        storage.Invalidate();
        TestWorld.Frames(60);
    }

    [Fact]
    public void FittedPartsDriveTheVehiclesStatsAndFuelUse()
    {
        WorldTests.Host(23331);
        GameObject roach = WorldTests.Spawn("Roach", Vector3.zero);
        GameObject driver = WorldTests.Rider(7, new Vector3(3f, 0f, 0f));
        Use(roach, driver);
        var storage = roach.GetComponent<Inventory>();
        var motor = roach.GetComponent<VehicleMotor4Wheel>();
        var seat = roach.GetComponent<VehicleController4Wheel>();
        var forward = new InputControls { Forward = true };
        Fit(storage, 5, Singleton<GlobalItemManager>.Instance.GetItem((int)EItemCode.Gasoline), 2);

        // No engine: the throttle stays shut and no fuel burns.
        seat.SendInput(ref forward);
        TestWorld.Frames(2);
        Assert.Equal(0f, motor.Throttle);

        Fit(storage, 0, ItemsWorld.Item(EItemCode.RoachEngine));
        Fit(storage, 1, ItemsWorld.Item(EItemCode.RoachGearbox));
        Assert.Equal(1500f, motor.ThrottleTorque);
        Assert.Equal(3, motor.GearCount);
        Assert.True(roach.transform.Find("Engine").GetComponent<Renderer>().enabled);

        seat.SendInput(ref forward);
        TestWorld.Frames(2);
        Assert.Equal(1f, motor.Throttle);
        Assert.Equal(1, storage.Items[5].StackSize);
        // One fuel item lasts the 200 s that the engine's consumption of 50 gives (the first burned as
        // the gearbox went in, forward held); then the next burns.
        TestWorld.Frames(9900);
        Assert.Equal(1, storage.Count(EItemCode.Gasoline));
        TestWorld.Frames(100);
        Assert.Equal(0, storage.Count(EItemCode.Gasoline));

        Fit(storage, 0, null);
        Assert.Equal(0f, motor.ThrottleTorque);
        Assert.False(roach.transform.Find("Engine").GetComponent<Renderer>().enabled);
        seat.SendInput(ref forward);
        TestWorld.Frames(2);
        Assert.Equal(0f, motor.Throttle);
    }

    // Held on Forward and a side, the Roach circles at no more than its top speed, about 45 degrees a second.
    [Fact]
    public void ACirclingRoachKeepsToItsTopSpeedAndTurns()
    {
        WorldTests.Host(23791);
        GameObject roach = WorldTests.Spawn("Roach", Vector3.zero);
        TestWorld.Run("stockvehicles");
        TestWorld.Frames(150);
        ItemsWorld.Put(roach.GetComponent<Inventory>(), 5, EItemCode.Gasoline, 2);
        Use(roach, WorldTests.Rider(7, new Vector3(3f, 0f, 0f)));
        var circle = new InputControls { Forward = true, StrafeRight = true };
        roach.GetComponent<VehicleController4Wheel>().SendInput(ref circle);
        float fastest = 0f, turned = 0f, heading = roach.transform.eulerAngles.y;
        for (int i = 0; i < 2000; i++)
        {
            TestWorld.Frames(1);
            fastest = Mathf.Max(fastest, Vector3.Scale(roach.GetComponent<Rigidbody>().velocity, new Vector3(1f, 0f, 1f)).magnitude);
            turned += Mathf.DeltaAngle(heading, heading = roach.transform.eulerAngles.y);
        }
        Assert.InRange(fastest, 5f, roach.GetComponent<VehicleMotor4Wheel>().TopSpeed + 0.001f);
        Assert.InRange(turned, 1500f, 2000f);
    }

    // With no engine the Roach stands on its wheels; a server move of it at rest is what a late joiner is sent.
    [Fact]
    public void AnUnfittedRoachRestsOnItsWheelsAndItsMoveReachesLateJoiners()
    {
        WorldTests.Host(23850);
        GameObject roach = WorldTests.Spawn("Roach", Vector3.zero);
        TestWorld.Frames(1000);
        Assert.InRange(roach.GetComponent<BoxCollider>().bounds.min.y, 0.75f, 0.95f);
        roach.transform.position += new Vector3(10f, 0f, 0f);
        TestWorld.Frames(600);
        uLink.NetworkView view = roach.GetComponent<uLink.NetworkView>();
        BufferedRPCConfig rest = Session.Net.GetNetworkGroupData(view, out bool _).Views.First(x => x.NetworkView == view).BufferedRPCs.Single(x => x.RPCName == "R");
        var sent = new uLink.BitStream(rest.Stream.Stream._data, false);
        sent.ReadInt32();
        Assert.Equal(10f, sent.ReadVector3().x, 1);
    }

    [Fact]
    public void PaintAndMaskInTheGearSlotsShowOnAClientsCopy()
    {
        // Stocked, the vehicle's paint and mask slots take the red paint and the stripes.
        WorldTests.Host(23332);
        var storage = WorldTests.Spawn("Roach", Vector3.zero).GetComponent<Inventory>();
        TestWorld.Run("stockvehicles");
        Assert.Equal(EItemCode.RedPaint, (EItemCode)storage.Items[3].Item.ItemId);
        Assert.Equal(EItemCode.RoachStripesMask, (EItemCode)storage.Items[4].Item.ItemId);

        // Their gear events ("NE", as the server sends them) paint a client's copy.
        TestWorld.Start();
        GameObject roach = Session.Arrive("Roach", 41);
        Material shell = roach.transform.Find("Body").GetComponent<Renderer>().material;
        foreach (EItemCode code in new[] { EItemCode.RedPaint, EItemCode.RoachStripesMask })
        {
            Event(roach.GetComponent<NetworkEntityManagerWorldItemProxy>(), new NetworkEventEquipGear { SlotNumber = code == EItemCode.RedPaint ? 3 : 4, EquippedItem = new ItemInstance(ItemsWorld.Item(code), 1), ExecutionTime = -1 });
        }
        Assert.Equal(Color.red, shell.GetColor("_PaintColor0"));
        Assert.NotNull(shell.GetTexture("_PaintMask"));
    }

    [Fact]
    public void AStormOverTheVehicleReachesItsStats()
    {
        WorldTests.Host(23333);
        TestWorld.Run("settime 0.5");
        GameObject roach = WorldTests.Spawn("Roach", new Vector3(75f, 0f, 0f));
        var storm = WorldTests.Spawn("Sandstorm", Vector3.zero).GetComponent<WeatherEffectorServer>();
        storm.TimeAlive = storm.TotalDuration / 2f;
        TestWorld.Frames(60);
        Assert.Equal(10f, WorldTests.Stat(roach, EEntityFluidEffectType.ExternalTemperature).GetVelocity(), 2);
    }

    [Fact]
    public void WheelsOfAVehicleOnTheGroundAreGroundedAndPushBack()
    {
        WorldTests.Host(23331);
        var motor = WorldTests.Spawn("Roach", Vector3.zero).GetComponent<VehicleMotor4Wheel>();
        TestWorld.Frames(3);
        Assert.All(motor.WheelArray, x => Assert.True(x.Output.IsGrounded && x.Output.SuspensionForceAmount > 0f));
        Assert.True(motor.GetComponent<Rigidbody>().velocity.y > 0f);
    }
}
