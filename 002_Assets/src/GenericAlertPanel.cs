using UnityEngine;
using UnityEngine.UI;

public class GenericAlertPanel : BaseAlert
{
    public Color[] RarityForegroundColors;
    public Text EventText;
    public Text ItemNameText;
    public Text CountText;

    /// <summary>
    /// The key goes through translation. ItemCount and CountText are left as they are.
    /// </summary>
    public void SetItem(string key)
    {
        ItemNameText.text = LocalizationUtilities.TryTranslation(key);
    }

    /// <summary>
    /// Each repeat adds one and shows the count.
    /// </summary>
    public void AddItem()
    {
        ItemCount++;
        CountText.enabled = true;
        CountText.text = ItemCount.ToString();
    }
}
