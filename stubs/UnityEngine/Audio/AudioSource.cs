// Stand-in for Unity's engine (UnityEngine): AudioSource, a player with no sound device that keeps its state.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public float spatialBlend;
        public float dopplerLevel = 1f;
        public AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void PlayDelayed(float delay)
        {
            Play();
        }

        public void Stop()
        {
            isPlaying = false;
        }

        /// <summary>
        /// Stand-in hook (there is no sound device): the clip of the last one-shot played.
        /// </summary>
        public AudioClip LastOneShot { get; private set; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            LastOneShot = clip;
        }
    }
}
