// Stand-in for Unity's engine (UnityEngine): AudioHighPassFilter holding its cutoff.
namespace UnityEngine
{
    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}
