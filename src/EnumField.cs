/*
 * A stepper over a string array: Value indexes Enum, and the two buttons move it by one within
 * bounds and raise OnValueChanged with the new index. Update shows the translated label and hides
 * the button at either end. Setting Value directly raises no event.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EnumField : MonoBehaviour
{
    public Text Output;

    public Button IncrementButton;

    public Button DecrementButton;

    private EnumFieldUpdateEvent _onValueChanged;

    public string[] Enum;

    public int Value { get; set; }

    /// <summary>
    /// Created on first access, so a listener added from another component before Awake still has
    /// an event to join.
    /// </summary>
    public EnumFieldUpdateEvent OnValueChanged
    {
        get
        {
            if (this._onValueChanged == null)
            {
                this._onValueChanged = new EnumFieldUpdateEvent();
            }
            return this._onValueChanged;
        }
        set
        {
            this._onValueChanged = value;
        }
    }

    private void Awake()
    {
        this.IncrementButton.onClick.AddListener(new UnityAction(this.Increment));
        this.DecrementButton.onClick.AddListener(new UnityAction(this.Decrement));
        this.Init();
    }

    protected virtual void Init()
    {
    }

    private void Increment()
    {
        // Bounded to the last index; at the end a click changes nothing and raises no event.
        if (this.Value < this.Enum.Length - 1)
        {
            this.Value++;
            this.OnValueChanged.Invoke(this.Value);
        }
    }

    private void Decrement()
    {
        if (this.Value > 0)
        {
            this.Value--;
            this.OnValueChanged.Invoke(this.Value);
        }
    }

    private void UpdateButtons()
    {
        // Example with three options: Value 0 hides the decrement button, and Value 2 (greater
        // than 1) hides the increment button.
        if (this.Value < 1)
        {
            this.DecrementButton.GetComponent<Image>().gameObject.SetActive(false);
        }
        else
        {
            this.DecrementButton.GetComponent<Image>().gameObject.SetActive(true);
        }
        if (this.Value > this.Enum.Length - 2)
        {
            this.IncrementButton.GetComponent<Image>().gameObject.SetActive(false);
        }
        else
        {
            this.IncrementButton.GetComponent<Image>().gameObject.SetActive(true);
        }
    }

    protected virtual void Update()
    {
        // An empty array or an out-of-range Value blanks the label and leaves the buttons as they
        // were.
        if (this.Enum.Length == 0 || this.Value < 0 || this.Value > this.Enum.Length - 1)
        {
            this.Output.text = string.Empty;
            return;
        }
        this.Output.text = LocalizationUtilities.TryTranslation(this.Enum[this.Value]);
        this.UpdateButtons();
    }

    [Serializable]
    public struct EnumFieldStringIntMapping
    {
        public string Label;

        public int Value;
    }
}
