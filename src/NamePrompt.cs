/*
 * A prompt for the player's display name. Init links Enter in the input field to Submit and checks
 * every five seconds whether a usable name is saved in PlayerPrefs, reopening the prompt if not.
 * Update filters the field's text every frame. Submit either sends the filtered name to
 * GameManager, raises OnNameChanged and hides the prompt, or shows a translated error.
 */
using System;
using System.Text.RegularExpressions;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class NamePrompt : MonoBehaviour
{
    private InputField _inputField;

    private InputFieldSubmitEvent _fieldSubmitEvent;

    public GameObject ErrorBox;

    public Text ErrorText;

    public UnityEngine.Events.UnityEvent OnNameChanged;

    private bool _isInit;

    private void Awake()
    {
        ErrorBox.SetActive(false);
        ErrorText.text = string.Empty;
        this.Init();
    }

    private void Init()
    {
        // Guards against a second call, which would add the Enter listener and the repeating check
        // twice; Open calls Init after activating the object, which may already have run Awake.
        if (this._isInit)
        {
            return;
        }
        this._inputField = base.GetComponentInChildren<InputField>();
        this._fieldSubmitEvent = base.GetComponentInChildren<InputFieldSubmitEvent>();
        this._fieldSubmitEvent.OnEnterSubmit.AddListener(new UnityEngine.Events.UnityAction(this.OnInputSubmitted));
        base.InvokeRepeating("CheckName", 0f, 5f);
        this._isInit = true;
    }

    private void Update()
    {
        // Filtering on every frame makes disallowed characters vanish as they are typed.
        this._inputField.text = this.Sanitize(this._inputField.text);
    }

    private void OnInputSubmitted()
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        this.Submit();
    }

    private string Sanitize(string p)
    {
        // Keeps only word characters (letters, digits, underscore) and dots, then cuts the text to
        // 13 characters; "ab c!" becomes "abc".
        p = Regex.Replace(p, "[^\\w\\._]", string.Empty);
        if (p.Length > 13)
        {
            p = p.Substring(0, 13);
        }
        return p;
    }

    private void CheckName()
    {
        if (!PlayerPrefs.HasKey("PlayerName"))
        {
            base.gameObject.SetActive(true);
            return;
        }
        string @string = PlayerPrefs.GetString("PlayerName");
        // A missing key, an empty name or the placeholder "Unknown Player" all count as unnamed.
        if (@string == "Unknown Player" || string.IsNullOrEmpty(@string))
        {
            base.gameObject.SetActive(true);
        }
    }

    public void Open()
    {
        base.transform.parent.gameObject.SetActive(true);
        base.gameObject.SetActive(true);
        this.Init();
        string @string = PlayerPrefs.GetString("PlayerName");
        this._inputField.text = @string;
    }

    public void Submit()
    {
        string text = this.Sanitize(this._inputField.text);
        if (text.Length < 1)
        {
            this.SetError("NamePrompt/Name Empty");
            return;
        }
        if (text.Length > 13)
        {
            this.SetError("NamePrompt/Name Too Long");
            return;
        }
        this.SetError(string.Empty);
        Singleton<GameManager>.Instance.ChangeNameClient(text);
        this.OnNameChanged.Invoke();
        base.gameObject.SetActive(false);
    }

    private void SetError(string p)
    {
        p = LocalizationUtilities.TryTranslation(p);
        // A null or empty translation hides the box and leaves its old text in place.
        if (string.IsNullOrEmpty(p))
        {
            this.ErrorBox.SetActive(false);
            return;
        }
        this.ErrorBox.SetActive(true);
        this.ErrorText.text = p;
    }
}
