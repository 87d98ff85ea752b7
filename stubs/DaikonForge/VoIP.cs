// Stand-in for DaikonForge VoIP (DaikonForge.VoIP): the microphone device base, sample buffers and resampling.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DaikonForge.VoIP
{
    /// <summary>
    /// Only Wide is defined in this stub, and GetFrequency turns it into 16000.
    /// </summary>
    public enum FrequencyMode
    {
        Wide = 16000
    }

    public delegate void AudioBufferReadyHandler(BigArray<float> samples, int frequency);

    public abstract class AudioInputDeviceBase : MonoBehaviour
    {
        /// <summary>Raised with each chunk of recorded samples and their frequency.</summary>
        public event AudioBufferReadyHandler BufferReady;

        public virtual void StartRecording()
        {
        }

        public virtual void StopRecording()
        {
        }

        protected void bufferReady(BigArray<float> samples, int frequency)
        {
            BufferReady?.Invoke(samples, frequency);
        }
    }

    public class BigArray<T>
    {
        private T[] _items;

        /// <summary>The second argument is unused: one plain array holds the items.</summary>
        public BigArray(int length, int elementSize)
        {
            _items = new T[length];
        }

        public int Length => _items.Length;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Resize(int newLength)
        {
            Array.Resize(ref _items, newLength);
        }

        /// <summary>Offsets and count are in bytes, as with Buffer.BlockCopy.</summary>
        public void CopyFrom(T[] source, int sourceOffset, int destOffset, int count)
        {
            Buffer.BlockCopy(source, sourceOffset, _items, destOffset, count);
        }
    }

    public static class TempArray<T>
    {
        private static readonly Dictionary<int, Stack<T[]>> _pool = new Dictionary<int, Stack<T[]>>();

        public static T[] Obtain(int length)
        {
            return _pool.TryGetValue(length, out Stack<T[]> stack) && stack.Count > 0 ? stack.Pop() : new T[length];
        }

        public static void Release(T[] array)
        {
            if (!_pool.TryGetValue(array.Length, out Stack<T[]> stack))
            {
                _pool[array.Length] = stack = new Stack<T[]>();
            }
            stack.Push(array);
        }
    }

    public static class AudioUtils
    {
        public static int GetFrequency(FrequencyMode mode)
        {
            return (int)mode;
        }

        /// <summary>Linear resampling in place; the array is resized to the new sample count.</summary>
        public static void Resample(BigArray<float> samples, int fromFrequency, int toFrequency)
        {
            if (fromFrequency == toFrequency || samples.Length == 0)
            {
                return;
            }
            float[] source = new float[samples.Length];
            for (int i = 0; i < source.Length; i++)
            {
                source[i] = samples[i];
            }
            int length = Mathf.Max(1, (int)((long)source.Length * toFrequency / fromFrequency));
            samples.Resize(length);
            float step = (float)fromFrequency / toFrequency;
            for (int i = 0; i < length; i++)
            {
                float position = i * step;
                int index = Mathf.Min((int)position, source.Length - 1);
                int next = Mathf.Min(index + 1, source.Length - 1);
                samples[i] = Mathf.Lerp(source[index], source[next], position - index);
            }
        }
    }
}
