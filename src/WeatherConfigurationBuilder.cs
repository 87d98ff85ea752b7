/*
 * Builds, once per run, a static lookup from weather preset to its effector configuration, and
 * hands out those shared instances. Rain gets one dampness effect set cast upward and two override
 * looks. Sandstorm gets a temperature set, a local wind set and three override looks. Every caller
 * gets the same configuration object, so any change made to one is seen by all.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Only Rain and Sandstorm are present. Any other preset makes GetConfiguration throw, and that
/// also makes WeatherEffectorClient.Awake throw for an effector of that type.
/// </summary>
public class WeatherConfigurationBuilder {
    /// <summary>
    /// The static constructor fills this before any member of the class is first used, and it is
    /// never changed after that.
    /// </summary>
    private static readonly Dictionary<EWeatherPreset, ClimateEffectorConfiguration> EffectsLookup;

    static WeatherConfigurationBuilder() {
        // The second number passed to each AddEffect or AddOverrideAestheticEffector is the key
        // that entry is stored under. Rain dampness stays at 0 at keys 0 and 0.8, then steps to
        // 0.05 at 0.81 and 0.1 at 1.5. Its overrides are a blank NONE effector at 0 and a dark,
        // foggy look at 0.5. Sandstorm temperature goes 0, 5, 10 at keys 0, 0.75, 1. Wind goes 0,
        // 60, 80 at keys 0.1, 0.5, 1. Its overrides are a blank CLEAR effector at 0.5, a hazy look
        // also at 0.5, and a dense dust-fog look at 0.95.
        var effectLookups = new Dictionary<EWeatherPreset, ClimateEffectorConfiguration>(new EWeatherPresetComparer()) {
            {
                EWeatherPreset.Rain, new ClimateEffectorConfiguration()
                    .AddEffectSet(new EntityEffectSet()
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Dampness, EEntityEffectFluidModifierType.Continuous, 0, 0), 0)
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Dampness, EEntityEffectFluidModifierType.Continuous, 0, 0), 0.8)
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Dampness, EEntityEffectFluidModifierType.Continuous, 0.05f, 0), 0.81)
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Dampness, EEntityEffectFluidModifierType.Continuous, 0.1f, 0), 1.5)
                        .SetRaycastDir(Vector3.up)
                        .SetLayerMask(140574737)
                    )
                    .AddOverrideAestheticEffector(new ClimateAestheticEffector(ClimateAestheticEffector.ClearType.NONE), 0)
                    .AddOverrideAestheticEffector(new ClimateAestheticEffector(ClimateAestheticEffector.ClearType.NONE)
                            .SetAtmosphericFogginess(1)
                            .SetAtmosphericHaziness(0.03f)
                            .SetCloudSharpness(1.2f)
                            .SetCloudDensity(2f)
                            .SetCloudBrightness(0.75f)
                            .SetCloudGlow(0.5f)
                            .SetCloudShadowStrength(0.3f)
                            .SetGlobalFogDistance(20)
                            .SetFogDensity(0.1f)
                            .SetSunLightIntensity(0.2f)
                            .SetSunMeshBrightness(0f)
                        , 0.5f)
            }, {
                EWeatherPreset.Sandstorm, new ClimateEffectorConfiguration()
                    .AddEffectSet(new EntityEffectSet()
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.ExternalTemperature, EEntityEffectFluidModifierType.Continuous, 0, 0), 0)
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.ExternalTemperature, EEntityEffectFluidModifierType.Continuous, 5, 0), 0.75f)
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.ExternalTemperature, EEntityEffectFluidModifierType.Continuous, 10, 0), 1f))
                    .AddEffectSet(new EntityEffectSet()
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Wind, EEntityEffectFluidModifierType.Continuous, 0, 0), 0.1f)
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Wind, EEntityEffectFluidModifierType.Continuous, 60, 0), 0.5f)
                        .AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Wind, EEntityEffectFluidModifierType.Continuous, 80, 0), 1f)
                        .SetLayerMask(140574737)
                        .SetType(EClimateEffectorEffectType.LocalWind)
                        .SetRaycastOffset(Vector3.up)
                    )
                    .AddOverrideAestheticEffector(new ClimateAestheticEffector(ClimateAestheticEffector.ClearType.CLEAR), 0.5)
                    .AddOverrideAestheticEffector(new ClimateAestheticEffector(ClimateAestheticEffector.ClearType.CLEAR)
                            .SetAtmosphericHaziness(0.5f)
                            .SetAtmosphericFogginess(0.5f)
                            .SetDayAmbientColour(new Color32(236, 185, 89, 180))
                            .SetMoonLightIntensity(0)
                            .SetSunLightIntensity(1)
                            .SetSunMeshBrightness(1f)
                            .SetCloudDensity(1f)
                            .SetCloudShadowStrength(1f)
                            .SetCloudColorDay(new Color32(159, 158, 146, 255))
                            .SetCloudColorNight(new Color32(37, 26, 14, 255))
                            .SetMoonLightIntensity(0.05f)
                            .SetSunLightIntensity(0.3f)
                        , 0.5)
                    .AddOverrideAestheticEffector(new ClimateAestheticEffector(ClimateAestheticEffector.ClearType.CLEAR)
                            .SetFogDensity(0.02f)
                            .SetGlobalFogDistance(3)
                            .SetGlobalFogHeight(100)
                            .SetFogHeightScale(200)
                            .SetFogColor(new Color32(213, 182, 108, 119))
                            .SetAtmosphericHaziness(1)
                            .SetAtmosphericFogginess(1)
                            .SetDayAmbientColour(new Color32(236, 185, 89, 180))
                            .SetSunLightIntensity(0.1f)
                            .SetSunMeshBrightness(0f)
                            .SetCloudDensity(1f)
                            .SetCloudShadowStrength(0.2f)
                            .SetCloudColorDay(new Color32(159, 158, 146, 255))
                            .SetCloudColorNight(new Color32(37, 26, 14, 255))
                            .SetMoonLightIntensity(0.01f)
                            .SetSunLightIntensity(0.1f)
                        , 0.95f)
            }
        };

        EffectsLookup = effectLookups;
    }

    public static ClimateEffectorConfiguration GetConfiguration(EWeatherPreset preset) {
        // Throws rather than returning null, so callers never get a missing configuration back.
        if (!EffectsLookup.ContainsKey(preset)) throw new Exception(string.Format("Preset not specified for weather {0}!", preset));

        return EffectsLookup[preset];
    }
}
