/*
 * Base for tooltip panels. Each subclass reports which panel it is through GetPanelType and fills
 * its widgets in SetItem, while the protected helpers build shared localized strings. A panel that
 * overrides neither reports Title, and its SetItem does nothing.
 */
using Assets.Scripts.Core;
using UnityEngine;

public class TooltipPanelBase : HurtMonoBehavior
{
    public virtual EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Title;
    }

    public virtual void SetItem(ItemInstance instance)
    {
        
    }

    public void Hide()
    {
        // Skips deactivation while the game is quitting or once the GameObject has been destroyed.
        if (Singleton<GameManager>.IsQuitting() || !gameObject)
        {
            return;
        }
        gameObject.SetActive(false);
    }

    protected string GetRarityWithDescriptiveCategory(ItemInstance instance)
    {
        var descriptiveCategoryFormat = LocalizationUtilities.TryTranslation("Tooltips/Descriptive Category");
        var descriptiveCategoryKey = LocalizationUtilities.TryTranslation(instance.Item.GetDescriptiveCategoryTag());
        // The rarity key is built from the rarity enum's name after "Items/Rarities/". The format
        // then receives the rarity as {0} and the category as {1}.
        var rarityKey = LocalizationUtilities.TryTranslation(string.Format("Items/Rarities/{0}", instance.Item.GetItemRarity()));
        return string.Format(descriptiveCategoryFormat, rarityKey, descriptiveCategoryKey);
    }

    protected string GetStackSize(ItemInstance instance)
    {
        // Example: an item with a max stack of 20 holding 5 gives "5/20"; items that cannot stack
        // return an empty string, which callers use to hide the field.
        return instance.Item.MaxStackSize > 1 ? string.Format("{0}/{1}", instance.StackSize, instance.Item.MaxStackSize) : string.Empty;
    }

    protected string GetItemClass(ItemInstance instance)
    {
        switch (instance.Item.GetSlotType())
        {
            // Wearable slots get fixed localized names; every other slot falls back to the item's
            // own class tag.
            case ESlotType.HandsSlot:
                return LocalizationUtilities.TryTranslation("Tooltips/Gloves");
            case ESlotType.HeadSlot:
                return LocalizationUtilities.TryTranslation("Tooltips/Head");
            case ESlotType.BodySlot:
                return LocalizationUtilities.TryTranslation("Tooltips/Chest");
            case ESlotType.FeetSlot:
                return LocalizationUtilities.TryTranslation("Tooltips/Shoes");
            case ESlotType.LegSlot:
                return LocalizationUtilities.TryTranslation("Tooltips/Pants");
            default:
                return LocalizationUtilities.TryTranslation(instance.Item.GetClassTag());
        }
    }
}
