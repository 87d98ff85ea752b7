/*
 * Turns SSAO, motion blur, bloom and god rays on this object, plus antialiasing on WeaponCamera,
 * on or off from the graphics options each time OptionsManager raises OnInvalidated. A static
 * instance is found lazily in the scene for other code to reach.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class PostEffectManager : HurtMonoBehavior
{
    private static bool _destroyFlag;

    private static PostEffectManager _instance = null;
    public static PostEffectManager instance
    {
        get
        {
            // Searches the scene on first access and caches the result; if nothing is found it
            // warns, returns null and searches again on the next access.
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(PostEffectManager)) as PostEffectManager;

                if (_instance == null)
                {
                    Debug.LogWarning("No PostEffectManager found in scene!");
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Never searches the scene: true only after the instance getter has cached an object and while
    /// _destroyFlag is false.
    /// </summary>
    public static bool HasInstance()
    {
        if (_destroyFlag)
        {
            return false;
        }

        return _instance != null;
    }

    public Camera WeaponCamera;
    public Camera WorldCamera;

    Antialiasing _antialiasingWeapon;
    SENaturalBloomAndDirtyLens _bloom;
    TOD_Rays _godRays;
    AmplifyMotionEffect _motionBlur;
    SSAOPro _ssao;

    public void Start()
    {
        _ssao = GetComponent<SSAOPro>();
        _motionBlur = GetComponent<AmplifyMotionEffect>();
        _bloom = GetComponent<SENaturalBloomAndDirtyLens>();
        _godRays = GetComponent<TOD_Rays>();
        // Motion blur is forced on at start; every effect keeps its scene setting until the first
        // options invalidation.
        _motionBlur.enabled = true;
        _antialiasingWeapon = WeaponCamera.GetComponent<Antialiasing>();

        Singleton<OptionsManager>.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);
    }

    private void OnOptionsInvalidated(OptionsConfiguration config)
    {
        _ssao.enabled = config.Graphics.SSAOOn;
        _motionBlur.enabled = config.Graphics.MotionBlurOn;
        _bloom.enabled = config.Graphics.BloomOn;
        _godRays.enabled = config.Graphics.GodRaysOn;
        _antialiasingWeapon.enabled = config.Graphics.AntiAliasingOn;
    }

    private void OnDestroy()
    {
        // Checks HasInstance first so teardown does not reach for an OptionsManager that is
        // already gone.
        if (Singleton<OptionsManager>.HasInstance())
        {
            Singleton<OptionsManager>.Instance.OnInvalidated.RemoveListener(OnOptionsInvalidated);
        }
    }
}
