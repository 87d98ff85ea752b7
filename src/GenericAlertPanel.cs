using UnityEngine;
using UnityEngine.UI;

public class GenericAlertPanel : BaseAlert
{
    public Color[] RarityForegroundColors;
    public Text EventText;
    public Text ItemNameText;
    public Text CountText;

    /// <summary>
    /// The key goes through translation; a panel from the pool starts again at a count of one.
    /// </summary>
    public void SetItem(string key)
    {
        ItemNameText.text = LocalizationUtilities.TryTranslation(key);
        ItemCount = 1;
        CountText.enabled = false;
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
