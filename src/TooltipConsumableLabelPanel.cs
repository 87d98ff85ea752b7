/*
 * Reports the effects-on-consumption label panel type; SetItem leaves the panel unchanged for
 * every item.
 */
using UnityEngine;

public class TooltipConsumableLabelPanel : TooltipPanelBase
{
    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.EffectsOnConsumptionLabel;
    }

    public override void SetItem(ItemInstance instance)
    {
        
    }
}
