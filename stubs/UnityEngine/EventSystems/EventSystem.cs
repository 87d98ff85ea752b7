// Stand-in for Unity's UI (UnityEngine.EventSystems): UIBehaviour and EventSystem.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        // The pointer of this system: the PointerEventData most recently made for it.
        internal PointerEventData Pointer;

        // The first enabled event system, or null when there is none.
        public static EventSystem current => _systems.Count > 0 ? _systems[0] : null;

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            base.OnDisable();
        }

        // True while the pointer is over some UI object; with no input device, only when code or a
        // test has set pointerEnter on this system's pointer.
        public bool IsPointerOverGameObject() => Pointer != null && Pointer.pointerEnter != null;
    }
}
