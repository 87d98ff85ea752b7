/*
 * Builds items through the GlobalItemManager singleton from the two public fields, so the display
 * item matches every generated item. The random argument is never read.
 */
using Assets.Scripts.Core;

/// <summary>
/// Always generates the same item and stack size.
/// </summary>
public class ItemGeneratorStatic : IItemGenerator
{
    public EItemCode ItemId;
    public int StackSize;

    public ItemInstance GenerateItem(double random)
    {
        return Singleton<GlobalItemManager>.Instance.ConstructItem(ItemId, StackSize);
    }

    public string GetName()
    {
        return Singleton<GlobalItemManager>.Instance.GetItem((int)ItemId).GetNameKey();
    }

    public string GetModifiers()
    {
        return string.Empty;
    }

    public ItemInstance GetDisplayItem()
    {
        return GenerateItem(0);
    }
}
