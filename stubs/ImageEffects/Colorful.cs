// Stand-in for the Colorful image effects (namespace Colorful): the settings the code sets; nothing is rendered.
using UnityEngine;

namespace Colorful
{
    public class Vintage : MonoBehaviour
    {
        /// <summary>
        /// Only Toaster is defined here, while the Colorful package's own enum lists many more
        /// filters.
        /// </summary>
        public enum InstragramFilter
        {
            Toaster
        }
    }

    public class VintageFast : MonoBehaviour
    {
        public Vintage.InstragramFilter Filter;
        public float Amount = 1f;
    }

    public class Technicolor : MonoBehaviour
    {
        public float Exposure = 4f;
        public Vector3 Balance = new Vector3(0.25f, 0.25f, 0.25f);
        public float Amount = 0.5f;
    }

    public class AnalogTV : MonoBehaviour
    {
        public float NoiseIntensity = 0.5f;
        public float ScanlinesIntensity = 2f;
        public int ScanlinesCount = 768;
        public float Distortion = 0.2f;
        public float CubicDistortion = 0.6f;
        public float Scale = 0.8f;
    }

    public class CCLevelsConfig
    {
    }
}
