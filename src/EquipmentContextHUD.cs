using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD line that shows the equipped item's (or the vehicle's) context hint; empty text clears it.
/// </summary>
public class EquipmentContextHUD : Singleton<EquipmentContextHUD>
{
    public Text ContextText;

    /// <summary>
    /// The text is already localised.
    /// </summary>
    public void SetTextRaw(string text)
    {
        ContextText.text = text;
    }

    public void SetText(string text)
    {
        SetTextRaw(LocalizationUtilities.TryTranslation(text));
    }
}
