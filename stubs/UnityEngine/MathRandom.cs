// Stand-in for Unity's engine (UnityEngine): Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object _lock = new object();
        private static int _seed = Environment.TickCount;
        /// <summary>
        /// Every draw comes from System.Random, so a given seed repeats its sequence here but does
        /// not give the numbers Unity's own generator gives for that seed.
        /// </summary>
        private static System.Random _rng = new System.Random(_seed);

        public static int seed
        {
            get => _seed;
            set
            {
                lock (_lock)
                {
                    _seed = value;
                    _rng = new System.Random(value);
                }
            }
        }

        private static int Next(int min, int max)
        {
            lock (_lock)
            {
                return _rng.Next(min, max);
            }
        }

        private static double NextDouble()
        {
            lock (_lock)
            {
                return _rng.NextDouble();
            }
        }

        // A float in [0, 1], both ends included.
        public static float value => Next(0, (1 << 24) + 1) / (float)(1 << 24);

        // min and max both included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // min included, max excluded; returns min when the range is empty.
        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return Next(min, max);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do
                {
                    p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                }
                while (p.sqrMagnitude > 1f);
                return p;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 p;
                do
                {
                    p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                }
                while (p.sqrMagnitude > 1f);
                return p;
            }
        }

        // A uniformly distributed rotation.
        public static Quaternion rotation
        {
            get
            {
                double u1 = NextDouble(), u2 = NextDouble() * 2.0 * Math.PI, u3 = NextDouble() * 2.0 * Math.PI;
                double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }
}
