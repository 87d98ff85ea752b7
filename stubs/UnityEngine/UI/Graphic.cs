// Stand-in for Unity's UI (UnityEngine.UI): Graphic, Text and Image, which draw nothing and keep the values set on them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        // The nearest Canvas on this object or above it.
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class Text : Graphic
    {
        private string _text = string.Empty;

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public int fontSize { get; set; } = 14;

        public FontStyle fontStyle { get; set; }
    }

    public class Image : Graphic
    {
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }

        // Sizes the image to its sprite's pixel size.
        public void SetNativeSize()
        {
            if (sprite != null)
            {
                var rectTransform = (RectTransform)transform;
                rectTransform.anchorMax = rectTransform.anchorMin;
                rectTransform.sizeDelta = sprite.rect.size;
            }
        }
    }
}
