/*
 * Shows the range of an item that implements ITooltipRangeProvider in the localized generic range
 * format, upper-cased; any other item logs an error and keeps the previous text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipRangePanel : TooltipPanelBase
{
    public Text RangeText;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Range;
    }

    public override void SetItem(ItemInstance instance)
    {
        ITooltipRangeProvider rangeProvider = instance.Item as ITooltipRangeProvider;
        if (rangeProvider == null)
        {
            Debug.LogError("Attempting to use Explosive tooltip with non ExplosiveItem", this);
            return;
        }

        var genericWeaponRangeFormat = LocalizationUtilities.TryTranslation("Tooltips/Generic Weapon Range");
        RangeText.text = string.Format(genericWeaponRangeFormat, rangeProvider.GetRange()).ToUpper();
    }
}
