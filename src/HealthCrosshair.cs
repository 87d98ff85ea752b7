/*
 * Shows the player's health as a radial fill. Once the game reaches ClientReady it caches the
 * focused player's stats. Each frame it eases the fill toward health/100, and a jump larger than
 * ShowHealthDelta starts a one-second colour flash. The flash uses AlertColor below DangerZone and
 * ChangingColor otherwise, and PassiveColor is used at all other times.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthCrosshair : MonoBehaviour
{
    private ColorLerp _healthColorLerp;
    private Image _healthImage;
    private EntityStats _playerStats;

    public float ShowHealthDelta = 5;

    public float DangerZone = 25;


    public Color PassiveColor;
    public Color ChangingColor;
    public Color AlertColor;


    private float lastHealth;
    private float _timeToPop;

    /// <summary>
    /// Returns 1 until stats are cached, so the fill settles near 0.01 rather than reading stats
    /// that do not exist.
    /// </summary>
    private float _health
    {
        get
        {
            if (!_playerStats)
            {
                return 1;
            }

            var health = _playerStats.GetFluidEffect(EEntityFluidEffectType.Health);
            return health.GetValue();
        }
    }

    void OnStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientReady)
        {
            _playerStats = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<EntityStats>();

        }
    }
    void OnEnable()
    {
        // Stats are assigned only on a later change to ClientReady, so enabling this after that
        // state was reached leaves _health at 1.
        Singleton<GameManager>.Instance.OnGameStateChange += OnStateChange;
    }
    void OnDisable()
    {
    }



    void Start()
    {
        _healthImage = GetComponent<Image>();
        _healthColorLerp = GetComponent<ColorLerp>();
        _healthColorLerp.TargetColor = new Color(1, 1, 1, 0.2f);
    }
    void Update()
    {

        var health = _health;
        // Each frame closes 10% of the gap; a fill of 1 with health at 50 becomes 0.95 after one
        // frame.
        _healthImage.fillAmount = Mathf.Lerp(_healthImage.fillAmount, health / 100f, 0.1f);
        // A change from 80 to 70 differs by 10, which exceeds the default 5 and triggers Pop.
        if (Mathf.Abs(lastHealth - health) > ShowHealthDelta)
            Pop();
        lastHealth = health;

        var newColor = _healthColorLerp.TargetColor;
        if (_timeToPop > 0)
        {
            if (health < DangerZone)
                newColor = AlertColor;
            else
                newColor = ChangingColor;
            // Counts down the one second set by Pop, measured in frame time.
            _timeToPop -= Time.deltaTime;
        }
        else
        {
            newColor = PassiveColor;
        }
        _healthColorLerp.TargetColor = newColor;
    }

    public void Pop()
    {
        _timeToPop = 1;
    }
}
