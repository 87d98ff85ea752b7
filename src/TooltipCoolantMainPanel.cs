/*
 * Writes a coolant item's temperature, speed and measurement unit into the localized details
 * format as placeholders 0, 1 and 2. Items that are not ICoolantItem return early and leave the
 * previous text unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipCoolantMainPanel : TooltipPanelBase
{
    public Text CoolantStats;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Coolant;
    }

    public override void SetItem(ItemInstance instance)
    {
        var coolantItem = instance.Item as ICoolantItem;
        if (coolantItem == null)
        {
            return;
        }
        var coolantDetailsFormat = LocalizationUtilities.TryTranslation("Tooltips/Coolant Item Details");

        var temperature = coolantItem.GetCoolantTemperature();
        var coolantSpeed = coolantItem.GetCoolantSpeed();
        var measurementUnit = coolantItem.GetMeasurementUnit();

        CoolantStats.text = string.Format(coolantDetailsFormat, temperature, coolantSpeed, measurementUnit);
    }
}
