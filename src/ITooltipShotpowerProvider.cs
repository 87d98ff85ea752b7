/// <summary>
/// Supplies one float shot power value for an item's tooltip.
/// </summary>
public interface ITooltipShotpowerProvider
{
    float GetShotPower();
}
