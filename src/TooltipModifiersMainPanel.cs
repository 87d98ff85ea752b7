/*
 * Shows the item's effects string exactly as the item provides it, with no translation or
 * formatting applied here.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipModifiersMainPanel : TooltipPanelBase
{
    public Text ModifiersText;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Modifiers;
    }

    public override void SetItem(ItemInstance instance)
    {
		ModifiersText.text = instance.Item.GetEffectsString();
    }
}
