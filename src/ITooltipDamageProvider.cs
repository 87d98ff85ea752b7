/// <summary>
/// Supplies one float damage value for an item's tooltip.
/// </summary>
public interface ITooltipDamageProvider
{
    float GetDamage();
}
