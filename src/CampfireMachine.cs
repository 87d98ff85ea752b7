/*
 * Runs a fuel-burning fire whose lit state, remaining burn time and temperature are held on the
 * server and copied to clients. A player's on or off request goes from SetPowered to the server's
 * RPCSetPowered. The server's Update then burns one item from storage slot 0 per burn interval and
 * sets the outgoing heat, while SlowUpdate puts the fire out in strong wind or dampness. Each
 * state change goes through InvalidateServer, which sends a buffered UpdateStateClient call that
 * drives sound, smoke, light and buttons on clients.
 */
using System;
using Assets.Scripts.Core;
using EntitySystem;
using uLink;
using UnityEngine;
using Object = UnityEngine.Object;
using Network = uLink.Network;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using NetworkPlayer = uLink.NetworkPlayer;
using BitStream = uLink.BitStream;
using RPCMode = uLink.RPCMode;

public class CampfireMachine : BaseMachine, IEffectZoneBuilder, IFuelInventoryMachine
{
    public bool Extinguishable = true;
    public float FuelPerSecond = 0.2f;
    public float FireEmissionCount = 20f;
    public float MinAutoLightTemperature = 220f;
    public bool SensitiveToWater = true;
    public bool SensitiveToWind = true;
    public float TemperatureMultiplier = 1f;
    public string WindowTitle = "Campfire";
    /// <summary>
    /// Burn temperature of the last consumed fuel item, scaled by TemperatureMultiplier. It stays 0
    /// until an item has burned, so lighting before that sets a zero heat amount until Update takes
    /// the first item.
    /// </summary>
    private float _currentFuelTemp;

    private DistanceFalloffEffectorZone _effectorZone;

    private IEntityFluidEffect _internalTempFluidEffect;

    private float _lastTemperature;
    private bool _powered;

    public Light CampfireLight;

    public AudioSource FireAudio;
    /// <summary>
    /// Outgoing ExternalTemperature effect handed out by GetEffect; its amount is the fire's
    /// current heat output.
    /// </summary>
    private readonly EntityEffectFluid _temperatureEffect;

    public float MinLightTemperature;

    /// <summary>
    /// Seconds of burn left from the current item. It goes slightly negative before the next item
    /// is taken, and that overshoot carries into the next interval.
    /// </summary>
    public float NextFuelConsumption;

    public OnOffButton OffButton;

    public OnOffButton OnButton;

    public ParticleSystem SmokeParticleSystem;

    public float Temperature;

    public bool HasFuel
    {
        get
        {
            // True while the current item still has burn time or slot 0 holds at least one item,
            // so an empty slot with time left still counts as fuel.
            if (NextFuelConsumption > 0f)
                return true;
            ItemInstance slot = _storage.GetSlot(0);
            if ((slot != null) && (slot.StackSize > 0))
                return true;
            return false;
        }
    }

    public override VoidEventHandler Invalidated { get; set; }

    public CampfireMachine()
    {
        // The amount starts at 0; Update and RPCSetPowered set the real heat later.
        _temperatureEffect = new EntityEffectFluid(EEntityFluidEffectType.ExternalTemperature, EEntityEffectFluidModifierType.Continuous, 0f, 0f, false, true, true, float.MinValue, float.MaxValue);
    }

    public IEntityEffect GetEffect()
    {
        return _temperatureEffect;
    }

    public override void Awake()
    {
        base.Awake();
        _effectorZone = GetComponent<DistanceFalloffEffectorZone>();
    }

    public override void NetworkStart()
    {
        // Every instance starts unlit with no stored burn time; clients get the real state later
        // through UpdateStateClient.
        _powered = false;
        NextFuelConsumption = 0f;
        _internalTempFluidEffect = _stats.GetFluidEffect(EEntityFluidEffectType.BodyTemperature);
        _lastTemperature = 0f;
        _currentFuelTemp = 0f;
        SmokeParticleSystem.Stop();
        if (CampfireLight)
            CampfireLight.enabled = false;
        if (OnButton && OffButton)
        {
            OnButton.SetLit(false);
            OffButton.SetLit(true);
        }
        // Only non-server instances emit smoke.
        SmokeParticleSystem.enableEmission = !Network.isServer;
        base.NetworkStart();
    }

    public override float SlowUpdate(float tickSizes)
    {
        // Clients stop here; the temperature and weather checks run on the server alone.
        if (Network.isClient)
            return 3;
        // Reads the machine's own BodyTemperature value and resyncs only when it has changed.
        Temperature = _internalTempFluidEffect.GetValue();
        if (!Mathf.Approximately(_lastTemperature, Temperature))
        {
            _lastTemperature = Temperature;
            InvalidateServer();
        }
        // Wind or dampness above 0.9 puts a lit fire out; the _powered check keeps a fire that is
        // already out from resyncing.
        if (SensitiveToWind && (_stats.GetFluidEffect(EEntityFluidEffectType.Wind).GetValue() > 0.9f) && _powered)
        {
            _powered = false;
            InvalidateServer();
            Debug.Log("Fire went out due to wind");
        }
        if (SensitiveToWater && (_stats.GetFluidEffect(EEntityFluidEffectType.Dampness).GetValue() > 0.9f) && _powered)
        {
            _powered = false;
            InvalidateServer();
            Debug.Log("Fire went out due to water");
        }
        return 15;
    }

