/*
 * Shows a weapon's damage in the localized generic damage format, upper-cased.
 */
using UnityEngine.UI;

public class TooltipDamagePanel : TooltipPanelBase
{
    public Text DamageText;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Damage;
    }

    public override void SetItem(ItemInstance instance)
    {
        var genericWeaponDamageFormat = LocalizationUtilities.TryTranslation("Tooltips/Generic Weapon Damage");
        var damageProvider = instance.Item as ITooltipDamageProvider;

        // A direct damage provider takes precedence; otherwise the item must be an
        // IWeaponBaseItem, because the cast below throws for anything else.
        if (damageProvider != null)
        {
            DamageText.text = string.Format(genericWeaponDamageFormat, damageProvider.GetDamage()).ToUpper();
            return;
        }

        IWeaponBaseItem weaponBaseItem = (IWeaponBaseItem)instance.Item;

        var effects = weaponBaseItem.GetEffects();
        // If several Damage fluid effects exist, the last one sets the text; if there are none,
        // the previous text stays.
        for (int i = 0; i < effects.Count; i++)
        {
            var effectFluid = effects[i] as EntityEffectFluid;
            if (effectFluid != null && effectFluid.GetEffectType() == EEntityFluidEffectType.Damage)
            {
                DamageText.text = string.Format(genericWeaponDamageFormat, effectFluid.GetValue()).ToUpper();
            }
        }
    }
}
