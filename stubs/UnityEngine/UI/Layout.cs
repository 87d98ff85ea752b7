// Stand-in for Unity's UI (UnityEngine.UI): layout components, which lay nothing out (no renderer).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GridLayoutGroup : UIBehaviour
    {
    }

    public class LayoutElement : UIBehaviour
    {
    }
}
