/*
 * Client visuals for a two-leaf door. The server's buffered DOP RPC sets the open state and the
 * prompt verb, and plays a sound. Update then swings both leaves toward the target, using progress
 * from 0 to 1 scaled by each side's open angle. Near each end of travel it switches between the
 * closed collider and the leaf colliders.
 */
using UnityEngine;
using Assets.Scripts.Core.UserInterface.Elements;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(BaseUsableDeviceClient))]
public class DoubleDoorClient : HurtMonoBehavior
{
    public bool IsOpen;
    public Transform LeftSide;
    public Collider LeftDoorCollider;

    public Transform RightSide;
    public Collider RightDoorCollider;
    public Collider DoorCollider;
    public float LeftSideRotationOpen;
    public float RightSideRotationOpen;

    private float _targetRotation;
    public float RotationSpeed = 50;
    private float _rotation;

    private AudioSource _source;
    public AudioClip OpenSound;
    public AudioClip CloseSound;
    private BaseUsableDeviceClient _usable;

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _usable = GetComponent<BaseUsableDeviceClient>();
    }

    public override void OnNetInstantiate()
    {
        _targetRotation = 0;
        _rotation = 0;
        IsOpen = false;
        LeftSide.localRotation = Quaternion.identity;
        RightSide.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// _rotation is a fraction from 0 to 1, and RotationSpeed is measured in fractions per second,
    /// so the default 50 covers full travel in 0.02 s. Each leaf's angle is its open angle times
    /// the fraction; for example, 90 × 0.5 gives 45 degrees.
    /// </summary>
    private void Update()
    {
        if (Mathf.Approximately(_rotation, _targetRotation))
        {
            return;
        }
        _rotation = Mathf.MoveTowards(_rotation, _targetRotation, RotationSpeed * Time.deltaTime);
        LeftSide.localRotation = Quaternion.AngleAxis(LeftSideRotationOpen * _rotation, Vector3.up);
        RightSide.localRotation = Quaternion.AngleAxis(RightSideRotationOpen * _rotation, Vector3.up);
        // Between 0.02 and 0.98 both collider groups are disabled.
        SetClosedColliders(_rotation < 0.02f);
        SetOpenColliders(_rotation > 0.98f);
    }

    private void SetOpenColliders(bool p)
    {
        LeftDoorCollider.enabled = p;
        RightDoorCollider.enabled = p;
    }

    private void SetClosedColliders(bool val)
    {
        DoorCollider.enabled = val;
    }

    private void UpdateTargetValue()
    {
        _targetRotation = (IsOpen ? 1 : 0);
    }

    [uLink.RPC]
    public void DOP(bool isOpen)
    {
        IsOpen = isOpen;
        UpdateTargetValue();
        // The verb is set only in this client's copy of the display data.
        _usable.DisplayData.InteractionVerb = IsOpen ? EInteractionVerb.DoorOpen : EInteractionVerb.DoorClose;

        _source.clip = isOpen ? OpenSound : CloseSound;
        // The close sound starts 0.5 s after the RPC; the open sound starts at once.
        _source.PlayDelayed(IsOpen ? 0 : 0.5f);
    }
}
