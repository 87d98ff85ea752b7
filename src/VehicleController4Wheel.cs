using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// The driver's seat of a four-wheeled vehicle. On the server the rider's input becomes throttle
/// (Forward/Backward), steering (StrafeLeft/StrafeRight) and brake (Jump, or no rider) for
/// VehicleMotor4Wheel. Throttle needs an engine and a gearbox fitted and burns one fuel item from the
/// vehicle's storage every SecondsPerFuel seconds of driving; without them the vehicle coasts.
/// </summary>
public class VehicleController4Wheel : VehiclePassenger
{
    private const float BubbleRadius = 2f;
    private const float BubbleForce = 500f;

    public float SecondsPerFuel = 100f;

    private bool _hasEngine;
    private bool _hasGearbox;
    private float _fuelSecondsLeft;
    private VehicleMotor4Wheel _motor;
    private IStorable _storage;

    public override void Awake()
    {
        base.Awake();
        _motor = GetComponent<VehicleMotor4Wheel>();
        _storage = gameObject.GetComponentByInterface<IStorable>();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (!uLink.Network.isServer || _motor == null)
        {
            return;
        }
        float throttle = (CurrentInput.Forward ? 1f : 0f) - (CurrentInput.Backward ? 1f : 0f);
        if (throttle != 0f && !(_hasEngine && _hasGearbox && BurnFuel(Time.fixedDeltaTime)))
        {
            throttle = 0f;
        }
        _motor.Throttle = throttle;
        _motor.Steer = (CurrentInput.StrafeRight ? 1f : 0f) - (CurrentInput.StrafeLeft ? 1f : 0f);
        _motor.Brake = CurrentInput.Jump || Passenger == null;
    }

    public override void SetHasEngine(bool p)
    {
        _hasEngine = p;
    }

    public override void SetHasGearbox(bool p)
    {
        _hasGearbox = p;
    }

    /// <summary>
    /// Pushes the rigidbodies around an exit point away from it, so the leaving rider is not stuck
    /// in or run over by them; the given vehicle (after a clean exit beside it) is left alone.
    /// </summary>
    public static void SpawnBubble(Vector3 position, GameObject vehicle)
    {
        var ignored = vehicle != null ? vehicle.GetComponent<Rigidbody>() : null;
        foreach (var collider in Physics.OverlapSphere(position, BubbleRadius))
        {
            var body = collider.transform.GetComponentInAncestors<Rigidbody>();
            if (body != null && body != ignored)
            {
                body.AddExplosionForce(BubbleForce, position, BubbleRadius);
            }
        }
    }

    private bool BurnFuel(float delta)
    {
        if (_fuelSecondsLeft <= 0f)
        {
            var fuel = FindFuel();
            if (fuel == null)
            {
                return false;
            }
            fuel.ReduceStackSize(1);
            _storage.Invalidate(false);
            _fuelSecondsLeft += SecondsPerFuel;
        }
        _fuelSecondsLeft -= delta;
        return true;
    }

    private ItemInstance FindFuel()
    {
        if (_storage == null)
        {
            return null;
        }
        for (int i = 0; i < _storage.Capacity; i++)
        {
            var item = _storage.GetSlot(i);
            if (item != null && item.StackSize > 0 && item.Item is IFuelItem)
            {
                return item;
            }
        }
        return null;
    }
}
