/*
 * Binds a Toggle to one bool setting in both directions. Setting isOn from the config raises
 * onValueChanged when the value changes, so the same value is written back through SetVar.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsToggle : OptionsComponent
{
    private Toggle _toggle;

    protected override void Init()
    {
        this._toggle = base.GetComponentInChildren<Toggle>();
        this._toggle.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<bool>(this.UpdateFromToggle));
        this._isInit = true;
    }

    public override void UpdateValueFromConfig()
    {
        bool isOn = (bool)this.GetVar();
        this._toggle.isOn = isOn;
    }

    public void UpdateFromToggle(bool b)
    {
        this.SetVar(b);
    }
}
