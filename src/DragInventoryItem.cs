using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The icon that follows the pointer while an inventory stack is dragged, with its count.
/// </summary>
public class DragInventoryItem : Singleton<DragInventoryItem>
{
    public Image Icon;
    public Text Count;

    public ItemSlot SourceItemSlot { get; private set; }

    public void StartDrag(ItemSlot source, Sprite sprite, int count)
    {
        SourceItemSlot = source;
        Icon.sprite = sprite;
        // Stacks of 0 or 1 show no number, as in ItemSprite.
        Count.text = count <= 1 ? string.Empty : count.ToString();
        Icon.gameObject.SetActive(true);
    }

    public void UpdateDrag(Vector2 position)
    {
        Icon.transform.position = position;
    }

    public void EndDrag()
    {
        SourceItemSlot = null;
        Icon.gameObject.SetActive(false);
    }
}
