/*
 * Scrolls a Scrollbar by mouse wheel only while the pointer, tracked by the enter and exit events,
 * is over this element.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MouseDrivenScrollbar : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public float Sensitivity = 1f;
	public Scrollbar Scrollbar;

	public bool MouseIsOver;

	void Start()
	{
	}
	
	void Update()
	{
		if (MouseIsOver)
		{
			var mouseInput = Input.GetAxis("Mouse ScrollWheel");
			// With Sensitivity 0.5, a wheel input of 0.1 adds 0.2 in that frame.
			Scrollbar.value += Mathf.Clamp(mouseInput / Sensitivity, -1f, 1f);
		}
	}

	public void OnPointerEnter(PointerEventData data)
	{
		MouseIsOver = true;
	}

	public void OnPointerExit(PointerEventData data)
	{
		MouseIsOver = false;
	}
}
