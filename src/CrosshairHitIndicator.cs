using UnityEngine;

/// <summary>
/// The hit marker on the crosshair: set to 1 on a hit, it fades back to 0.
/// </summary>
public class CrosshairHitIndicator : MonoBehaviour
{
    public float AlphaValue;
    public float FadeSpeed = 2f;

    private CanvasRenderer _canvasRenderer;

    private void Start()
    {
        _canvasRenderer = GetComponent<CanvasRenderer>();
    }

    private void Update()
    {
        AlphaValue = Mathf.MoveTowards(AlphaValue, 0f, FadeSpeed * Time.deltaTime);
        _canvasRenderer.SetAlpha(AlphaValue);
    }
}
