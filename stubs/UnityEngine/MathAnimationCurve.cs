// Stand-in for Unity's engine (UnityEngine): AnimationCurve, Keyframe and WrapMode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Has no Default or Once; in Unity, Once shares the value 1 with Clamp and Default is 0.
    /// </summary>
    public enum WrapMode
    {
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    /// <summary>
    /// Carries no weights or weighted mode, so every segment is evaluated unweighted; Unity's
    /// Keyframe also has inWeight, outWeight and weightedMode.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        private float _time;
        private float _value;
        private float _inTangent;
        private float _outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            _time = time;
            _value = value;
            _inTangent = inTangent;
            _outTangent = outTangent;
        }

        public float time { get => _time; set => _time = value; }
        public float value { get => _value; set => _value = value; }
        public float inTangent { get => _inTangent; set => _inTangent = value; }
        public float outTangent { get => _outTangent; set => _outTangent = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        private readonly List<Keyframe> _keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        // Copies in both directions, kept sorted by time.
        public Keyframe[] keys
        {
            get => _keys.ToArray();
            set
            {
                _keys.Clear();
                if (value != null)
                {
                    _keys.AddRange(value);
                }
                _keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // With equal start and end times this still builds two keys with zero slope, whereas
            // Unity returns a curve with the single key (timeStart, valueStart).
            float slope = timeStart == timeEnd ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        // Sets a key's tangents to a blend of the slopes to its neighbours; weight 0 gives their mean.
        public void SmoothTangents(int index, float weight)
        {
            if (index < 0 || index >= _keys.Count)
            {
                return;
            }
            Keyframe key = _keys[index];
            float inSlope = index > 0 ? Slope(_keys[index - 1], key) : 0f;
            float outSlope = index < _keys.Count - 1 ? Slope(key, _keys[index + 1]) : 0f;
            if (index == 0)
            {
                inSlope = outSlope;
            }
            if (index == _keys.Count - 1)
            {
                outSlope = inSlope;
            }
            float tangent = (1f + weight) * 0.5f * inSlope + (1f - weight) * 0.5f * outSlope;
            key.inTangent = tangent;
            key.outTangent = tangent;
            _keys[index] = key;
        }

        private static float Slope(Keyframe a, Keyframe b) => b.time == a.time ? 0f : (b.value - a.value) / (b.time - a.time);

        public float Evaluate(float time)
        {
            int count = _keys.Count;
            if (count == 0)
            {
                return 0f;
            }
            Keyframe first = _keys[0];
            Keyframe last = _keys[count - 1];
            if (count == 1)
            {
                return first.value;
            }
            float span = last.time - first.time;
            if (time < first.time)
            {
                time = Wrap(preWrapMode, time, first.time, span);
            }
            else if (time > last.time)
            {
                time = Wrap(postWrapMode, time, first.time, span);
            }
            if (time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }
            int i = 1;
            while (_keys[i].time < time)
            {
                i++;
            }
            return Hermite(_keys[i - 1], _keys[i], time);
        }

        private static float Wrap(WrapMode mode, float time, float start, float span)
        {
            if (span <= 0f)
            {
                return start;
            }
            switch (mode)
            {
                case WrapMode.Loop:
                    return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong:
                    return start + Mathf.PingPong(time - start, span);
                default:
                    return time;
            }
        }

        // Cubic Hermite segment; an infinite tangent makes the segment a step.
        private static float Hermite(Keyframe a, Keyframe b, float time)
        {
            float dt = b.time - a.time;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }
            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }
}
