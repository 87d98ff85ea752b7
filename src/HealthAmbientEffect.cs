/*
 * Drives a colour LUT effect from the faded health level; Start registers it with
 * AmbientEffectManager, and full level gives a blend amount of 0.
 */
using UnityEngine;

public class HealthAmbientEffect : SmoothFadeAmbientEffect<HealthAmbientEffect>, IAmbientEffect
{
    public AmplifyColorEffect _lutEffect;

    public void Start()
    {
        Singleton<AmbientEffectManager>.Instance.RegisterEffectHandler(EAmbientEffect.Health, this);
    }
    protected override void OnUpdateLevelFade(float level)
    {
        _lutEffect.BlendAmount = 1 - level;
    }

    protected override void OnLevelDisable()
    {
        _lutEffect.enabled = false;
    }

    protected override void OnLevelEnable()
    {
        _lutEffect.enabled = true;
    }
}
