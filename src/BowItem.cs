using UnityEngine;

/// <summary>
/// Bow: holding Primary draws an arrow and letting go shoots it. Proxies hear when drawing starts
/// and stops (NetworkEventTriggerBowDraw); the shot itself reaches them as a fire event.
/// </summary>
public class BowItem : GunItem
{
    public BowItem(int itemId, string nameKey, string iconName) : base(itemId, nameKey, iconName)
    {
    }

    public override void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        InputControls shot = Release(EquippedState(handler), itemInstance, input);
        base.UpdateEqippedOwner(delta, itemInstance, handler, ref shot, slotNumber, gearSlot);
    }

    public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        GunItemEquippedState state = EquippedState(handler);
        bool wasDrawing = state.IsFiring;
        InputControls shot = Release(state, itemInstance, input);
        if (state.IsFiring != wasDrawing)
        {
            handler.AddEquipNetworkEvent(new NetworkEventTriggerBowDraw { IsDrawing = state.IsFiring });
        }
        base.UpdateEqippedServer(delta, itemInstance, handler, ref shot, slotNumber, gearSlot);
    }

    /// <summary>
    /// The base gun shoots when Primary goes down; a bow shoots when a draw is let go, so the
    /// input handed on holds Primary on that frame only. IsFiring marks a draw in progress.
    /// </summary>
    private static InputControls Release(GunItemEquippedState state, ItemInstance itemInstance, InputControls input)
    {
        bool drawing = input.Primary && itemInstance.AuxData > 0 && state.TimeTillReload <= 0;
        input.Primary = state.IsFiring && !drawing;
        state.IsFiring = drawing;
        state.FirePrevious = false;
        return input;
    }

    /// <summary>
    /// The arrow let go is left where it lands as one of the bow's ammunition.
    /// </summary>
    protected override void FireServer(EquippedHandlerServer handler, GunItemEquippedState state)
    {
        var arrow = ((Component)state.PreloadedProjectile.Peek()).GetComponent<ReclaimableProjectileImpactBehavior>();
        if (arrow != null)
        {
            arrow.ReclaimItem = GetAmmoType();
        }
        base.FireServer(handler, state);
    }

    public void SetDrawingProxy(EquippedHandlerBase handler, bool isDrawing)
    {
        CharacterAnimationInputs animator = EquippedState(handler).Animator;
        if (isDrawing)
        {
            animator.SetTrigger("Draw");
        }
        else
        {
            animator.ResetTrigger("Draw");
        }
    }
}
