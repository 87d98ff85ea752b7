/*
 * Sways a transform, set to this one in Awake, according to how far its rotation turned since the
 * last frame. Per-frame pitch and yaw changes are summed, clamped, turned into a local offset and
 * roll, then eased back toward zero with SmoothDampAngle, so the sway fades once turning stops.
 * The Animator's SightedAmount float reduces sideways sway while aiming.
 */
using UnityEngine;

public class ProdeduralFPSAnimation : HurtMonoBehavior
{
    public float DampSpeed = 0.001f;
    public float PositionSway = 1f;
    public float PositionSwayMax = 1f;
    public float RollSway = 1f;
    public float SightedMultiplier = 0.5f;

    private float _currentSwayMax;
    private float _currentSwaySpeed;
    private float _currentRollSpeed;

    public Transform TargetTransform;
    private Vector3 _lastRotation;

    private float xDeltaAccum;
    private float yDeltaAccum;

    private float DampVelocityX = 0.0f;
    private float DampVelocityY = 0.0f;
    private float DampVelocityZ = 0.0f;
    private Animator _animator;
    private int _sightedHash;

    public void Awake()
    {
        TargetTransform = transform;
        _animator = GetComponentInChildren<Animator>();
        _sightedHash = Animator.StringToHash("SightedAmount");
    }

    public void Update()
    {
        if (!_animator.isActiveAndEnabled)
        {
            return;
        }

        Vector3 controlRotation = TargetTransform.rotation.eulerAngles;

        var currentSightAmount = _animator.GetFloat(_sightedHash);

        // The public tuning fields scale fixed base values: with PositionSwayMax 1 the offset
        // stays within ±0.035 units.
        _currentSwayMax = 0.035f * PositionSwayMax;
        _currentSwaySpeed = 0.00015f * PositionSway;
        _currentRollSpeed = 0.025f * RollSway;

        // DeltaAngle gives the shortest signed difference, so turning from 359° to 1° adds -2°
        // times the sway speed, i.e. -0.0003 with PositionSway 1, not 358°.
        xDeltaAccum += Mathf.DeltaAngle(controlRotation.x, _lastRotation.x) * _currentSwaySpeed;
        yDeltaAccum += Mathf.DeltaAngle(controlRotation.y, _lastRotation.y) * _currentSwaySpeed;

        xDeltaAccum = Mathf.Clamp(xDeltaAccum, -_currentSwayMax, _currentSwayMax);
        yDeltaAccum = Mathf.Clamp(yDeltaAccum, -_currentSwayMax, _currentSwayMax);

        // Yaw sway moves sideways and pitch sway moves vertically with its sign flipped; at
        // SightedAmount 1 with SightedMultiplier 0.5 the sideways offset is halved.
        TargetTransform.localPosition = new Vector3(
            yDeltaAccum * Mathf.Lerp(1, SightedMultiplier, currentSightAmount),
            -xDeltaAccum,
            0.0f);

        TargetTransform.localEulerAngles = new Vector3(0f, 0f, yDeltaAccum * _currentRollSpeed);

        // Damping runs after the offset is applied, so this frame shows the undamped sum;
        // DampSpeed is the smoothing time, and the default 0.001 s returns almost at once.
        xDeltaAccum = Mathf.SmoothDampAngle(xDeltaAccum, 0f, ref DampVelocityX, DampSpeed, float.PositiveInfinity, Time.deltaTime);
        yDeltaAccum = Mathf.SmoothDampAngle(yDeltaAccum, 0f, ref DampVelocityY, DampSpeed, float.PositiveInfinity, Time.deltaTime);

        // On the first frame the stored rotation is zero, so the initial delta is large and gets
        // clamped to the sway limit.
        _lastRotation = controlRotation;
    }
}
