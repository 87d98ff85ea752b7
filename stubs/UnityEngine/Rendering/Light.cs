// Stand-in for Unity's engine (UnityEngine): Light and WindZone, holding their settings.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }

    public class WindZone : Component
    {
        public float windMain;
        public float windTurbulence;
        public float windPulseMagnitude;
        public float windPulseFrequency;
    }
}
