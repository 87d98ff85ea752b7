// Stand-in for Unity's engine (UnityEngine): Sprite (no image data) and FontStyle.
namespace UnityEngine
{
    public class Sprite : Object
    {
        // Where the sprite sits in its texture, in pixels; empty for a placeholder.
        public Rect rect { get; internal set; }
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }
}
