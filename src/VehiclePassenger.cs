/*
 * Handles one seat of a vehicle. Entering parents the passenger to the seat, turns off its
 * collisions, adds 80 to the vehicle rigidbody's mass and starts a 25-tick delay before exit is
 * allowed. Exiting undoes these changes and places the passenger at a free spot beside the
 * vehicle, or straight up when that spot is blocked. On the server, EnterVehicle accepts only the
 * passenger that SetPassenger already reserved. On clients, animation inputs are registered with
 * the vehicle's animator; on the server, the passenger's cull tracker is parented to the
 * vehicle's. EnsureEmpty ejects any passenger when the seat is disabled or net-destroyed.
 */
using System;
using System.Linq;
using Assets.Scripts.Core;
using uLink;
using UnityEngine;
using Network = uLink.Network;
using Object = UnityEngine.Object;

public class VehiclePassenger : HurtMonoBehavior, IVehicleMotor
{
    public GameObject Passenger;
    public Vector3 SeatOffset;

    /// <summary>
    /// Counts down once per FixedUpdate after entering, and exit is blocked until it reaches zero.
    /// </summary>
    protected int TicksTillExitAvailable;
    public int VehicleIndex;
    public InputControls CurrentInput;
    [HideInInspector]
    public Transform _vehicleCamera;
    public Vector3 CamPivotPoint;
    public Vector3 CamFocusPoint;
    public float CamDistance;

    public Vector3 ExitOffset = new Vector3(2f,2f,.2f);

    public bool LockRotation = true;

    private FPSInputController _fpsController;
    private bool _hasExited;

    private Rigidbody _rigidbody;

    private NetworkCullCellTrackerServerOwned _cullTracker;


    /// <summary>
    /// Set by GetExitPosition: true when the offset exit spot was free, false when it fell back to
    /// straight up.
    /// </summary>
    private bool _cleanExit = false;

    private VehiclePlayerAnimator _playerAnimator;

    public virtual void Awake()
    {
        // Each seat gets its own camera transform as a child, which GetVehicleCamera repositions
        // on every call.
        var go = new GameObject("SeatCamera");
        _vehicleCamera = go.transform;
        _vehicleCamera.parent = transform;
        _rigidbody = transform.GetComponentInAncestors<Rigidbody>();
        _cullTracker = transform.GetComponentInAncestors<NetworkCullCellTrackerServerOwned>();
        _playerAnimator = transform.GetComponentInAncestors<VehiclePlayerAnimator>();
    }

    /// <summary>
    /// Resets the seat on net instantiation so it starts empty, with fresh inputs where Sprint is
    /// on.
    /// </summary>
    public override void OnNetInstantiate()
    {
        Passenger = null;
        TicksTillExitAvailable = 0;
        CurrentInput = new InputControls();
        CurrentInput.Sprint = true;
        _hasExited = false; 
        _fpsController = null; 
    }

    public void OnDisable()
    {
        EnsureEmpty();
    }

    public virtual void FixedUpdate()
    {
        if (TicksTillExitAvailable > 0)
        {
            TicksTillExitAvailable--;
            // The exit hint appears only for the owner of the passenger, on the tick the countdown
            // reaches zero.
            if (TicksTillExitAvailable == 0 && Passenger != null && Passenger.uLinkNetworkView().networkView.isOwner)
            {
                EquipmentContextHUD.Instance.SetText("\nPress [E] to exit vehicle");
            }
        }
    }

    public virtual bool EnterVehicle(CharacterMotorSimple passenger)
    {
        // A passenger still sitting in another seat is ejected from it first.
        if (passenger.InsideVehicle != null)
        {
            passenger.InsideVehicle.EnsureEmpty();
        }
        // On the server, SetPassenger must already have reserved this seat for this same
        // passenger.
        if (Network.isServer && Passenger != passenger.gameObject)
        {
            Debug.Log("Something went wrong with entering vehicle, passenger doesn't match");
            return false;
        }
        _hasExited = false;
        if (!Network.isServer)
        {
            var inputs = passenger.GetComponent<CharacterAnimationInputs>();
            inputs.SetInt("vehicleindex", VehicleIndex);
            inputs.SetVelocity(Vector3.zero);
            _playerAnimator.RegisterAnimator(inputs);
        }
        else
        {
            var tracker = passenger.GetComponent<NetworkCullCellTrackerPlayerOwned>();
            tracker.SetParent(_cullTracker);
        }
        var cc = passenger.GetComponent<CharacterController>();
        cc.detectCollisions = false;
        passenger.InsideVehicle = this;
        passenger.transform.parent = transform;
        // The seat offset is given in vehicle space and rotated into world space here.
        passenger.transform.position = transform.position + transform.rotation * GetSeatOffset();
        passenger.transform.rotation = transform.rotation;
        Passenger = passenger.gameObject;
        TicksTillExitAvailable = 25;

        // The vehicle rigidbody gains 80 mass per seated passenger, and ExitVehicle subtracts the
        // same amount.
        _rigidbody.mass += 80;

        return true;
    }

