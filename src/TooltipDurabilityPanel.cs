/*
 * Maps AuxData in 0..255 to an index into matching color and label arrays. DamagedAmountStrings
 * must be at least as long as DamagedAmountColors.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipDurabilityPanel : TooltipPanelBase
{
    public Color[] DamagedAmountColors;
    public string[] DamagedAmountStrings;

    public Text DamagedAmountText;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.VehicleAttachment;
    }

    public override void SetItem(ItemInstance instance)
    {
        var percent = instance.AuxData / 255f;

        var length = DamagedAmountColors.Length;
        // Example: with 4 colors, AuxData 128 gives index 2, and 255 gives 4, which is clamped to
        // 3.
        var index = Mathf.Clamp((int)(length * percent), 0, DamagedAmountColors.Length - 1);
        
        DamagedAmountText.color = DamagedAmountColors[index];
        DamagedAmountText.text = DamagedAmountStrings[index];
    }
}
