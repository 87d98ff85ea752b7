  /*
   * Holds one set of sky, atmosphere, cloud, fog and exposure values, blends such sets together,
   * and applies them to a TOD_Sky, a DeluxeEyeAdaptation and a SkyboxManager. A new instance
   * starts from one of three presets chosen by ClearType. The fluent Set methods change a value
   * and mark its name in a per-instance write history. ApplyOverride reads that history through
   * reflection and moves only the marked fields of a base effector toward an overrider by a
   * weight, while Lerp, Add, Subtract, Multiply and Divide combine whole sets field by field,
   * mostly in place. LerpApply pushes the stored values out, easing each live setting part of the
   * way toward them, and the reflected field lists are static and refilled by every constructor.
   */
  using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
 
///<summary>
/// A class for controlling the general aesthetic of a level (how we get change in temperature between areas),
/// works by using an "effector" for controlling different aspects depending on the level
/// </summary>
public class ClimateAestheticEffector : IResetable {
    /// <summary>
    /// Chooses the preset that Clear writes. NONE gives the base look values. CLEAR gives zero
    /// everywhere, so the effector is a neutral start for sums. UNIT gives one everywhere, so it is
    /// neutral for Multiply(ClimateAestheticEffector).
    /// </summary>
    public enum ClearType
    {
        NONE,
        CLEAR,
        UNIT,
    }
    
    // helpers!!
    private Dictionary<string, bool> _writeHistory;
    /// <summary>
    /// Public field metadata and names, shared by all instances and rebuilt by each constructor.
    /// ApplyOverride walks _fieldInfos, and Lerp and Clear walk _fieldNames; each expects every
    /// name to be a key in the per-instance write history. GetFields() with no flags returns only
    /// public fields, so the private FogColorInheritFromSkybox is in neither array.
    /// </summary>
    private static string[] _fieldNames;
    private static FieldInfo[] _fieldInfos;
#region Helper_Fields
    /// <summary>
    /// Lazily built shared presets behind Unit, Default and Empty, one instance each for the whole
    /// program once first read.
    /// </summary>
    private static ClimateAestheticEffector _unit;
    private static ClimateAestheticEffector _default;
    private static ClimateAestheticEffector _empty;
#endregion

    /// <summary>
    /// The public float and Color settings below are what reflection, the arithmetic methods and
    /// LerpApply act on. Only ApplyOverride finds fields automatically, so a new field must also be
    /// added to each hand-written list in Equals, GetHashCode, Clear, Add, Divide, Multiply,
    /// Subtract, Lerp, Copy and LerpApply where it should take part.
    /// </summary>
    public float AtmosphereBrightness;
    public float AtmosphereContrast;
    public float AtmosphereFogginess;
    public float AtmosphereHaziness;
    public float AtmosphereMieMultiplier;
    public float AtmosphereRayleighMultiplier;
    public Color AtmosphereScatteringColor;
    public float CloudBrightness;
    public float CloudDensity;
    public float CloudGlow;
    public float CloudShadowStrength;
    public float CloudSharpness;
    public Color CloudColorDay;
    public Color CloudColorNight;
    public Color DayAmbientColor;
    public float DaySunLightIntensity;
    public float DaySunMeshBrightness;
    public Color DaySunlightColor;
    public Color FogColor;
    /// <summary>
    /// Private, so it lies outside the reflected field arrays. It is read only by FogColorAmbient
    /// and set only by Clear and SetFogColor(bool).
    /// </summary>
    private bool FogColorInheritFromSkybox;

    /// <summary>
    /// Fog colour as handed to SkyboxManager.SetFog in LerpApply. When inheriting, the skybox's own
    /// fog colour passes through unchanged; otherwise FogColor tints it channel by channel. For
    /// example, a skybox fog of (0.6, 0.8, 1, 1) times a FogColor of (0.5, 0.5, 0.5, 1) gives (0.3,
    /// 0.4, 0.5, 1). Both branches read the SkyboxManager singleton, not the manager passed to
    /// LerpApply.
    /// </summary>
    public Color FogColorAmbient
    {
        get
        {
            if (FogColorInheritFromSkybox)
            {
                return Singleton<SkyboxManager>.Instance.GetFogColor();
            }
            return Singleton<SkyboxManager>.Instance.GetFogColor() * FogColor;
        }
        // Writing stores the tint in FogColor but leaves the write history alone, unlike
        // SetFogColor(Color).
        set { FogColor = value; }
    }

    public float FogDensity;
    public float FogDistance;
    public float FogHeight;
    public float FogHeightScale;
    /// <summary>
    /// Set only through SetLUTPath, Lerp or Copy. Clear does not touch it, so a fresh instance
    /// holds no LutLerper until one of those runs.
    /// </summary>
    public LutLerper LutConfiguration;
    public Color NightAmbientColor;
    public float NightSkyMultiplier;
    public float NightMoonLightIntensity;
    public float LightCloudColoring;
    public float ExposureMultiplier;
    public float SkyBrightnessOverride;

    /// <summary>
    /// Shared instance holding the NONE presets. Add, Subtract, Multiply, Divide, Clamp and the Set
    /// methods change the object they act on, so calling them here alters it for every later
    /// reader; Copy it into a new instance before editing.
    /// </summary>
    public static ClimateAestheticEffector Default
    {
        get { return _default ?? (_default = new ClimateAestheticEffector(ClearType.NONE)); }
    }
    /// <summary>
    /// Shared all-ones instance. The same rule as for Default applies: editing it changes it for
    /// every caller.
    /// </summary>
    public static ClimateAestheticEffector Unit
    {
        get { return _unit ?? (_unit = new ClimateAestheticEffector(ClearType.UNIT)); }
    }
    /// <summary>
    /// Shared all-zero instance, a neutral starting point for summing. Like Default, it must not be
    /// edited in place.
    /// </summary>
    public static ClimateAestheticEffector Empty
    {
        get { return _empty ?? (_empty = new ClimateAestheticEffector(ClearType.CLEAR)); }
    }
    
    /// <summary>
    /// Parameterless construction starts from the NONE base values.
    /// </summary>
    public ClimateAestheticEffector() : this(ClearType.NONE) {}

