/*
 * Fills the ammo line of a weapon tooltip with the translated ammo name, adding the loaded and
 * clip counts when the clip size is nonzero, all wrapped in the localized ammo display format.
 */
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

public class TooltipAmmunitionPanel : TooltipPanelBase
{
    public Text AmmoText;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Ammunition;
    }

    public override void SetItem(ItemInstance instance)
    {
        // Direct cast, so the item must implement IProjectileBasedWeapon or an
        // InvalidCastException is thrown.
        IProjectileBasedWeapon projectileWeapon = (IProjectileBasedWeapon)instance.Item;
        var clipSize = projectileWeapon.GetClipSize();
        var ammoType = LocalizationUtilities.TryTranslation(projectileWeapon.GetAmmoType().GetNameKey());
        var ammoDisplayFormat = LocalizationUtilities.TryTranslation("Tooltips/Ammo Display Format");

        var ammoContent = AmmoText.text = ammoType;
        if (clipSize != 0)
        {
            // AuxData is shown as the loaded count, e.g. clip size 30 with AuxData 12 gives
            // "<ammo>: 12/30".
            ammoContent = string.Format("{0}: {1}/{2}", ammoType, instance.AuxData, clipSize);
        }

        AmmoText.text = string.Format(ammoDisplayFormat, ammoContent);
    }
}
