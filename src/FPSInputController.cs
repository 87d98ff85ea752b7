/*
 * Each frame Update reads the motor's InputControls, refreshes it from the local player's Rewired
 * buttons and the mouse, and stores it back on the motor. One-shot presses are cleared only when
 * the entity manager's EntityTime moves on. Yaw and pitch build up from mouse motion, and Awake
 * seeds them from the object's rotation.
 */
using UnityEngine;

/// <summary>
/// The local player's controls. Each frame it turns the Rewired buttons and the mouse into the
/// motor's InputControls and keeps the view angle. Presses that must act once (perspective, crouch
/// in toggle mode, mouse wheel, drop) stay set until a tick has used them.
/// </summary>
public class FPSInputController : HurtMonoBehavior
{
    public float Sensitivity = 3f;
    public float MaxPitch = 89f;

    private CharacterMotorSimple _motor;
    private NetworkEntityManagerBase _entityManager;
    private float _yaw;
    private float _pitch;
    private int _lastTick;
    private bool _crouchHeld;
    private bool _perspectiveHeld;
    private bool _dropHeld;

    private void Awake()
    {
        _motor = GetComponent<CharacterMotorSimple>();
        _entityManager = GetComponent<NetworkEntityManagerBase>();
        ResetViewAngle(transform.rotation);
    }

    private void Update()
    {
        Rewired.Player player = Singleton<GameManager>.HasInstance() ? Singleton<GameManager>.Instance.CurrentPlayerInput : null;
        // Only the copy whose network view is local, with a GameManager input player, drives the
        // motor; other copies leave its input untouched.
        if (player == null || !networkView.isMine) return;

        InputControls input = _motor.InputControls;
        if (_entityManager != null && _entityManager.EntityTime != _lastTick)
        {
            // A tick has sent the one-shot presses since they were set.
            _lastTick = _entityManager.EntityTime;
            input.ChangePerspective = input.MouseWheelUp = input.MouseWheelDown = input.DropItem = false;
            // In hold mode Crouch is overwritten below every frame, so only toggle mode needs this
            // reset.
            if (_motor.CrouchToggle) input.Crouch = false;
        }

        input.Forward = player.GetButton("Forward");
        input.Backward = player.GetButton("Backward");
        input.StrafeLeft = player.GetButton("StrafeLeft");
        input.StrafeRight = player.GetButton("StrafeRight");
        input.Jump = player.GetButton("Jump");
        input.Sprint = player.GetButton("Sprint");
        input.Primary = player.GetButton("PrimaryFire");
        input.Secondary = player.GetButton("SecondaryFire");
        input.Use = player.GetButton("Use");
        input.Reload = player.GetButton("Reload");
        if (_motor.CrouchToggle)
        {
            // The |= keeps an unsent press set over later frames until the next tick clears it.
            input.Crouch |= Pressed(player, "Crouch", ref _crouchHeld);
        }
        else
        {
            input.Crouch = player.GetButton("Crouch");
        }
        input.ChangePerspective |= Pressed(player, "ChangePerspective", ref _perspectiveHeld);
        input.DropItem |= Pressed(player, "DropItem", ref _dropHeld);
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        input.MouseWheelUp |= wheel > 0;
        input.MouseWheelDown |= wheel < 0;
        // Hotbar1 to Hotbar8 map to bits 0 to 7, rebuilt from zero each frame; holding Hotbar3
        // alone gives 4.
        input.HotbarButtons = 0;
        for (int i = 1; i <= 8; i++)
        {
            if (player.GetButton("Hotbar" + i)) input.HotbarButtons |= 1 << (i - 1);
        }

        _yaw += Input.GetAxis("Mouse X") * Sensitivity;
        // Moving the mouse up lowers pitch, which looks up, and the clamp at ±MaxPitch stops the
        // view short of straight up or down.
        _pitch = Mathf.Clamp(_pitch - Input.GetAxis("Mouse Y") * Sensitivity, -MaxPitch, MaxPitch);
        input.DirectionVector = GetDirectionVector();
        _motor.InputControls = input;
    }

    /// <summary>
    /// Rising edge: true only on the frame the button goes from up to down, and held keeps the
    /// state seen last.
    /// </summary>
    private static bool Pressed(Rewired.Player player, string action, ref bool held)
    {
        bool down = player.GetButton(action);
        bool pressed = down && !held;
        held = down;
        return pressed;
    }

    public Vector3 GetDirectionVector()
    {
        // With pitch 0 and yaw 90 this gives (1, 0, 0).
        return Quaternion.Euler(_pitch, _yaw, 0) * Vector3.forward;
    }

    /// <summary>
    /// Looks along the given rotation; roll is dropped.
    /// </summary>
    public void ResetViewAngle(Quaternion rotation)
    {
        Vector3 euler = rotation.eulerAngles;
        _yaw = euler.y;
        // DeltaAngle turns 0..360 into -180..180, so an x of 350 becomes -10 (looking up) before
        // the clamp.
        _pitch = Mathf.Clamp(Mathf.DeltaAngle(0, euler.x), -MaxPitch, MaxPitch);
    }
}
