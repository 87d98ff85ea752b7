/*
 * Plays back server movement for a character that this peer does not control. ReadServerUpdate
 * decodes one packet per tick into a history slot keyed by that tick: direction, position, five
 * packed flags and an optional ground normal. The read order mirrors the fields written by
 * NetMovementServerPlayerOwned.WriteProxyUpdate. UpdateToTick is called with a fractional entity
 * time and interpolates position and direction between the slices around it, deriving velocity
 * from their distance. UpdateAnimationInputs then pushes the result into the motor state and
 * animation inputs and turns the transform.
 */
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

public class NetMovementProxy : NetworkEntityComponentBase {

    private CharacterAnimationInputs _movementAnimationInputs;

    private Transform _transform;

    public Transform CamTransform;

    public HistoryBufferNonSeq<NetMovementProxyState> _history;
    public Transform _offsetTransform;

    public bool IsGrounded;

    public bool AlignToGroundZ, AlignToGroundX;

    public bool UseVelocityForRotation;

    private bool _isCrouching;
    private bool _isSighted;
    private Vector3 _direction;

    private Vector3 _currentVelocity;

    private CharacterMotorSimple _character;

    private Vector3 _lastDerivedDirection;

    private float _tickSize;

    private BitPacker _packer;

    public void Awake() {

        _packer = new BitPacker();
        _history = new HistoryBufferNonSeq<NetMovementProxyState>();
        _transform = GetComponent<Transform>();
        _movementAnimationInputs = gameObject.GetComponent<CharacterAnimationInputs>();

        _character = gameObject.GetComponent<CharacterMotorSimple>();
        // Seconds per tick, used to turn a per-tick position difference into a velocity; 0.05
        // means 20 ticks per second.
        _tickSize = 0.05f;
    }

    protected override void NetworkStart() {

        base.NetworkStart();

        _currentVelocity = Vector3.zero;
        IsGrounded = false;

        _isCrouching = false;
        _isSighted = false;

        _direction = Vector3.zero;

        _currentVelocity = Vector3.zero;

        _lastDerivedDirection = Vector3.zero;

        _history.Clear();
    }

    public void ReadServerUpdate(int time, BitStream stream, NetworkMessageInfo info) {
        //Extract data from update stream
        Vector3 updateDirection = stream.ReadVector3();
        Vector3 updatePosition = stream.ReadVector3();

        // Both vectors are already read at this point; a NaN x drops the whole packet and leaves
        // the packed flags unread.
        if (_movementAnimationInputs == null || float.IsNaN(updatePosition.x)) {

            //ignore packet
            return;
        }

        // GetForSave gives the slot to fill for this tick, or null, in which case the rest of the
        // packet is skipped.
        NetMovementProxyState timeSlice = _history.GetForSave(time);

        if (timeSlice == null) {
            return;
        }

        _packer.Reset();

        _packer.ReadFromStream(stream);

        //unpack packed data
        bool updateIsSprinting = _packer.ReadBit();
        bool updateJump = _packer.ReadBit();
        bool updateIsGrounded = _packer.ReadBit();
        bool updateIsCrouching = _packer.ReadBit();
        bool updateIsSighted = _packer.ReadBit();


        timeSlice.IsGrounded = updateIsGrounded;
        timeSlice.IsCrouching = updateIsCrouching;
        timeSlice.IsSighted = updateIsSighted;

        // The ground normal is read only when AlignToGroundX is set, so the flag must match
        // whether the sender wrote one.
        if (AlignToGroundX) {
            timeSlice.GroundNormal = stream.ReadVector3();
        }

        //if updateJump is true then trigger jump animation
        if (updateJump) {
            _movementAnimationInputs.SetTrigger("JumpTrigger");
        }

        timeSlice.Position = updatePosition;
        timeSlice.Direction = updateDirection;
        // Grounded and sprinting reach the animator as soon as the packet arrives, not when it is
        // played back.
        _movementAnimationInputs.SetIsGrounded(timeSlice.IsGrounded, false);
        _movementAnimationInputs.SetSprinting(updateIsSprinting);
    }