    public void Update()
    {
        // The countdown also runs on clients, so their copy keeps falling between server updates.
        if (_powered)
            NextFuelConsumption -= Time.deltaTime;

        if (Network.isClient)
            return;

        // Example: a burn speed of 0.2 gives 1/0.2 = 5 seconds per item, and a countdown at -0.02
        // becomes 4.98. Lighting from a zero countdown takes an item on the first server frame.
        if (_powered && (NextFuelConsumption < 0f))
        {
            ItemInstance item = _storage.GetSlot(0);
            if ((item != null) && (item.StackSize > 0))
            {
                IFuelItem fuelItem = (IFuelItem)item.Item;
                FuelPerSecond = fuelItem.GetBurnSpeed();
                _currentFuelTemp = fuelItem.GetBurnTemperature() * TemperatureMultiplier;
                _temperatureEffect.SetAmount(_currentFuelTemp);
                NextFuelConsumption += 1f / FuelPerSecond;
                item.ReduceStackSize(1);
                _storage.Invalidate(false);
            }
            else
            {
                _powered = false;
            }
            InvalidateServer();
        }
    }

    public override bool GetPowered()
    {
        return _powered;
    }

    public override void SetPowered(bool value)
    {
        // A fire that cannot be extinguished ignores off requests before anything is sent.
        if (!Extinguishable && !value)
            return;

        RPC("RPCSetPowered", RPCMode.Server, value);
    }

    public string WindowTitleKey
    {
        get { return WindowTitle; }
    }

    public void BuildInterface(GenericFuelMachineWindow window)
    {
    }

    [uLink.RPC]
    private void RPCSetPowered(bool value, NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender, this))
        {
            Debug.Log("Client trying to do something its not allowed. 18");
            return;
        }

        // Lighting with no fuel is refused with an alert to the sender; turning off always passes
        // this check.
        if (value && !(HasFuel))
        {

            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Insufficient Fuel", info.sender);
            return;
        }

        _powered = value;
        // Resets the internal BodyTemperature value to 0 on every switch.
        _internalTempFluidEffect.SetValue(0f, EntityEffectSourceData.None);
        _temperatureEffect.SetAmount(value ? _currentFuelTemp : 0f);
        InvalidateServer();
    }

    public override void InvalidateServer()
    {
        _effectorZone.SetPowered(_powered);
        // Removing earlier buffered state calls leaves only the latest one for clients that join
        // later.
        RemoveRPCsByName("UpdateStateClient");

        BitStreamPooled bitStream = Singleton<NetworkManager>.Instance.BitStreamPool.GetStream(true);
        // The write order must match the reads in UpdateStateClient: a bool, then burn time, then
        // temperature.
        bitStream.Stream.WriteBoolean(_powered);
        bitStream.Stream.WriteSingle(NextFuelConsumption);
        bitStream.Stream.WriteSingle(Temperature);

        RPCS("UpdateStateClient", RPCMode.OthersBuffered, true, bitStream);
    }

    [uLink.RPC]
    private void UpdateStateClient(BitStream stream, NetworkMessageInfo info)
    {
        _powered = stream.ReadBoolean();
        NextFuelConsumption = stream.ReadSingle();
        Temperature = stream.ReadSingle();

        // Refreshes FuelPerSecond from the item in the slot; an empty slot keeps the old value.
        ItemInstance item = _storage.GetSlot(0);
        if ((item != null) && (item.StackSize > 0))
        {
            IFuelItem fuelItem = (IFuelItem)item.Item;
            FuelPerSecond = fuelItem.GetBurnSpeed();
        }

        if (Network.isClient)
        {
            if (_powered)
            {
                if (!(FireAudio.isPlaying))
                    FireAudio.Play();
                SmokeParticleSystem.emissionRate = FireEmissionCount;
                SmokeParticleSystem.Play();
                if (CampfireLight)
                    CampfireLight.enabled = true;
            }
            else
            {
                FireAudio.Stop();
                SmokeParticleSystem.emissionRate = 0f;
                if (CampfireLight)
                    CampfireLight.enabled = false;
            }
            if (OnButton && OffButton)
            {
                OnButton.SetLit(_powered);
                OffButton.SetLit(!_powered);
            }
        }
        else
        {
            // A non-client raises Invalidated for listeners instead of updating visuals.
            Invalidated.InvokeSafe();
        }
    }

    private bool HasAuthority(NetworkPlayer networkPlayer, CampfireMachine machine)
    {
        return _storage.HasAuthority(networkPlayer);
    }
}
