// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects); nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Antialiasing : MonoBehaviour
    {
    }

    public class ScreenOverlay : MonoBehaviour
    {
        public enum OverlayBlendMode
        {
            Additive,
            ScreenBlend,
            Multiply,
            Overlay,
            AlphaBlend
        }

        public OverlayBlendMode blendMode = OverlayBlendMode.Overlay;
        public float intensity = 1f;
        public Texture texture;
    }
}
