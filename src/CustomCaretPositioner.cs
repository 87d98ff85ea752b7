/*
 * Polls every quarter second for a LayoutElement among its children. When one appears, it sets
 * that object's RectTransform offsets from the four fields once and then destroys itself, which
 * also ends the polling.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomCaretPositioner : MonoBehaviour
{
    public float Top;
    public float Bottom = 16f;
    public float Left = 10f;
    public float Right = 10f;

	// Use this for initialization
	void Awake () 
    {
        InvokeRepeating("Think", 0, .25f);
	}

    void Think()
    {
        var layout = GetComponentInChildren<LayoutElement>();
        if (!layout)
            return;

        var caretRect = layout.GetComponent<RectTransform>();

        caretRect.offsetMin = new Vector2(Left, Bottom);
        caretRect.offsetMax = new Vector2(Right, Top);

        Object.Destroy(this);
    }
}
