/*
 * Eases a CanvasRenderer's RGB toward TargetColor every frame and leaves its alpha alone; on the
 * first frame after enabling, it snaps straight to the target.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorLerp : MonoBehaviour
{
    public Color TargetColor = Color.white;
    public float Speed = .1f;

    private Color _currentColor;

    private bool _hasSetImmediate = false;
    private CanvasRenderer _renderer;

    void Update()
    {
        if (!_renderer)
        {
            _renderer = GetComponent<CanvasRenderer>();

            if (!_renderer)
            {
                Debug.LogError("You've got a ColorLerp that can't find an renderer! " + gameObject.name);
                Destroy(this);
                return;
            }
        }

        if (!_hasSetImmediate)
        {
            // Snap path: keeps the renderer's current alpha and takes the target's RGB.
            _currentColor = _renderer.GetColor();
            _currentColor = new Color(TargetColor.r, TargetColor.g, TargetColor.b, _currentColor.a);
            _hasSetImmediate = true;
        }
        else
        {
            // Moves a fixed fraction each frame, e.g. red going from 0 toward 1 at Speed .1
            // becomes .1, then .19.
            _currentColor = Color.Lerp(_currentColor, new Color(TargetColor.r, TargetColor.g, TargetColor.b, _currentColor.a) , Speed);
        }
        _renderer.SetColor(_currentColor);
    }

    public void SetColor(Color color)
    {
        TargetColor = color;
    }

    /// <summary>
    /// Clearing the flag makes the next enable snap to the target instead of easing from an old
    /// color.
    /// </summary>
    void OnDisable()
    {
        _hasSetImmediate = false;
    }
}
