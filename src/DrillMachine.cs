/*
 * Runs a fuel-burning drill that, while powered, puts loot into slot 0 of its storage on a timer.
 * Clients ask for power changes with DrillMachineTogglePower. The server checks authority and
 * fuel, then pushes the powered, full, timer and fuel state to every client in one buffered
 * DrillMachineUpdateStateClient RPC. Both sides count the timers down while powered, but only the
 * server spawns loot and burns fuel items. Clients animate the drill bit, play sounds and light
 * the buttons.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrillMachine : BaseMachine, IFuelInventoryMachine
{
    private float _currentAnimationOffset;

    private bool _hasDoneParticles;

    private bool _isFull = true;

    private bool _powered;

    public float AnimationSpeed = 1f;

    public AnimationCurve DrillbitAnimationCurve = new AnimationCurve();

    public Transform DrillBit;

    public ParticleSystem FumeParticles;

    public float FuelPerSecond = 0.2f;

    public AudioSource HydraulicSource;

    public AudioSource ImpactSource;

    public ELootConfig LootConfig;

    public float NextFuelConsumption;

    public OnOffButton OffButton;

    public OnOffButton OnButton;

    public ImpactSetParticleEffect ParticleSystem;

    public AudioSource PingSource;

    public float SpawnTime = 60f;

    /// <summary>
    /// Counts down from SpawnTime while powered; the server spawns loot once it falls below zero.
    /// </summary>
    public float TimeTilNextResource
    {
        get;
        private set;
    }

    public bool HasFuel
    {
        get
        {
            // A running burn timer counts as fuel even when the slot is empty.
            if (NextFuelConsumption > 0f)
            {
                return true;
            }
            ItemInstance slot = _storage.GetSlot(0);
            if (slot != null && slot.StackSize > 0)
            {
                return true;
            }
            return false;
        }
    }

    public override bool GetPowered()
    {
        return _powered;
    }

    public override VoidEventHandler Invalidated
    {
        get;
        set;
    }

    public override void SetPowered(bool value)
    {
        this.RPC("DrillMachineTogglePower", uLink.RPCMode.Server, value);
    }

    public string WindowTitleKey => "Machines/Drill";

    public void BuildInterface(GenericFuelMachineWindow window)
    {
        // Client-only; the bars read live values through the lambdas each time they are drawn.
        if (uLink.Network.isServer)
        {
            Debug.LogError("This should never be called from the server.");
            return;
        }
        window.Clear();
        window.AddFuelSlot(0);
        // The next-resource bar spans 0 to SpawnTime.
        window.AddBar(new MachineBar("Machines/Machine Actions/Next Resource", () => TimeTilNextResource, () => new Vector2(0f, SpawnTime)).AddBackgroundColor(new ColorFloatPair(new Color32(66, 37, 37, byte.MaxValue), 10f)).AddBackgroundColor(new ColorFloatPair(new Color32(37, 50, 66, byte.MaxValue), -10f)).AddForegroundColor(new ColorFloatPair(new Color32(107, 35, 27, byte.MaxValue), 10f))
            .AddForegroundColor(new ColorFloatPair(new Color32(61, 82, 107, byte.MaxValue), -10f)));
        // The fuel bar spans the burn time of one item, 1/FuelPerSecond; at 0.2 that is 5 seconds.
        window.AddBar(new MachineBar("Machines/Machine Actions/Fuel Burn", () => NextFuelConsumption, () => new Vector2(0f, 1f / FuelPerSecond)).AddForegroundColor(new ColorFloatPair(new Color32(118, 144, 27, byte.MaxValue), 0f))
            .AddBackgroundColor(new ColorFloatPair(new Color32(101, 101, 101, byte.MaxValue), 0f)));
    }

    public override void NetworkStart()
    {
        base.NetworkStart();
        _currentAnimationOffset = 0f;
        _hasDoneParticles = false;
        _isFull = true;
        _powered = false;
        TimeTilNextResource = SpawnTime;
        OnButton.SetLit(lit: false);
        OffButton.SetLit(lit: true);
        // The server delays its first state broadcast by 0.1 s and destroys the impact effect
        // object; clients instead move the effect onto ground found within 2 units below.
        if (!uLink.Network.isClient)
        {
            Invoke("DoServerDelayedSync", 0.1f);
            Object.Destroy(ParticleSystem.gameObject);
        }
        else if (Physics.Raycast(ParticleSystem.transform.position, Vector3.down, out var hitInfo, 2f, 2097152))
        {
            ParticleSystem.transform.position = hitInfo.point;
        }
    }

    private void DoServerDelayedSync()
    {
        // _isFull starts true in NetworkStart and is cleared here just before the first broadcast.
        _isFull = false;
        InvalidateServer();
    }

    public override float SlowUpdate(float tickSizes)
    {
        // This also runs on clients, keeping their copy of the timer moving between server syncs.
        if (_powered)
        {
            TimeTilNextResource -= tickSizes;
        }
        if (!uLink.Network.isServer)
        {
            return 0f;
        }
        // The timer must go strictly negative: with SpawnTime 60 and ticks of 2, it reaches 0
        // after 30 powered ticks and spawns on the 31st.
        if (TimeTilNextResource < 0f)
        {
            SpawnResource();
            TimeTilNextResource = SpawnTime;
            InvalidateServer();
            return 10f;
        }
        return 2f;
    }

    private void SpawnResource()
    {
        if (uLink.Network.isServer)
        {
            List<ItemInstance> loot = LootCalculator.Instance.RollConfig(LootConfig);
            for (int i = 0; i < loot.Count; i++)
            {
                // Each give overwrites _isFull, so after the loop it reflects the result for the
                // last item; an empty roll leaves it unchanged.
                _isFull = !_storage.GiveItemServer(loot[i], 0);
            }
            if (!_isFull)
            {
                // Sent to all, but the handler plays the ping only where the server is not
                // running.
                this.RPC("DrillMachinePingResource", uLink.RPCMode.All);
            }
        }
    }

    [uLink.RPC]
    public void DrillMachinePingResource(uLink.NetworkMessageInfo info)
    {
        if (!uLink.Network.isServer)
        {
            PingSource.Play();
        }
    }

    private void Update()
    {
        if (_powered)
        {
            // Both sides drain the burn timer; only the server refills it from the fuel slot.
            NextFuelConsumption -= Time.deltaTime;
        }
        if (uLink.Network.isClient)
        {
            DoClientUpdate();
        }
        else
        {
            DoServerUpdate();
        }
    }

    private void DoServerUpdate()
    {
        // Acts only while powered and once the burn timer has gone negative.
        if (!_powered || !(NextFuelConsumption < 0f))
        {
            return;
        }
        ItemInstance slot = _storage.GetSlot(0);
        if (slot != null && slot.StackSize > 0)
        {
            IFuelItem fuelItem = (IFuelItem)slot.Item;
            FuelPerSecond = fuelItem.GetBurnSpeed();
            // Adding rather than setting carries the overshoot: a timer at -0.03 with burn speed
            // 0.2 becomes 4.97.
            NextFuelConsumption += 1f / FuelPerSecond;
            slot.ReduceStackSize(1);
            _storage.Invalidate(false);
        }
        else
        {
            // Out of fuel, power drops, and the broadcast below informs clients.
            _powered = false;
        }
        InvalidateServer();
    }

    private void DoClientUpdate()
    {
        // The offset advances only when the bit actually moves, so a stopped stroke resumes where
        // it paused.
        float nextOffset = _currentAnimationOffset + Time.deltaTime * AnimationSpeed;
        float bitHeight = DrillbitAnimationCurve.Evaluate(nextOffset);
        // A full drill stops once its bit is above 0.45 on the curve; an unpowered drill stops
        // wherever the bit is.
        if ((_isFull && bitHeight > 0.45f) || !_powered)
        {
            FumeParticles.emissionRate = 0f;
            return;
        }
        DrillBit.localPosition = new Vector3(DrillBit.localPosition.x, bitHeight, DrillBit.localPosition.z);
        FumeParticles.emissionRate = 0f;
        _currentAnimationOffset = nextOffset;
        // Impact effects fire once per stroke when the bit dips under 0.1, and re-arm when it
        // rises back.
        if (bitHeight < 0.1f)
        {
            if (!_hasDoneParticles)
            {
                _hasDoneParticles = true;
                ParticleSystem.Trigger(ParticleSystem.transform.position, Quaternion.LookRotation(Vector3.up));
                ImpactSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.DrillImpact));
                HydraulicSource.PlayDelayed(0.1f);
            }
        }
        else
        {
            _hasDoneParticles = false;
        }
    }

    private bool HasAuthority(uLink.NetworkPlayer player, DrillMachine machine)
    {
        GameObject playerEntity = GameManager.GetPlayerEntity(player);
        PlayerStatManager playerStats = playerEntity.GetComponent<PlayerStatManager>();
        // Dead players are refused first; the network owner then passes without the Usable
        // permission check.
        if (playerStats.Dead)
        {
            return false;
        }
        if (base.networkView.owner == player)
        {
            return true;
        }
        if (Usable == null)
        {
            Debug.LogError("User trying to get permissions on storage without usable");
            return false;
        }
        return Usable.IsAllowed(playerStats.InteractServer);
    }

    [uLink.RPC]
    public void DrillMachineTogglePower(bool powered, uLink.NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender, this))
        {
            Debug.Log("Client trying to do something its not allowed. 18");
        }
        else
        {
            // Only switching on needs fuel; an authorised request to switch off is always applied.
            if (!HasFuel && powered && !HasFuel)
            {
                Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Insufficient Fuel", info.sender);
                return;
            }
            _powered = powered;
            InvalidateServer();
        }
    }

    public override void InvalidateServer()
    {
        // Earlier buffered copies of this RPC are removed before the new AllBuffered send, so the
        // buffer holds only the latest state.
        RemoveRPCsByName("DrillMachineUpdateStateClient");
        _storage.Invalidate(false);
        // The arguments go out as powered, full, timer, fuel, and DrillMachineUpdateStateClient
        // reads the stream in that same order.
        this.RPC("DrillMachineUpdateStateClient", uLink.RPCMode.AllBuffered, _powered, _isFull, TimeTilNextResource, NextFuelConsumption);
    }

    [uLink.RPC]
    private void DrillMachineUpdateStateClient(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        if (uLink.Network.isServer)
        {
            return;
        }
        _powered = stream.ReadBoolean();
        _isFull = stream.ReadBoolean();
        TimeTilNextResource = stream.ReadSingle();
        NextFuelConsumption = stream.ReadSingle();
        // FuelPerSecond is refreshed from the current fuel item so the client's fuel bar range
        // follows it.
        ItemInstance slot = _storage.GetSlot(0);
        if (slot != null && slot.StackSize > 0)
        {
            IFuelItem fuelItem = (IFuelItem)slot.Item;
            FuelPerSecond = fuelItem.GetBurnSpeed();
        }
        // On lights while drilling with room left, Off lights when powered but full, and both go
        // dark when unpowered.
        OnButton.SetLit(!_isFull && _powered);
        OffButton.SetLit(_isFull && _powered);
        // Notifies any Invalidated subscriber once the new state is applied.
        if (Invalidated != null)
        {
            Invalidated();
        }
    }
}
