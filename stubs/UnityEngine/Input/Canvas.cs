// Stand-in for Unity's engine (UnityEngine): Canvas, CanvasGroup and CanvasRenderer, which draw nothing and keep the values set on them.
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class Canvas : Behaviour
    {
        // A screen-space canvas covers the whole screen.
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class CanvasRenderer : Component
    {
        private Color _color = Color.white;

        public void SetColor(Color color) => _color = color;

        public Color GetColor() => _color;

        public void SetAlpha(float alpha) => _color.a = alpha;

        public float GetAlpha() => _color.a;
    }
}
