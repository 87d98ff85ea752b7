/// <summary>
/// Gun that keeps firing every refire time while Primary is held. Proxies hear only when firing
/// starts and stops (NetworkEventTriggerAutoFire) and replay the shots at the refire rate.
/// </summary>
public class AutomaticGunItem : GunItem, IEquipTriggerFire
{
    public AutomaticGunItem(int itemId, string nameKey, string iconName) : base(itemId, nameKey, iconName)
    {
    }

    public override void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        // The base gun fires only on the frame Primary goes down; forgetting the last frame lets a
        // held button fire whenever the gun is ready again.
        EquippedState(handler).FirePrevious = false;
        base.UpdateEqippedOwner(delta, itemInstance, handler, ref input, slotNumber, gearSlot);
    }

    public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        GunItemEquippedState state = EquippedState(handler);
        state.FirePrevious = false;
        base.UpdateEqippedServer(delta, itemInstance, handler, ref input, slotNumber, gearSlot);
        bool firing = input.Primary && itemInstance.AuxData > 0 && state.TimeTillReload <= 0;
        if (firing != state.IsFiring)
        {
            state.IsFiring = firing;
            handler.AddEquipNetworkEvent(new NetworkEventTriggerAutoFire { IsFiring = firing });
        }
    }

    public void SetAutoFireProxy(EquippedHandlerBase handler, bool isFiring)
    {
        GunItemEquippedState state = EquippedState(handler);
        state.IsFiring = isFiring;
        state.TimeTillNextShot = 0f;
    }

    public override void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
    {
        GunItemEquippedState state = EquippedState(handler);
        if (!UpdateCommon(state, delta) || !state.IsFiring)
            return;
        state.TimeTillNextShot -= delta;
        if (state.TimeTillNextShot <= 0f)
        {
            TriggerFire(state);
            state.TimeTillNextShot += _refireTime;
        }
    }

    // Proxies replay the shots from SetAutoFireProxy, so the per-shot fire event is not played.
    void IEquipTriggerFire.TriggerFireProxy(EquippedHandlerBase handler)
    {
    }
}
