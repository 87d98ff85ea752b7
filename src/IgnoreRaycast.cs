/*
 * Filters raycasts so the element receives pointer events only while visible: a MasterColor target
 * alpha above zero, a CanvasGroup alpha above zero, or, with UseActive set, being active in the
 * hierarchy.
 */
using Assets.Scripts.UI;
using UnityEngine;

public class IgnoreRaycast : MonoBehaviour, ICanvasRaycastFilter
{
    private MasterColor _master;
    private CanvasGroup _canvasGroup;
    public bool UseActive;

	void Start () {
	    _master = GetComponent<MasterColor>();
	    if (!_master)
	        _master = GetComponentInChildren<MasterColor>();
	    _canvasGroup = GetComponent<CanvasGroup>();
	}

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        if (_master)
        {
            // The target colour is checked rather than the current one, so a fading-in element
            // accepts hits at once.
            if (!Mathf.Approximately(_master.TargetColor.a, 0f))
            {
                return true;
            }
        }
        if (_canvasGroup && !Mathf.Approximately(_canvasGroup.alpha, 0))
        {
            return true;
        }

        if (UseActive && gameObject.activeInHierarchy)
        {
            return true;
        }
        return false;
    }
}
