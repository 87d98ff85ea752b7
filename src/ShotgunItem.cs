/// <summary>
/// Gun loaded one shell at a time. Proxies hear when a reload starts and stops
/// (NetworkEventShotgunSetReloading) and play one single-load per shell of a clip, spread over
/// the reload time.
/// </summary>
public class ShotgunItem : GunItem
{
    public ShotgunItem(int itemId, string nameKey, string iconName) : base(itemId, nameKey, iconName)
    {
    }

    public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        GunItemEquippedState state = EquippedState(handler);
        bool wasReloading = state.TimeTillReload > 0;
        base.UpdateEqippedServer(delta, itemInstance, handler, ref input, slotNumber, gearSlot);
        bool reloading = state.TimeTillReload > 0;
        if (reloading != wasReloading)
        {
            handler.AddEquipNetworkEvent(new NetworkEventShotgunSetReloading { IsReloading = reloading });
        }
    }

    public void SetReloadingProxy(EquippedHandlerBase handler, bool isReloading)
    {
        GunItemEquippedState state = EquippedState(handler);
        state.TimeTillReload = isReloading ? _reloadTime : 0f;
        state.TimeTillNextSingleLoad = 0f;
    }

    // The shells are played from SetReloadingProxy, so the one-off reload event plays nothing.
    public override void TriggerReloadProxy(EquippedHandlerBase handler)
    {
    }

    public override void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
    {
        GunItemEquippedState state = EquippedState(handler);
        if (!UpdateCommon(state, delta) || state.TimeTillReload <= 0)
            return;
        state.TimeTillReload -= delta;
        state.TimeTillNextSingleLoad -= delta;
        if (state.TimeTillNextSingleLoad <= 0f)
        {
            TriggerReload(state);
            state.TimeTillNextSingleLoad += _reloadTime / _clipSize;
        }
    }
}
