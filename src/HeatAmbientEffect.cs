/*
 * Tints the weapon camera with a VintageFast filter as heat rises. Start registers the handler and
 * adds the filter at amount 0, and the base fade switches it on and off.
 */
using Colorful;
using UnityEngine;

public class HeatAmbientEffect : SmoothFadeAmbientEffect<HeatAmbientEffect>
{
    private VintageFast _vintageFast;
    private Camera _camera;

    public void Start()
    {
        Singleton<AmbientEffectManager>.Instance.RegisterEffectHandler(EAmbientEffect.Heat, this);
        _camera = Singleton<CameraManager>.Instance.WeaponCamera;
        _vintageFast = _camera.gameObject.AddComponent<VintageFast>();
        _vintageFast.Filter = Vintage.InstragramFilter.Toaster;
        _vintageFast.Amount = 0f;
    }

    protected override void OnLevelDisable()
    {
        _vintageFast.enabled = false;
    }

    protected override void OnLevelEnable()
    {
        _vintageFast.enabled = true;
    }

    protected override void OnUpdateLevelFade(float level)
    {
        // Full level 1 gives amount 0.75.
        _vintageFast.Amount = level * 0.75f;
    }
}
