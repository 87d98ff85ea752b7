/*
 * Singleton fill-bar indicator that eases its image fill and alpha toward target values every
 * frame; a positive value fades it in to half alpha, and zero or less fades it out.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThrowChargeIndicator : Singleton<ThrowChargeIndicator>
{
    private Image _image;
    private CanvasRenderer _canvasRenderer;

    private float _targetAlpha = 0f;
    private float _targetValue = 0f;

    public float TransitionSpeed = 0.1f;
    
    void Start()
    {
        _image = GetComponent<Image>();
        _canvasRenderer = GetComponent<CanvasRenderer>();
    }

    void Update()
    {
        // Each frame closes TransitionSpeed of the remaining gap, e.g. alpha going from 0 toward
        // .5 at .1 becomes .05, then .095.
        _canvasRenderer.SetAlpha(Mathf.Lerp(_canvasRenderer.GetAlpha(), _targetAlpha, TransitionSpeed));
        _image.fillAmount = Mathf.Lerp(_image.fillAmount, _targetValue, TransitionSpeed);
    }

    public void SetValue(float value)
    {
        _targetValue = value;

        SetActive(value > 0f);
    }

    public void SetValuePure(float value)
    {
        _targetValue = value;
        // The fill snaps immediately, while the alpha still fades.
        _image.fillAmount = value;
        
        SetActive(value > 0f);
    }

    public void SetActive(bool value)
    {
        _targetAlpha = value ? .5f : 0f;
    }
}
