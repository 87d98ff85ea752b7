/*
 * Fills an alert panel for a received item with its icon, a name coloured by rarity and a count,
 * and lets repeat receipts add to that count.
 */
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

public class ItemReceivedAlertPanel : BaseAlert
{
    public Color[] RarityForegroundColors;
    public Text EventText;
    public Text ItemNameText;
    public Image ItemIcon;
    public Text CountText;

    public void SetItem(IItem item, int count)
    {
        ItemIcon.sprite = SpriteResourceLoader.Get(item.GetIconName());
        // The rarity enum value indexes the colour array, so the array needs an entry for every
        // rarity value.
        ItemNameText.color = RarityForegroundColors[(int)item.GetItemRarity()];
        ItemNameText.text = LocalizationUtilities.TryTranslation(item.GetNameKey());
        ItemCount = count;
        RefreshCount();
    }

    public void AddItem(int count = 1)
    {
        ItemCount += count;
        RefreshCount();
    }

    private void RefreshCount()
    {
        // A count of one shows no number; for example, 1 hides the label and 3 shows "3".
        if (ItemCount > 1)
        {
            CountText.text = ItemCount.ToString();
            CountText.enabled = true;
        }
        else
        {
            CountText.enabled = false;
        }
    }
}
