/*
 * Binds a child EnumField to one integer configuration value. UpdateValueFromConfig puts the
 * stored value into the field, and the field's change event writes the chosen index back through
 * SetVar. Both directions apply the same optional mirroring.
 */
using System;
using UnityEngine;

public class OptionsIntEnum : OptionsComponent
{
    private EnumField _enumField;

    public bool Reverse;

    protected override void Init()
    {
        this._enumField = base.GetComponentInChildren<EnumField>();
        this._enumField.OnValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>(this.UpdateFromEnumField));
        this._isInit = true;
    }

    public override void UpdateValueFromConfig()
    {
        int index = (int)this.GetVar();
        if (this.Reverse)
        {
            // Reverse mirrors the index in both directions, so values round-trip. For example,
            // with 4 entries, stored 0 shows as 3.
            index = this._enumField.Enum.Length - 1 - index;
        }
        this._enumField.Value = index;
    }

    public void UpdateFromEnumField(int f)
    {
        if (this.Reverse)
        {
            // Undoes the mirror used on load, so with 4 entries, picking index 3 stores 0.
            f = this._enumField.Enum.Length - 1 - f;
        }
        this.SetVar(f);
    }
}
