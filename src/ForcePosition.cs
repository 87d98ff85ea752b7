/*
 * Pins a UI element's local Y to zero on Start, and ForceY sets local Y while keeping X and Z
 * unchanged.
 */
using UnityEngine;

public class ForcePosition : MonoBehaviour
{
    private RectTransform _transform;
    public bool KillOnStart;

    void Start()
    {
        _transform = GetComponent<RectTransform>();
        // Start must run first, because ForceY reads the RectTransform cached on the line above.
        ForceY(0);
    }

    public void ForceY(float y)
    {
        _transform.localPosition = new Vector3(_transform.localPosition.x, y, _transform.localPosition.z);
    }
}
