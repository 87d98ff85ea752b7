/*
 * Fills the main tooltip block: a rarity-colored category line, a stack count that is hidden when
 * the item does not stack, and the upper-cased item class.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipGenericMainPanel : TooltipPanelBase
{
    public Text DescriptiveCategoryText;
    public Color[] RarityForegroundColors;
    public Text ClassText;
    public Text StackSize;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.GenericMain;
    }

    public override void SetItem(ItemInstance instance)
    {
        // RarityForegroundColors is indexed by the rarity enum's integer value, so it needs an
        // entry for every rarity.
        DescriptiveCategoryText.color = RarityForegroundColors[(int)instance.Item.GetItemRarity()];
        DescriptiveCategoryText.text = GetRarityWithDescriptiveCategory(instance);
        StackSize.text = GetStackSize(instance);
        StackSize.enabled = !string.IsNullOrEmpty(StackSize.text);
        ClassText.text = GetItemClass(instance).ToUpper();
    }
}
