/*
 * Runs a coolant-consuming cooler on the same server-held pattern. Clients ask RPCSetPowered to
 * switch it, the server's Update uses one item from storage slot 0 per interval, and
 * InvalidateServer buffers the state for clients. When it is switched on, the outgoing
 * ExternalTemperature effect holds RefrigerationTemperature, and then the coolant temperature of
 * each consumed item. Turning off or running dry sets the effect to 0 and reapplies it to the
 * machine's own stats. BuildInterface fills the client window with a temperature bar and a
 * next-coolant countdown bar.
 */
using Assets.Scripts.Core;
using EntitySystem;
using uLink;
using UnityEngine;
using Network = uLink.Network;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using NetworkPlayer = uLink.NetworkPlayer;
using BitStream = uLink.BitStream;
using RPCMode = uLink.RPCMode;

public class FridgeMachine : BaseMachine, IEffectZoneBuilder, IFuelInventoryMachine
{
    private readonly EntityEffectFluid _externalTemperatureEffect;
    private DistanceFalloffEffectorZone _effectorZone;
    [SerializeField]
    private float _coolantPerSecond = 0.2f;

    private IEntityFluidEffect _internalTempFluidEffect;

    private float _lastTemperature;
    /// <summary>
    /// Remaining seconds of the current coolant item; a negative overshoot carries into the next
    /// interval.
    /// </summary>
    private float _nextCoolantConsumption;
    private bool _powered;
    public float RefrigerationTemperature;
    public float TemperatureMultiplier = 1f;
    private float _temperature;

    public FridgeMachine()
    {
        _externalTemperatureEffect = new EntityEffectFluid(EEntityFluidEffectType.ExternalTemperature, EEntityEffectFluidModifierType.Continuous, 0f, 0f, false, true, true, float.MinValue, float.MaxValue);
    }

    public bool HasFuel
    {
        get
        {
            // True while the current item still has time left or slot 0 holds at least one item.
            if (_nextCoolantConsumption > 0f)
                return true;
            ItemInstance slot = _storage.GetSlot(0);
            if ((slot != null) && (slot.StackSize > 0))
                return true;
            return false;
        }
    }

    public IEntityEffect GetEffect()
    {
        return _externalTemperatureEffect;
    }

    public override bool GetPowered()
    {
        return _powered;
    }

    public override VoidEventHandler Invalidated { get; set; }

    public override void SetPowered(bool value)
    {
        RPC("RPCSetPowered", RPCMode.Server, value);
    }

    public string WindowTitleKey
    {
        get { return "Machines/Fridge"; }
    }
    public void BuildInterface(GenericFuelMachineWindow window)
    {
        // The window is built only on clients; on the server the method logs an error and returns.
        if (Network.isServer)
        {
            Debug.LogError("This should never be called from the server.");
            return;
        }
        window.Clear();
        window.AddCoolantSlot(0);
        // The temperature bar spans -100 to 100, with colour entries keyed at 10 and -10.
        window.AddBar(new MachineBar("Machines/Machine Actions/Temperature", () => _temperature, () => new Vector2(-100f, 100f))
            .AddBackgroundColor(new ColorFloatPair(new Color32(66, 37, 37, 255), 10f))
            .AddBackgroundColor(new ColorFloatPair(new Color32(37, 50, 66, 255), -10))
            .AddForegroundColor(new ColorFloatPair(new Color32(107, 35, 27, 255), 10))
            .AddForegroundColor(new ColorFloatPair(new Color32(61, 82, 107, 255), -10)));
        // Refreshes the speed so the countdown bar's maximum, 1/_coolantPerSecond, matches the
        // slotted item: a speed of 0.25 gives a bar from 0 to 4 seconds.
        CalculateCoolantSpeed();
        window.AddBar(new MachineBar("Machines/Machine Actions/Next Coolant", () => _nextCoolantConsumption, () => new Vector2(0f, 1f / _coolantPerSecond))
            .AddForegroundColor(new ColorFloatPair(new Color32(118, 144, 27, 255), 0f))
            .AddBackgroundColor(new ColorFloatPair(new Color32(101, 101, 101, 255), 0f)));
    }

    public override void Awake()
    {
        base.Awake();
        _effectorZone = GetComponent<DistanceFalloffEffectorZone>();
    }

    public override void NetworkStart()
    {
        _internalTempFluidEffect = _stats.GetFluidEffect(EEntityFluidEffectType.BodyTemperature);
        _powered = false;
        _nextCoolantConsumption = 0f;
        base.NetworkStart();
    }

