/*
 * Shows the item's translated name in upper case, tinted by its rarity, with
 * RarityForegroundColors indexed by the rarity enum value.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipTitlePanel : TooltipPanelBase
{
    public Text TitleText;
    public Color[] RarityForegroundColors;
    public Color[] RarityShadowColors;
    public Color[] RarityBackgroundColors;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Title;
    }

    public override void SetItem(ItemInstance instance)
    {
        TitleText.text = LocalizationUtilities.TryTranslation(instance.Item.GetNameKey()).ToUpper();
        TitleText.color = RarityForegroundColors[(int)instance.Item.GetItemRarity()];
    }
}
