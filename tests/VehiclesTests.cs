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

    // J67
    [Fact]
    public void PlayerTakesTheFreeSeatAndLeavesWithVelocity()
    {
        WorldTests.Host(23330);
        GameObject roach = WorldTests.Spawn("Roach", Vector3.zero);
        GameObject driver = WorldTests.Rider(7, new Vector3(3f, 0f, 0f));
        GameObject late = WorldTests.Rider(8, new Vector3(-3f, 0f, 0f));
        var seat = roach.GetComponent<VehicleController4Wheel>();
        // The driver's door has a network view of its own, which follows the vehicle's cell.
        uLink.NetworkView door = roach.transform.Find("DriverDoor").GetComponent<uLink.NetworkView>();
        Assert.NotEqual(roach.GetComponent<uLink.NetworkView>().viewID, door.viewID);
        Assert.Same(door, Singleton<NetworkManager>.Instance.FindView(door.viewID));

        Use(roach, driver);
        Assert.Same(driver, seat.Passenger);
        Assert.Same(roach.transform, driver.transform.parent);
        Assert.True(roach.transform.position + Vector3.up == driver.transform.position);
        Assert.Same(seat, driver.GetComponent<CharacterMotorSimple>().InsideVehicle);

        Use(roach, late);
        Assert.Same(driver, seat.Passenger);
        Assert.Null(late.transform.parent);

        var entity = driver.GetComponent<NetworkEntityManagerBase>();
        entity.AddEvent(new NetworkEventExitVehicle
        {
            Vehicle = roach.GetComponent<uLink.NetworkView>(),
            Velocity = new Vector3(0f, 0f, 5f),
            ExecutionTime = entity.EntityTime + Singleton<GameManager>.Instance.NetEventFutureTickOffset
        }, true, 25);
        TestWorld.Frames(60);
        Assert.Null(seat.Passenger);
        Assert.Null(driver.transform.parent);
        Assert.Null(driver.GetComponent<CharacterMotorSimple>().InsideVehicle);
        Assert.Equal(new Vector3(0f, 0f, 5f), driver.GetComponent<CharacterMotorSimple>().CurrentVelocity);
    }

    // J68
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

        var engine = new VehicleAttachmentEngineItem(9001, "Items/Engine", "Engine").MeshAttachment(EVehicleAttachment.Engine)
            .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.EnginePower, EEntityEffectFluidModifierType.Continuous, 1500f));
        Fit(storage, 0, engine);
        Fit(storage, 1, new VehicleAttachmentGearBoxItem(9002, "Items/Gearbox", "Gearbox").GearCount(3));
        Assert.Equal(1500f, motor.ThrottleTorque);
        Assert.Equal(3, motor.GearCount);
        Assert.True(roach.transform.Find("Engine").GetComponent<Renderer>().enabled);

        seat.SendInput(ref forward);
        TestWorld.Frames(2);
        Assert.Equal(1f, motor.Throttle);
        Assert.Equal(1, storage.Items[5].StackSize);

        Fit(storage, 0, null);
        Assert.Equal(0f, motor.ThrottleTorque);
        Assert.False(roach.transform.Find("Engine").GetComponent<Renderer>().enabled);
        seat.SendInput(ref forward);
        TestWorld.Frames(2);
        Assert.Equal(0f, motor.Throttle);
    }

    // J69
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
