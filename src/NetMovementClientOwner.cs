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
    private CamPivot _pivot;
    private IMovementResultHandler _animInputs;
    private WorldItemInteractClient _interact;

    /// <summary>
    /// Where shots start: the camera pivot at the last simulated tick.
    /// </summary>
    public Vector3 ActualFirePosition { get; private set; }
    public Quaternion ActualFireRotation { get; private set; }

    public void Awake()
    {
        _motor = GetComponent<CharacterMotorSimple>();
        _equipped = GetComponent<EquippedHandlerBase>();
        _pivot = GetComponentInChildren<CamPivot>();
        _camPivot = _pivot != null ? _pivot.transform : transform;
        _animInputs = gameObject.GetComponentByInterface<IMovementResultHandler>();
        _interact = GetComponent<WorldItemInteractClient>();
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
        if (_animInputs != null)
        {
            _animInputs.SetTargetDirection(_motor.InputControls.DirectionVector);
            _animInputs.SetVelocity(_motor.CurrentVelocity);
            _animInputs.SetIsGrounded(_motor.State.IsGrounded, _motor.State.TicksSinceJump < 3);
            _animInputs.SetCrouchHeight(_motor.State.CrouchHeight);
            _animInputs.SetSightedAmount(_motor.State.SightedAmount);
        }
        if (_pivot != null)
        {
            _pivot.SetCrouchHeight(_motor.State.CrouchHeight);
            _pivot.SetSightedAmount(_motor.State.SightedAmount);
        }
        if (_interact != null)
        {
            _interact.Think(ref _motor.InputControls);
        }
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

    /// <summary>
    /// The owner's stats, sent by the server when they change.
    /// </summary>
    [uLink.RPC]
    public void S(BitStream stream, NetworkMessageInfo info)
    {
        GetComponent<EntityStats>().ReadOwnerUpdate(stream);
    }

    [uLink.RPC]
    public void NE(BitStream stream, NetworkMessageInfo info)
    {
        ReceiveEvent(stream, info);
    }
}
