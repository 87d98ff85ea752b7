// Stand-in for Unity's engine (UnityEngine): QualitySettings and RenderSettings, holding what the options set.
namespace UnityEngine
{
    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    public enum ShadowProjection
    {
        CloseFit = 0,
        StableFit = 1
    }

    public enum BlendWeights
    {
        OneBone = 1,
        TwoBones = 2,
        FourBones = 4
    }

    public static class QualitySettings
    {
        private static int _level = 3;

        public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

        public static AnisotropicFiltering anisotropicFiltering;
        public static int maxQueuedFrames = 2;
        public static int shadowCascades = 4;
        public static float shadowDistance = 150f;
        public static ShadowProjection shadowProjection = ShadowProjection.StableFit;
        public static BlendWeights blendWeights = BlendWeights.FourBones;
        public static bool realtimeReflectionProbes = true;
        public static bool softVegetation = true;
        public static bool softParticles = true;
        public static int masterTextureLimit;
        public static int vSyncCount = 1;
        public static int pixelLightCount = 4;

        public static int GetQualityLevel()
        {
            return _level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            // applyExpensiveChanges is ignored and only the level index changes. In Unity,
            // switching level also loads that level's settings into the other properties; here
            // those fields keep whatever was last assigned to them.
            _level = Mathf.Clamp(index, 0, names.Length - 1);
        }
    }

    public static class RenderSettings
    {
        public static bool fog;
    }
}
