// Stand-in for Unity's engine (UnityEngine): AudioClip holding its samples.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] _data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The stream flag is ignored, so every clip holds all lengthSamples × channels samples
            // at once, unlike Unity, where a streamed clip is fed by a reader callback.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = _data.Length == 0 ? 0f : _data[(offsetSamples * channels + i) % _data.Length];
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length && _data.Length > 0; i++)
            {
                _data[(offsetSamples * channels + i) % _data.Length] = data[i];
            }
            return true;
        }
    }
}
