/*
 * Shows poison as a green Technicolor tint on the weapon camera plus a looping hiss mixed by
 * Non3DSoundManager. Start registers the handler and creates both, disabled or silent; SetLevel
 * sets them directly with no fade.
 */
using Colorful;
using UnityEngine;

public class PoisonAmbientEffect : Singleton<PoisonAmbientEffect>, IAmbientEffect
{
    private Technicolor _technicolor;
    private WeightedAudioSource _ambientConfig;

    public float Strength = 1;

    public void Start()
    {
        Singleton<AmbientEffectManager>.Instance.RegisterEffectHandler(EAmbientEffect.Poison, this);
        _technicolor = Singleton<CameraManager>.Instance.WeaponCamera.gameObject.AddComponent<Technicolor>();
        _technicolor.enabled = false;
        _technicolor.Exposure = 1f;
        _technicolor.Balance = new Vector3(0.35f, 0.62f, 0.35f);

        _ambientConfig = Singleton<Non3DSoundManager>.Instance.CreateAmbientSource(
            Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.PoisonHiss));
        _ambientConfig.Type = WeightedAudioSource.AmbientBlendType.Overlay;
    }

    public void SetLevel(float level)
    {
        _technicolor.Amount = level * Strength;
        // As an Overlay source, the weight maps straight to volume, so level 0.5 plays the hiss at
        // half the ambient volume; a level near 0 disables both.
        _ambientConfig.Weight = level;


        if (Mathf.Approximately(level, 0))
        {
            _ambientConfig.Enabled = false;

            _technicolor.enabled = false;
        }
        else
        {
            _ambientConfig.Enabled = true;

            _technicolor.enabled = true;
        }
    }
}
