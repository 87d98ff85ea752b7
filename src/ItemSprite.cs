/*
 * Draws an item's icon and stack count, with visibility controlled apart from the item. The Item
 * setter loads the icon and count text, then RefreshVisible decides whether the icon and count box
 * are active. Show waits an optional delay through Invoke, and Hide takes effect at once.
 */
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

public class ItemSprite : MonoBehaviour
{
    /// <summary>
    /// Applied to Count in Awake.
    /// </summary>
    private const int CountFontSize = 15;

	private ItemInstance _item;
	public Image Sprite;
    public GameObject CountBox;
	public Text Count;

	private bool _visible;
	private bool _countVisible;

	public Sprite DefaultSprite;

	private bool _showQueued;

    public void Awake()
    {
        if (Count)
        {
            Count.fontSize = CountFontSize;
        }

	    if (!Sprite)
	    {
		    Sprite = GetComponent<Image>();
	    }

        _countVisible = false;
		_visible = true;

        if (CountBox == null)
        {
            var text = transform.GetComponentInChildrenDisabled<Text>();
            if (text != null)
            {
                CountBox = text.gameObject;
            }
        }

    }

    public void Start()
    {
        RefreshVisible();
    }

    public ItemInstance Item
    {
        get { return _item; }
        set
        {
            _item = value;
            // An empty slot hides the count; the icon is left to RefreshVisible.
            if (_item == null || _item.Item == null)
            {
                _countVisible = false;

                RefreshVisible();
                return;
            }

            if (Sprite)
            {
                Sprite.sprite = SpriteResourceLoader.Get(_item.Item.GetIconName());
            }
            if (Count)
            {
                // A stack of 1 gets no number, so 1 shows nothing and 5 shows "5".
                Count.text = _item.StackSize <= 1 ? string.Empty : _item.StackSize.ToString();
            }
            // _countVisible is only ever turned on here and turned off above, for an empty slot.
            if (_item.StackSize > 1)
            {
                _countVisible = true;
            }

            RefreshVisible();
        }
    }

    public bool Visible
    {
        get
        {
            return _visible;
        }
        set
        {
            _visible = value;
            RefreshVisible();
        }
    }

	public void RefreshVisible()
	{
	    // Three cases: a visible item shows its icon; an empty slot with a DefaultSprite shows
	    // that sprite whatever _visible is; otherwise the icon is hidden.
	    if (_visible && Item != null)
	    {
			Sprite.gameObject.SetActive(true);
	    }
        else if (Item == null && DefaultSprite)
		{
			Sprite.gameObject.SetActive(true);
			Sprite.sprite = DefaultSprite;
		}
		else
		{
			Sprite.gameObject.SetActive(false);
		}

		if (CountBox)
		{
			CountBox.SetActive(_countVisible);
		}
	}

	public void Show(float delay = 0)
	{
		// While a show is pending, further calls are ignored with their delays, so Show(0.25f)
		// then Show() still waits the quarter second.
		if (_showQueued)
		{
			return;
		}

		_showQueued = true;
		CancelInvoke("DoShow");
		Invoke("DoShow", delay);
	}

	void DoShow()
	{
		_showQueued = false;
        Visible = true;
		RefreshVisible();
	}

    public void Hide()
    {
        Visible = false;
        RefreshVisible();
    }
}
