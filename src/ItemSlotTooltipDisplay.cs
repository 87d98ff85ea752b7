/*
 * Shared text box placed above and to the left of a slot, fading in on Show and vanishing at once
 * on Hide. SetData sets the localized term and the position; Update then steps the alpha toward
 * its target each frame and recalculates the term whenever it is invalid.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemSlotTooltipDisplay : Singleton<ItemSlotTooltipDisplay>
{

	private Text _text;
	private LocalizedTerm _currentTerm;

	private CanvasGroup _canvasGroup;

	private float _targetAlpha;

	private RectTransform _rectTransform;

	public override void Awake()
	{
		base.Awake();

		_canvasGroup = GetComponent<CanvasGroup>();
		_text = GetComponentInChildren<Text>();
		_currentTerm = new LocalizedTerm();
		_rectTransform = GetComponent<RectTransform>();

		Hide();
	}

	public void SetData(RectTransform otherTransform, string data)
	{
		_currentTerm.Term = data;

		// Moves left by the slot's width and up by the same width, so a 64-wide slot at (500, 300)
		// puts this at (436, 364).
		_rectTransform.position = new Vector3(otherTransform.position.x - otherTransform.sizeDelta.x,
			otherTransform.position.y + otherTransform.sizeDelta.x);
		_rectTransform.sizeDelta = new Vector2(otherTransform.sizeDelta.x, _rectTransform.sizeDelta.y);
	}

	public void Show()
	{
		_targetAlpha = 1;
	}

	public void Hide()
	{
		_targetAlpha = 0;
		// Alpha is set to zero directly as well, so hiding is instant while showing fades.
		_canvasGroup.alpha = 0;
	}

	void Update()
	{
		// A step of 0.25 per frame takes four frames to go from hidden to fully shown.
		_canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, _targetAlpha, 0.25f);

		if (!_currentTerm.Valid)
		{
			_currentTerm.Recalculate();
		}

		_text.text = _currentTerm.String;
	}

	void OnEnable()
	{
		Hide();
	}

	void OnDisable()
	{
		Hide();
	}
}
