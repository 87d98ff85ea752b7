/*
 * Drives the client's sky look. A coroutine runs every ThinkSpeed seconds while the game is
 * ClientReady on a client. It rebuilds _finalEffector from the biome effectors weighted at the
 * player's position, then layers each registered weather effector on top as override, additive and
 * multiplicative parts. Update lerps the sky toward _finalEffector at _transitionSpeed, which
 * jumps to 1 on state changes or large moves and then decays toward 0.1. Update also sets the sky
 * hour and publishes the directional light as shader globals. Fog colour is sampled every 5
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using uLink;

using UnityEngine;

public class SkyboxManager : Singleton<SkyboxManager> {
    /// <summary>
    /// The x axis is biased time divided by 24, so 0 to 1 spans a day. Stars sit at 8.2 until 0.25
    /// (6h), fade to 0 by 0.3 (7.2h), stay dark until 0.7 (16.8h) and are back at full by 0.75
    /// (18h).
    /// </summary>
    public AnimationCurve StarBrightness = new AnimationCurve {
        keys = new[] {
            new Keyframe(0f, 8.2f),
            new Keyframe(0.25f, 8.2f),
            new Keyframe(0.3f, 0f),
            new Keyframe(0.7f, 0f),
            new Keyframe(0.75f, 8.2f),
            new Keyframe(1f, 8.2f)
        }
    };

    /// <summary>
    /// The player's y is divided by this to give the sky's ZeroLevel. For example, y 250 gives
    /// 0.25.
    /// </summary>
    public float MaxHeight = 1000;
    public bool NeedsQuickUpdate;

    /// <summary>
    /// Read once when the coroutine builds its WaitForSeconds, so a change only takes effect when
    /// the coroutine starts again.
    /// </summary>
    public float ThinkSpeed = 0.1f;
    private float _transitionSpeed = 0.1f;

    private TimeManager _timeManager;

    public override void Awake() {
        base.Awake();

        Shader.SetGlobalFloat("_JalvavoTerrainBillboardDistance", 100f);

        // The subscription happens only if a GameManager already exists at Awake. Without it,
        // _needsInit is never set and Update does nothing.
        if (Singleton<GameManager>.HasInstance() == true) Singleton<GameManager>.Instance.OnGameStateChange += OnGameStateChange;

        _clientWeatherEffectors = new List<WeatherEffectorClient>();

        _biomeCellData = new BiomeCellData();

        _sky = FindObjectOfType<TOD_Sky>();
        _timeManager = Singleton<TimeManager>.Instance;

        _biomeManager = BiomeManager.Instance;

        // A scratch effector that each biome and weather lookup fills by ref before it is folded
        // into _finalEffector.
        _temporaryEffector = new ClimateAestheticEffector(ClimateAestheticEffector.ClearType.CLEAR);

        _exposureControl = Singleton<CameraManager>.Instance.GetComponent<DeluxeEyeAdaptation>();

        // UpdateSkyColors runs immediately and then every 5 seconds. It is invoked by name, so
        // renaming the method stops it.
        InvokeRepeating("UpdateSkyColors", 0, 5f);

        StartCoroutine(UpdateSkybox());
    }

    private void UpdateTODSkyVars() {
        TOD_Sky.Instance.UpdateFog();
        TOD_Sky.Instance.UpdateAmbient();
        TOD_Sky.Instance.UpdateReflection();
    }

    /// <summary>
    /// If the sky or the time manager is still missing, _initialised stays false and Update calls
    /// this again on the next frame.
    /// </summary>
    private void Initialise() {
        _timeManager = Singleton<TimeManager>.Instance;
        if (!_sky) _sky = FindObjectOfType<TOD_Sky>();

        if (!_sky || !_timeManager) return;

        _finalEffector = new ClimateAestheticEffector(ClimateAestheticEffector.ClearType.NONE);

        _initialised = true;

        _sky.UpdateAmbient();
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState) {
        // A speed of 1 makes the sky catch up quickly after any state change. Update then decays
        // it back toward 0.1.
        _transitionSpeed = 1f;

        if (newState == EGameState.ClientReady) {
            _biomeManager = BiomeManager.Instance;

            _needsInit = true;

            UpdateSkyColors();

            // The sky's fog, ambient and reflection are refreshed 0.1 seconds after ClientReady.
            Invoke("UpdateTODSkyVars", 0.1f);
        } else _needsInit = false;

        var wasActive = gameObject.activeSelf;
        // Deactivating also stops the UpdateSkybox coroutine, so reactivating starts it again.
        gameObject.SetActive(newState != EGameState.Hosting);
        if (!wasActive && gameObject.activeInHierarchy) StartCoroutine(UpdateSkybox());
    }

    /// <summary>
    /// Nothing runs until a ClientReady state change sets _needsInit, and nothing runs on the
    /// server. Initialisation is retried here until the sky and the time manager are both found.
    /// </summary>
    private void Update() {
        if (!_needsInit) return;

        if (uLink.Network.isServer) return;

        if (_initialised == false || !_sky || !_timeManager) {
            Initialise();

            if (_initialised == false) return;
        }

        // While _finalEffector holds NaN, the sky is left as it is rather than lerped.
        if (!ClimateAestheticEffector.IsNaN(_finalEffector)) {
            _finalEffector.LerpApply(_sky, _exposureControl, this, _transitionSpeed * Time.deltaTime);
        }

        _sky.Cycle.Hour = _timeManager.GetBiasedTime();

        // The decay is slow. From 1 with a deltaTime of 0.02, one frame gives Lerp(1, 0.1, 0.002)
        // = 0.9982.
        _transitionSpeed = Mathf.Lerp(_transitionSpeed, 0.1f, 0.1f * Time.deltaTime);

        // The frame that finds the light sets no globals. From the next frame on, the light's
        // colour times intensity, its position and its axes are pushed to shaders.
        if (!_directionalLight && TOD_Sky.Instance != null) {
            _directionalLight = TOD_Sky.Instance.Components.Light.GetComponent<Light>();
        }
        else {
            Shader.SetGlobalVector("_CustomBillboardLightColor", _directionalLight.color * _directionalLight.intensity);
            Shader.SetGlobalVector("_CustomBillboardLightPosition", _directionalLight.transform.position);
            Shader.SetGlobalVector("_CustomBillboardLightUp", _directionalLight.transform.up);
            Shader.SetGlobalVector("_CustomBillboardLightRight", _directionalLight.transform.right);
            Shader.SetGlobalVector("_CustomBillboardLightForward", _directionalLight.transform.forward);
        }
    }

    /// <summary>
    /// Waits a frame at a time until a GameManager exists. On the server, or outside ClientReady,
    /// it clears _initialised, so Update initialises again once the client is ready.
    /// </summary>
    private IEnumerator UpdateSkybox() {
        var waiter = new WaitForSeconds(ThinkSpeed);

        // The first distance check from this far-off point is larger than 40, so the first pass
        // always sets _transitionSpeed to 1.
        var lastPosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

        while (true) {
            if (!Singleton<GameManager>.HasInstance()) {
                yield return null;
                continue;
            }

            if (uLink.Network.isServer || Singleton<GameManager>.Instance.GameState != EGameState.ClientReady) {
                _initialised = false;

                yield return null;
                continue;
            }

            var playerPosition = Player.GetPosition();
            var biasedTime = _timeManager.GetBiasedTime() / 24f;
            var height = playerPosition.y / MaxHeight;

            _sky.World.ZeroLevel = height;

            // Biomes must come first because ApplyBiomeEffectors clears _finalEffector. Weather is
            // then layered on top of the biome result.
            ApplyBiomeEffectors(biasedTime);

            ApplyWeatherEffectors();

            if (ClimateAestheticEffector.IsNaN(_finalEffector)) {
                Debug.LogWarning("Final skybox effector was NaN! This should never happen!");
                // Clamps every value into 0 up to float.MaxValue.
                ClimateAestheticEffector.Clamp(_finalEffector, 0f, float.MaxValue);
            }

            _sky.Stars.Brightness = StarBrightness.Evaluate(biasedTime);

            // A move of over 40 units between two passes, one ThinkSpeed apart, counts as a jump,
            // so the sky is sped up to catch up.
            if (Vector3.Distance(lastPosition, playerPosition) > 40) {
                _transitionSpeed = 1f;
            }

            lastPosition = playerPosition;

            yield return waiter;
        }
    }

    // Effector-specific stuff

    public void RegisterClientWeatherEffector(WeatherEffectorClient effector) {
        // Servers keep no client effectors. On the server, deregistering reports true without
        // touching the list.
        if (uLink.Network.isServer) return;

        _clientWeatherEffectors.Add(effector);
    }

    public bool DeregisterClientSkyboxEffector(WeatherEffectorClient effector) {
        if (uLink.Network.isServer) return true;

        return _clientWeatherEffectors.Remove(effector);
    }

    private void ApplyWeatherEffectors() {
        for (var i = _clientWeatherEffectors.Count - 1; i >= 0; i--) {
            // The Equals(null) check also catches Unity objects that have been destroyed but whose
            // reference is not null.
            if (_clientWeatherEffectors[i] == null || _clientWeatherEffectors[i].Equals(null)) {
                Debug.LogError("Client effector was null for some reason!");
                continue;
            }

            var playerWeight = _clientWeatherEffectors[i].GetPlayerWeight();
            // An effector whose weight at the player is zero adds nothing and is skipped.
            if (Mathf.Approximately(playerWeight, 0.0f)) {
                continue;
            }

            _temporaryEffector = _clientWeatherEffectors[i].GetOverrideEffector(ref _temporaryEffector);

            if (!_temporaryEffector.Equals(ClimateAestheticEffector.Empty)) {
                ClimateAestheticEffector.ApplyOverride(_finalEffector, _temporaryEffector, playerWeight);
            }

            _temporaryEffector = _clientWeatherEffectors[i].GetAdditiveAestheticEffector(ref _temporaryEffector);

            if (!_temporaryEffector.Equals(ClimateAestheticEffector.Empty)) {
                _temporaryEffector.Multiply(playerWeight);
                _finalEffector.Add(_temporaryEffector);
            }

            _temporaryEffector = _clientWeatherEffectors[i].GetMultiplicativeAestheticEffector(ref _temporaryEffector);

            if (!_temporaryEffector.Equals(ClimateAestheticEffector.Empty)) {
                // Pulls each multiplier toward 1 by the player's weight, as (f − 1) × w + 1. For
                // example, f 0.5 at w 0.4 becomes 0.8, so a weak effector only dims a little.
                _temporaryEffector.Subtract(ClimateAestheticEffector.Unit);
                _temporaryEffector.Multiply(playerWeight);
                _temporaryEffector.Add(ClimateAestheticEffector.Unit);

                _finalEffector.Multiply(_temporaryEffector);
            }
        }
    }

    // Biome-specific stuff

    private void ApplyBiomeEffectors(float time) {
        // This reads the _player field directly. The coroutine has just filled it through the
        // Player property before calling here.
        _biomeManager.FillGenerateBiomeData(_player.GetPosition().xz(), _biomeCellData);

        // No biome data means the final effector is cleared with NONE, and no biome is applied.
        if (_biomeCellData.IsEmpty) {
            _finalEffector.Clear(ClimateAestheticEffector.ClearType.NONE);
            return;
        }

        _finalEffector.Clear(ClimateAestheticEffector.ClearType.CLEAR);

        // Each biome adds its additive settings sampled at the time of day, scaled by its byte
        // weight over 255; for example, 128 gives about 0.502. A biome id of 0 and biomes with no
        // configuration are skipped. Empty settings fall back to Default.
        for (var i = _biomeCellData.Biome.Length - 1; i >= 0; i--) {
            var biome = (EBiomePreset) _biomeCellData.Biome[i];

            if ((int) biome == 0) {
                continue;
            }

            var configuration = BiomeConfigurationBuilder.GetConfiguration(biome);

            if (configuration == null) {
                continue;
            }

            _temporaryEffector = BiomeUtility.GetSkyboxSettingsFromBuffer(configuration.EnvironmentEffectorsAdditive, time, ref _temporaryEffector);
            if (_temporaryEffector.Equals(ClimateAestheticEffector.Empty)) {
                _temporaryEffector.Copy(ClimateAestheticEffector.Default);
            }

            _temporaryEffector.Multiply(_biomeCellData.Weights[i] / 255f);

            _finalEffector.Add(_temporaryEffector);
        }

        // If every biome added nothing, the effector is reset with NONE and a warning is logged.
        if (_finalEffector.Equals(ClimateAestheticEffector.Empty)) {
            Debug.LogWarning("Final effector was empty - have you set up the Biome Configurations properly?");
            _finalEffector.Clear(ClimateAestheticEffector.ClearType.NONE);
        }
    }

    public Color GetFogColor() {
        return _fogColor;
    }

    /// <summary>
    /// Refreshes the cached fog colour that GetFogColor returns, and only when a sky exists.
    /// </summary>
    public void UpdateSkyColors() {
        if (_sky) {
            _fogColor = _sky.SampleFogColor(false);
        }
    }

    public void SetFog(float fogDensity, Color globalFogColor, float amount) {
        RenderSettings.fog = true;
    }

    private ClimateAestheticEffector _finalEffector;
    private Color _fogColor;
    private bool _initialised;
    private bool _needsInit;
    private DeluxeEyeAdaptation _exposureControl;
    private IBiomeAffectedObject _player;

    /// <summary>
    /// Looks the focused player up again whenever the cached one is null or has been destroyed.
    /// </summary>
    private IBiomeAffectedObject Player {
        get {
            if (_player == null || _player.Equals(null)) {
                _player = Singleton<GameManager>.Instance.FocusedPlayer.GetComponentByInterface<IBiomeAffectedObject>();
            }

            return _player;
        }
    }

    private TOD_Sky _sky;
    private ClimateAestheticEffector _temporaryEffector;
    private List<WeatherEffectorClient> _clientWeatherEffectors;
    private BiomeManager _biomeManager;
    private BiomeCellData _biomeCellData;
    private Light _directionalLight;
}
