/*
 * Sets the Image's color directly to the hover, pressed or exit color on each pointer event, with
 * no blending over time. An optional sibling Button gates the handlers: while the Button is
 * disabled, every event is ignored and the image is held at the exit color. Releasing the pointer
 * returns the image to the exit color even if the pointer is still over it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Image))]
public class ButtonColorLerp : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Color OnHoverColor;
    public Color OnExitColor;
    public Color OnClickColor;

    private Color TargetColor;

    private Image _image;
    private Button _button;

    void Awake()
    {
        TargetColor = OnExitColor;
        _image = GetComponent<Image>();
        // May be null, in which case DoButtonCheck lets every event through.
        _button = GetComponent<Button>();
        _image.color = OnExitColor;
    }

    void OnEnable()
    {
        _image.color = OnExitColor;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!DoButtonCheck())
        {
            return;
        }
        TargetColor = OnHoverColor;
        _image.color = TargetColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!DoButtonCheck())
        {
            return;
        }
        TargetColor = OnExitColor;
        _image.color = TargetColor;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!DoButtonCheck())
        {
            return;
        }
        TargetColor = OnClickColor;
        _image.color = TargetColor;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!DoButtonCheck())
        {
            return;
        }
        TargetColor = OnExitColor;
        _image.color = TargetColor;
    }

    /// <summary>
    /// Returns true when there is no Button or the Button is enabled; a disabled Button also resets
    /// the image to the exit color as a side effect.
    /// </summary>
    private bool DoButtonCheck()
    {
        if (!_button)
        {
            return true;
        }

        if (!_button.enabled)
        {
            _image.color = OnExitColor;
            return false;
        }

        return true;
    }
}
