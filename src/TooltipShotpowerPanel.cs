/*
 * Shows shot power in the localized metres-per-second format; the direct cast requires the item to
 * implement ITooltipShotpowerProvider and throws otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipShotpowerPanel : TooltipPanelBase
{
    public Text ShotpowerText;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Shotpower;
    }

    public override void SetItem(ItemInstance instance)
    {
        ITooltipShotpowerProvider shotpowerProvider = (ITooltipShotpowerProvider)instance.Item;
        var metrePerSecond = LocalizationUtilities.TryTranslation("Tooltips/Metres per Second");
        ShotpowerText.text = string.Format(metrePerSecond, shotpowerProvider.GetShotPower());
    }
}
