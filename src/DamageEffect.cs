/*
 * Shows a damage overlay that fades out after a hit: a directional image when the hit has a
 * direction, otherwise a plain one. TakeDamage sets the fade state, and the base class's Update
 * drives the fade through OnUpdateLevelFade. Each faded frame also rotates the directional image
 * by the focused player's current yaw minus the stored hit yaw.
 */
using Rewired;
using UnityEngine;

public class DamageEffect : SmoothFadeAmbientEffect<DamageEffect>, IAmbientEffect
{
    public CanvasRenderer DirectionalDamage;
    public CanvasRenderer DirectionlessDamage;
    private RectTransform _overlayTransform;
    private CharacterMotorSimple _focusedPlayer;

    private float _directionalOffset;
    private bool _hasDirection;

    // Use this for initialization
    public void Start()
    {
        _overlayTransform = DirectionalDamage.GetComponent<RectTransform>();
    }

    protected override void OnUpdateLevelFade(float level)
    {
        if (_hasDirection)
        {
            DirectionalDamage.SetAlpha(level);
            DirectionlessDamage.SetAlpha(0);

            var playerRotation = _focusedPlayer.LookRotationEulerCache.y;
            _overlayTransform.rotation = Quaternion.Euler(0, 0, playerRotation - _directionalOffset);
        }
        else
        {
            DirectionalDamage.SetAlpha(0);
            DirectionlessDamage.SetAlpha(level);
        }
    }

    protected override void OnLevelDisable()
    {
        _overlayTransform.gameObject.SetActive(false);
        DirectionlessDamage.gameObject.SetActive(false);
    }

    protected override void OnLevelEnable()
    {
        _overlayTransform.gameObject.SetActive(true);
        DirectionlessDamage.gameObject.SetActive(true);

    }

    public void TakeDamage(Vector3 direction, float amount)
    {
        // Directions whose squared length is 0.1 or less count as directionless.
        _hasDirection = direction.sqrMagnitude > 0.1f;
        direction = direction.normalized;
        _focusedPlayer = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<CharacterMotorSimple>();
        if (_hasDirection)
        {

            // Stores the yaw of the reversed hit direction; OnUpdateLevelFade subtracts it from
            // the player's yaw to turn the overlay.
            _directionalOffset = Quaternion.LookRotation(-direction).eulerAngles.y;
        }

        // SetLevel(1) enables the effect, because the target is 0 after any earlier hit; the level
        // is then forced to 2 with a target of 0, so the fade starts above full alpha and lerps
        // down.
        SetLevel(1);
        _level = 2;
        _targetLevel = 0;
    }
}