    public void UpdateToTick(double EntityTimeFluid) {
        // Splits the fluid time into a whole tick and a fraction; for example, 12.4 gives tick 12
        // and fraction 0.4.
        int tick = (int)EntityTimeFluid;
        double tickFluid = EntityTimeFluid - tick;

        // While the character is inside a vehicle, its pose is not driven from this history.
        if (_character != null && _character.InsideVehicle != null) {
            return;
        }

        HistoryBufferTimeContainerNonSeq<NetMovementProxyState> lastSlice;

        HistoryBufferTimeContainerNonSeq<NetMovementProxyState> nextSlice;

        //Lerp between 2 current points
        bool dataAvailable = _history.FindTime(tick + tickFluid, out nextSlice, out lastSlice) ||
            (nextSlice != null && lastSlice != null);
        // Equal or nearly equal slice times would make the division below blow up, so the newer
        // slice is taken as it is.
        if (dataAvailable &&
        (nextSlice == lastSlice || System.Math.Abs(nextSlice.Time - lastSlice.Time) < 0.0001f)) {

            _transform.position = nextSlice.Data.Position;
            _direction = nextSlice.Data.Direction;
            _isCrouching = nextSlice.Data.IsCrouching;
            _isSighted = nextSlice.Data.IsSighted;
            UpdateAnimationInputs();

        } else if (dataAvailable) {
            double diff = nextSlice == lastSlice ? 1 : nextSlice.Time - lastSlice.Time;

            // Velocity in units per second; slices 2 ticks and 1 unit apart give 1 / (2 * 0.05) =
            // 10.
            _currentVelocity = (nextSlice.Data.Position - lastSlice.Data.Position) / (float)(diff * _tickSize);

            double offsetTick = diff;
            double realTick = tick - lastSlice.Time;
            double realTime = realTick + tickFluid;

            // Fraction of the way from lastSlice to nextSlice; with slices at 10 and 12 and time
            // 11.5 it is 1.5 / 2 = 0.75. Vector3.Lerp clamps the fraction to 0..1.
            float lerp = (float)(realTime / offsetTick);

            _transform.position = Vector3.Lerp(lastSlice.Data.Position, nextSlice.Data.Position, lerp);
            _direction = Vector3.Lerp(lastSlice.Data.Direction, nextSlice.Data.Direction, lerp);
            // Crouch and sight are flags, so they take the older slice's values instead of being
            // blended.
            _isCrouching = lastSlice.Data.IsCrouching;
            _isSighted = lastSlice.Data.IsSighted;

            UpdateAnimationInputs();
        }
    }

    private void UpdateAnimationInputs() {
        if (_character != null) {
            _character.State.IsCrouching = _isCrouching;
            _character.State.HasSightedWeapon = _isSighted;
            _character.InputControls.Secondary = _isSighted;
            _movementAnimationInputs.SetCrouchHeight(_character.State.CrouchHeight);
            _movementAnimationInputs.SetSightedAmount(_character.State.SightedAmount);
            _character.IntegrateSprings(Time.deltaTime);
        }
        if (UseVelocityForRotation) {
            // The facing eases 10% toward the movement direction on each call, which smooths out
            // jitter in the derived velocity.
            _lastDerivedDirection = Vector3.Lerp(_lastDerivedDirection, _currentVelocity.normalized, 0.1f);
        }

        Vector3 direction = UseVelocityForRotation ? _lastDerivedDirection : _direction;
        _movementAnimationInputs.SetVelocity(_currentVelocity);
        _movementAnimationInputs.SetTargetDirection(direction);

        UpdateCharacterDirection(direction);

    }

    public void UpdateCharacterDirection(Vector3 direction) {

        // A zero vector has no look rotation, so the current facing is kept.
        if (direction == Vector3.zero) {
            return;
        }

        Quaternion angle = Quaternion.LookRotation(direction);
        if (_character != null && _character.InsideVehicle != null && _character.InsideVehicle.LocksRotation()) {
            _transform.localRotation = Quaternion.identity;

        } else {
            // Only the yaw turns the body, which keeps it upright.
            Quaternion rotation = Quaternion.AngleAxis
               (angle.eulerAngles.y, Vector3.up);
            _transform.localRotation = rotation;
        }



        if (CamTransform != null) {
            // The pitch goes to the camera transform instead, negated about the left axis.
            Quaternion tilt = Quaternion.AngleAxis
                (-angle.eulerAngles.x, Vector3.left);
            CamTransform.localRotation = tilt;
        }

    }
}
