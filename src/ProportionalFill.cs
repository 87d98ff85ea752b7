/*
 * Each frame, in the editor as well, sizes this RectTransform to a fraction of the screen; for
 * example, 1920x1080 with proportions (0.5,0.25) gives 960x270.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ProportionalFill : MonoBehaviour
{
	public Vector2 Proportions;

    private RectTransform _transform;
	void Start ()
	{
	    _transform = GetComponent<RectTransform>();
    }

	void Update () {
	    _transform.sizeDelta = new Vector2(Screen.width * Proportions.x, Screen.height * Proportions.y);
	}
}