    /// <summary>
    /// Clear runs before the write history exists, so its history loop is skipped during
    /// construction. The static reflection arrays are then overwritten with the same public field
    /// list each time any instance is built.
    /// </summary>
    public ClimateAestheticEffector(ClearType clearType)
    {
        //set all the variables to 0 or other defaults
        Clear(clearType);
        
        // use reflection to get all the fields in here
        _fieldInfos = GetType().GetFields();
        _fieldNames = new string[_fieldInfos.Length];
        _writeHistory = new Dictionary<string, bool>();
        for (int i = 0; i < _fieldInfos.Length; ++i)
        {
            // Field names within one class are distinct, so Add never meets a duplicate key, and
            // every entry starts false.
            _writeHistory.Add(_fieldInfos[i].Name, false);
            _fieldNames[i] = _fieldInfos[i].Name;
        }
    }

    /// <summary>
    /// Field-by-field value comparison used by Equals(object). LutConfiguration and
    /// FogColorInheritFromSkybox are not compared, so two effectors that differ only there count as
    /// equal. float.Equals treats NaN as equal to NaN, unlike ==.
    /// </summary>
    protected bool Equals(ClimateAestheticEffector other)
    {
        return AtmosphereBrightness.Equals(other.AtmosphereBrightness)
               && AtmosphereContrast.Equals(other.AtmosphereContrast)
               && AtmosphereFogginess.Equals(other.AtmosphereFogginess)
               && AtmosphereHaziness.Equals(other.AtmosphereHaziness)
               && AtmosphereMieMultiplier.Equals(other.AtmosphereMieMultiplier)
               && AtmosphereRayleighMultiplier.Equals(other.AtmosphereRayleighMultiplier)
               && AtmosphereScatteringColor.Equals(other.AtmosphereScatteringColor)
               && DayAmbientColor.Equals(other.DayAmbientColor)
               && DaySunLightIntensity.Equals(other.DaySunLightIntensity)
               && DaySunlightColor.Equals(other.DaySunlightColor)
               && FogColor.Equals(other.FogColor)
               && FogDensity.Equals(other.FogDensity)
               && FogDistance.Equals(other.FogDistance)
               && FogHeightScale.Equals(other.FogHeightScale)
               && FogHeight.Equals(other.FogHeight)
               && NightAmbientColor.Equals(other.NightAmbientColor)
               && CloudBrightness.Equals(other.CloudBrightness)
               && CloudDensity.Equals(other.CloudDensity)
               && CloudSharpness.Equals(other.CloudSharpness)
               && CloudGlow.Equals(other.CloudGlow)
               && CloudShadowStrength.Equals(other.CloudShadowStrength)
               && DaySunMeshBrightness.Equals(other.DaySunMeshBrightness)
               && NightSkyMultiplier.Equals(other.NightSkyMultiplier)
               && NightMoonLightIntensity.Equals(other.NightMoonLightIntensity)
               && CloudColorDay.Equals(other.CloudColorDay)
               && CloudColorNight.Equals(other.CloudColorNight)
               && LightCloudColoring.Equals(other.LightCloudColoring)
               && ExposureMultiplier.Equals(other.ExposureMultiplier)
               && SkyBrightnessOverride.Equals(other.SkyBrightnessOverride);
    }

