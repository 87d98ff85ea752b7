/*
 * Runs a player entity on the server one tick at a time, with two drivers sharing _lastInputTime.
 * Owner input arriving in C stamps that time, feeds the movement component and replies at once.
 * While the stamp is younger than InputTimeout, Update only pins EntityTimeFluid to EntityTime.
 * Once it goes stale, Update feeds frame time into EntityTimeFluid and calls Tick until the whole
 * part catches up. Both paths end in SendUpdates, and WriteInput and ReadInput must walk
 * InputFields in the same order.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPCMode = uLink.RPCMode;

/// <summary>
/// The server side of a player entity. The owner's input (RPC "C": its tick, then the input)
/// drives the clock: the server simulates up to that tick, then sends the owner its position and
/// velocity ("O") and the other clients the proxy update ("P") or, while the motor is inactive,
/// the time ("T"). Without input for a while (the owner left or stalls) the server ticks on by
/// itself with the buttons released.
/// </summary>
public class NetworkEntityManagerPlayerServer : NetworkEntityManagerBase
{
    /// <summary>
    /// Seconds without owner input after which Update starts ticking on its own.
    /// </summary>
    private const float InputTimeout = 0.5f;
    private const int MaxTicksBehind = 40;

    // InputControls travels field by field, so the wire format follows its definition.
    private static readonly FieldInfo[] InputFields = typeof(InputControls)
        .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(x => x.FieldType == typeof(bool) || x.FieldType == typeof(int) || x.FieldType == typeof(float) || x.FieldType == typeof(Vector3))
        .OrderBy(x => x.MetadataToken)
        .ToArray();

    private NetMovementServerPlayerOwned _movement;
    private CharacterMotorSimple _motor;
    private EquippedHandlerBase _equipped;
    private HitboxHistoryManager _hitbox;
    private WorldItemInteractServer _interact;
    private EntityStats _stats;
    /// <summary>
    /// Time.time of the last accepted C; it is seeded in NetworkStart so the timeout counts from
    /// network start.
    /// </summary>
    private float _lastInputTime;

    public void Awake()
    {
        _movement = GetComponent<NetMovementServerPlayerOwned>();
        _motor = GetComponent<CharacterMotorSimple>();
        _equipped = GetComponent<EquippedHandlerBase>();
        _hitbox = GetComponent<HitboxHistoryManager>();
        _interact = GetComponent<WorldItemInteractServer>();
        _stats = GetComponent<EntityStats>();
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
        _lastInputTime = Time.time;
    }

    public override void Tick()
    {
        // EntityTime moves first, so the events and the history entry of this step are keyed to
        // the new tick. History is written after movement so it holds the moved hitboxes.
        EntityTime++;
        ApplyEvents(EntityTime, EEventExecutionSource.StandardTickServer);
        _movement.Tick(TickSize);
        if (_hitbox != null)
        {
            _hitbox.WriteHistory(EntityTime);
        }
        if (_interact != null)
        {
            _interact.Think(ref _motor.InputControls);
        }
        if (_equipped != null)
        {
            _equipped.UpdateEquiptment(TickSize, ref _motor.InputControls);
        }
    }

    public override void Update()
    {
        if (Time.time - _lastInputTime < InputTimeout)
        {
            EntityTimeFluid = EntityTime;
            return;
        }
        // Releases every button but keeps DirectionVector, so an idle player goes on facing the
        // same way.
        _motor.InputControls = new InputControls { DirectionVector = _motor.InputControls.DirectionVector };
        // Fractional ticks build up across frames: with a TickSize of 0.05 and 0.016 s frames,
        // each frame adds 0.32, so a tick runs about every fourth frame.
        EntityTimeFluid += Time.deltaTime / TickSize;
        if ((int)EntityTimeFluid <= EntityTime)
        {
            return;
        }
        // A long frame can owe several ticks; the loop runs them all before one round of updates.
        while ((int)EntityTimeFluid > EntityTime)
        {
            Tick();
        }
        // No client input asked for this step, so the proxies are told of it explicitly.
        _movement.NeedsProxyUpdate = true;
        SendUpdates();
    }

    public void C(BitStream stream, NetworkMessageInfo info)
    {
        if (info.sender != networkView.owner)
        {
            return;
        }
        int time = stream.ReadInt32();
        InputControls input = ReadInput(stream);
        // Example: with EntityTime 100 and time 150 the lead is 50, so events are applied up to
        // 149 and EntityTime becomes 149, making the client's tick the next one. A lead of 40 or
        // less, or a client behind, leaves EntityTime as it is.
        if (time - EntityTime > MaxTicksBehind)
        {
            ApplyAllToTime(EntityTime, time - 1, EEventExecutionSource.StandardTickServer);
            EntityTime = time - 1;
        }
        _lastInputTime = Time.time;
        _movement.ReadClientUpdate(time, ref input, info);
        SendUpdates();
    }

    /// <summary>
    /// The owner asks for the entity time to start its clock from.
    /// </summary>
    public void RQ(NetworkMessageInfo info)
    {
        RPC("T", info.sender, EntityTime);
    }

    public void NE(BitStream stream, NetworkMessageInfo info)
    {
        ReceiveEvent(stream, info);
    }

    private void SendUpdates()
    {
        BitStreamPool pool = Singleton<NetworkManager>.Instance.BitStreamPool;
        // The owner update goes only to a remote owner, never when this peer's own view is the
        // owner.
        if (_movement.NeedsOwnerUpdate && !networkView.isMine)
        {
            BitStreamPooled lease = pool.GetFrameLease();
            // The tick is written ahead of the movement data so the owner can match the reply to
            // its own tick.
            lease.Stream.WriteInt32(EntityTime);
            _movement.WriteOwnerUpdate(lease.Stream);
            RPCS("O", networkView.owner, false, lease);
        }
        if (_stats != null && _stats.NeedsOwnerUpdate && !networkView.isMine)
        {
            BitStreamPooled lease = pool.GetFrameLease();
            _stats.WriteOwnerUpdate(lease.Stream);
            RPCS("S", networkView.owner, false, lease);
        }
        if (_movement.NeedsProxyUpdate)
        {
            BitStreamPooled lease = pool.GetFrameLease();
            lease.Stream.WriteInt32(EntityTime);
            _movement.WriteProxyUpdate(lease.Stream);
            RPCS("P", RPCMode.OthersExceptOwner, false, lease);
        }
        else if (_movement.NeedsTimeUpdate)
        {
            // Time-only message, sent only when no proxy update went out, since P already carries
            // EntityTime.
            _movement.NeedsTimeUpdate = false;
            UnreliableRPC("T", RPCMode.OthersExceptOwner, EntityTime);
        }
    }

    public static void WriteInput(BitStream stream, InputControls input)
    {
        object boxed = input;
        foreach (FieldInfo field in InputFields)
        {
            stream.Write(field.GetValue(boxed));
        }
    }

    public static InputControls ReadInput(BitStream stream)
    {
        object boxed = new InputControls();
        foreach (FieldInfo field in InputFields)
        {
            Type type = field.FieldType;
            // Any type that is not bool, int or float is read as a Vector3, which the InputFields
            // filter makes the only other case; the read order must match WriteInput.
            object value = type == typeof(bool) ? stream.ReadBoolean()
                : type == typeof(int) ? stream.ReadInt32()
                : type == typeof(float) ? (object)stream.ReadSingle()
                : stream.ReadVector3();
            field.SetValue(boxed, value);
        }
        return (InputControls)boxed;
    }
}
