/*
 * Drives a temperature gauge. Each frame it colors the inner bar from body temperature and the
 * outer bar from external temperature, picks an animation frame for the outer bar, and shows or
 * fades the numeric readouts. Player stats are fetched only when the game reaches the ClientReady
 * state; until then both temperatures read 0. The readouts are fully visible while IsInFocus is
 * set or during a timed Pop; otherwise the text fades to clear and the master color drops to half
 * alpha.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TemperatureBar : MonoBehaviour
{
    /// <summary>
    /// x is the coldest and y the hottest temperature the gauge maps; CalcColor and GetFrame both
    /// scale against these limits.
    /// </summary>
    public Vector2 TemperatureLimits = new Vector2(-60, 100);
    public Vector2 SafeInternalLimits = new Vector2(15, 25);
    public Image InnerBar;
    public Image OuterBar;

    public Color[] InnerColors;
    public Color[] OuterColors;

    public float MiddlePoint = 20;

    private SimpleSpriteAnimation _outsideBarAnimation;
    private EntityStats _playerStats;

    #region Temperature
    private float _outsideTemp
    {
        get
        {
            if (!_playerStats)
                return 0;

            // External temperature comes from the fluid effect's velocity, while body temperature
            // below uses the effect's value.
            return _playerStats.GetFluidEffect(EEntityFluidEffectType.ExternalTemperature).GetVelocity();
        }
    }

    private float _insideTemp
    {
        get
        {
            if (!_playerStats)
                return 0;

            return _playerStats.GetFluidEffect(EEntityFluidEffectType.BodyTemperature).GetValue();
        }
    }
    #endregion

    #region Text Display
    public Text OuterTextDisplay;
    private ColorLerp _outerTextColorLerp;
    public Text InnerTextDisplay;
    private ColorLerp _innerTextColorLerp;
    #endregion

    void Start()
    {
        _outsideBarAnimation = GetComponentInChildren<SimpleSpriteAnimation>();

        GameManager.Instance.OnGameStateChange += OnStateChange;

        _innerTextColorLerp = InnerTextDisplay.GetComponent<ColorLerp>();
        _outerTextColorLerp = OuterTextDisplay.GetComponent<ColorLerp>();
        _masterColor = GetComponent<Assets.Scripts.UI.MasterColor>();
    }

    private void OnStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientReady)
        {
            _playerStats = GameManager.Instance.FocusedPlayer.GetComponent<EntityStats>();
        }
    }

    public bool IsInFocus;
    private bool _isPopping;

    private Assets.Scripts.UI.MasterColor _masterColor;
    void Update()
    {
        InnerBar.color = CalcColor(_insideTemp, TemperatureLimits.x, TemperatureLimits.y, InnerColors);
        OuterBar.color = CalcColor(_outsideTemp, TemperatureLimits.x, TemperatureLimits.y, OuterColors);

        _outsideBarAnimation.Value = GetFrame();

        if (IsInFocus || _isPopping)
        {
            _innerTextColorLerp.TargetColor = Color.white;
            _outerTextColorLerp.TargetColor = Color.white;
            _masterColor.SetColor(Color.white);

            OuterTextDisplay.text = _outsideTemp.ToString("0");
            InnerTextDisplay.text = _insideTemp.ToString("0");
        }
        else if (!_isPopping)
        {
            _innerTextColorLerp.TargetColor = Color.clear;
            _outerTextColorLerp.TargetColor = Color.clear;
            _masterColor.SetColor(new Color(1, 1, 1, .5f));
        }
    }

    private Color CalcColor(float value, float min, float max, Color[] colors)
    {
        // Example: a value of 0 in -60..100 gives 60/160 = .375, and with three colors that
        // becomes .75, so first is 0, second is 1, and the result lies 75% of the way from
        // colors[0] to colors[1]. The value must lie within min..max to keep both indices inside
        // the array.
        var result = (value - min) / (max - min);
        result *= colors.Length - 1;

        int first = Mathf.FloorToInt(result);
        int second = Mathf.CeilToInt(result);
        float lerp = result - first;

        return Color.Lerp(colors[first], colors[second], lerp);
    }

    private int GetFrame()
    {
        var framesLength = _outsideBarAnimation.Frames.Length;
        var result = 0;
        // The frame index peaks at MiddlePoint and falls toward both limits. With 10 frames,
        // MiddlePoint 20 and limits -60..100: 60 degrees gives 40/80 = .5, so 5 and index 10-1-5 =
        // 4; -20 gives 1 - 40/80 = .5, so index 5.
        if (_outsideTemp >= MiddlePoint)
        {
            var subResult = (_outsideTemp - MiddlePoint) / (TemperatureLimits.y - MiddlePoint);
            result = (int)(framesLength * subResult);
            result = framesLength - 1 - result;
        }
        else
        {
            var subResult = 1 - Math.Abs((_outsideTemp - MiddlePoint) / (TemperatureLimits.x - MiddlePoint));
            result = (int)(framesLength * subResult);
        }
        return result;
    }

    public void Pop(float seconds)
    {
        // Each call schedules its own StopPop, so when pops overlap, the earliest scheduled
        // StopPop ends the pop.
        _isPopping = true;
        Invoke("StopPop", seconds);
    }

    private void StopPop()
    {
        _isPopping = false;
    }
}
