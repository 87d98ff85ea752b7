/*
 * Shows the item's description, translated from its description tag through the localization
 * helper.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipDescriptionPanel : TooltipPanelBase
{
    public Text DescriptionText;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.DescriptionPanel;
    }

    public override void SetItem(ItemInstance instance)
    {
        DescriptionText.text = LocalizationUtilities.TryTranslation(instance.Item.GetDescriptionTag());
    }
}
