using System;
using Assets.Scripts.Core;

/// <summary>
/// A storage whose listed slots accept only one slot type (vehicle parts, fuel).
/// </summary>
public class RestrictedInventory : Inventory
{
    [Serializable]
    public class SlotRestriction
    {
        public int SlotNumber;
        public ESlotType SlotType;
    }

    public SlotRestriction[] Restrictions = new SlotRestriction[0];

    public override void Awake()
    {
        for (int i = 0; i < Restrictions.Length; i++)
        {
            SlotRestrictions[Restrictions[i].SlotNumber] = Restrictions[i].SlotType;
        }
        base.Awake();
    }
}
