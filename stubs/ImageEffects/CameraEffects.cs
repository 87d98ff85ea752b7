// Stand-in for camera effect packages (SSAO Pro, SE Natural Bloom & Dirty Lens, Deluxe Eye Adaptation); nothing is rendered.
using UnityEngine;

public class SSAOPro : MonoBehaviour
{
}

public class SENaturalBloomAndDirtyLens : MonoBehaviour
{
}

public class DeluxeEyeAdaptation : MonoBehaviour
{
    public float m_SkyBrightness = 1f;
    public DeluxeEyeAdaptationLogic m_Logic = new DeluxeEyeAdaptationLogic();
}

public class DeluxeEyeAdaptationLogic
{
    public float m_BrightnessMultiplier = 1f;
}
