// Stand-in for Unity's UI (UnityEngine.EventSystems): the data passed to event handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            if (eventSystem != null)
            {
                eventSystem.Pointer = this;
            }
        }

        public InputButton button { get; set; }

        // -1 is the left mouse button, -2 the right and -3 the middle.
        public int pointerId { get; set; } = -1;

        public Vector2 position { get; set; }

        public GameObject pointerEnter { get; set; }

        public GameObject pointerDrag { get; set; }
    }
}
