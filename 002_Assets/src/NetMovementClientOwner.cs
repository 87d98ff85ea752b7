using Assets.Scripts.Core;
using UnityEngine;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPCMode = uLink.RPCMode;

/// <summary>
/// The entity manager of the local player: it predicts the movement tick by tick from the motor's
/// input and sends each tick's input to the server ("C"). The clock starts from the server's time
/// ("T", asked for with "RQ"); the server's position ("O") replaces the prediction when the two
/// drift apart.
/// </summary>
public class NetMovementClientOwner : NetworkEntityManagerBase
{
    public Transform OffsetTransform;
    public float CorrectionDistance = 1f;

    private CharacterMotorSimple _motor;
    private EquippedHandlerBase _equipped;
    private Transform _camPivot;

    /// <summary>
    /// Where shots start: the camera pivot at the last simulated tick.
    /// </summary>
    public Vector3 ActualFirePosition { get; private set; }
    public Quaternion ActualFireRotation { get; private set; }

    public void Awake()
    {
        _motor = GetComponent<CharacterMotorSimple>();
        _equipped = GetComponent<EquippedHandlerBase>();
        CamPivot pivot = GetComponentInChildren<CamPivot>();
        _camPivot = pivot != null ? pivot.transform : transform;
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
        RPC("RQ", RPCMode.Server);
    }

    public override void Tick()
    {
        EntityTime++;
        ApplyEvents(EntityTime, EEventExecutionSource.StandardTickClient);
        if (_equipped != null)
        {
            _equipped.UpdateEquiptment(TickSize, ref _motor.InputControls);
        }
        _motor.Simulate(TickSize);
        ActualFirePosition = _camPivot.position;
        ActualFireRotation = _camPivot.rotation;

        BitStreamPooled lease = Singleton<NetworkManager>.Instance.BitStreamPool.GetFrameLease();
        lease.Stream.WriteInt32(EntityTime);
        NetworkEntityManagerPlayerServer.WriteInput(lease.Stream, _motor.InputControls);
        RPCS("C", RPCMode.Server, false, lease);
    }

    [uLink.RPC]
    public void T(int time, NetworkMessageInfo info)
    {
        EntityTime = time;
        EntityTimeFluid = time;
        TickLocally = true;
    }

    [uLink.RPC]
    public void O(BitStream stream, NetworkMessageInfo info)
    {
        stream.ReadInt32();
        Vector3 position = stream.ReadVector3();
        Vector3 velocity = stream.ReadVector3();
        if ((transform.position - position).magnitude > CorrectionDistance)
        {
            transform.position = position;
            _motor.CurrentVelocity = velocity;
        }
    }

    [uLink.RPC]
    public void NE(BitStream stream, NetworkMessageInfo info)
    {
        ReceiveEvent(stream, info);
    }
}
