/*
 * One UI cell showing a single slot of an IStorable, and the handler for dragging, dropping,
 * clicking and tooltips on it. SetStorage ties the cell to a storage's Invalidated event; each
 * invalidation re-reads the slot into Item, which passes it to the ItemSprite for display. A drag
 * hides the sprite, moves a shared DragInventoryItem image with the pointer, and marks this cell
 * as the pointerDrag so the cell it lands on can call MoveItem. Ending a drag away from any UI
 * drops the item into the world. Clicks auto-move or split a stack depending on held buttons, and
 * the shared ItemTooltip follows hover and press state.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.Core;
using Assets.Scripts.Creatures;
using Assets.Scripts.Crops;
using Assets.Scripts.Equipment;
using Assets.Scripts.Inventory;
using Assets.Scripts.WorldObjects;
using Assets.Scripts.WorldObjects.Placeable;

[RequireComponent(typeof(Button))]
public class ItemSlot : MonoBehaviour,  IMoveHandler, IPointerDownHandler, IDragHandler, IPointerUpHandler, IDropHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IItemSlot
{
	public int SlotNumber;

    /// <summary>
    /// True while the pointer is over the cell; the tooltip shows only then.
    /// </summary>
    private bool _isOver;

    private ItemInstance _item;
    public ItemSprite ItemSprite;
    /// <summary>
    /// True between pointer down and up, during which the tooltip is kept hidden.
    /// </summary>
    private bool _mouseDown;

    private IStorable _storage;
    private RectTransform _transform;

    private DragInventoryItem dragSpriteImage;
    private ItemTooltip toolTipControl;

    public void Awake()
    {
        ItemSprite = ItemSprite ?? transform.GetComponentInChildrenDisabled<ItemSprite>();
    }

	public IStorable Storage
	{
		get { return _storage; }
	}

    public void SetStorage(IStorable storage)
    {
        // Detaching from the old storage stops its invalidations from overwriting this cell's
        // item.
        if (_storage != null)
        {
            _storage.Invalidated -= Inventory_Invalidated;
        }

        _storage = storage;
        _storage.Invalidated += Inventory_Invalidated;
    }

    public ItemInstance Item
    {
        get { return _item; }
        set
        {
            _item = value;
			ItemSprite.Item = _item;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // An empty cell starts no drag, so no drag image appears for it.
        if (_item == null)
        {
            return;
        }

		ItemSprite.Hide();

        dragSpriteImage.StartDrag(this, ItemSprite.Sprite.sprite, Item.StackSize);
        dragSpriteImage.UpdateDrag(eventData.position);

        // Drop handlers read pointerDrag to find the source cell.
        eventData.pointerDrag = gameObject;
    }

    public void OnDrag(PointerEventData eventData)
    {
        dragSpriteImage.UpdateDrag(eventData.position);
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (eventData.pointerDrag == null)
        {
            return;
        }

        ItemSlot source = eventData.pointerDrag.GetComponent<ItemSlot>();

        // Dropping a cell on itself does nothing; otherwise the source slot moves into this one,
        // and the invalidation refreshes every cell of this storage.
        if (source && source != this)
        {
            _storage.MoveItem(source._storage, SlotNumber, source.SlotNumber);
			_storage.Invalidate(false);
        }
    }

	public void OnEndDrag(PointerEventData data)
	{
        dragSpriteImage.EndDrag();

	    // Released outside any UI element, the item is dropped into the world from the player's
	    // position along their look direction.
	    if (!EventSystem.current.IsPointerOverGameObject())
	    {
            var interact = GameManager.PlayerComponent<WorldItemInteractClient>();
            _storage.DropSlot(SlotNumber, interact.transform.position, interact.LookDirection);
	    }

		ItemSprite.Show();
	}

    public void OnMove(AxisEventData eventData)
    {
        
    }

    public void OnPointerDown (PointerEventData eventData)
    {
        _mouseDown = true;
        ShowTooltip();
    }

    public void OnPointerEnter (PointerEventData eventData)
    {
        _isOver = true;
        ShowTooltip();
    }

    public void OnPointerExit (PointerEventData eventData)
    {
        _isOver = false;
        toolTipControl.HideToolTip();
    }

    public void OnPointerUp (PointerEventData data)
    {
		float delay = 0f;

        // In Unity's pointer ids, -1 is the left button and -2 is the right; a right click always
        // splits.
        if (data.pointerId == -1)
        {
	        if (GameManager.Instance.CurrentPlayerInput.GetButton("AutoEquip"))
	        {
                IStorable target;
                int min, max;
                var hud = GameManager.PlayerComponent<PlayerHudManager>();
		        if (hud.GetAutoMoveTarget(_storage, SlotNumber, out target, out min, out max))
		        {
			        target.AutoMoveItem(_storage, SlotNumber, min, max);
		        }
	        }
            else if (GameManager.Instance.CurrentPlayerInput.GetButton("SplitStack"))
            {
                _storage.SplitSlot(SlotNumber);
            }
            else if (DragInventoryItem.Instance.SourceItemSlot == this)
            {
                // After releasing the slot that was dragged, the sprite reappears a quarter second
                // later.
                delay = 0.25f;
            }
        }
        else if (data.pointerId == -2)
        {
            _storage.SplitSlot(SlotNumber);
        }

		// The count and icon come back in every path; only the delay differs.
		ItemSprite.Show(delay);
        _mouseDown = false;
        ShowTooltip();
    }

    public void Refresh()
    {
		ItemSprite.RefreshVisible();
    }

    public void Start()
    {
        // A storage set before Start gets its item filled in now.
        if (_storage != null)
        {
            Item = _storage.GetSlot(SlotNumber);
        }

        dragSpriteImage = DragInventoryItem.Instance;
        toolTipControl = ItemTooltip.Instance;

        // Used by ShowTooltip to place the tooltip beside this cell.
        _transform = GetComponent<RectTransform>();
    }

    public void OnDestroy()
    {
        if (_storage != null)
        {
            _storage.Invalidated -= Inventory_Invalidated;
        }
    }

    /// <summary>
    /// Arguments are ignored and the slot is re-read from _storage, so callers may pass nulls.
    /// </summary>
    public void Inventory_Invalidated(IStorable storable, EventArgs e)
    {
        Item = _storage.GetSlot(SlotNumber);

        // A tooltip already showing is refreshed to describe the new contents.
        if(_isOver)
        {
            ShowTooltip();
        }
    }
    
    public void OnMouseOver(PointerEventData eventData)
    {
        
    }

    void ShowTooltip()
    {
        // A tooltip appears only for a filled cell under the pointer with no button held; in every
        // other case it is hidden.
        if (_item != null && _isOver && !_mouseDown)
        {
            toolTipControl.ShowToolTip(_item);
            toolTipControl.UpdatePosition(_transform.position);
        }
        else
        {
            toolTipControl.HideToolTip();
        }
    }

    void OnDisable()
    {
        // Restores a sprite hidden by a drag, since end-of-drag may never run on a disabled cell.
        ItemSprite.Show();

        if (toolTipControl)
        {
            _isOver = false;
            // Checked so that hiding the tooltip is skipped once GameManager has no instance.
            if (GameManager.HasInstance())
            {
                toolTipControl.HideToolTip();
            }
        }
    }
}
