/*
 * Shows a fixed tooltip text for an ItemSlot after the pointer rests on it for DisplayTime
 * seconds, only for an empty slot unless DisplayWhenNotEmpty is set. Leaving cancels a pending
 * show and hides the shared ItemSlotTooltipDisplay.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemSlotTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public bool DisplayWhenNotEmpty;
	public float DisplayTime = 1f;
    public string Tooltip;

	private RectTransform _rectTransform;

	private ItemSlotTooltipDisplay _itemSlotTooltipDisplay;
	private ItemSlot _itemSlot;

	void Start()
	{
		_itemSlotTooltipDisplay = Singleton<ItemSlotTooltipDisplay>.Instance;

		_rectTransform = GetComponent<RectTransform>();
		_itemSlot = GetComponent<ItemSlot>();
	}
	public void OnPointerEnter(PointerEventData eventData)
	{
        if (!DisplayWhenNotEmpty && _itemSlot.Item != null)
            return;

        // Clears an earlier pending show so the delay restarts on each entry.
        CancelInvoke();
        Invoke("ShowTooltip", DisplayTime);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
        // Without cancelling, a show already scheduled would pop up after the pointer has left.
        CancelInvoke();
        _itemSlotTooltipDisplay.Hide();
	}

	void ShowTooltip()
	{
		_itemSlotTooltipDisplay.SetData(_rectTransform, Tooltip);
		_itemSlotTooltipDisplay.Show();
	}
}
