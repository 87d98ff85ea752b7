/*
 * Awake caches the sibling components, and OnNetInstantiate then subscribes to stat events and
 * looks up the fluid effects, so it must run before SlowUpdate reads them. Each SlowUpdate pushes
 * the current stat values into the rigidbody, motor, controller and storage, and returns a fixed
 * 10. The Dead flag is shared between net instantiation and the Die handler.
 */
using UnityEngine;

/// <summary>
/// Periodically copies vehicle stats into the physics and motor settings. The server drops all
/// storage once on the first Die event.
/// </summary>
public class VehicleStatManager : SlowUpdater
{
    /// <summary>
    /// Cleared on each OnNetInstantiate, so a reinstantiated object can drop its storage again on a
    /// later Die event.
    /// </summary>
    public bool Dead;
    /// <summary>
    /// These multipliers scale the stat values in SlowUpdate, and the default of 1 leaves them
    /// unchanged. For example, power 200 with ThrottleTorqueMultiplier 1.5 gives torque 300.
    /// </summary>
    public float ThrottleTorqueMultiplier = 1;
    public float TurnSpeedMultiplier = 1;
    public float TopSpeedMultiplier = 1;
    public float TractionMultiplier = 1;
    private VehicleMotor4Wheel _motor;
    private VehicleController4Wheel _controller;
    public NetworkEntityManagerBase EntityManager;
    private EntityStats _stats;
    private Assets.Scripts.Core.IStorable _storage;
    private IEntityFluidEffect _powerEffect;
    private IEntityFluidEffect _tractionEffect;
    private IEntityFluidEffect _vehicleArmorEffect;
    private IEntityFluidEffect _topSpeedEffect;
    private IEntityFluidEffect _turnSpeedEffect;
    private Rigidbody _rigidbody;
    private IEntityFluidEffect _weightEffect;

    public VehicleStatManager()
    {
    }

    public void Awake()
    {
        _motor = GetComponent<VehicleMotor4Wheel>();
        _controller = GetComponent<VehicleController4Wheel>();
        _stats = GetComponent<EntityStats>();
        EntityManager = GetComponent<NetworkEntityManagerBase>();
        _storage = gameObject.GetComponentByInterface<Assets.Scripts.Core.IStorable>();
        _rigidbody = GetComponent<Rigidbody>();
    }
    
    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        Dead = false;
        // Without EntityStats, no effects are looked up and no Die handler is attached.
        if (_stats != null)
        {
            // Effects are looked up once here. SlowUpdate assumes every one of them exists except
            // StorageCapacity.
            _stats.OnEventPublished += StatsOnEventPublished;

            _powerEffect = _stats.GetFluidEffect(EEntityFluidEffectType.EnginePower);
            _tractionEffect = _stats.GetFluidEffect(EEntityFluidEffectType.Traction);
            _vehicleArmorEffect = _stats.GetFluidEffect(EEntityFluidEffectType.VehicleArmor);
            _topSpeedEffect = _stats.GetFluidEffect(EEntityFluidEffectType.TopSpeed);
            _turnSpeedEffect = _stats.GetFluidEffect(EEntityFluidEffectType.TurnSpeed);
            _weightEffect = _stats.GetFluidEffect(EEntityFluidEffectType.Weight);
            _fuelConsumptionEffect = _stats.GetFluidEffect(EEntityFluidEffectType.FuelConsumption);
        }
    }

    private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        // Dead is tested first, so only the first Die event on the server empties the storage.
        if (!Dead && uLink.Network.isServer && eventData.EventType == EEntityEventType.Die)
        {
            Dead = true;
            _storage.DropAll();
        }
    }

    private IEntityFluidEffect _fuelConsumptionEffect;

    public override float SlowUpdate(float tickSizes)
    {
        // The Weight value becomes the rigidbody mass directly, with no multiplier.
        _rigidbody.mass = _weightEffect.GetValue();
        _motor.ThrottleTorque = _powerEffect.GetValue() * ThrottleTorqueMultiplier;
        _motor.SteerTorque = _turnSpeedEffect.GetValue() * TurnSpeedMultiplier;
        _motor.TopSpeed = _topSpeedEffect.GetValue() * TopSpeedMultiplier;
        // A traction of 120 gives scale 1.0 and 60 gives 0.5, before TractionMultiplier.
        _motor.TractionScale = (_tractionEffect.GetValue() / 120f) * TractionMultiplier;
        // This reduces to 10000 / consumption, so a consumption of 50 gives 200. A consumption of
        // 0 gives positive infinity.
        _controller.SecondsPerFuel = 1f / (_fuelConsumptionEffect.GetValue() / 100f) * 100f;
        _vehicleArmorEffect.GetValue();

        // Unlike the other effects, this one is looked up on every update and may be absent, in
        // which case the storage capacity is left as it was.
        var capacityEffect = _stats.GetFluidEffect(EEntityFluidEffectType.StorageCapacity);
        if (capacityEffect != null)
        {
            // Mathf.RoundToInt rounds halves to even, so 12.5 gives 12 and 12.6 gives 13.
            _storage.Capacity = Mathf.RoundToInt(capacityEffect.GetValue());
        }

        return 10f;
    }
}
