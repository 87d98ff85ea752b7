/// <summary>
/// Supplies one float range value for an item's tooltip.
/// </summary>
public interface ITooltipRangeProvider
{
    float GetRange();
}
