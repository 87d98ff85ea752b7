/*
 * Client visuals for a single-panel garage door. The DOP RPC sets the open state and the prompt
 * verb. Update tilts the door about local X by RotationOpen times a fraction from 0 to 1. It loops
 * the move sound while the door is far from the target, plays a clunk on arrival, and disables the
 * collider mid-travel.
 */
using UnityEngine;

public class GarageDoorClient : HurtMonoBehavior
{
    public bool IsOpen;
    public Transform Door;
    private Collider _doorCollider;
    public float RotationOpen;

    private float _targetRotation;
    public float RotationSpeed = 50;
    private float _rotation;

    private AudioSource _source;
    public AudioClip MoveSound;
    public AudioClip ClunkSound;
    private bool _isMoving;
    private BaseUsableDeviceClient _usable;

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _usable = GetComponent<BaseUsableDeviceClient>();
        _doorCollider = Door.GetComponentInChildren<Collider>();
    }

    public override void OnNetInstantiate()
    {
        _targetRotation = 0;
        _rotation = 0;
        _isMoving = false;
        IsOpen = false;
        Door.localRotation = Quaternion.identity;
        // UpdateAudio(false) plays the clunk clip once at spawn.
        UpdateAudio(_isMoving);
    }

    private void Update()
    {
        if (Mathf.Approximately(_rotation, _targetRotation))
        {
            return;
        }
        _rotation = Mathf.MoveTowards(_rotation, _targetRotation, RotationSpeed * Time.deltaTime);
        Door.localRotation = Quaternion.AngleAxis(RotationOpen * _rotation, Vector3.right);
        bool oldMoving = _isMoving;
        // Counts as moving while more than 0.05 from the target, so the clunk plays as the door
        // enters the last 5% of travel. Audio changes only when this state flips.
        _isMoving = System.Math.Abs(_rotation - _targetRotation) >= .05f;
        if (_isMoving != oldMoving)
        {
            UpdateAudio(_isMoving);
        }
        
        // The collider is off while the fraction lies roughly between .25 and .99, and on near
        // either end.
        _doorCollider.enabled = !_rotation.Between(.25f, .99f);
    }

    private void UpdateAudio(bool isMoving)
    {
        if (isMoving)
        {
            _source.clip = MoveSound;
            _source.loop = true;
            _source.Play();
        }
        else
        {
            _source.clip = ClunkSound;
            _source.loop = false;
            _source.Play();
        }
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
        _usable.DisplayData.InteractionVerb = IsOpen ? EInteractionVerb.DoorOpen : EInteractionVerb.DoorClose;
    }
}
