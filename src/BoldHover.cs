/*
 * Restyles every Text under this object as the pointer moves over it. Awake gathers the Text
 * components once, pointer enter applies the hover font style and color, and pointer exit or
 * re-enabling restores the exit look. All handlers share the cached array, so Text added after
 * Awake is not affected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BoldHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private Text[] _texts;

    public FontStyle OnHoverStyle;
    public Color OnHoverColor;
    public FontStyle OnExitStyle;
    public Color OnExitColor;

    void Awake()
    {
        _texts = GetComponentsInChildren<Text>();

        for (int i = 0; i < _texts.Length; i++)
        {
            var text = _texts[i];
            
            text.color = OnExitColor;
            text.fontStyle = OnExitStyle;
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        for (int i = 0; i < _texts.Length; i++)
        {
            _texts[i].fontStyle = OnHoverStyle;
            // Only the RGB comes from OnHoverColor; each text keeps its current alpha, so a fade
            // set elsewhere survives hovering.
            _texts[i].color = new Color(OnHoverColor.r, OnHoverColor.g, OnHoverColor.b, _texts[i].color.a);
        }
    }
    public void OnPointerExit(PointerEventData data)
    {
        for (int i = 0; i < _texts.Length; i++)
        {
            _texts[i].fontStyle = OnExitStyle;
            _texts[i].color = new Color(OnExitColor.r, OnExitColor.g, OnExitColor.b, _texts[i].color.a);
        }
    }
    /// <summary>
    /// Restores the exit look, including OnExitColor's alpha, so a text that was disabled while
    /// hovered comes back unhovered.
    /// </summary>
    void OnEnable()
    {
        for (int i = 0; i < _texts.Length; i++)
        {
            var text = _texts[i];

            text.color = OnExitColor;
            text.fontStyle = OnExitStyle;
        }
    }
}
