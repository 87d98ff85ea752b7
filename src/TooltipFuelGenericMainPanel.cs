/*
 * Writes a fuel item's burn temperature, burn speed and measurement unit into the localized fuel
 * details format as placeholders 0, 1 and 2. Items that are not IFuelItem return early and leave
 * the previous text unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipFuelGenericMainPanel : TooltipPanelBase
{
    public Text FuelStats;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.FuelMain;
    }

    public override void SetItem(ItemInstance instance)
    {
        var fuelItem = instance.Item as IFuelItem;
        if (fuelItem == null)
        {
            return;
        }
        var fuelDetailsFormat = LocalizationUtilities.TryTranslation("Tooltips/Fuel Item Details");

        var temperature = fuelItem.GetBurnTemperature();
        var burnSpeed = fuelItem.GetBurnSpeed();
        var measurementUnit = fuelItem.GetMeasurementUnit();

        FuelStats.text = string.Format(fuelDetailsFormat, temperature, burnSpeed, measurementUnit);
    }
}
