/*
 * Builds one climate configuration per biome preset when the type initializes, and serves it by
 * lookup. Biome turns five numbers into an aesthetic effector plus a three-step temperature effect
 * set, and Temperature wraps each temperature as an external-temperature fluid effect. Every call
 * for a preset returns the same stored configuration object.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fixed table from biome to its configuration: one sky look added by biome weight, and the
/// outside temperature it gives entities, keyed by day fraction (night before 0.25 and from 0.75).
/// </summary>
public static class BiomeConfigurationBuilder
{
    /// <summary>
    /// Each row passes, in order, the ambient colour, fogginess, haziness, day temperature and
    /// night temperature to Biome.
    /// </summary>
    private static readonly Dictionary<EBiomePreset, ClimateEffectorConfiguration> Configurations =
        new Dictionary<EBiomePreset, ClimateEffectorConfiguration>(new EBiomePresetComparer())
        {
            { EBiomePreset.StartingCoast, Biome(new Color32(150, 170, 190, 255), 0.05f, 0.3f, 0f, -5f) },
            { EBiomePreset.HotDesert, Biome(new Color32(220, 180, 120, 255), 0.1f, 0.6f, 25f, 0f) },
            { EBiomePreset.SaltFlats, Biome(new Color32(220, 215, 200, 255), 0.05f, 0.5f, 20f, -5f) },
            { EBiomePreset.ExtremeDesert, Biome(new Color32(230, 160, 90, 255), 0.2f, 0.8f, 45f, 5f) },
            { EBiomePreset.Arctic, Biome(new Color32(170, 190, 230, 255), 0.2f, 0.3f, -20f, -35f) },
            { EBiomePreset.Toxic, Biome(new Color32(150, 200, 110, 255), 0.3f, 0.5f, 5f, 0f) },
            { EBiomePreset.Irradiated, Biome(new Color32(190, 210, 120, 255), 0.3f, 0.6f, 5f, 0f) },
            { EBiomePreset.Forest, Biome(new Color32(130, 160, 130, 255), 0.1f, 0.3f, 0f, -5f) },
            { EBiomePreset.ExtremeArctic, Biome(new Color32(190, 210, 250, 255), 0.4f, 0.2f, -45f, -60f) },
            { EBiomePreset.Savannah, Biome(new Color32(210, 190, 140, 255), 0.05f, 0.4f, 15f, 0f) },
            { EBiomePreset.YellowForest, Biome(new Color32(200, 190, 120, 255), 0.1f, 0.4f, 5f, -5f) },
            { EBiomePreset.Wasteland, Biome(new Color32(170, 150, 130, 255), 0.2f, 0.6f, 10f, 0f) },
        };

    /// <summary>
    /// Null for a biome without a configuration (None).
    /// </summary>
    public static ClimateEffectorConfiguration GetConfiguration(EBiomePreset preset)
    {
        ClimateEffectorConfiguration configuration;
        return Configurations.TryGetValue(preset, out configuration) ? configuration : null;
    }

    private static ClimateEffectorConfiguration Biome(Color32 ambient, float fogginess, float haziness, float dayTemperature, float nightTemperature)
    {
        // The night ambient is the day colour divided with integer division: red and green by 5,
        // blue by 4, so blue stays relatively stronger. StartingCoast's (150, 170, 190) becomes
        // (30, 34, 47). Sunlight colour, sun, mesh and atmospheric brightness and the Mie
        // multiplier are the same for every biome; only fog and haze vary.
        var look = new ClimateAestheticEffector(ClimateAestheticEffector.ClearType.NONE)
            .SetDayAmbientColour(ambient)
            .SetNightAmbientColour(new Color32((byte)(ambient.r / 5), (byte)(ambient.g / 5), (byte)(ambient.b / 4), 255))
            .SetDaySunlightColour(Color.white)
            .SetSunLightIntensity(1f)
            .SetSunMeshBrightness(1f)
            .SetAtmosphericBrightness(1f)
            .SetMieMultiplier(1f)
            .SetAtmosphericFogginess(fogginess)
            .SetAtmosphericHaziness(haziness);
        // The effect set switches temperature at day fractions: the night value from 0, the day
        // value from 0.25 and the night value again from 0.75. Arctic, for example, gives -35
        // until 0.25, -20 until 0.75 and -35 after that.
        return new ClimateEffectorConfiguration()
            .AddAdditiveAestheticEffector(look, 0)
            .AddEffectSet(new EntityEffectSet()
                .AddEffect(Temperature(nightTemperature), 0)
                .AddEffect(Temperature(dayTemperature), 0.25)
                .AddEffect(Temperature(nightTemperature), 0.75));
    }

    /// <summary>
    /// Every temperature step is the same continuous external-temperature effect and differs only
    /// in amount.
    /// </summary>
    private static EntityEffectFluid Temperature(float amount)
    {
        return new EntityEffectFluid(EEntityFluidEffectType.ExternalTemperature, EEntityEffectFluidModifierType.Continuous, amount);
    }
}
