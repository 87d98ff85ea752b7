/*
 * Paints ColorImage with the color of an item that implements ITooltipColorProvider; any other
 * item only logs an error and leaves the previous color in place.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipColorPanel : TooltipPanelBase
{
    public Image ColorImage;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Color;
    }

    public override void SetItem(ItemInstance instance)
    {
        ITooltipColorProvider colorProvider = instance.Item as ITooltipColorProvider;
        if (colorProvider == null)
        {
            Debug.LogError("Attempting to use Explosive tooltip with non ExplosiveItem", this);
            return;
        }

        ColorImage.color = colorProvider.GetColor();
    }
}
