// Stand-in for Unity's engine (UnityEngine): Texture and Texture2D, holding pixels.
namespace UnityEngine
{
    /// <summary>
    /// Keeps pixels in a row-major array; out-of-range coordinates always clamp here, whereas Unity
    /// clamps or repeats them by the texture's wrapMode.
    /// </summary>
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)] = color;
        }

        public Color GetPixel(int x, int y)
        {
            return _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }

        // u and v run from 0 to 1 over the texture; texel centres sit at half steps, edges clamp.
        public Color GetPixelBilinear(float u, float v)
        {
            if (width == 0 || height == 0)
            {
                return Color.clear;
            }
            float x = u * width - 0.5f;
            float y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x);
            int y0 = Mathf.FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;
            var bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }
    }
}
