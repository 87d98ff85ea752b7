/*
 * Binds an EnumField to a string language setting. The options are the names from I2's
 * LocalizationManager, so field index i stands for list entry i, and the name is converted to and
 * from that index.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class LanguagePickerOption : OptionsComponent
{
    private EnumField _enumField;

    private List<string> _languages;

    protected override void Init()
    {
        this._enumField = base.GetComponentInChildren<EnumField>();
        this._enumField.OnValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>(this.UpdateFromEnumField));
        this._languages = LocalizationManager.GetAllLanguages();
        this._enumField.Enum = this._languages.ToArray();
        this._isInit = true;
    }

    public override void UpdateValueFromConfig()
    {
        string @string = (string)this.GetVar();
        // An unsupported saved language logs an error and leaves the field on its current index.
        if (!this._languages.Contains(@string))
        {
            Debug.LogError(string.Format("Language {0} not supported.", @string));
            return;
        }
        for (int i = 0; i < this._languages.Count; i++)
        {
            if (this._languages[i] == @string)
            {
                this._enumField.Value = i;
                break;
            }
        }
    }

    public void UpdateFromEnumField(int f)
    {
        this.SetVar(this._languages[f]);
    }
}
