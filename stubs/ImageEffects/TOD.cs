// Stand-in for Time of Day (TOD_Sky, TOD_Rays): the sky's parameter blocks; nothing is rendered.
using UnityEngine;

public class TOD_Sky : MonoBehaviour
{
    public static TOD_Sky Instance { get; private set; }

    public TOD_CycleParameters Cycle = new TOD_CycleParameters();
    public TOD_WorldParameters World = new TOD_WorldParameters();
    public TOD_AtmosphereParameters Atmosphere = new TOD_AtmosphereParameters();
    public TOD_DayParameters Day = new TOD_DayParameters();
    public TOD_NightParameters Night = new TOD_NightParameters();
    public TOD_SunParameters Sun = new TOD_SunParameters();
    public TOD_MoonParameters Moon = new TOD_MoonParameters();
    public TOD_StarParameters Stars = new TOD_StarParameters();
    public TOD_CloudParameters Clouds = new TOD_CloudParameters();
    public TOD_LightParameters Light = new TOD_LightParameters();
    public TOD_Components Components = new TOD_Components();

    // 0 at night, rising to 1 at noon.
    private float Daylight => Mathf.Clamp01(Mathf.Sin((Cycle.Hour - 6f) / 12f * Mathf.PI));

    /// <summary>
    /// Here only the hour sets this: Hour 12 gives Day.AmbientColor, and Hour 6 or earlier or 18 or
    /// later gives Night.AmbientColor.
    /// </summary>
    public Color AmbientColor => Color.Lerp(Night.AmbientColor, Day.AmbientColor, Daylight);

    public Color SampleFogColor(bool directional)
    {
        // The directional argument is ignored, and with the default settings at Hour 12 the fog
        // colour is opaque white.
        Color color = Color.Lerp(Night.AmbientColor, Atmosphere.ScatteringColor * Atmosphere.Brightness, Daylight);
        color.a = 1f;
        return color;
    }

    // Nothing is rendered, so there is no fog, ambient light or reflection to refresh.
    public void UpdateFog()
    {
    }

    public void UpdateAmbient()
    {
    }

    public void UpdateReflection()
    {
    }

    private void Awake()
    {
        // The light object is made here at wake, so Components.Light is null until Awake has run.
        Components.Light = new GameObject("Light");
        Components.Light.AddComponent<UnityEngine.Light>();
        Components.Light.transform.SetParent(transform);
    }

    private void OnEnable()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}

public class TOD_CycleParameters
{
    public float Hour = 12f;
}

public class TOD_WorldParameters
{
    public float ZeroLevel;
}

public class TOD_AtmosphereParameters
{
    public Color ScatteringColor = Color.white;
    public float RayleighMultiplier = 1f;
    public float MieMultiplier = 1f;
    public float Haziness = 0.5f;
    public float Contrast = 1f;
    public float Brightness = 1f;
    public float Fogginess;
}

public class TOD_DayParameters
{
    public Color AmbientColor = new Color(0.5f, 0.5f, 0.5f);
    public Color CloudColor = Color.white;
}

public class TOD_NightParameters
{
    public Color AmbientColor = new Color(0.1f, 0.1f, 0.15f);
    public Color CloudColor = new Color(0.5f, 0.5f, 0.5f);
    public float SkyMultiplier = 0.1f;
}

public class TOD_SunParameters
{
    public Color LightColor = Color.white;
    public float LightIntensity = 1f;
    public float MeshBrightness = 1f;
}

public class TOD_MoonParameters
{
    public float LightIntensity = 0.1f;
}

public class TOD_StarParameters
{
    public float Brightness = 1f;
}

public class TOD_CloudParameters
{
    public float Brightness = 1f;
    public float Sharpness = 1f;
    public float Density = 1f;
    public float Glow = 1f;
    public float ShadowStrength;
}

public class TOD_LightParameters
{
    public float CloudColoring = 1f;
}

public class TOD_Components
{
    public GameObject Light;
}

public class TOD_Rays : MonoBehaviour
{
}