    public override float SlowUpdate(float tickSizes)
    {
        if (Network.isClient)
            return 3f;
        _temperature = _internalTempFluidEffect.GetValue();
        // A 0.55 tolerance keeps small drifts from causing a resync; the server returns 10 here
        // and clients return 3.
        if (!Mathfx.Approx(_lastTemperature, _temperature, .55f))
        {
            _lastTemperature = _temperature;
            InvalidateServer();
        }
        return 10f;
    }

    public void Update()
    {
        if (_powered)
            _nextCoolantConsumption -= Time.deltaTime;

        // Only the server uses coolant, and only while on once the countdown has reached zero.
        if (Network.isClient || !_powered || _nextCoolantConsumption > 0f)
            return;
        ItemInstance item = _storage.GetSlot(0);
        if ((item != null) && (item.StackSize > 0))
        {
            var coolantItem = (ICoolantItem)item.Item;
            _coolantPerSecond = coolantItem.GetCoolantSpeed();
            _externalTemperatureEffect.SetAmount(coolantItem.GetCoolantTemperature());
            // Example: a speed of 0.5 gives 2 seconds per item, so a countdown of -0.1 becomes
            // 1.9.
            _nextCoolantConsumption += 1f / _coolantPerSecond;
            item.ReduceStackSize(1);
            _storage.Invalidate(false);
        }
        else
        {
            // Out of coolant: switch off and reapply a zero effect to the machine's own stats.
            _powered = false;
            _externalTemperatureEffect.SetAmount(0);
            _externalTemperatureEffect.Apply(_stats, EntityEffectSourceData.StatRelated, EHitboxItem.None, 1f);
        }
        InvalidateServer();
    }

    [uLink.RPC]
    private void RPCSetPowered(bool value, NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender, this))
        {
            Debug.Log("Client trying to do something its not allowed. 18");
            return;
        }
        // Switching on with no coolant is refused with an alert to the sender; switching off
        // always passes this check.
        if (value && !HasFuel)
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Insufficient Fuel", info.sender);
            return;
        }

        _powered = value;
        // Switching on sets RefrigerationTemperature straight away, and the first consumed item
        // then replaces it with that item's coolant temperature.
        _externalTemperatureEffect.SetAmount(value ? RefrigerationTemperature : 0);
        _externalTemperatureEffect.Apply(_stats, EntityEffectSourceData.StatRelated, EHitboxItem.None, 1f);
        InvalidateServer();
    }

    public override void InvalidateServer()
    {
        _effectorZone.SetPowered(_powered);
        // Removing earlier buffered state calls leaves only the latest one for clients that join
        // later.
        RemoveRPCsByName("UpdateStateClient");

        BitStreamPooled bitStream = Singleton<NetworkManager>.Instance.BitStreamPool.GetStream(true);
        // The write order must match the reads in UpdateStateClient: a bool, then countdown, then
        // temperature.
        bitStream.Stream.WriteBoolean(_powered);
        bitStream.Stream.WriteSingle(_nextCoolantConsumption);
        bitStream.Stream.WriteSingle(_temperature);

        RPCS("UpdateStateClient", RPCMode.OthersBuffered, true, bitStream);
    }

    [uLink.RPC]
    private void UpdateStateClient(BitStream stream, NetworkMessageInfo info)
    {
        _powered = stream.ReadBoolean();
        _nextCoolantConsumption = stream.ReadSingle();
        _temperature = stream.ReadSingle();

        // Keeps the speed current for the countdown bar's maximum; an empty slot keeps the old
        // value.
        ItemInstance item = _storage.GetSlot(0);
        if (item != null && item.StackSize > 0)
        {
            var coolantItem = (ICoolantItem)item.Item;
            _coolantPerSecond = coolantItem.GetCoolantSpeed();
        }


        // Clients only store the values, which the window bars read; the server side raises
        // Invalidated.
        if (Network.isServer)
            Invalidated.InvokeSafe();
    }

    private bool HasAuthority(NetworkPlayer networkPlayer, FridgeMachine machine)
    {
        return _storage.HasAuthority(networkPlayer);
    }

    private void CalculateCoolantSpeed()
    {
        var item = _storage.GetSlot(0);
        // With an empty slot the previous speed is kept.
        if (item != null && item.StackSize > 0)
        {
            var coolantItem = (ICoolantItem)item.Item;
            _coolantPerSecond = coolantItem.GetCoolantSpeed();
        }
    }
}
