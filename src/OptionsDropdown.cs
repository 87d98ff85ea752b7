/*
 * Fills the dropdown with Unity's quality level names and selects the index stored in the bound
 * int setting.
 */
using UnityEngine;

public class OptionsDropdown : OptionsComponent
{
    public DropdownMenu Menu;

    protected override void Init()
    {
        this.Menu.Options = QualitySettings.names;
    }

    public override void UpdateValueFromConfig()
    {
        int currentOption = (int)this.GetVar();
        this.Menu.CurrentOption = currentOption;
    }
}
