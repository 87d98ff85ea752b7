/*
 * Shows radiation with two Geiger loops and AnalogTV noise on the weapon camera. Start registers
 * the handler and creates both loops as silent Overlay sources in Non3DSoundManager. SetLevel
 * chooses which loop is audible and sets the noise, and OnDestroy removes the camera component.
 */
using Colorful;
using UnityEngine;

public class RadiationAmbientEffect : HurtMonoBehavior, IAmbientEffect
{
    private float _level;
    private CCLevelsConfig _levelsConfig;
    private WeightedAudioSource _ambientConfig;
    public float Strength = 0.4f;
    public WeightedAudioSource AmbientConfigFull;
    private AnalogTV _analogTv;
    private Camera _camera;

    public void Start()
    {
        _camera = Singleton<CameraManager>.Instance.WeaponCamera;
        Singleton<AmbientEffectManager>.Instance.RegisterEffectHandler(EAmbientEffect.Radiation, this);
        _ambientConfig = Singleton<Non3DSoundManager>.Instance.CreateAmbientSource(
            Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GeigerLoopHalf));

        AmbientConfigFull = Singleton<Non3DSoundManager>.Instance.CreateAmbientSource(
            Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GeigerLoop));

        _analogTv = _camera.gameObject.AddComponent<AnalogTV>();
        _analogTv.NoiseIntensity = 0;
        _analogTv.enabled = false;
        _analogTv.ScanlinesIntensity = 4f;
        _analogTv.Distortion = 0;
        _analogTv.CubicDistortion = 0;
        _analogTv.Scale = 1;
        _analogTv.ScanlinesCount = 350;
        _analogTv.ScanlinesIntensity = 10f;
    }

    public void SetLevel(float level)
    {
        DebugHelper.Dump(level.ToString(), 111, DebugLoggingLevel.High);
        // A level about equal to the last applied one does nothing; _level starts at 0, so a first
        // call of 0 changes nothing.
        if (!Mathf.Approximately(level, _level))
        {
            // The level picks a band: above 0.5 only the full loop plays, above 0.1 up to 0.5 only
            // the half loop plays, and 0.1 or less is silent. For example, 0.3 plays the half loop
            // at weight 1.
            if (level > 0.5f)
            {
                AmbientConfigFull.Weight = 1;
                _ambientConfig.Weight = 0;
            }
            else if (level > 0.1f)
            {
                AmbientConfigFull.Weight = 0;
                _ambientConfig.Weight = 1;
            }
            else
            {
                _ambientConfig.Weight = 0;
                AmbientConfigFull.Weight = 0;
            }

            _level = level;

            if (Mathf.Approximately(level, 0))
            {
                _analogTv.enabled = false;
            }
            else
            {
                _analogTv.enabled = true;
            }

            // With Strength 0.4, level 1 gives noise 0.4 and level 0.25 gives 0.1.
            _analogTv.NoiseIntensity = level * Strength;
        }
    }

    void OnDestroy()
    {
         Destroy(_analogTv);
    }
}
