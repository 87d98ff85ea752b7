/*
 * Shared item tooltip assembled from child panels chosen by the item's layout. Start indexes every
 * child TooltipPanelBase by its panel type. ShowToolTip activates and fills the panels the layout
 * names, then hides the tooltip and reactivates it after ShowDelay seconds. UpdatePosition puts it
 * beside a point, on the side with more room, kept within the top and bottom margins.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.Scripts.Core;

public class ItemTooltip : Singleton<ItemTooltip>
{
	private RectTransform _transform;
	private Canvas _canvas;

	public int CenterOffset = 32;
	public int TopMargin = 50;
	public int BottomMargin = 50;
    public float ShowDelay = 1f;

	private TooltipPanelBase[] _allPanels;
	private Dictionary<EToolTipPanel,TooltipPanelBase> _panelLookup;

	public void Start()
	{
		_transform = GetComponent<RectTransform>();
		_canvas = GetComponentInChildren<Image>().canvas;
		_allPanels = GetComponentsInChildren<TooltipPanelBase>();

		// Add throws if two child panels report the same type.
		_panelLookup = new Dictionary<EToolTipPanel, TooltipPanelBase>(_allPanels.Length, new EToolTipPanelComparer());
		for (int i = 0; i < _allPanels.Length; i++)
		{
			_panelLookup.Add(_allPanels[i].GetPanelType(),_allPanels[i]);
		}

		HideToolTip();
	}

    public void ShowForReal()
    {
        gameObject.SetActive(true);
    }

	public void ShowToolTip(ItemInstance instance)
	{
		var toolTipLayout = instance.Item.GetToolTipLayout();

        for (var i = 0; i < toolTipLayout.Count; i++)
        {
            TooltipPanelBase panel = null;
            _panelLookup.TryGetValue(toolTipLayout[i], out panel);
            // A missing panel logs and stops here: panels already filled stay active, and no show
            // is scheduled.
            if (panel == null)
            {
                Debug.LogError("Tried to get panel " + toolTipLayout[i] + " but it doesn't exist.");
                return;
            }

            panel.gameObject.SetActive(true);
            panel.SetItem(instance);
        }

        DelayShow();
	}

    private void DelayShow()
    {
        // Hidden first so that each new item restarts the ShowDelay wait.
        gameObject.SetActive(false);

        CancelInvoke();
        Invoke("ShowForReal", ShowDelay);
    }

	public void ShowToolTip(IItem item, int stackSize)
	{
		var toolTipLayout = item.GetToolTipLayout();
        var instance = new ItemInstance(item, stackSize);

		for (int i = 0; i < toolTipLayout.Count; i++)
		{
			// Here a missing panel throws KeyNotFoundException rather than being logged.
			TooltipPanelBase panel = _panelLookup[toolTipLayout[i]];
			panel.gameObject.SetActive(true);
			panel.SetItem(instance);
		}

        DelayShow();
	}

	public void HideToolTip()
	{
		// Null until Start has run, so calls made earlier do nothing.
		if(_allPanels==null)
			return;

		for (int i = 0; i < _allPanels.Length; i++)
		{
			_allPanels[i].Hide();
		}

        if (gameObject)
        {
            gameObject.SetActive(false);
        }

	    // Stops a pending ShowForReal from reactivating the tooltip.
	    CancelInvoke();
	}

	/// <summary>
	/// Takes in the position that it needs to appear at and moves left or right depending on where it is
	/// </summary>
	public void UpdatePosition(Vector2 position)
	{
		Vector2 screenSize = _canvas.pixelRect.size;
        Vector2 tooltipSize = _transform.sizeDelta;

		// whether to go left or right...
		bool goRight = screenSize.x/2.0f > position.x;

		// With a 1920x1080 canvas, a 300x200 tooltip, position (400, 900), offset 32 and margins
		// 50: y is 100 - 32 + 900 = 968, clamped to the range 150 to 930 gives 930; x goes right,
		// to 400 + 182 = 582.
		float clampedY = Mathf.Clamp(tooltipSize.y / 2 - CenterOffset + position.y, tooltipSize.y / 2f + BottomMargin, screenSize.y - tooltipSize.y / 2 - TopMargin);
        float newX = position.x + (tooltipSize.x / 2f + CenterOffset) * (goRight ? 1 : -1);

        _transform.position = new Vector2(newX,clampedY);
	}

}
