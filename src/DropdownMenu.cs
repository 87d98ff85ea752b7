/*
 * Shows a list of string options as a dropdown. Start hides the list and builds one button per
 * option, and a click on this object opens the list and hides the closed button. A button click
 * stores its index in CurrentOption, whose text Update shows every frame.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropdownMenu : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerExitHandler
{
	public int CurrentOption;

	public Text CurrentOptionText;

	public string[] Options;

	public GameObject MenuContainer;

	public GameObject ClosedButton;

	public GameObject DropdownButtonPrefab;

	private void Start()
	{
		this.MenuContainer.SetActive(false);
		for (int i = 0; i < this.Options.Length; i++)
		{
			string text = this.Options[i];
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.DropdownButtonPrefab);
			gameObject.transform.SetParent(this.MenuContainer.transform);
			// The container was just hidden, so the copy's label is searched for among inactive
			// objects too.
			Text componentInChildren = gameObject.GetComponentInChildren<Text>(true);
			componentInChildren.text = text;
			Button component = gameObject.GetComponent<Button>();
			// A copy of i for the lambda; capturing the loop variable itself would give every
			// button the final count.
			int index = i;
			component.onClick.AddListener(delegate
			{
				this.DoClick(index);
			});
		}
		this.CurrentOption = 0;
	}

	private void Update()
	{
		this.CurrentOptionText.text = this.Options[this.CurrentOption];
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		this.MenuContainer.SetActive(true);
		this.ClosedButton.SetActive(false);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
	}

	public void DoClick(int option)
	{
		this.CurrentOption = option;
	}
}
