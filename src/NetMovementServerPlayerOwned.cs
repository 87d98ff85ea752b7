/*
 * Runs the server side of a player-controlled character. ReadClientUpdate advances the shared
 * entity clock up to the client's message time, applies the client's input to the motor and flags
 * which updates are due. Tick simulates the motor and mirrors its state into the animation inputs
 * and the camera pivot. WriteProxyUpdate and WriteOwnerUpdate serialise the results for other
 * peers and for the owner, and each clears its own flag.
 */
using UnityEngine;
using uLink;
using Assets.Scripts.Core;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

public class NetMovementServerPlayerOwned : NetworkEntityComponentBase {


    public class ClientOwnedState {

        public InputControls InputControls;
    }

    public class ServerOwnedState {
        public Vector3 Position;
        public Vector3 Velocity;
    }

    private Transform _transform;

    private CharacterMotorSimple _character;
    private IMovementResultHandler _animInputs;


    public bool NeedsOwnerUpdate;
    public bool NeedsProxyUpdate;

    private CamPivot _camPivot;

    private BitPacker _bitPacker;

    public NetMovementServerPlayerOwned() {
        NeedsOwnerUpdate = true;
    }

    private void Awake() {
        _bitPacker = new BitPacker();
        _camPivot = GetComponentInChildren<CamPivot>();
        _character = gameObject.GetComponentByInterface<CharacterMotorSimple>();
        _animInputs = gameObject.GetComponentByInterface<IMovementResultHandler>();
        _transform = transform;
        NeedsOwnerUpdate = false;
        NeedsProxyUpdate = false;
    }

    private void Update() {
    }

    /// <summary>
    /// Field order is direction, position, then five packed bits (sprinting, jump, grounded,
    /// crouching, sighted), and readers must decode them in exactly this order.
    /// </summary>
    public void WriteProxyUpdate(BitStream stream) {
        stream.WriteVector3(_character.InputControls.DirectionVector);
        stream.WriteVector3(_transform.position);

        _bitPacker.Reset();
        _bitPacker.WriteBit(_character.State.IsSprinting);
        _bitPacker.WriteBit(_character.InputControls.Jump);
        _bitPacker.WriteBit(_character.IsGrounded);
        _bitPacker.WriteBit(_character.State.IsCrouching);
        // Sighted is sent only while a weapon is sighted and the secondary input is held.
        _bitPacker.WriteBit(_character.State.HasSightedWeapon && _character.InputControls.Secondary);

        _bitPacker.WriteToStream(stream);

        NeedsProxyUpdate = false;
    }

    public void WriteOwnerUpdate(BitStream stream) {
        stream.WriteVector3(_transform.position);
        stream.WriteVector3(_character.CurrentVelocity);

        NeedsOwnerUpdate = false;
    }

    public void ReadClientUpdate(int messageTime, ref InputControls input, NetworkMessageInfo info) {

        bool altered = false;

        //can only keep this loop very short before performance penalties
        while (networkManager.EntityTime < messageTime) {
            // The loop ends only because networkManager.Tick advances EntityTime, so a message far
            // ahead of the server runs many ticks in this one call.
            networkManager.Tick();
            altered = true;
        }

        // The lookup in Awake goes by interface; if it found nothing, the component is fetched
        // again by its concrete type.
        if (_character == null) {
            _character = GetComponent<CharacterMotorSimple>();
        }

        _character.InputControls = input;

        if (_character.MotorActive()) {
            // Updates are flagged only when ticks actually ran; when the motor is inactive, only a
            // time update is flagged.
            NeedsOwnerUpdate = altered;
            NeedsProxyUpdate = altered;
        } else {
            NeedsTimeUpdate = altered;
        }
    }

    public void BeginRest() {
        if (_animInputs != null) {
            _animInputs.SetVelocity(Vector3.zero);
            // The second argument is true within three ticks of a jump.
            _animInputs.SetIsGrounded(true, _character.State.TicksSinceJump < 3);
            _animInputs.SetResting(true);
        }
    }

    public void EndRest() {
        if (_animInputs != null) {
            _animInputs.SetResting(false);
        }
    }

    public void Tick(float tickSize) {

        if (_character == null) {
            _character = GetComponent<CharacterMotorSimple>();
        }

        // Simulate runs first, so the animation and camera values below reflect this tick.
        _character.Simulate(tickSize);

        if (_animInputs != null) {
            _animInputs.SetTargetDirection(_character.InputControls.DirectionVector);
            _animInputs.SetVelocity(_character.CurrentVelocity);
            _animInputs.SetIsGrounded(_character.State.IsGrounded, _character.State.TicksSinceJump < 3);
            _animInputs.SetCrouchHeight(_character.State.CrouchHeight);
            _animInputs.SetSightedAmount(_character.State.SightedAmount);
        }
        if (_camPivot != null) {
            _camPivot.SetCrouchHeight(_character.State.CrouchHeight);
            _camPivot.SetSightedAmount(_character.State.SightedAmount);
        }

    }

    public bool NeedsTimeUpdate { get; set; }
}
