/*
 * Sets the tooltip icon to the sprite that SpriteResourceLoader returns for the item's icon name.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipIcon : TooltipPanelBase
{
    public Image ItemIcon;
	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.Icon;
	}

	public override void SetItem(ItemInstance instance)
	{
		ItemIcon.sprite = SpriteResourceLoader.Get(instance.Item.GetIconName());
	}
}
