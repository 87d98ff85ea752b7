/*
 * The client-side weather effector. It collects the skybox effects beneath it and the
 * configuration for its WeatherType, registers itself with SkyboxManager in Init, and on each slow
 * update pushes its lifetime weight into each effect and ticks them. SkyboxManager pulls the
 * override, additive and multiplicative looks from it, each sampled at the current lifetime
 * weight. OnDisable deregisters it and tears down its effects.
 */
using uLink;

using UnityEngine;

public class WeatherEffectorClient : WeatherEffector {
    private void Awake() {
        // The configuration is looked up here, so a WeatherType without a configuration throws on
        // Awake.
        _effects = gameObject.GetComponentsByInterfaceInChildren<ISkyboxClientEffect>();

        _config = WeatherConfigurationBuilder.GetConfiguration(WeatherType);
    }

    protected override void Init() {
        Singleton<SkyboxManager>.Instance.RegisterClientWeatherEffector(this);
    }

    /// <summary>
    /// The return value grows with the number of effects. For example, 12 effects give ceil(12 / 5)
    /// = 3.
    /// </summary>
    public override float SlowUpdate(float tickSizes) {
        var weight = CurrentLifetimeWeight;

        for (var i = 0; i < _effects.Length; i++) {
            _effects[i].SetWeight(weight);
            _effects[i].Tick(tickSizes);
        }

        return Mathf.CeilToInt(_effects.Length / 5f);
    }

    /// <summary>
    /// Each effect's weight is zeroed before it is torn down.
    /// </summary>
    private void OnDisable() {
        if (Singleton<SkyboxManager>.HasInstance()) Singleton<SkyboxManager>.Instance.DeregisterClientSkyboxEffector(this);

        for (var i = 0; i < _effects.Length; i++) {
            _effects[i].SetWeight(0f);
            _effects[i].Teardown();
        }
    }

    /// <summary>
    /// The elapsed time is the server time now minus the spawn time. The client then reseeds with
    /// the server's seed and draws the duration before the wind, in the same order as the server,
    /// so both sides get the same lifetime and wind. The object is turned to face against the wind.
    /// </summary>
    [uLink.RPC]
    public void RPCServerSyncClient(int seed, float spawnTime, uLink.NetworkMessageInfo info) {
        if (uLink.Network.isServer) return;

        IsInitialised = true;

        TimeAlive = (float) uLink.NetworkTime.serverTime - spawnTime;

        Seed = seed;

        Random.seed = Seed;

        TotalDuration = Random.Range(LifeTimeRange.x, LifeTimeRange.y);

        LocalWind = GetNormalizedFlatDir();

        transform.rotation = Quaternion.LookRotation(-LocalWind);
    }

    public ClimateAestheticEffector GetAdditiveAestheticEffector(ref ClimateAestheticEffector effector) {
        return BiomeUtility.GetSkyboxSettingsFromBuffer(_config.EnvironmentEffectorsAdditive, CurrentLifetimeWeight, ref effector);
    }

    public ClimateAestheticEffector GetMultiplicativeAestheticEffector(ref ClimateAestheticEffector effector) {
        return BiomeUtility.GetSkyboxSettingsFromBuffer(_config.EnvironmentEffectorsMultiplicative, CurrentLifetimeWeight, ref effector);
    }

    /// <summary>
    /// Unlike the additive and multiplicative getters, this one passes true to the sampler.
    /// </summary>
    public ClimateAestheticEffector GetOverrideEffector(ref ClimateAestheticEffector effector) {
        return BiomeUtility.GetSkyboxSettingsFromBuffer(_config.EnvironmentEffectorsOverride, CurrentLifetimeWeight, ref effector, true);
    }

    private ISkyboxClientEffect[] _effects;
    private ClimateEffectorConfiguration _config;
}
