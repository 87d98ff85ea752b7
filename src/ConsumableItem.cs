/*
 * Consumes an item over a fixed time. A fresh primary press starts a 1.5 second countdown; when it
 * runs out, the server applies every entity effect once, removes one item from the stack and
 * refreshes storage, while the owning client plays the eating sound. Owner and server each run the
 * countdown from their own input, and the server also queues a trigger-fire equip event when it
 * starts one.
 */
using UnityEngine;

/// <summary>
/// The state of an equipped consumable item
/// </summary>
public class ConsumableItemEquippedState : ItemBaseEquippedState
{
    /// <summary>
    /// FirePrevious holds last frame's primary so only a new press starts consumption;
    /// TimeTillConsume above zero means a consumption is in progress.
    /// </summary>
    public bool FirePrevious;
    public float TimeTillConsume;
}

/// <summary>
/// An item that is consumed on use, applying its effects once consumption finishes.
/// </summary>
public class ConsumableItem : WeaponBaseItem<ConsumableItem, ConsumableItemEquippedState>, IEquipTriggerFire
{
    /// <summary>
    /// Consumption duration in seconds, also used as the sprint-disable timeout.
    /// </summary>
    private float _consumeTime = 1.5f;

    public ConsumableItem(int itemId, string nameKey, string iconName)
        : base(itemId, nameKey, iconName)
    {
        AddTooltipPanel(EToolTipPanel.EffectsOnConsumptionLabel);
        AnimationWeaponType(5);
        SetDescriptionTag("Items/Descriptions/Generic Consumable");
        SetWillDropOnDeath(true);
    }

    #region EquipTriggerFire
    public void TriggerFireProxy(EquippedHandlerBase handler)
    {

        var state = EquippedState(handler);
        TriggerFire(state);
    }

    /// <summary>
    /// Starts consumption: resets the countdown to the full time, fires the Fire animation if an
    /// animator exists, and blocks sprint for the same span.
    /// </summary>
    private void TriggerFire(ConsumableItemEquippedState state) {
        state.TimeTillConsume = _consumeTime;
        if (state.Animator != null) {
            state.Animator.SetTrigger("Fire");
        }
        state.Character.DisableSprintTimeout(_consumeTime);
    }

    #endregion

    #region Owner

    protected override void EquipOwner(EquippedHandlerOwner player, ConsumableItemEquippedState state, bool gearSlot = false)
    {

    }

    public override void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        var state = EquippedState(handler);

        if (!UpdateCommon(state, delta))
            return;

        // Input is ignored while counting. With a delta of 0.5 the timer goes 1.5, 1.0, 0.5, 0.0,
        // and the frame it reaches zero plays the sound and falls through to the input check.
        // FirePrevious is not updated during the countdown, so a button held throughout does not
        // start another one.
        if (state.TimeTillConsume > 0.0f) {
            state.TimeTillConsume -= delta;
            if (state.TimeTillConsume <= 0.0f) {
                state.AudioManager.PlaySoundClientFootstepSource(ESoundGroupType.Eat);
            }
            else {
                return;
            }
        }

        if (input.Primary) {
            if (!state.FirePrevious) {
                TriggerFire(state);
            }

            state.FirePrevious = true;
        }
        else {
            state.FirePrevious = false;
        }
    }

    protected override void UnEquipOwner(EquippedHandlerOwner player, ConsumableItemEquippedState state, bool gearSlot = false)
    {

    }

    #endregion

    #region Proxy

    protected override void EquipProxy(EquippedHandlerProxy player, ConsumableItemEquippedState state, bool gearSlot = false)
    {
    }

    public override void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
    {
        var state = EquippedState(handler);

        if (!UpdateCommon(state, delta))
            return;

    }

    protected override void UnEquipProxy(EquippedHandlerProxy player, ConsumableItemEquippedState state, bool gearSlot = false)
    {
    }

    #endregion

    #region Server

    protected override void EquipServer(EquippedHandlerServer player, ConsumableItemEquippedState state, bool gearSlot = false)
    {
    }

    public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        var state = EquippedState(handler);

        if (!UpdateCommon(state, delta))
            return;

        if (state.TimeTillConsume > 0.0f) {
            state.TimeTillConsume -= delta;
            if (state.TimeTillConsume <= 0.0f) {
                // Each effect is applied to the holder's stats with no hitbox and a multiplier of
                // 1, before the stack loses one item.
                for (var i = 0; i < _entityEffects.Count; i++) {
                    _entityEffects[i].Apply(state.PlayerStats, EHitboxItem.None, 1f);
                }

                itemInstance.ReduceStackSize(1);
                handler.GetStorage().Invalidate(false);
            }
            else {
                return;
            }
        }

        if (input.Primary) {
            if (!state.FirePrevious) {
                TriggerFire(state);
                // The local countdown starts first, then the event is queued for others.
                handler.AddEquipNetworkEvent(new NetworkEventTriggerFire(), true);
            }

            state.FirePrevious = true;
        }
        else {
            state.FirePrevious = false;
        }
    }

    protected override void UnEquipServer(EquippedHandlerServer player, ConsumableItemEquippedState state, bool gearSlot = false)
    {

    }

    #endregion

    public override string GetClassTag() {
        return "Tooltips/Consumable Item";
    }
}
