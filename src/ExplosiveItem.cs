/*
 * Throwable item that also stores a damage and a range value, exposed through the tooltip damage
 * and range providers.
 */
using UnityEngine;

public class ExplosiveItem : ThrowableItem, ITooltipDamageProvider, ITooltipRangeProvider {
    private float _damage;
    private float _range;

    public ExplosiveItem(int itemId, string name, string iconName)
        : base(itemId, name, iconName) {
        // Adds the Range tooltip panel after the base constructor has run.
        AddTooltipPanel(EToolTipPanel.Range);
    }
    
    public ExplosiveItem SetDamage(float damage) {
        _damage = damage;
        return this;
    }

    public ExplosiveItem SetRange(float range) {
        _range = range;
        return this;
    }

    public float GetDamage() {
        return _damage;
    }

    public float GetRange() {
        return _range;
    }
}
