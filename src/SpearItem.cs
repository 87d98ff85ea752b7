/// <summary>
/// Spear: a melee weapon held raised while Secondary is down. Proxies hear when it is raised and
/// lowered (NetworkEventTriggerSpearRaise).
/// </summary>
public class SpearItem : MeleeWeaponItem
{
    public SpearItem(int itemId, string nameKey, string iconName) : base(itemId, nameKey, iconName)
    {
    }

    public override void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        Raise(EquippedState(handler), input.Secondary);
        base.UpdateEqippedOwner(delta, itemInstance, handler, ref input, slotNumber, gearSlot);
    }

    public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        if (Raise(EquippedState(handler), input.Secondary))
        {
            handler.AddEquipNetworkEvent(new NetworkEventTriggerSpearRaise { IsRaised = input.Secondary });
        }
        base.UpdateEqippedServer(delta, itemInstance, handler, ref input, slotNumber, gearSlot);
    }

    public void SetIsRaisedProxy(EquippedHandlerBase handler, bool isRaised)
    {
        Raise(EquippedState(handler), isRaised);
    }

    /// <summary>
    /// Plays the raise or lower animation when the pose changes; returns whether it changed.
    /// </summary>
    private static bool Raise(MeleeWeaponEquippedState state, bool isRaised)
    {
        if (state.IsRaised == isRaised)
            return false;
        state.IsRaised = isRaised;
        if (state.Animator != null)
            state.Animator.SetTrigger(isRaised ? "Raise" : "Lower");
        return true;
    }
}