    public virtual void ExitVehicle(CharacterMotorSimple passenger, Vector3 velocity)
    {
        if (passenger == null)
        {
            return;
        }

        _rigidbody.mass -= 80;

        if (!Network.isServer)
        {
            var inputs = passenger.GetComponent<CharacterAnimationInputs>();
            inputs.SetInt("vehicleindex", 0);
            _playerAnimator.DeregisterAnimator(inputs);
        }

        passenger.transform.parent = null;
        passenger.GetComponent<CharacterController>().detectCollisions = true;
        // The offset is added without rotating it, because GetExitPosition already applied the
        // vehicle's rotation.
        passenger.transform.position = transform.position + GetExitPosition(); 
        passenger.transform.rotation = Quaternion.identity;
        passenger.InsideVehicle = null;
        passenger.CurrentVelocity = velocity;

        Passenger = null;
        CurrentInput = new InputControls();

        if (Network.isServer)
        {
            // _cleanExit comes from the GetExitPosition call above, so the vehicle object is
            // passed only when the offset exit spot was free.
            VehicleController4Wheel.SpawnBubble(passenger.transform.position, _cleanExit ? gameObject : null);
            passenger.GetComponent<NetworkCullCellTrackerPlayerOwned>().SetParent(null);
        }

        if (passenger.networkView.isOwner)
        {
            EquipmentContextHUD.Instance.SetText(string.Empty);
        }
        if (Network.isServer)
        {
            passenger.GetComponent<NetworkEntityManagerBase>().RemoveBufferedKey(25);
        }
    }

    public void BeginExit()
    {
        _hasExited = true;
    }

    public virtual bool CanExit()
    {
        // Exit needs the countdown at zero and no exit already begun through BeginExit;
        // EnterVehicle clears the second condition.
        return TicksTillExitAvailable <= 0 && !_hasExited;
    }

    public virtual bool SetPassenger(GameObject passenger)
    {
        if (Passenger == null)
        {
            Passenger = passenger;
            return true;
        }
        return false;
    }

    public virtual Transform GetVehicleCamera()
    {
        // The focused player's input controller is looked up on first use and cached.
        if (_fpsController == null)
        {
            _fpsController = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<FPSInputController>();
        }
        var tmp = transform.position;
        // Places the camera CamDistance back along the view direction from the pivot; for example,
        // direction (0,0,1), distance 5 and pivot (0,2,0) give an offset of (0,2,-5) from the
        // seat.
        var offset = CamPivotPoint + _fpsController.GetDirectionVector() * -CamDistance;
        var pos = tmp + offset;
        _vehicleCamera.position = pos;
        _vehicleCamera.LookAt(CamFocusPoint + tmp);
        return _vehicleCamera;
    }

    public virtual Vector3 GetVelocity()
    {
        return _rigidbody.velocity;
    }

    public bool LocksRotation()
    {
        return LockRotation;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public void SendInput(ref InputControls controls)
    {
        CurrentInput = controls;
    }

    public Vector3 GetSeatOffset()
    {
        return SeatOffset;
    }

    public Vector3 GetExitPosition()
    {
        var tmp = transform.rotation * ExitOffset;
        // Taking the absolute y keeps the exit spot at or above the seat height even when the
        // vehicle is tilted or upside down.
        var pos = new Vector3(tmp.x, Mathf.Abs(tmp.y), tmp.z);
        // If a sphere of radius 0.6 placed one unit above the spot touches anything in the layer
        // mask, the passenger is moved one unit straight up instead.
        if (Physics.CheckSphere(transform.position + pos + Vector3.up, 0.6f, 543227904))
        {
            _cleanExit = false;
            return Vector3.up;
        }
        _cleanExit = true;
        return pos;
    }

    public void EnsureEmpty()
    {
        if (Passenger != null)
        {
            Debug.Log("Attempting to kick player from vehicle");
            Passenger.GetComponent<EquippedHandlerBase>().SetEquipOverride(false, true);
            ExitVehicle(Passenger.GetComponent<CharacterMotorSimple>(), GetVelocity());
        }
    }

    public virtual void SetHasEngine(bool p)
    {
    
    }

    public virtual void SetHasGearbox(bool p)
    {
       
    }

    public void OnNetDestroy()
    {
        EnsureEmpty();
    }
}
