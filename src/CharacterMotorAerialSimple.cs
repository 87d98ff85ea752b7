/*
 * Flying motor: Simulate turns the stored InputControls and AimTarget into CurrentVelocity through
 * thrust, braking, flaps, dives, altitude-scaled gravity and friction. It then passes that
 * velocity and a blended rotation to the ICharacterControllerAerial found in NetworkStart, and
 * keeps the velocity it returns. A coroutine started in Awake raycasts down to keep
 * CurrentAltitude and IsCurrentlyGrounded current, and fires OnLanded, which zeroes velocity. Both
 * share _targetRotation, and NetworkStart must run before Simulate reaches Move, because
 * _controller is null until then.
 */
#pragma warning disable 0618, 642
using UnityEngine;
using uLink;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using System;
using Random = UnityEngine.Random;
using RewiredConsts;

public class CharacterMotorAerialSimple : NetworkEntityComponentBase, IVelocityProvider
{
	public float AirAcceleration = .1f;
	public float AirDecceleration;
	[HideInInspector]
    public float CurrentAirSpeed;
	[HideInInspector]
    public float CurrentAltitude;
	[HideInInspector]
    public float CurrentBrakingPower;
	[HideInInspector]
    public float CurrentFriction;
	[HideInInspector]
    public float CurrentTurnSpeed;
	public float BaseTurnSpeed = 3;
	public float DesiredAltitude = 70;
	public float DiveStrength = .1f;
	public float FlapSpeed = 1;
	public float FlapStrength = 1;
	public float Gravity = -1;
	public bool IsCurrentlyGrounded;
    public float LowAltitudeThreshold = 3;
	public float MaxAirSpeed = 10;
	[HideInInspector]
    public Vector3 ObjectSpaceVelocity;
	[HideInInspector]
    public UnityEvent OnLanded;
	public float SideFriction = 0.9f;
	public AnimationCurve TurnSpeed = new AnimationCurve(new Keyframe(0f, 1), new Keyframe(1f, 1));


	Quaternion _targetRotation;
	float _timeSinceLastFlap;


	public Vector3 AimTarget;
    private ICharacterControllerAerial _controller;
    private Vector3 _currentVelocity;
	public InputControls _inputControls;
    private Transform _transform;

	WaitForSeconds longWait = new WaitForSeconds(1);
	WaitForSeconds medWait = new WaitForSeconds(.25f);

	public void Simulate(float time)
	{
		var input = this.InputControls;
		// With no aim the whole step is skipped, so velocity, rotation and the flap timer stay
		// unchanged.
		if (AimTarget == Vector3.zero) { return; }
		ObjectSpaceVelocity = _transform.rotation * CurrentVelocity;
		float speed = 0;
		if (input.Forward) {  speed = AirAcceleration; }
		if (input.Backward) { CurrentBrakingPower = Mathf.Lerp(CurrentBrakingPower, AirDecceleration, 0.1f); }
		else { CurrentBrakingPower = Mathf.Lerp(CurrentBrakingPower, 0, 0.2f); }
		// This is 1 when still and 0 at speed 10 or more, so slow thrust follows AimTarget and
		// fast thrust follows transform.forward; at speed 5 the direction is halfway between.
		var quickLerp = 1f - Mathf.Clamp(CurrentVelocity.magnitude / 10, 0, 1);
		var up = transform.forward;
		var aim = AimTarget;
		var forces = Vector3.Lerp(up, aim, quickLerp) * speed;
		CurrentVelocity += forces;

		// This is 1 on the ground and 0 at altitude 5 or above; at altitude 2.5 it is 0.5, so the
		// flap timer drains 1.5 times as fast and gravity below is halved.
		var heightPercent = 1f - Mathf.Clamp(CurrentAltitude, 0, 5f) / 5f;
        _timeSinceLastFlap -= Time.deltaTime * FlapSpeed * (1f + heightPercent);
		
		if (input.Jump) 
		{
			if (_timeSinceLastFlap <= 0)
			{
				CurrentVelocity += Vector3.up * FlapStrength;
				_timeSinceLastFlap = 1;
			}
		}
		else if (input.Crouch) 
		{
			CurrentVelocity -= new Vector3(0, DiveStrength, 0);
		}

		CurrentVelocity += new Vector3(0, Gravity * (1 - heightPercent), 0);
		if (IsGrounded)
		{
			// On the ground only upward velocity survives, so a flap can lift off while drift and
			// downward motion are dropped.
			CurrentVelocity = new Vector3(0, Mathf.Clamp(CurrentVelocity.y, 0, float.MaxValue), 0);
		}
		else
		{
			var aimYaw = new Vector3(AimTarget.x, 0, AimTarget.z).normalized;
			// An aim straight up or down has no yaw, so LookRotation gets forward instead of a
			// zero vector.
			if (aimYaw.sqrMagnitude == 0)
			{
				aimYaw = new Vector3(0, 0, 1);
			}
			_targetRotation = Quaternion.LookRotation(aimYaw);
		}

		// With MaxAirSpeed 10, a speed of 1.25 reads the curve at 1; the default curve returns 1
		// everywhere.
		var turnMod = CurrentVelocity.magnitude / (MaxAirSpeed / 8);
		CurrentTurnSpeed = BaseTurnSpeed * TurnSpeed.Evaluate(turnMod);
		
		// Movement Friction; Speed up vs Turn.
		ApplyFriction();
		CurrentAirSpeed = CurrentVelocity.magnitude;
		// if we're not moving, don't accidentally flip at the last second.
		if (CurrentVelocity.sqrMagnitude <= 0) { return; }

		var targetRotation = base.transform.rotation;

		// A CurrentTurnSpeed of 1 or more jumps fully to _targetRotation in one step.
		targetRotation = Quaternion.Lerp(targetRotation, _targetRotation, Mathf.Clamp(CurrentTurnSpeed, 0, 1));
		CurrentVelocity = _controller.Move (CurrentVelocity, targetRotation, time, CurrentTurnSpeed);
		input.DirectionVector = targetRotation * Vector3.up;
		this.InputControls = input;
    }

