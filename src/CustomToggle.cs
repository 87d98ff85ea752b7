/*
 * Each frame sets the toggle graphic's alpha to an ancestor CanvasGroup's alpha when the toggle is
 * on, and to zero when it is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomToggle : Toggle
{
    private CanvasGroup _canvasGroup;

    protected override void OnEnable()
    {
        base.OnEnable();
        this._canvasGroup = transform.GetComponentInAncestors<CanvasGroup>();
    }

    private void Update()
    {
        if (this._canvasGroup)
        {
            this.graphic.canvasRenderer.SetAlpha(this._canvasGroup.alpha * (base.isOn ? 1 : 0));
        }
    }
}