    /// <summary>
    /// Returns true as soon as any float setting is NaN. Such a value can come, for example, from
    /// Divide(0) on a field that is zero, since 0/0 is NaN. Colour fields and LutConfiguration are
    /// not checked.
    /// </summary>
    public static bool IsNaN(ClimateAestheticEffector e)
    {
        if (float.IsNaN(e.AtmosphereBrightness)
            || float.IsNaN(e.AtmosphereContrast)
            || float.IsNaN(e.AtmosphereFogginess)
            || float.IsNaN(e.AtmosphereHaziness)
            || float.IsNaN(e.AtmosphereMieMultiplier)
            || float.IsNaN(e.AtmosphereRayleighMultiplier)
            || float.IsNaN(e.DaySunLightIntensity)
            || float.IsNaN(e.FogDensity)
            || float.IsNaN(e.FogDistance)
            || float.IsNaN(e.FogHeightScale)
            || float.IsNaN(e.CloudBrightness)
            || float.IsNaN(e.CloudDensity)
            || float.IsNaN(e.CloudSharpness)
            || float.IsNaN(e.CloudShadowStrength)
            || float.IsNaN(e.CloudGlow)
            || float.IsNaN(e.FogHeight)
            || float.IsNaN(e.DaySunMeshBrightness)
            || float.IsNaN(e.NightSkyMultiplier)
            || float.IsNaN(e.NightMoonLightIntensity)
            || float.IsNaN(e.LightCloudColoring)
            || float.IsNaN(e.ExposureMultiplier)
            || float.IsNaN(e.SkyBrightnessOverride))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clamps the listed float settings of e into [min, max] in place and returns the same
    /// instance, not a copy. For example, Clamp(e, 0, 1) turns a FogDistance of 90 into 1 and a
    /// FogHeight of -100 into 0. Colours and ExposureMultiplier keep their values.
    /// </summary>
    public static ClimateAestheticEffector Clamp(ClimateAestheticEffector e, float min, float max)
    {
        e.AtmosphereBrightness = Mathf.Clamp(e.AtmosphereBrightness, min, max);
        e.AtmosphereContrast = Mathf.Clamp(e.AtmosphereContrast, min, max);
        e.AtmosphereFogginess = Mathf.Clamp(e.AtmosphereFogginess, min, max);
        e.AtmosphereHaziness = Mathf.Clamp(e.AtmosphereHaziness, min, max);
        e.AtmosphereMieMultiplier = Mathf.Clamp(e.AtmosphereMieMultiplier, min, max);
        e.AtmosphereRayleighMultiplier = Mathf.Clamp(e.AtmosphereRayleighMultiplier, min, max);
        e.DaySunLightIntensity = Mathf.Clamp(e.DaySunLightIntensity, min, max);
        e.FogDensity = Mathf.Clamp(e.FogDensity, min, max);
        e.FogDistance = Mathf.Clamp(e.FogDistance, min, max);
        e.FogHeightScale = Mathf.Clamp(e.FogHeightScale, min, max);
        e.FogHeight = Mathf.Clamp(e.FogHeight, min, max);
        e.CloudBrightness = Mathf.Clamp(e.CloudBrightness, min, max);
        e.CloudDensity = Mathf.Clamp(e.CloudDensity, min, max);
        e.CloudSharpness = Mathf.Clamp(e.CloudSharpness, min, max);
        e.CloudGlow = Mathf.Clamp(e.CloudGlow, min, max);
        e.CloudShadowStrength = Mathf.Clamp(e.CloudShadowStrength, min, max);
        e.DaySunMeshBrightness = Mathf.Clamp(e.DaySunMeshBrightness, min, max);
        e.NightSkyMultiplier = Mathf.Clamp(e.NightSkyMultiplier, min, max);
        e.NightMoonLightIntensity = Mathf.Clamp(e.NightMoonLightIntensity, min, max);
        e.LightCloudColoring = Mathf.Clamp(e.LightCloudColoring, min, max);
        e.SkyBrightnessOverride = Mathf.Clamp(e.SkyBrightnessOverride, min, max);
        return e;
    }

   
    /// <summary>
    /// Folds a subset of the fields compared by Equals: each step multiplies the running value by
    /// 397 and XORs in the next field's hash. unchecked lets the multiply wrap instead of throwing.
    /// Every hashed field is also compared, so equal effectors get equal hashes. All fields are
    /// mutable, so an instance must not change while it is stored as a dictionary key.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            var result = AtmosphereBrightness.GetHashCode();
            result = (result*397) ^ AtmosphereContrast.GetHashCode();
            result = (result*397) ^ AtmosphereFogginess.GetHashCode();
            result = (result*397) ^ AtmosphereHaziness.GetHashCode();
            result = (result*397) ^ AtmosphereMieMultiplier.GetHashCode();
            result = (result*397) ^ AtmosphereRayleighMultiplier.GetHashCode();
            result = (result*397) ^ AtmosphereScatteringColor.GetHashCode();
            result = (result*397) ^ DayAmbientColor.GetHashCode();
            result = (result*397) ^ DaySunLightIntensity.GetHashCode();
            result = (result*397) ^ DaySunlightColor.GetHashCode();
            result = (result*397) ^ FogColor.GetHashCode();
            result = (result*397) ^ FogDensity.GetHashCode();
            result = (result*397) ^ FogDistance.GetHashCode();
            result = (result*397) ^ FogHeightScale.GetHashCode();
            result = (result*397) ^ NightAmbientColor.GetHashCode();
            result = (result*397) ^ CloudBrightness.GetHashCode();
            result = (result*397) ^ CloudDensity.GetHashCode();
            result = (result*397) ^ CloudSharpness.GetHashCode();
            result = (result*397) ^ CloudShadowStrength.GetHashCode();
            result = (result*397) ^ CloudGlow.GetHashCode();
            result = (result*397) ^ ExposureMultiplier.GetHashCode();
            result = (result*397) ^ SkyBrightnessOverride.GetHashCode();
            return result;
        }
    }

    public void Reset()
    {
    }

    /// <summary>
    /// Direct clearing of every value in this object
    /// </summary>
    public void Clear(ClearType clearType)
    {
        //clear the write history if it has contents
        if (_writeHistory != null)
        {
            // Reached only after construction, when the history exists. Each entry still marked
            // true logs one warning, and then every entry is reset, so ApplyOverride treats this
            // effector as having written nothing.
            foreach (string name in _fieldNames)
            {
                if (_writeHistory[name])
                {
                    Debug.LogWarning("We just cleared a write history of an effector, make sure you meant to do this!");
                }
                _writeHistory[name] = false;
            }
        }
        // Base look values. Color32 bytes are scaled to 0..1 when converted to Color, so 255
        // becomes 1.0 and 119 becomes about 0.467. Because FogColorInheritFromSkybox is true in
        // this preset, FogColor has no effect on FogColorAmbient until SetFogColor(false) is
        // called.
        if (clearType == ClearType.NONE) // new effector goes to base values 
        {
            AtmosphereScatteringColor = new Color32(119, 160, 216, 255);
            AtmosphereRayleighMultiplier = 3.99f;
            AtmosphereFogginess = 0.05f;
            AtmosphereHaziness = 0.3f;
            AtmosphereContrast = 1.7f;
            AtmosphereBrightness = 1.5f;
            AtmosphereMieMultiplier = 1.8f;
            DaySunLightIntensity = 1.6f;
            DaySunMeshBrightness = 6f;
            DayAmbientColor = new Color32(135, 98, 77, 255);
            DaySunlightColor = new Color32(255, 255, 255, 255);
            NightAmbientColor = new Color32(23, 28, 43, 255);
            NightSkyMultiplier = 0.03f;
            NightMoonLightIntensity = 0.1f;
            FogDistance = 90;
            FogColor = new Color32(152, 184, 202, 255);
            FogColorInheritFromSkybox = true;
            FogDensity = 0.01f;
            FogHeight = -100;
            FogHeightScale = 75;
            CloudBrightness = 1;
            CloudDensity = 0.0f;
            CloudSharpness = 1.0f;
            CloudGlow = 1;
            CloudShadowStrength = 0.2f;
            CloudColorDay = new Color32(190, 198, 221, 225);
            CloudColorNight = new Color32(37, 63, 126, 255);
            LightCloudColoring = .5f;
            ExposureMultiplier = .98f;
            SkyBrightnessOverride = .8f;
        }
        else if (clearType == ClearType.CLEAR) // clear values we can multiply by 0,
        {
            AtmosphereScatteringColor = Color.clear;
            AtmosphereScatteringColor.a = 0;
            AtmosphereRayleighMultiplier = 0;
            AtmosphereFogginess = 0;
            AtmosphereHaziness = 0;
            AtmosphereContrast = 0;
            AtmosphereBrightness = 0;
            AtmosphereMieMultiplier = 0;
            DaySunLightIntensity = 0;
            DaySunMeshBrightness = 0;
            DayAmbientColor = Color.clear;
            DaySunlightColor = Color.clear;
            NightAmbientColor = Color.clear;
            NightSkyMultiplier = 0;
            NightMoonLightIntensity = 0;
            FogColor = Color.clear;
            FogDistance = 0;
            FogDensity = 0;
            FogHeightScale = 0;
            FogHeight = 0;
            FogColorInheritFromSkybox = false;
            CloudBrightness = 0;
            CloudDensity = 0;
            CloudSharpness = 0;
            CloudGlow = 0;
            CloudShadowStrength = 0;
            CloudColorDay = Color.clear;
            CloudColorNight = Color.clear;
            LightCloudColoring = 0;
            ExposureMultiplier = 0;
            SkyBrightnessOverride = 0;
        }
        else if (clearType == ClearType.UNIT) //full strength unit values (just 1 everywhere)
        {
            AtmosphereScatteringColor = Color.white;
            AtmosphereScatteringColor.a = 1;
            AtmosphereRayleighMultiplier = 1;
            AtmosphereFogginess = 1;
            AtmosphereHaziness = 1;
            AtmosphereContrast = 1;
            AtmosphereBrightness = 1;
            AtmosphereMieMultiplier = 1;
            DaySunLightIntensity = 1;
            DaySunMeshBrightness = 1;
            DayAmbientColor = Color.white;
            DaySunlightColor = Color.white;
            NightAmbientColor = Color.white;
            NightSkyMultiplier = 1;
            NightMoonLightIntensity = 1;
            FogColor = Color.white;
            FogDistance = 1;
            FogDensity = 1;
            FogHeightScale = 1;
            FogHeight = 1;
            FogColorInheritFromSkybox = true;
            CloudBrightness = 1;
            CloudDensity = 1;
            CloudSharpness = 1;
            CloudGlow = 1;
            CloudShadowStrength = 1;
            CloudColorDay = Color.white;
            CloudColorNight = Color.white;
            LightCloudColoring = 1;
            ExposureMultiplier = 1;
            SkyBrightnessOverride = 1;
        }
    }

    /// <summary>
    /// Moves each live sky and exposure setting the fraction amount of the way toward this
    /// effector's value; for example, a current Haziness of 1.0, a stored 0.3 and amount 0.5 give
    /// 0.65. Mathf.Lerp and Color.Lerp clamp amount to [0, 1], so 1 snaps to the stored values and
    /// 0 changes nothing. Calling it each frame with a small amount closes that fraction of the
    /// remaining gap every time. FogDistance, FogHeight, FogHeightScale and LutConfiguration are
    /// not pushed here.
    /// </summary>
    public void LerpApply(TOD_Sky sky, DeluxeEyeAdaptation exposureControl, SkyboxManager manager, float amount)
    {
        sky.Atmosphere.ScatteringColor = Color.Lerp(sky.Atmosphere.ScatteringColor, AtmosphereScatteringColor, amount);
        sky.Atmosphere.RayleighMultiplier =
            Mathf.Lerp(sky.Atmosphere.RayleighMultiplier, AtmosphereRayleighMultiplier, amount);
        sky.Atmosphere.Haziness = Mathf.Lerp(sky.Atmosphere.Haziness, AtmosphereHaziness, amount);
        sky.Atmosphere.Contrast = Mathf.Lerp(sky.Atmosphere.Contrast, AtmosphereContrast, amount);
        sky.Atmosphere.Brightness = Mathf.Lerp(sky.Atmosphere.Brightness, AtmosphereBrightness, amount);
        sky.Atmosphere.MieMultiplier = Mathf.Lerp(sky.Atmosphere.MieMultiplier, AtmosphereMieMultiplier, amount);
        sky.Atmosphere.Fogginess = Mathf.Lerp(sky.Atmosphere.Fogginess, AtmosphereFogginess, amount);

        sky.Day.AmbientColor = Color.Lerp(sky.Day.AmbientColor, DayAmbientColor, amount);
        sky.Sun.LightColor = Color.Lerp(sky.Sun.LightColor, DaySunlightColor, amount);
        sky.Sun.LightIntensity = Mathf.Lerp(sky.Sun.LightIntensity, DaySunLightIntensity, amount);
        sky.Sun.MeshBrightness = Mathf.Lerp(sky.Sun.MeshBrightness, DaySunMeshBrightness, amount);

        sky.Night.AmbientColor = Color.Lerp(sky.Night.AmbientColor, NightAmbientColor, amount);
        sky.Night.SkyMultiplier = Mathf.Lerp(sky.Night.SkyMultiplier, NightSkyMultiplier, amount);
        sky.Moon.LightIntensity = Mathf.Lerp(sky.Moon.LightIntensity, NightMoonLightIntensity, amount);
        
        // Fog goes over as target values with the same amount, so its blend happens inside
        // SkyboxManager.SetFog rather than here.
        manager.SetFog(FogDensity, FogColorAmbient,  amount);

        sky.Clouds.Brightness = Mathf.Lerp(sky.Clouds.Brightness, CloudBrightness, amount);
        sky.Clouds.Sharpness = Mathf.Lerp(sky.Clouds.Sharpness, CloudSharpness, amount);
        sky.Clouds.Density = Mathf.Lerp(sky.Clouds.Density, CloudDensity, amount);
        sky.Clouds.Glow = Mathf.Lerp(sky.Clouds.Glow, CloudGlow, amount);
        sky.Clouds.ShadowStrength = Mathf.Lerp(sky.Clouds.ShadowStrength, CloudShadowStrength, amount);
        sky.Day.CloudColor = Color.Lerp(sky.Day.CloudColor, CloudColorDay, amount);
        sky.Night.CloudColor = Color.Lerp(sky.Night.CloudColor, CloudColorNight, amount);
        sky.Light.CloudColoring = Mathf.Lerp(sky.Light.CloudColoring, LightCloudColoring, amount);

        // Exposure goes to the eye-adaptation component: ExposureMultiplier drives its brightness
        // multiplier, and SkyBrightnessOverride drives its sky brightness.
        exposureControl.m_Logic.m_BrightnessMultiplier = Mathf.Lerp(exposureControl.m_Logic.m_BrightnessMultiplier, ExposureMultiplier,
            amount);
        exposureControl.m_SkyBrightness = Mathf.Lerp(exposureControl.m_SkyBrightness, SkyBrightnessOverride, amount);
    }

    /// <summary>
    /// Reflection foo to iterate through all the field members in the climate effector, and
    /// apply the override effector's field based on the weight. Reflection is initialised in the construtor
    /// </summary>
    /// <param name="baseEffector"></param>
    /// <param name="overriderEffector"></param>
    /// <param name="weight"></param>
    public static void ApplyOverride(ClimateAestheticEffector baseEffector, ClimateAestheticEffector overriderEffector, float weight)
    {
        //check the history of the effector in here
        foreach (FieldInfo fieldInfo in _fieldInfos)
        {
            // The constructor added every public field name as a key, so this lookup finds it.
            // Only fields the overrider marked, through a Set method or a history taken over by
            // Copy or Lerp, are blended; all other fields of baseEffector keep their values.
            var write = overriderEffector._writeHistory[fieldInfo.Name];
            if (write)
            {
                Type type = fieldInfo.FieldType;
                // Floats and colours move from the base value toward the override by weight. For
                // example, a FogDensity of 0.01 in the base and 0.03 in the override with weight
                // 0.5 leaves 0.02 in the base. Both Lerp calls clamp weight to [0, 1].
                if (type == typeof(float))
                {
                    // GetValue returns a boxed value, so the cast must match FieldType exactly;
                    // the type check above makes sure it does.
                    var baseValue = (float) fieldInfo.GetValue(baseEffector);
                    var overrideValue = (float) fieldInfo.GetValue(overriderEffector);
                    overrideValue = Mathf.Lerp(baseValue, overrideValue, weight);
                    fieldInfo.SetValue(baseEffector, overrideValue);
                }
                else if (type == typeof(Color))
                {
                    var baseValue = (Color) fieldInfo.GetValue(baseEffector);
                    var overrideValue = (Color) fieldInfo.GetValue(overriderEffector);
                    overrideValue = Color.Lerp(baseValue, overrideValue, weight);
                    fieldInfo.SetValue(baseEffector, overrideValue);
                }
                else if (type == typeof(bool))
                {
                    var overrideValue = (bool)fieldInfo.GetValue(overriderEffector);
                    fieldInfo.SetValue(baseEffector, overrideValue);
                }
                else
                {
                    Debug.LogError(string.Format("Unsupported type {0} in override", type));
                }
            }
        }
    }

    /// <summary>
    /// Each Set method below assigns one field, marks its name in the write history so
    /// ApplyOverride will blend it, and returns this for chaining, e.g. new
    /// ClimateAestheticEffector().SetFogDensity(0.02f).SetCloudDensity(0.5f). The string key must
    /// match the field name exactly, because the indexer silently adds a misspelt key as a new
    /// entry that ApplyOverride never reads.
    /// </summary>
    public ClimateAestheticEffector SetLightCloudColoring(float val)
    {
        LightCloudColoring = val;
        _writeHistory["LightCloudColoring"] = true;
        return this;
    }

    public ClimateAestheticEffector SetCloudColorDay(Color col)
    {
        CloudColorDay = col;
        _writeHistory["CloudColorDay"] = true;
        return this;
    }

    public ClimateAestheticEffector SetCloudColorNight(Color col)
    {
        CloudColorNight = col;
        _writeHistory["CloudColorNight"] = true;
        return this;
    }

    public ClimateAestheticEffector SetMoonLightIntensity(float intensity)
    {
        NightMoonLightIntensity = intensity;
        _writeHistory["NightMoonLightIntensity"] = true;
        return this;
    }

    public ClimateAestheticEffector SetNightSkyMultiplier(float multiplier)
    {
        NightSkyMultiplier = multiplier;
        _writeHistory["NightSkyMultiplier"] = true;
        return this;
    }

    public ClimateAestheticEffector SetGlobalFogHeight(float height)
    {
        FogHeight = height;
        _writeHistory["FogHeight"] = true;
        return this;
    }

    public ClimateAestheticEffector SetSunMeshBrightness(float brightness)
    {
        DaySunMeshBrightness = brightness;
        _writeHistory["DaySunMeshBrightness"] = true;
        return this;
    }

    public ClimateAestheticEffector SetCloudGlow(float glow)
    {
        CloudGlow = glow;
        _writeHistory["CloudGlow"] = true;
        return this;
    }

    public ClimateAestheticEffector SetCloudShadowStrength(float strength)
    {
        CloudShadowStrength = strength;
        _writeHistory["CloudShadowStrength"] = true;
        return this;
    }

    /// <summary>
    /// Builds a new LutLerper from the path. The field it marks is of type LutLerper, which
    /// ApplyOverride logs as unsupported instead of blending.
    /// </summary>
    public ClimateAestheticEffector SetLUTPath(string LUTPath)
    {
        LutConfiguration = new LutLerper(LUTPath);
        _writeHistory["LutConfiguration"] = true;
        return this;
    }

    public ClimateAestheticEffector SetRayleighMultiplier(float rayleighMultiplier)
    {
        AtmosphereRayleighMultiplier = rayleighMultiplier;
        _writeHistory["AtmosphereRayleighMultiplier"] = true;
        return this;
    }

    public ClimateAestheticEffector SetScatterColor(Color scatteringColor)
    {
        AtmosphereScatteringColor = scatteringColor;
        _writeHistory["AtmosphereScatteringColor"] = true;
        return this;
    }

    public ClimateAestheticEffector SetAtmosphericFogginess(float fogginess)
    {
        AtmosphereFogginess = fogginess;
        _writeHistory["AtmosphereFogginess"] = true;
        return this;
    }

    public ClimateAestheticEffector SetAtmosphericHaziness(float haziness)
    {
        AtmosphereHaziness = haziness;
        _writeHistory["AtmosphereHaziness"] = true;
        return this;
    }

    public ClimateAestheticEffector SetContrast(float contrast)
    {
        AtmosphereContrast = contrast;
        _writeHistory["AtmosphereContrast"] = true;
        return this;
    }

    public ClimateAestheticEffector SetAtmosphericBrightness(float brightness)
    {
        AtmosphereBrightness = brightness;
        _writeHistory["AtmosphereBrightness"] = true;
        return this;
    }

    public ClimateAestheticEffector SetExposureMultiplier(float brightness)
    {
        ExposureMultiplier = brightness;
        _writeHistory["ExposureMultiplier"] = true;
        return this;
    }

    public ClimateAestheticEffector SetSkyBrightnessOverride(float brightness)
    {
        SkyBrightnessOverride = brightness;
        _writeHistory["SkyBrightnessOverride"] = true;
        return this;
    }

    public ClimateAestheticEffector SetSunLightIntensity(float brightness)
    {
        DaySunLightIntensity = brightness;
        _writeHistory["DaySunLightIntensity"] = true;
        return this;
    }

    public ClimateAestheticEffector SetDayAmbientColour(Color color)
    {
        DayAmbientColor = color;
        _writeHistory["DayAmbientColor"] = true;
        return this;
    }

    public ClimateAestheticEffector SetDaySunlightColour(Color color)
    {
        DaySunlightColor = color;
        _writeHistory["DaySunlightColor"] = true;
        return this;
    }

    public ClimateAestheticEffector SetMieMultiplier(float mie)
    {
        AtmosphereMieMultiplier = mie;
        _writeHistory["AtmosphereMieMultiplier"] = true;
        return this;
    }


    /// <summary>
    /// Takes a Color32, converted to Color on assignment, so each byte component b becomes b/255.
    /// </summary>
    public ClimateAestheticEffector SetNightAmbientColour(Color32 color)
    {
        NightAmbientColor = color;
        _writeHistory["NightAmbientColor"] = true;
        return this;
    }

    public ClimateAestheticEffector SetFogDensity(float density)
    {
        FogDensity = density;
        _writeHistory["FogDensity"] = true;
        return this;
    }

    public ClimateAestheticEffector SetGlobalFogDistance(float distance)
    {
        FogDistance = distance;
        _writeHistory["FogDistance"] = true;
        return this;
    }

    public ClimateAestheticEffector SetFogColor(Color color)
    {
        FogColor = color;
        _writeHistory["FogColor"] = true;
        return this;
    }

    public ClimateAestheticEffector SetFogHeightScale(float height)
    {
        FogHeightScale = height;
        _writeHistory["FogHeightScale"] = true;
        return this;
    }

    public ClimateAestheticEffector SetCloudBrightness(float cloudBrightness)
    {
        CloudBrightness = cloudBrightness;
        _writeHistory["CloudBrightness"] = true;
        return this;
    }

    public ClimateAestheticEffector SetCloudDensity(float cloudDensity)
    {
        CloudDensity = cloudDensity;
        _writeHistory["CloudDensity"] = true;
        return this;
    }

    public ClimateAestheticEffector SetCloudSharpness(float cloudSharpness)
    {
        CloudSharpness = cloudSharpness;
        _writeHistory["CloudSharpness"] = true;
        return this;
    }

    /// <summary>
    /// Overload of SetFogColor that sets whether FogColorAmbient ignores FogColor. Its history key
    /// is not among the reflected field names, so the indexer adds it as a new entry. Clear and
    /// ApplyOverride walk only the reflected names, so neither visits this entry.
    /// </summary>
    public ClimateAestheticEffector SetFogColor(bool inheritFromSkybox)
    {
        FogColorInheritFromSkybox = inheritFromSkybox;
        _writeHistory["FogColorInheritFromSkybox"] = true;
        return this;
    }

	
    /// <summary>
    /// Adds c2's values to this effector's, field by field, in place, and returns this. Colour
    /// channels, alpha included, are summed without clamping and can pass 1. To average n
    /// effectors, Copy Empty into a new instance, Add each one, then Divide(n); FogDensity values
    /// 0.01 and 0.03 sum to 0.04 and halve to 0.02. LutConfiguration, FogColorInheritFromSkybox and
    /// the write history stay untouched.
    /// </summary>
    public ClimateAestheticEffector Add(ClimateAestheticEffector c2)
    {
        this.AtmosphereScatteringColor += c2.AtmosphereScatteringColor;
        this.AtmosphereRayleighMultiplier += c2.AtmosphereRayleighMultiplier;
        this.AtmosphereMieMultiplier += c2.AtmosphereMieMultiplier;
        this.AtmosphereFogginess += c2.AtmosphereFogginess;
        this.AtmosphereHaziness += c2.AtmosphereHaziness;
        this.AtmosphereBrightness += c2.AtmosphereBrightness;
        this.AtmosphereContrast += c2.AtmosphereContrast;
        this.DaySunLightIntensity += c2.DaySunLightIntensity;
        this.DayAmbientColor += c2.DayAmbientColor;
        this.DaySunlightColor += c2.DaySunlightColor;
        this.DaySunMeshBrightness += c2.DaySunMeshBrightness;
        this.NightAmbientColor += c2.NightAmbientColor;
        this.NightSkyMultiplier += c2.NightSkyMultiplier;
        this.NightMoonLightIntensity += c2.NightMoonLightIntensity;
        this.FogColor += c2.FogColor;
        this.FogDensity += c2.FogDensity;
        this.FogDistance += c2.FogDistance;
        this.FogHeightScale += c2.FogHeightScale;
        this.FogHeight += c2.FogHeight;
        this.CloudBrightness += c2.CloudBrightness;
        this.CloudDensity += c2.CloudDensity;
        this.CloudSharpness += c2.CloudSharpness;
        this.CloudGlow += c2.CloudGlow;
        this.CloudShadowStrength += c2.CloudShadowStrength;
        this.CloudColorDay += c2.CloudColorDay;
        this.CloudColorNight += c2.CloudColorNight;
        this.LightCloudColoring += c2.LightCloudColoring;
        this.ExposureMultiplier += c2.ExposureMultiplier;
        this.SkyBrightnessOverride += c2.SkyBrightnessOverride;
        return this;
    }
   
    /// <summary>
    /// Divides every arithmetic field by f in place. With f of 0, nonzero values become positive or
    /// negative infinity and zeros become NaN, which IsNaN then reports.
    /// </summary>
    public ClimateAestheticEffector Divide(float f)
    {
        this.AtmosphereScatteringColor /= f;
        this.AtmosphereRayleighMultiplier /= f;
        this.AtmosphereMieMultiplier /= f;
        this.AtmosphereFogginess /= f;
        this.AtmosphereHaziness /= f;
        this.AtmosphereBrightness /= f;
        this.AtmosphereContrast /= f;
        this.DaySunLightIntensity /= f;
        this.DayAmbientColor /= f;
        this.DaySunlightColor /= f;
        this.DaySunMeshBrightness /= f;
        this.NightAmbientColor /= f;
        this.NightSkyMultiplier /= f;
        this.NightMoonLightIntensity /= f;
        this.FogColor /= f;
        this.FogDensity /= f;
        this.FogDistance /= f;
        this.FogHeightScale /= f;
        this.FogHeight /= f;
        this.CloudBrightness /= f;
        this.CloudDensity /= f;
        this.CloudSharpness /= f;
        this.CloudGlow /= f;
        this.CloudShadowStrength /= f;
        this.CloudColorDay /= f;
        this.CloudColorNight /= f;
        this.LightCloudColoring /= f;
        this.ExposureMultiplier /= f;
        this.SkyBrightnessOverride /= f;
        return this;
    }
    
    /// <summary>
    /// Scales by f through Divide(1 / f); for example, f = 2 divides by 0.5 and so doubles each
    /// value. With f = 0, 1 / f is infinite, so finite values become 0.
    /// </summary>
    public ClimateAestheticEffector Multiply(float f)
    {
        Divide(1 / f);
        return this;
    }

    /// <summary>
    /// Multiplies field by field in place, colours channel by channel. Multiplying by Unit changes
    /// nothing, and multiplying by Empty zeroes every arithmetic field.
    /// </summary>
    public ClimateAestheticEffector Multiply(ClimateAestheticEffector c2)
    {
        this.AtmosphereScatteringColor *= c2.AtmosphereScatteringColor;
        this.AtmosphereRayleighMultiplier *= c2.AtmosphereRayleighMultiplier;
        this.AtmosphereMieMultiplier *= c2.AtmosphereMieMultiplier;
        this.AtmosphereFogginess *= c2.AtmosphereFogginess;
        this.AtmosphereHaziness *= c2.AtmosphereHaziness;
        this.AtmosphereBrightness *= c2.AtmosphereBrightness;
        this.AtmosphereContrast *= c2.AtmosphereContrast;
        this.DaySunLightIntensity *= c2.DaySunLightIntensity;
        this.DayAmbientColor *= c2.DayAmbientColor;
        this.DaySunlightColor *= c2.DaySunlightColor;
        this.DaySunMeshBrightness *= c2.DaySunMeshBrightness;
        this.NightAmbientColor *= c2.NightAmbientColor;
        this.NightSkyMultiplier *= c2.NightSkyMultiplier;
        this.NightMoonLightIntensity *= c2.NightMoonLightIntensity;
        this.FogColor *= c2.FogColor;
        this.FogDensity *= c2.FogDensity;
        this.FogDistance *= c2.FogDistance;
        this.FogHeightScale *= c2.FogHeightScale;
        this.FogHeight *= c2.FogHeight;
        this.CloudBrightness *= c2.CloudBrightness;
        this.CloudDensity *= c2.CloudDensity;
        this.CloudSharpness *= c2.CloudSharpness;
        this.CloudShadowStrength *= c2.CloudShadowStrength;
        this.CloudGlow *= c2.CloudGlow;
        this.CloudColorDay *= c2.CloudColorDay;
        this.CloudColorNight *= c2.CloudColorNight;
        this.LightCloudColoring *= c2.LightCloudColoring;
        this.ExposureMultiplier *= c2.ExposureMultiplier;
        this.SkyBrightnessOverride *= c2.SkyBrightnessOverride;
        return this;
    }

    /// <summary>
    /// Null is unequal, the same reference is equal, and a different runtime type, a subclass
    /// included, is unequal. In every other case the field-by-field comparison decides.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        if (obj.GetType() != GetType())
        {
            return false;
        }
        return Equals((ClimateAestheticEffector) obj);
    }

    /// <summary>
    /// Liner lerp for the provided float value and the effector values, returning
    /// an effector 
    /// </summary>
    /// <param name="c1"></param>
    /// <param name="c2"></param>
    /// <param name="amount"></param>
    /// <param name="result"> the effector that will contain the result of the lerp</param>
    /// <param name="preserveWriteHistory">whether to reset the write history of the result (based on their combination)</param>
    /// <returns></returns>
    public static ClimateAestheticEffector Lerp(ClimateAestheticEffector c1, ClimateAestheticEffector c2,
        float amount, ref ClimateAestheticEffector result, bool preserveWriteHistory = false)
    {
        // With preserveWriteHistory, a field counts as written in result if either source wrote
        // it, so a later ApplyOverride with result as overrider blends the union. Without it,
        // result's history is left as it was, not reset.
        if (preserveWriteHistory)
        {
            foreach (string name in _fieldNames)
            {
                result._writeHistory[name] = c1._writeHistory[name] || c2._writeHistory[name];
            }
        }
        // Each field reads c1 and c2 before writing result, so result may be the same object as c1
        // or c2. amount is clamped to [0, 1]; for example, a FogHeight of -100 and 0 at amount
        // 0.25 gives -75. FogColorInheritFromSkybox is not blended and keeps result's value.
        result.AtmosphereScatteringColor =
            Color.Lerp(c1.AtmosphereScatteringColor, c2.AtmosphereScatteringColor, amount);
        result.AtmosphereRayleighMultiplier = Mathf.Lerp(c1.AtmosphereRayleighMultiplier,
            c2.AtmosphereRayleighMultiplier, amount);
        result.AtmosphereFogginess = Mathf.Lerp(c1.AtmosphereFogginess, c2.AtmosphereFogginess, amount);
        result.AtmosphereHaziness = Mathf.Lerp(c1.AtmosphereHaziness, c2.AtmosphereHaziness, amount);
        result.AtmosphereBrightness = Mathf.Lerp(c1.AtmosphereBrightness, c2.AtmosphereBrightness, amount);
        result.AtmosphereContrast = Mathf.Lerp(c1.AtmosphereContrast, c2.AtmosphereContrast, amount);
        result.AtmosphereMieMultiplier = Mathf.Lerp(c1.AtmosphereMieMultiplier, c2.AtmosphereMieMultiplier, amount);
        result.DaySunLightIntensity = Mathf.Lerp(c1.DaySunLightIntensity, c2.DaySunLightIntensity, amount);
        result.DayAmbientColor = Color.Lerp(c1.DayAmbientColor, c2.DayAmbientColor, amount);
        result.DaySunlightColor = Color.Lerp(c1.DaySunlightColor, c2.DaySunlightColor, amount);
        result.DaySunMeshBrightness = Mathf.Lerp(c1.DaySunMeshBrightness, c2.DaySunMeshBrightness, amount);
        result.NightAmbientColor = Color.Lerp(c1.NightAmbientColor, c2.NightAmbientColor, amount);
        result.NightSkyMultiplier = Mathf.Lerp(c1.NightSkyMultiplier, c2.NightSkyMultiplier, amount);
        result.NightMoonLightIntensity = Mathf.Lerp(c1.NightMoonLightIntensity, c2.NightMoonLightIntensity, amount);
        result.FogColor = Color.Lerp(c1.FogColor, c2.FogColor, amount);
        result.FogDensity = Mathf.Lerp(c1.FogDensity, c2.FogDensity, amount);
        result.FogDistance = Mathf.Lerp(c1.FogDistance, c2.FogDistance, amount);
        result.FogHeightScale = Mathf.Lerp(c1.FogHeightScale, c2.FogHeightScale, amount);
        result.FogHeight = Mathf.Lerp(c1.FogHeight, c2.FogHeight, amount);
        result.CloudBrightness = Mathf.Lerp(c1.CloudBrightness, c2.CloudBrightness, amount);
        result.CloudDensity = Mathf.Lerp(c1.CloudDensity, c2.CloudDensity, amount);
        result.CloudSharpness = Mathf.Lerp(c1.CloudSharpness, c2.CloudSharpness, amount);
        result.CloudGlow = Mathf.Lerp(c1.CloudGlow, c2.CloudGlow, amount);
        result.CloudShadowStrength = Mathf.Lerp(c1.CloudShadowStrength, c2.CloudShadowStrength, amount);
        result.CloudColorDay = Color.Lerp(c1.CloudColorDay, c2.CloudColorDay, amount);
        result.CloudColorNight = Color.Lerp(c1.CloudColorNight, c2.CloudColorNight, amount);
        result.LightCloudColoring = Mathf.Lerp(c1.LightCloudColoring, c2.LightCloudColoring, amount);
        // Both c1 and c2 need a LutConfiguration here, since FirstPath is read from each. Every
        // call builds a new LutLerper from those two paths and the amount.
        result.LutConfiguration = new LutLerper(c1.LutConfiguration.FirstPath, c2.LutConfiguration.FirstPath, amount);
        result.ExposureMultiplier = Mathf.Lerp(c1.ExposureMultiplier, c2.ExposureMultiplier, amount);
        result.SkyBrightnessOverride = Mathf.Lerp(c1.SkyBrightnessOverride, c2.SkyBrightnessOverride,
            amount);
        return result;
    }

    /// <summary>
    /// Subtracts c2 from this effector field by field, in place, and returns this; colours may go
    /// below zero because nothing clamps them. Copying a into a new instance and then calling
    /// Subtract(b) gives the per-field difference between a and b.
    /// </summary>
    public ClimateAestheticEffector Subtract(ClimateAestheticEffector c2)
    {
        this.AtmosphereScatteringColor -= c2.AtmosphereScatteringColor;
        this.AtmosphereRayleighMultiplier -= c2.AtmosphereRayleighMultiplier;
        this.AtmosphereMieMultiplier -= c2.AtmosphereMieMultiplier;
        this.AtmosphereFogginess -= c2.AtmosphereFogginess;
        this.AtmosphereHaziness -= c2.AtmosphereHaziness;
        this.AtmosphereBrightness -= c2.AtmosphereBrightness;
        this.AtmosphereContrast -= c2.AtmosphereContrast;
        this.DaySunLightIntensity -= c2.DaySunLightIntensity;
        this.DayAmbientColor -= c2.DayAmbientColor;
        this.DaySunlightColor -= c2.DaySunlightColor;
        this.DaySunMeshBrightness -= c2.DaySunMeshBrightness;
        this.NightAmbientColor -= c2.NightAmbientColor;
        this.NightSkyMultiplier -= c2.NightSkyMultiplier;
        this.NightMoonLightIntensity -= c2.NightMoonLightIntensity;
        this.FogColor -= c2.FogColor;
        this.FogDensity -= c2.FogDensity;
        this.FogDistance -= c2.FogDistance;
        this.FogHeightScale -= c2.FogHeightScale;
        this.FogHeight -= c2.FogHeight;
        this.CloudBrightness -= c2.CloudBrightness;
        this.CloudDensity -= c2.CloudDensity;
        this.CloudSharpness -= c2.CloudSharpness;
        this.CloudGlow -= c2.CloudGlow;
        this.CloudShadowStrength -= c2.CloudShadowStrength;
        this.CloudColorDay -= c2.CloudColorDay;
        this.CloudColorNight -= c2.CloudColorNight;
        this.LightCloudColoring -= c2.LightCloudColoring;
        this.ExposureMultiplier -= c2.ExposureMultiplier;
        this.SkyBrightnessOverride -= c2.SkyBrightnessOverride;
        return this;
    }
    
    /// <summary>
    /// Set all the values of this effector to be the same as effector c2
    /// </summary>
    public ClimateAestheticEffector Copy(ClimateAestheticEffector c2)
    {
        // The history is rebuilt entry by entry from c2, so this effector ends with exactly c2's
        // keys and flags.
        this._writeHistory.Clear();
        foreach (var v in c2._writeHistory)
        {
            this._writeHistory.Add(v.Key, v.Value);
        }

        this.AtmosphereScatteringColor = c2.AtmosphereScatteringColor;
        this.AtmosphereRayleighMultiplier = c2.AtmosphereRayleighMultiplier;
        this.AtmosphereMieMultiplier = c2.AtmosphereMieMultiplier;
        this.AtmosphereFogginess = c2.AtmosphereFogginess;
        this.AtmosphereHaziness = c2.AtmosphereHaziness;
        this.AtmosphereBrightness = c2.AtmosphereBrightness;
        this.AtmosphereContrast = c2.AtmosphereContrast;
        this.DaySunLightIntensity = c2.DaySunLightIntensity;
        this.DayAmbientColor = c2.DayAmbientColor;
        this.DaySunlightColor = c2.DaySunlightColor;
        this.DaySunMeshBrightness = c2.DaySunMeshBrightness;
        this.NightAmbientColor = c2.NightAmbientColor;
        this.NightSkyMultiplier = c2.NightSkyMultiplier;
        this.NightMoonLightIntensity = c2.NightMoonLightIntensity;
        this.FogColor = c2.FogColor;
        this.FogDensity = c2.FogDensity;
        this.FogDistance = c2.FogDistance;
        this.FogHeightScale = c2.FogHeightScale;
        this.FogHeight = c2.FogHeight;
        this.CloudBrightness = c2.CloudBrightness;
        this.CloudDensity = c2.CloudDensity;
        this.CloudSharpness = c2.CloudSharpness;
        this.CloudGlow = c2.CloudGlow;
        this.CloudShadowStrength = c2.CloudShadowStrength;
        this.CloudColorDay = c2.CloudColorDay;
        this.CloudColorNight = c2.CloudColorNight;
        this.LightCloudColoring = c2.LightCloudColoring;
        // LutConfiguration is taken from c2 by plain assignment, unlike Lerp, which builds a new
        // LutLerper.
        this.LutConfiguration = c2.LutConfiguration;
        this.ExposureMultiplier = c2.ExposureMultiplier;
        this.SkyBrightnessOverride = c2.SkyBrightnessOverride;

        return this;
    }

}