    public Vector3 DirectionVector { get { return this.InputControls.DirectionVector; } }
    public float Speed { get; set; }

    public InputControls InputControls { get { return _inputControls; } set { _inputControls = value; } }

    public Vector3 CurrentVelocity { get { return _currentVelocity; } set { _currentVelocity = value; } }

    public void DisableMovement() { }

    public bool IsAlignToGroundX { get { return false; } }

    public bool MotorActive() { return true; }

    public bool IsGrounded { get { return IsCurrentlyGrounded; } }

    public void UpdateCharacterDirection(bool p)
    {
    }

    public void EnableMovement() { }

    public Vector3 GetVelocity()
    {
        return CurrentVelocity;
    }

    public void ApplyForce(Vector3 force)
    {
        CurrentVelocity += force;
    }

	protected override void NetworkStart()
	{
		base.NetworkStart();

		// Only the owning client points the camera at this object.
		if (uLink.Network.isClient && networkView.isMine)
		{
            FindObjectOfType<CameraManager>().SetTarget(gameObject);
		}

	    _transform = transform;
		_controller = this.GetComponentByInterface<ICharacterControllerAerial>();
	}

	void Awake()
    {
		CurrentVelocity = Vector3.zero;
		this.InputControls = new InputControls();
        _transform = transform;
		OnLanded.AddListener(OnCreatureLanded);
        StartCoroutine(UpdateGrounded());
    }

	void OnCreatureLanded()
	{
		CurrentVelocity = Vector3.zero;
	}

	IEnumerator UpdateGrounded()
	{
		while (true)
		{
			int layerMask = (1 << 22) | (1 << 21) | (1 << 4);
			
            RaycastHit hit;
            // The ray starts 100 above and reaches 600, so ground up to 100 above the body is also
            // found, and the body is lifted onto it.
            if (Physics.Raycast(new Ray(_transform.position + (Vector3.up * 100), Vector3.down), out hit, 600, layerMask))
			{
                if (_transform.position.y < hit.point.y)
                { 
                    this._transform.position = new Vector3(_transform.position.x, hit.point.y, _transform.position.z);
                }

				CurrentAltitude = (transform.position - hit.point).y;
				if (CurrentAltitude < 5)
				{
					// Near the ground, up is tilted to the surface normal; Simulate replaces this
					// with a level yaw whenever the body is not grounded.
					_targetRotation = Quaternion.FromToRotation(_targetRotation * Vector3.up, hit.normal) * _targetRotation;
				}
			}
			else
			{
				// This is the cheat, the void is our ground.
				CurrentAltitude = 500;				
			}
			
			var lastGrounded = IsCurrentlyGrounded;
			IsCurrentlyGrounded = CurrentAltitude < 0.01f;
			
			// if our grounded status changed and we're on the ground, we must've landed.
			if (IsCurrentlyGrounded != lastGrounded && IsCurrentlyGrounded)
			{
				OnLanded.Invoke();
			}
			
			// Polling slows with height: once a second above 10, four times a second above 5, and
			// every frame below that.
			if (CurrentAltitude > 10)
			{
				yield return longWait;
			}
			else if (CurrentAltitude > 5)
			{
				yield return medWait;
			}
			else
			{
				yield return null;
			}
		}
	}
	
	void ApplyFriction()
	{
        // Drag grows with the square of speed: with MaxAirSpeed 10, a speed of 5 keeps 0.75 of
        // velocity, and 10 or more keeps none.
        CurrentFriction = Mathf.Clamp01(1f - Mathf.Pow((this.CurrentVelocity.magnitude / this.MaxAirSpeed), 2f));
        CurrentVelocity *= CurrentFriction * (1 - CurrentBrakingPower);
		var clampedForward = Mathfx.QuakeClip(CurrentVelocity, this.transform.right, 1f);
		// Only half the sideways clip applies per call, and y keeps its unclipped value.
		CurrentVelocity = Vector3.Lerp(CurrentVelocity, new Vector3(clampedForward.x, CurrentVelocity.y, clampedForward.z), 0.5f);
	}
}
