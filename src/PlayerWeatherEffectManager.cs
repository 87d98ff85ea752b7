/*
 * Awake zeroes the emission of all four particle systems, so none of them emits until something
 * else raises its rate. Start picks a random outdoor rain clip and plays it. Update then ties the
 * rain volume to the rain emission rate.
 */
using UnityEngine;

public class PlayerWeatherEffectManager : MonoBehaviour {
    public ParticleSystem MistParticleInstance;
    public AudioSource RainAudioSource;
    public ParticleSystem RainParticleInstance;
    public ParticleSystem SandstormParticleInstance;
    public ParticleSystem SnowParticleInstance;

    private void Awake() {
        MistParticleInstance.emissionRate = 0.0f;
        RainParticleInstance.emissionRate = 0.0f;
        SnowParticleInstance.emissionRate = 0.0f;
        SandstormParticleInstance.emissionRate = 0.0f;
    }

    public void Start() {
        RainAudioSource.clip = Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.RainOutdoors);
        RainAudioSource.Play();
    }

    public void Update() {
        // For example, an emission rate of 151 gives 150/500 = 0.3, which is the cap. A rate of 1
        // or less gives silence.
        RainAudioSource.volume = Mathf.Clamp((RainParticleInstance.emissionRate - 1f) / 500f, 0f, 0.3f);
    }
}
