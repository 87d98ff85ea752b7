/*
 * Scales this element's starting alpha by the alpha of the nearest ancestor MasterColor; for
 * example, 0.5 times 0.4 gives 0.2.
 */
using UnityEngine;
using Assets.Scripts.UI;

public class SlaveAlpha : MonoBehaviour {

    private MasterColor _masterColor;
    private CanvasRenderer _canvasRenderer;
	private float _startingAlpha;

	void Awake()
	{
		_canvasRenderer = GetComponent<CanvasRenderer>();
		_startingAlpha = _canvasRenderer.GetAlpha();
		_masterColor = transform.GetComponentInAncestors<MasterColor>();
		_masterColor._onAlphaChange += OnAlphaChange;
		// Applies the master's current alpha immediately.
		_masterColor.Refresh();

	}

	void OnAlphaChange(float f)
	{
		if (_canvasRenderer)
			_canvasRenderer.SetAlpha(f*_startingAlpha);
	}
}
