// Stand-in for Unity's engine (UnityEngine): ParticleSystem; nothing is simulated, play state, emission settings and emitted counts are held.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float emissionRate = 10f;
        public bool enableEmission = true;
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Clear()
        {
            particleCount = 0;
        }

        public void Emit(int count)
        {
            particleCount += count;
        }
    }
}
