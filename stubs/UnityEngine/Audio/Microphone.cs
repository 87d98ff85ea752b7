// Stand-in for Unity's engine (UnityEngine): Microphone with one recording device, which hears a
// steady 440 Hz tone; its clip fills as game time passes.
namespace UnityEngine
{
    public enum UserAuthorization
    {
        Microphone = 2
    }

    public static class Microphone
    {
        private const string Device = "Microphone";

        private static AudioClip _clip;
        private static float _startTime;
        private static long _written;

        public static string[] devices => new[] { Device };

        // A null name means the default device, which is the only one. It records in a loop.
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (deviceName != null && deviceName != Device)
            {
                return null;
            }
            _clip = AudioClip.Create(Device, lengthSec * frequency, 1, frequency, false);
            _startTime = Time.time;
            _written = 0;
            return _clip;
        }

        public static void End(string deviceName)
        {
            if (deviceName == null || deviceName == Device)
            {
                _clip = null;
            }
        }

        public static bool IsRecording(string deviceName)
        {
            return _clip != null && (deviceName == null || deviceName == Device);
        }

        // Writes the samples heard since the last call, then gives the write position in the clip.
        public static int GetPosition(string deviceName)
        {
            if (!IsRecording(deviceName))
            {
                return 0;
            }
            long now = (long)(Mathf.Max(0f, Time.time - _startTime) * _clip.frequency);
            long from = System.Math.Max(_written, now - _clip.samples);
            if (now > from)
            {
                var heard = new float[now - from];
                for (int i = 0; i < heard.Length; i++)
                {
                    heard[i] = 0.5f * Mathf.Sin(2f * Mathf.PI * 440f * ((from + i) % _clip.frequency) / _clip.frequency);
                }
                _clip.SetData(heard, (int)(from % _clip.samples));
            }
            _written = now;
            return (int)(now % _clip.samples);
        }

        // Any frequency is supported (Unity's 0, 0).
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }
    }
}
