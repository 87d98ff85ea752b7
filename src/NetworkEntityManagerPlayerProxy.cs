using System;
using UnityEngine;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

/// <summary>
/// Another player as a client sees it: its clock runs TickOffset ticks behind the server's last
/// update, so NetMovementProxy can interpolate between the buffered positions ("P"). While the
/// player's motor is inactive only the time arrives ("T").
/// </summary>
public class NetworkEntityManagerPlayerProxy : NetworkEntityManagerBase
{
    public float TickOffset = 4;
    public int TicksPerUpdate = 1;

    private NetMovementProxy _movement;
    private CharacterMotorSimple _motor;
    private EquippedHandlerBase _equipped;
    private double _desiredTick;

    public void Awake()
    {
        _movement = GetComponent<NetMovementProxy>();
        _motor = GetComponent<CharacterMotorSimple>();
        _equipped = GetComponent<EquippedHandlerBase>();
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
        TicksPerUpdate = 1;
        _desiredTick = EntityTime;
    }

    public override void Update()
    {
        if (EntityTime < 0)
        {
            return;
        }
        double delta = Time.deltaTime / TickSize;
        _desiredTick += delta;
        // Follows the server without jumps: a tenth of the gap is closed each frame.
        EntityTimeFluid += delta + (_desiredTick - EntityTimeFluid - delta) * 0.1;
        while ((int)EntityTimeFluid > EntityTime)
        {
            EntityTime++;
            ApplyEvents(EntityTime, EEventExecutionSource.StandardTickProxy);
            if (_equipped != null && _motor != null)
            {
                _equipped.UpdateEquiptment(TickSize, ref _motor.InputControls);
            }
        }
        if (_movement != null)
        {
            _movement.UpdateToTick(EntityTimeFluid);
        }
    }

    public void P(BitStream stream, NetworkMessageInfo info)
    {
        int time = stream.ReadInt32();
        Sync(time);
        _movement.ReadServerUpdate(time, stream, info);
    }

    public void T(int time, NetworkMessageInfo info)
    {
        Sync(time);
    }

    public void CUR(BitStream stream, NetworkMessageInfo info)
    {
        TicksPerUpdate = stream.ReadByte();
    }

    public void NE(BitStream stream, NetworkMessageInfo info)
    {
        ReceiveEvent(stream, info);
    }

    private void Sync(int serverTime)
    {
        _desiredTick = serverTime - TickOffset - TicksPerUpdate;
        if (EntityTime < 0 || Math.Abs(_desiredTick - EntityTimeFluid) > 60)
        {
            EntityTimeFluid = _desiredTick;
            EntityTime = (int)_desiredTick;
        }
    }
}
