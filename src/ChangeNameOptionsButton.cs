/*
 * Every frame, writes the translated change-name label, upper-cased for the current language,
 * followed by the saved player name in quotes, or "UnknownPlayer" when no name is stored.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class ChangeNameOptionsButton : MonoBehaviour
{
    public Text Text;

    // Update is called once per frame
    private void Update()
    {
        UpdateNameText();
    }

    public void UpdateNameText()
    {
        var scaleFactor =
            LocalizationUtilities.TryTranslation("UI/Options/Account/Change Name").ToUpper(
                new CultureInfo(I2.Loc.LocalizationManager.CurrentLanguageCode));
        Text.text = string.Format("{1}: \"{0}\"", PlayerPrefs.GetString("PlayerName", "UnknownPlayer"), scaleFactor);
    }
}
