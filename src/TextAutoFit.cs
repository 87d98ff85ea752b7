/*
 * Sets this text's width from its character count times Bias, keeping the height, and writes the
 * size only when it changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextAutoFit : SlowUpdater
{
    public float Bias = 1f;

    private RectTransform _transform;
    private Text _text;
    private Vector2 _lastSize;

    void Awake()
    {
        _text = GetComponent<Text>();
        _transform = GetComponent<RectTransform>();
    }

    public override float SlowUpdate(float tickSizes)
    {
        // For example, 12 characters with Bias 8 give a width of 96.
        Vector2 newSize = new Vector2(_text.text.Length * Bias, _transform.sizeDelta.y);
        if (newSize != _lastSize)
        {
            _transform.sizeDelta = newSize;
            _lastSize = newSize;
        }
        return 20f;
    }
}
