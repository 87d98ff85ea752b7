using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The countdown shown on a client after its player dies: the whole seconds left of the player's
/// RespawnTime; it hides itself at 0.
/// </summary>
public class RespawnTimer : Singleton<RespawnTimer>
{
    public GameObject Panel;
    public Text TimeText;

    private float _timeLeft;

    public void SetData(EntityStats stats)
    {
        _timeLeft = stats.GetFluidEffect(EEntityFluidEffectType.RespawnTime).GetValue();
    }

    public void Show()
    {
        Panel.SetActive(true);
        TimeText.text = Mathf.CeilToInt(_timeLeft).ToString();
    }

    private void Update()
    {
        if (!Panel.activeSelf)
        {
            return;
        }
        _timeLeft -= Time.deltaTime;
        TimeText.text = Mathf.CeilToInt(Mathf.Max(_timeLeft, 0f)).ToString();
        if (_timeLeft <= 0f)
        {
            Panel.SetActive(false);
        }
    }
}
