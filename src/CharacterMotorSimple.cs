/*
 * Simulates first- and third-person character movement one tick at a time. Simulate reads
 * InputControls, updates the look direction, crouch and jump, applies friction and acceleration,
 * then moves through the controller found in Awake. It feeds the resulting velocity change into
 * the crouch and sight springs. Tick-to-tick movement state lives in the
 * CharMotorRewindDependantState object: grounded, crouch, sprint timer, spring values and
 * perspective. Velocity and the look caches are fields here. While InsideVehicle is set, input
 * goes to the vehicle and the on-foot physics is skipped. Awake must run before Simulate so the
 * controller, stats and tick rate are set, and NetworkStart resets all state on spawn.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using uLink;


public class CharacterMotorSimple : NetworkEntityComponentBase, IVelocityProvider
{
    /// <summary>
    /// Look direction used by UpdateCharacterDirection when called with useOffset true; it is set
    /// through SetDirectionVectorOffset and cleared in NetworkStart.
    /// </summary>
    [HideInInspector]
    public Vector3 DirectionVectorOffset = Vector3.zero;
    [HideInInspector]
    public Vector3 EffectiveVelocity = Vector3.zero;
    /// <summary>
    /// When false, Simulate keeps only the look direction from the input, so friction, gravity and
    /// the move still run but movement keys and the look caches are not applied.
    /// </summary>
    public bool CanMove;
    public Transform PlayerCamera;
    public Transform PlayerRotationTransform;

    public float AirAccel = .1f;
    public float BackpedalSpeedMultiplier = .8f;
    /// <summary>
    /// Drives _state.CrouchHeight toward 1 when standing and 0 when crouched; ApplyFriction reads
    /// that height while the character rises from a crouch.
    /// </summary>
    public SpringFloat CrouchHeightSpring = new SpringFloat(1);
    public float CrouchSpeed = 0.4f;
    [HideInInspector]
    public bool CrouchToggle = true;
    /// <summary>
    /// Fall damage starts only when a tick's crouch-spring clip is below minus this value; the clip
    /// comes from the vertical velocity lost in Move, scaled by FallImpactMultiplier.
    /// </summary>
    public float FallDamageMinClip = 30;
    public float FallDamageMultiplier = 3;
    public float FallDamageReduction = 20;
    public float FallImpactMultiplier = 100;
    public float StandingCharacterControllerHeight = 2;
    public float CrouchingCharacterControllerHeight = 1;
    public Vector3 GravityVector = new Vector3(0, -9.8f, 0);
    public float GroundAccel = 10;

    public float AirSpeedModifier = .1f;
    public float GroundFriction = 6;
    public Vector3 JumpImpulseVector = new Vector3(0, 20, 0);
    public float RunSpeed = 10;
    public float SightedSpeed = .3f;
    public SpringFloat SightedSpring = new SpringFloat(1);
    /// <summary>
    /// Replaces the speed multiplier outright rather than taking a minimum, so sprinting gives 1.3
    /// times RunSpeed.
    /// </summary>
    public float SprintSpeed = 1.3f;
    /// <summary>
    /// Ground friction treats any speed below this as this value, so slow motion stops quickly; see
    /// ApplyFriction.
    /// </summary>
    public float StopSpeed = 100;
    public float WallFriction = 20;
    private ICharacterControllerGrounded _controller;

    [HideInInspector]
    public Vector3 _currentVelocity;

    [HideInInspector]
    public InputControls InputControls;
    private Vector3 _movingVector;
    /// <summary>
    /// Created once in the constructor and never replaced; NetworkStart resets it in place, and
    /// State hands out this same object.
    /// </summary>
    private readonly CharMotorRewindDependantState _state;
    private EntityStats _stats;
    private Transform _transform;

    private Vector3 _lastPosition;
    private float _lastMovement;
    private bool _lockPerspective;
    /// <summary>
    /// Ticks per second used to turn seconds into sprint-timeout ticks; Awake fixes it at 20.
    /// </summary>
    private int _tickrate;
    public IVehicleMotor InsideVehicle;

    public UnityAction OnJump;

    /// <summary>
    /// Yaw-only rotation derived from the look direction; Simulate refreshes it only while CanMove,
    /// so with movement disabled the last value keeps steering UpdateVelocity.
    /// </summary>
    [HideInInspector]
    public Quaternion RotationToLookQuaternionXCache;
    [HideInInspector]
    public Vector3 LookRotationEulerCache;
    [HideInInspector]
    public Quaternion RotationToLookDirectionCache;

    public CharacterMotorSimple()
    {
        InputControls = new InputControls();
        _state = new CharMotorRewindDependantState();
    }

    public CharMotorRewindDependantState State
    {
        get { return _state; }
    }

    public Vector3 CurrentVelocity
    {
        get { return _currentVelocity; }
        set { _currentVelocity = value; }
    }

    public bool IsGrounded
    {
        get { return _state.IsGrounded; }
        set { _state.IsGrounded = value; }
    }

    private void Awake()
    {
        _stats = GetComponent<EntityStats>();
        _currentVelocity = Vector3.zero;
        _tickrate = 20;
        _state.Perspective = EPerspective.FirstPerson;
        _transform = transform;
        _controller = this.GetComponentByInterface<ICharacterControllerGrounded>();
    }
    /// <summary>
    /// Returns the motor to a fresh spawn state: clears inputs, velocity, springs, vehicle link and
    /// look caches, and points the camera at this object only for the owning client.
    /// </summary>
    protected override void NetworkStart()
    {
        base.NetworkStart();
        if ((uLink.Network.isClient) && (networkView.isMine))
            FindObjectOfType<CameraManager>().SetTarget(gameObject);
        DirectionVectorOffset = Vector3.zero;
        EffectiveVelocity = Vector3.zero;
        CanMove = true;
        ChangePerspective(_state.Perspective);
        CrouchHeightSpring.TargetValue = 1;
        CrouchHeightSpring.CurrentValue = 1;
        SightedSpring.CurrentValue = 0;
        SightedSpring.TargetValue = 0;
        _currentVelocity = Vector3.zero;
        InputControls = new InputControls();
        _movingVector = Vector3.zero;
        _state.Reset();
        _lastPosition = Vector3.zero;
        _lastMovement = 0;
        InsideVehicle = null;

        RotationToLookQuaternionXCache = Quaternion.identity;
        LookRotationEulerCache = Vector3.zero;
        RotationToLookDirectionCache = Quaternion.identity;
    }
    /// <summary>
    /// Runs one movement tick of length time in a fixed order: perspective toggle, look caches,
    /// then either the vehicle path or on-foot vertical input, friction, acceleration, collision
    /// move and springs.
    /// </summary>
    public void Simulate(float time)
    {
        if (InputControls.ChangePerspective)
        {
            // Adding one modulo two alternates between the enum values 0 and 1 on each tick the
            // toggle input is set.
            ChangePerspective((EPerspective)(((int)_state.Perspective + 1) % 2));
        }

        // A zero look vector ends the tick here, so velocity, springs and the stuck timer stay
        // untouched for that tick.
        if (InputControls.DirectionVector == Vector3.zero) return;

        UpdateStuck();

        // Caches the full look rotation, its Euler angles and a yaw-only rotation about
        // Vector3.up; the later movement and orientation steps read these instead of recomputing
        // them.
        if (this.CanMove)
        {
            RotationToLookDirectionCache = Quaternion.LookRotation(InputControls.DirectionVector);

            LookRotationEulerCache = RotationToLookDirectionCache.eulerAngles;
            RotationToLookQuaternionXCache = Quaternion.AngleAxis(LookRotationEulerCache.y, Vector3.up);
        }
        // In a vehicle the on-foot physics below is skipped; only the sight spring and the body
        // and camera orientation still update.
        if (InsideVehicle != null)
        {
            // Only the server starts an exit, and only when Use is pressed and the vehicle allows
            // it; the exit event is scheduled NetEventFutureTickOffset ahead of the current entity
            // time and carries the vehicle's velocity.
            if (uLink.Network.isServer && InputControls.Use && InsideVehicle.CanExit())
            {
                InsideVehicle.BeginExit();
                networkManager.AddEvent(new NetworkEventExitVehicle
                {
                    ExecutionTime = networkManager.EntityTime + GameManager.Instance.NetEventFutureTickOffset,
                    Vehicle = InsideVehicle.GetTransform().gameObject.GetComponent<uLink.NetworkView>(),
                    Velocity = InsideVehicle.GetVelocity(),
                }, true);
            }
            else
            {
                // Passed by ref, so the vehicle works on the InputControls field held here.
                InsideVehicle.SendInput(ref InputControls);
            }
            SightedSpring.RK4Spring((_state.HasSightedWeapon && InputControls.Secondary) ? 1 : 0, ref _state.SightedAmount, ref _state.SightedVelocity, time);
            UpdateCharacterDirection(false);
            return;
        }

        // if can't move, zero that input. no early return yet so we always get stat calcs at the end
        if (!CanMove)
        {
            InputControls = new InputControls {DirectionVector = InputControls.DirectionVector};
        }
        else
        {
            //update transform, rotate player to look where they're facing
            UpdateCharacterDirection();
            //update vertical motion/jumping/crouching
            UpdateVertical(time);

        }

        //apply friction
        ApplyFriction(time);

        // update velocity
        UpdateVelocity(time, RotationToLookQuaternionXCache);

        // Clears the grounded, wall and normal flags so only what Move reports counts for this
        // tick; the friction and acceleration above used the previous tick's values.
        ResetCollideFlags();

        //actually perform the move
        _state.PreMoveVelocity = _currentVelocity;
        // Move returns the velocity left after collisions and writes the new grounded flag and
        // ground normal straight into the state.
        _currentVelocity = _controller.Move(_currentVelocity, time, out _state.IsGrounded, out _state.GroundNormal);


        // Turns the vertical velocity gained or lost in Move into a crouch-spring kick, scaled by
        // FallImpactMultiplier, plus the tick's gravity while airborne; landing from a y of -20 to
        // 0 while grounded gives (0 + 20) * 100 = 2000, so CrouchVelocity drops by 2000.
        float clippedCrouchVelocity =
            ((_currentVelocity - _state.PreMoveVelocity).y*FallImpactMultiplier + (_state.IsGrounded ? 0 : GravityVector.y*time));
        
        _state.CrouchVelocity -= clippedCrouchVelocity;

        // Must run after the kick above, since IntegrateSprings measures how much the crouch
        // spring absorbs to decide fall damage.
        IntegrateSprings(time);
    }

    /// <summary>
    /// Records Time.time whenever the position moved more than about 0.03 units (squared distance
    /// 0.001) since the last tick; UpdateVertical allows a jump in the air once five seconds pass
    /// without such movement.
    /// </summary>
    void UpdateStuck()
    {
        var position = _transform.position;
        if ((_lastPosition - position).sqrMagnitude > 0.001)
            _lastMovement = Time.time;
        _lastPosition = position;
    }

    /// <summary>
    /// Builds the wish direction from the movement keys, updates the sprint timer, and accelerates
    /// toward RunSpeed times the speed multiplier, adding gravity only when not grounded.
    /// </summary>
    private void UpdateVelocity(float time, Quaternion xRotationToLook)
    {

        var control = InputControls;
        // Opposing keys cancel: left gives -1 on x and right +1, back gives -1 on z and forward
        // +1, so left plus right gives 0.
        _movingVector = new Vector3(IntFromBool(control.StrafeLeft) * -1 + IntFromBool(control.StrafeRight), 0,
                                    IntFromBool(control.Backward) * -1 + IntFromBool(control.Forward));

        // Timeouts in seconds become ticks at _tickrate 20, so 0.1 s blocks sprint for 2 ticks and
        // 0.2 s for 4; DisableSprintTimeout never shortens a longer pending timeout.
        if (control.Primary)
        {
            // start sprint timeout when starting to sight even if we're still sprinting, etc
            DisableSprintTimeout(0.1f);
        }
        else if (control.StrafeLeft || control.StrafeRight || control.Backward)
        {
            // prevent sprinting after strafing
            DisableSprintTimeout(0.2f);
        }

        // Counts down in the same tick the timeout was set, so a fresh 2-tick timeout is already
        // at 1 when GetSpeedOffset checks it.
        if (_state.TicksTillSprint > 0)
            _state.TicksTillSprint--;

        // Normalizing keeps diagonal movement at length 1, and the yaw rotation turns the
        // key-space vector into world space; with no keys the vector stays zero.
        _movingVector = xRotationToLook*_movingVector.normalized;

        float speedOffset = GetSpeedOffset();
        if (_state.IsGrounded)
        {
            //we need to project the velocity onto a plane parallel to the one we're running on
            _movingVector = Quaternion.FromToRotation(Vector3.up, _state.GroundNormal)*_movingVector;
        }
        float accel = _state.IsGrounded ? GroundAccel : AirAccel;

        // Grounded and standing gives a target of 10 * 1 = 10; walking backward gives 10 * 0.8 =
        // 8.
        _currentVelocity = Accelerate(_movingVector, RunSpeed * speedOffset, _currentVelocity, accel, time);

        if (!_state.IsGrounded)
        {
            _currentVelocity += GravityVector*time;
        }
    }

    /// <summary>
    /// Starts from 1 and lowers it to the smallest applicable multiplier; with the defaults these
    /// are airborne 0.1, sighted 0.3 (0.21 when also crouched), crouched 0.4 and backpedalling 0.8.
    /// A sprint then replaces the result with SprintSpeed, and _state.IsSprinting is set as a side
    /// effect.
    /// </summary>
    private float GetSpeedOffset()
    {
        _state.IsSprinting = false;
        float speedOffset = 1;
        var sighted = IsSighted();
        if (!_state.IsGrounded)
        {
            speedOffset = Mathf.Min(AirSpeedModifier, speedOffset);
        }
        if (sighted)
        {  
            if (_state.IsCrouching)
                speedOffset = Mathf.Min(SightedSpeed*.7f, speedOffset);
            else
                speedOffset = Mathf.Min(SightedSpeed, speedOffset);
        }
        if (_state.IsCrouching)
        {
            speedOffset = Mathf.Min(CrouchSpeed, speedOffset);
        }
        if (InputControls.Backward)
        {
            speedOffset = Mathf.Min(BackpedalSpeedMultiplier, speedOffset);
        }
        // Sprint needs the input, an expired timeout and no sighting, crouch or backpedal;
        // grounding is not checked, so sprinting in the air overrides the 0.1 air multiplier.
        if ((InputControls.Sprint) && (_state.TicksTillSprint <= 0) && !sighted && !_state.IsCrouching && !InputControls.Backward)
        {
            speedOffset = SprintSpeed;
            _state.IsSprinting = true;
        }
        
        return speedOffset;
    }
    /// <summary>
    /// Rotates the body by yaw only and the camera by pitch only. With useOffset it derives both
    /// from DirectionVectorOffset; otherwise it reuses the caches filled in Simulate, so it must
    /// run after them.
    /// </summary>
    public void UpdateCharacterDirection(bool useOffset = false)
    {
        var direction = useOffset ? DirectionVectorOffset : InputControls.DirectionVector;
        if (direction == Vector3.zero) return;

        var lookRotation = useOffset ? Quaternion.LookRotation(direction) : RotationToLookDirectionCache;

        (this.PlayerRotationTransform ?? _transform).localRotation = (InsideVehicle != null && InsideVehicle.LocksRotation())
                ? Quaternion.identity
                : (useOffset ? Quaternion.AngleAxis(lookRotation.eulerAngles.y, Vector3.up) : RotationToLookQuaternionXCache);

        if (PlayerCamera != null)
        {
            // Camera pitch is kept unless the character sits in a rotation-locking vehicle in
            // first person, where the camera is reset to identity.
            if (InsideVehicle == null || !InsideVehicle.LocksRotation() || (_state.Perspective == EPerspective.ThirdPerson))
            {
                // Negating the Euler x angle and rotating about Vector3.left equals rotating by
                // that angle about the right axis, which reproduces the look pitch.
                var perspectiveFuckingOffset = useOffset
                                    ? Quaternion.AngleAxis(-lookRotation.eulerAngles.x, Vector3.left)
                                    : Quaternion.AngleAxis(-LookRotationEulerCache.x, Vector3.left);
                PlayerCamera.localRotation = perspectiveFuckingOffset;
            }
            else
            {
                PlayerCamera.localRotation = Quaternion.identity;
            }
        }
    }

    public void SetDirectionVectorOffset(Vector3 newOffset)
    {
        DirectionVectorOffset = newOffset;
    }

    public void DisableMovement()
    {
        CanMove = false;
    }

    /// <summary>
    /// Reports false while the character is in a vehicle, when Simulate hands input to the vehicle
    /// instead.
    /// </summary>
    public bool MotorActive()
    {
        return InsideVehicle == null;
    }

    public void EnableMovement()
    {
        CanMove = true;
    }

    public Vector3 GetVelocity()
    {
        return _currentVelocity;
    }

    /// <summary>
    /// Adds to velocity directly with no mass or time scaling; the next Simulate applies friction
    /// and the move to the result.
    /// </summary>
    public void ApplyForce(Vector3 force)
    {
        _currentVelocity += force;
    }

    /// <summary>
    /// Steps the crouch spring toward 0 when crouched or 1 when standing, and passes the crouch
    /// velocity before the step minus after it to ApplyFallDamage as the clip. The sight spring
    /// targets 1 only while a sighted weapon is aimed.
    /// </summary>
    public void IntegrateSprings(float time)
    {
        float preVelocity = _state.CrouchVelocity;
        CrouchHeightSpring.RK4Spring(_state.IsCrouching ? 0 : 1, ref _state.CrouchHeight, ref _state.CrouchVelocity, time);

        float clippedCrouchVelocity = preVelocity - _state.CrouchVelocity;
        ApplyFallDamage(clippedCrouchVelocity);

        SightedSpring.RK4Spring((_state.HasSightedWeapon && InputControls.Secondary) ? 1 : 0, ref _state.SightedAmount, ref _state.SightedVelocity, time);
    }

    /// <summary>
    /// Server only. A clip of -50 gives (-50 + 20) * 3 = -90 added to the proxy. A broken leg
    /// follows when the proxy returns less than -50.
    /// </summary>
    private void ApplyFallDamage(float clippedCrouchVelocity)
    {
        // The clip must be below -FallDamageMinClip (-30 by default) and this must be the server;
        // clients never touch stats here.
        if (clippedCrouchVelocity < -FallDamageMinClip && uLink.Network.isServer)
        {
            IEntityFluidEffect proxy = _stats.GetFluidEffect(EEntityFluidEffectType.FallDamageProxy);
            if (proxy != null)
            {
                float cv = clippedCrouchVelocity + FallDamageReduction;
                cv *= FallDamageMultiplier;
                // AddValue returns the proxy's resulting value, and that value decides the broken
                // leg.
                float proxyValue = proxy.AddValue(cv, EntityEffectSourceData.FallDamage);
                if (proxyValue < -50f)
                {
                    // The broken leg carries a Pace effect with impact multiplier -0.5 and ends
                    // through AutoExpire(20).
                    _stats.AddBinaryEffect(EEntityBinaryEffectType.BrokenLeg, new StandardEntityBinaryEffect("StatBarsBrokenLeg")
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Pace, EEntityEffectFluidModifierType.ImpactMultiplier, -0.5f, 
                        0))
                        .AutoExpire(20));
                }
            }
        }
    }

    /// <summary>
    /// Updates crouch state and controller height, lets Jump or a repeated Crouch stand the
    /// character up, and otherwise applies a jump; standing up returns early, so that tick cannot
    /// also jump.
    /// </summary>
    private void UpdateVertical(float time)
    {
        _state.TicksSinceJump += 1;
        bool previousCrouchState = _state.IsCrouching;
        if (CrouchToggle)
        {
            // In toggle mode pressing Crouch latches crouching on; only the block below clears it.
            _state.IsCrouching = _state.IsCrouching || InputControls.Crouch;
            _controller.SetHeight(_state.IsCrouching ? CrouchingCharacterControllerHeight : StandingCharacterControllerHeight);
        }
        else
        {
            _state.IsCrouching = InputControls.Crouch;
            _controller.SetHeight(_state.IsCrouching ? CrouchingCharacterControllerHeight : StandingCharacterControllerHeight);
        }

        // Jump, or Crouch while already crouched, stands the character up instead of jumping.
        if (InputControls.Jump || (InputControls.Crouch && previousCrouchState))
        {
            if (_state.IsCrouching)
            {
                _state.IsCrouching = false;
                _controller.SetHeight(_state.IsCrouching ? CrouchingCharacterControllerHeight : StandingCharacterControllerHeight);
                return;
            }
        }

        // body jump if on ground, smart jump otherwise
        if (InputControls.Jump && (_state.IsGrounded || (Time.time - _lastMovement) > 5))
        {
            // Vertical speeds under 5 either way are clamped to 0..4 before the impulse, so -3
            // becomes 0 and the jump gives 20, while -8 is kept and gives 12; the five-second
            // stuck rule lets this jump happen in the air.
            var y = _currentVelocity.y;
            if (Mathf.Abs(y) < 5)
                y = Mathf.Clamp(y, 0, 4);
            _currentVelocity.y = y;
            _currentVelocity += JumpImpulseVector;
            // Marks the character airborne at once and blocks sprint for 1 s (20 ticks) after the
            // jump.
            _state.IsGrounded = false;
            _state.TicksSinceJump = 0;
            DisableSprintTimeout(1);
            if (OnJump != null) OnJump();
        }
    }

    private void ResetCollideFlags()
    {
        _state.GroundNormal = Vector3.zero;
        _state.IsGrounded = false;
        _state.IsTouchingWall = false;
    }

    public bool IsSighted()
    {
        return _state.HasSightedWeapon && InputControls.Secondary;
    }

    /// <summary>
    /// Applies ground friction, or wall friction when only touching a wall, by scaling the whole
    /// velocity vector down; nothing happens in open air.
    /// </summary>
    private void ApplyFriction(float time)
    {
        if (!_state.IsGrounded && !_state.IsTouchingWall)
        {
            return;
        }
        Vector3 tempVel = _currentVelocity;
        if (_state.IsGrounded)
        {
            tempVel.y = 0; //ignore vertical component (slope normal)
        }

        var speed = tempVel.magnitude; //need the real magnitude for friction calcs
        // Horizontal motion below 0.1 is zeroed outright, which also avoids dividing by a tiny
        // speed below.
        if (speed < 0.1)
        {
            _currentVelocity.x = 0;
            _currentVelocity.z = 0;
            return; //no friction to apply
        }

        float drop = 0;
        if (_state.IsGrounded) // ground friction
        {
            // Speeds under StopSpeed count as StopSpeed, so with 100, GroundFriction 6 and a 0.05
            // s tick the drop is 30 and any ground speed under 30 stops in one tick. The last
            // factor is 1 when crouched and 2 - CrouchHeight otherwise, so it exceeds 1 while the
            // crouch spring is still rising.
            float control = speed < StopSpeed ? StopSpeed : speed;
            drop += control*GroundFriction*time*(_state.IsCrouching ? 1 : 2 - _state.CrouchHeight);
        }
        else if (_state.IsTouchingWall) // wall friction
        {
            // Wall friction is proportional to speed: with WallFriction 20 and a 0.05 s tick the
            // drop equals the speed and the motion stops.
            drop += speed*WallFriction*time;
        }


        // Clamped at zero and divided by the old speed to give a 0..1 scale factor.
        float newSpeed = speed - drop;
        if (newSpeed < 0.0f)
            newSpeed = 0.0f;
        newSpeed /= speed;

        _currentVelocity *= newSpeed; //velocity.y preserved for gravity
    }

    /// <summary>
    /// Adds speed along targetDirection only up to targetSpeed, measuring current speed as the
    /// velocity's projection on that direction, so sideways speed is left alone. With targetSpeed
    /// 10, accel 10 and time 0.05 at most 5 is added; with 8 already along the direction only 2 is
    /// added, and with 12 nothing is.
    /// </summary>
    private Vector3 Accelerate(Vector3 targetDirection, float targetSpeed, Vector3 currentVelocity, float accel, float time)
    {
        float attemptedAcceleration = Vector3.Dot(currentVelocity, targetDirection);
        float acceleration = targetSpeed - attemptedAcceleration;
        if (acceleration <= 0)
            return currentVelocity;

        float accelerationAmount = accel*time* targetSpeed;

        if (accelerationAmount > acceleration)
            accelerationAmount = acceleration;

        return currentVelocity + accelerationAmount * targetDirection;
    }

    public void Set_currentVelocity(Vector3 newVelocity)
    {
        _currentVelocity = newVelocity;
    }

    /// <summary>
    /// Does nothing while locked. Only the owning client updates the camera manager and the
    /// animation first-person flag, but every peer stores the perspective in state.
    /// </summary>
    public void ChangePerspective(EPerspective perspective)
    {
        if (_lockPerspective) return;
        if (uLink.Network.isClient && networkView.isMine)
        {
            Singleton<CameraManager>.Instance.SetPerspective(perspective);
            GetComponent<CharacterAnimationInputs>().SetFirstPerson(perspective == EPerspective.FirstPerson);
        }

        _state.Perspective = perspective;
    }

    private int IntFromBool(bool val)
    {
        return val ? 1 : 0;
    }

    /// <summary>
    /// Converts seconds to ticks and keeps the larger of that and the pending timeout; 1 s gives 20
    /// ticks.
    /// </summary>
    public void DisableSprintTimeout(float forTime)
    {
        _state.TicksTillSprint = (byte) Math.Max((int)_state.TicksTillSprint, (int)(forTime*_tickrate));
    }

    public void LockPerspective(bool isLocked)
    {
        _lockPerspective = isLocked;
    }
}
