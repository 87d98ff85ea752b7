/*
 * Splits pointer clicks by mouse button into three UnityEvents; OptionsControlAssigner uses the
 * left click to start listening for a new binding and the right click to clear it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class OptionsAssignerButton : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
    public UnityEvent OnLeftClick;

    public UnityEvent OnRightClick;

    public UnityEvent OnMiddleClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            this.OnLeftClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            this.OnRightClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            this.OnMiddleClick.Invoke();
        }
    }
}
