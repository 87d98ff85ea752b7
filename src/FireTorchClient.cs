/*
 * Client visuals for a torch. The RPCSync RPC carries the lit state, sets the prompt verb and the
 * flame emission, and resets light and audio. Update flickers the light with Perlin noise only
 * while lit and at night, and silences it at other times.
 */
using UnityEngine;

public class FireTorchClient : HurtMonoBehavior
{
    private Light _light;
    public bool IsLit;
    public float LightIntensity = 1.3f;
    public ParticleSystem Flames;
    public float FlameEmissionRate = 30;
    public ParticleSystem Sparks;

    private AudioSource _audioSource;
    private BaseUsableDeviceClient _usable;
    private TimeManager _timeManager;

    void Awake()
    {
        _light = GetComponentInChildren<Light>();
        _audioSource = GetComponent<AudioSource>();
        _usable = GetComponent<BaseUsableDeviceClient>();
        _timeManager = TimeManager.Instance;
    }

    public override void OnNetInstantiate()
    {
        // Called locally so every spawned torch starts unlit.
        RPCSync(false);
    }

    void Update()
    {
        if (!IsLit || _timeManager.GetIsDay())
        {
            _audioSource.Stop();
            _light.intensity = 0;
            return;
        }
        float t = Time.time;
        // The intensity is half of LightIntensity plus half times the noise. For example, 1.3 with
        // v = 0.6 gives 0.65 + 0.39 = 1.04. A spark burst plays when the noise falls within 0.001
        // of 0.825.
        float v = Mathf.PerlinNoise(t, t / 2f);
        if (Mathf.Abs(v - 0.825f) < 0.001f)
        {
            Sparks.Emit(50);
        }
        if (!_audioSource.isPlaying)
        {
            _audioSource.Play();
        }
        _light.intensity = LightIntensity/2 + (v*LightIntensity/2);
    }

    [uLink.RPC]
    void RPCSync(bool sync)
    {
        IsLit = sync;
        if (IsLit)
        {
            Sparks.Emit(50);
        }
        // The verb names the action a press would perform, so a lit torch offers Off.
        _usable.DisplayData.InteractionVerb = IsLit ? EInteractionVerb.Off : EInteractionVerb.On;
        _light.intensity = 0;
        Flames.emissionRate = IsLit ? FlameEmissionRate : 0; 
        _audioSource.Stop();
    }
}
