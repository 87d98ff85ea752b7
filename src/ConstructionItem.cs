/*
 * Lets a player place construction prefabs in the world, with the work split between the owning
 * client, remote proxies and the server. The server creates a networked ghost object for the
 * chosen prefab and deploys it on primary input. On a successful deploy it either takes one item
 * from the stack or leaves cost to the ghost's UseResourceCost flag. The owning client receives
 * that ghost through SetGhostPrefab, aims it from the camera each frame, cycles its attachment
 * point with secondary input and keeps the browser window open while the menu button is held. It
 * also shows how many placements the stored materials cover. Per-handler data lives in
 * ConstructionItemEquippedState.
 */
using UnityEngine;

/// <summary>
/// An item that allows the user to place prefabs in the world.
/// Think like a toolgun from Gmod!
/// </summary>
public class ConstructionItem : WeaponBaseItem<ConstructionItem, ConstructionItemEquippedState>, IEquipTriggerFire
{
	/// <summary>
	/// Read only when the server creates a ghost: when true, the ghost's UseResourceCost is set
	/// false even without a specific prefab. Being static, it applies to every construction item at
	/// once.
	/// </summary>
	public static bool CreativeMode = false;

    /// <summary>
    /// Prefab name fixed by SpecificPrefab. When set, it replaces the menu choice, skips menu
    /// handling and cost text, and makes each successful deploy consume one item from the stack. It
    /// belongs to the item object, not to the per-handler state.
    /// </summary>
    private string _specificPrefab;

    public ConstructionItem(int itemId, string nameKey, string iconName)
        : base(itemId, nameKey, iconName)
    {
        SetDescriptionTag("Items/Descriptions/Generic Construction");
        SetDescriptiveCategory("Items/Categories/Device");
        SetWillDropOnDeath(true);
    }

    /// <summary>
    /// Plays the Build animation trigger and the build sound at the character's position for this
    /// handler's state; it places nothing itself, as placement happens in UpdateEqippedServer.
    /// </summary>
    public void TriggerFireProxy(EquippedHandlerBase handler) {

        var state = EquippedState(handler);
        TriggerFire(state);
    }

    private void TriggerFire(ConstructionItemEquippedState state) {

        state.Animator.SetTrigger("Build");

        Singleton<EffectManager>.Instance.BuildSoundClient(state.Character.transform.position);
    }

    /// <summary>
    /// Caches the storage and the construction browser window in the state; UpdateEqippedOwner uses
    /// the storage for material counts and the window for the hold-to-open menu.
    /// </summary>
    protected override void EquipOwner(EquippedHandlerOwner player, ConstructionItemEquippedState state, bool gearSlot = false)
    {
        state.Storage = player.GetComponentByInterface<IStorable>();
        state.BrowserWindow = Singleton<ConstructionBrowserWindow>.Instance;
    }

    protected override void OnReady(ConstructionItemEquippedState state, float delta) {
        
    }

    public override void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        var state = EquippedState(handler);

        // Runs before the UpdateCommon gate so the proximity manager follows the holder even on
        // frames that return early.
        Singleton<AttachmentProximityManager>.Instance.SetLocation(handler.transform.position);

        if (!UpdateCommon(state, delta))
            return;

        // Menu handling applies only without a specific prefab. The window opens on the frame the
        // button goes down (down now, up last frame) and closes once it is released, so it stays
        // open only while held. A locked UI forces it closed and leaves
        // OpenSelectionWindowLastState untouched.
        if (_specificPrefab == null) {
            if (!Singleton<UIFocusManager>.Instance.InputLocked) {

                bool opendButtonDown = Singleton<GameManager>.Instance.CurrentPlayerInput.GetButton("ConstructionMenu");

                if (!opendButtonDown && state.BrowserWindow.IsOpen)
                    state.BrowserWindow.Close();

                if (opendButtonDown && !state.OpenSelectionWindowLastState)
                    state.BrowserWindow.Open();
                
                state.OpenSelectionWindowLastState = opendButtonDown;
            }
            else {
                if (state.BrowserWindow.IsOpen)
                    state.BrowserWindow.Close();
            }
        }


        // Nothing below can run until SetGhostPrefab has supplied the ghost.
        if (state.GhostObject == null)
            return;

        // Secondary acts on its press edge against LastSecondary. With 3 attachment points the
        // index steps 0, 1, 2, 0; the ghost must have at least one point, since the modulo divides
        // by the count.
        if (input.Secondary && !state.LastSecondary) {
            state.LocalAttachmentIndex = (state.LocalAttachmentIndex + 1) % state.GhostObject.LocalAttachmentPoints.Length;
        }

        // While primary is held the HUD text is rewritten every frame with the current affordable
        // count.
        if (input.Primary) {
            if (_specificPrefab != null || state.GhostObject.ResourceCostCount == 0) {
                
                Singleton<EquipmentContextHUD>.Instance.SetTextRaw(string.Empty);
            }
            else {
                // Integer division gives whole placements the storage covers: 17 items at a cost
                // of 5 gives 3.
                var materialsCount = state.Storage.CountItem((int)state.GhostObject.ResourceCostItem);
                InvalidateUI(state.GhostObject.DisplayName, (materialsCount / state.GhostObject.ResourceCostCount));
            }
        }

        // Stored after use so the next frame can detect a new press.
        state.LastSecondary = input.Secondary;

        Vector3 position;
        Vector3 forward;
        // Perspective value 0 aims from CamPivot. Any other value aims from ThirdPersonCamPos
        // moved 2 units along its forward; for example, a camera at (0, 1, 0) facing +Z yields
        // origin (0, 1, 2).
        if ((int)state.Character.State.Perspective == 0) {
            forward = state.CamPivot.rotation * Vector3.forward;
            position = state.CamPivot.position;
        }
        else {
            forward = state.ThirdPersonCamPos.rotation * Vector3.forward;
            position = state.ThirdPersonCamPos.position + forward * 2f;
        }

        // Passes origin, direction and attachment index to the ghost on every frame that gets this
        // far.
        state.GhostObject.UpdateGhostData(position, forward, state.LocalAttachmentIndex);
    }

    /// <summary>
    /// Fills the localized context template with the translated prefab name as argument 0, the
    /// affordable count as 1, and the translated name of the key bound to ConstructionMenu as 2.
    /// </summary>
    private void InvalidateUI(string currentPrefab, int materialsCount) {
        var contextString = LocalizationUtilities.TryTranslation("EquipmentHUD/Construction Menu Context").DestripNewlines();
        var buttonMapping = Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("ConstructionMenu");
        var buttonName = LocalizationUtilities.TryTranslation("UI/InputElements/" + buttonMapping);
        var prefabName = LocalizationUtilities.TryTranslation(currentPrefab);

        Singleton<EquipmentContextHUD>.Instance.SetTextRaw(string.Format(contextString, prefabName, materialsCount, buttonName));
    }

    /// <summary>
    /// Clears owner-side display when the tool is put away: the sighted flag, the proximity
    /// manager, the ownership cell visualisation and the context text.
    /// </summary>
    protected override void UnEquipOwner(EquippedHandlerOwner player, ConstructionItemEquippedState state, bool gearSlot = false)
    {
        state.Character.State.HasSightedWeapon = false;
        Singleton<AttachmentProximityManager>.Instance.DeActivate();
        Singleton<ConstructionManager>.Instance.DisableOwnershipCellVisualisation();

        Singleton<EquipmentContextHUD>.Instance.SetTextRaw(string.Empty);
    }

    protected override void EquipProxy(EquippedHandlerProxy player, ConstructionItemEquippedState state, bool gearSlot = false)
    {

    }

    /// <summary>
    /// Proxies only run the shared UpdateCommon step.
    /// </summary>
    public override void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
    {
        var state = EquippedState(handler);

        if (!UpdateCommon(state, delta))
            return;
    }

    protected override void UnEquipProxy(EquippedHandlerProxy player, ConstructionItemEquippedState state, bool gearSlot = false)
    {
    }

    /// <summary>
    /// Storage here comes from GetStorage rather than the interface lookup used on the owner.
    /// TimeTillReady starts at 0.7, longer than the 0.1 or 0.3 set after placement attempts.
    /// </summary>
    protected override void EquipServer(EquippedHandlerServer player, ConstructionItemEquippedState state, bool gearSlot = false)
    {
        state.Storage = player.GetStorage();
        state.TimeTillReady = 0.7f;
    }

    public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
        var state = EquippedState(handler);

        if (!UpdateCommon(state, delta))
            return;

        // The ghost is created lazily, so clearing it in ChangePrefabServer yields the new type on
        // the next update. It is owned by the holder's network owner, parented under the
        // ConstructionManager, and its view id is announced with an equip network event.
        if (state.GhostObject == null) {
            // The prefab name is the specific prefab if set, otherwise the enum name of
            // CurrentConstructionItem.
            state.GhostObject = Singleton<NetworkManager>.Instance.NetInstantiate(handler.networkView.owner, _specificPrefab ?? state.CurrentConstructionItem.ToString(), Vector3.zero, Quaternion.identity, GameManager.GetSceneTime()).GetComponent<ConstructionPrefab>();
            state.GhostObject.transform.parent = Singleton<ConstructionManager>.Instance.transform;
            handler.AddEquipNetworkEvent(new NetworkEventAssignGhostConstructionObject { NetworkViewId = state.GhostObject.networkView.viewID }, true);
            // Resource cost applies only to a general tool outside creative mode; a specific
            // prefab is paid for from the stack instead.
            state.GhostObject.UseResourceCost = CreativeMode == false && _specificPrefab == null;
        }

        // An empty stack still keeps the ghost but never deploys.
        if (itemInstance.StackSize < 1)
            return;

        // Primary is read as held, not as a press edge, so each update that passes UpdateCommon
        // with the button down attempts another Deploy.
        if (input.Primary) {

            try {
                // On success, clients get the trigger-fire event. A specific prefab then costs one
                // stack item, refreshes storage and waits 0.1, while a general tool waits 0.3. A
                // refused deploy waits 0.1.
                if (state.GhostObject.Deploy()) {
                    handler.AddEquipNetworkEvent(new NetworkEventTriggerFire { Recipients = ENetworkEventRecipients.Clients }, true);

                    // Helps with smooth physics
                    state.GhostObject.transform.position = Vector3.zero;

                    if (_specificPrefab != null) {
                        itemInstance.ReduceStackSize(1);
                        state.Storage.Invalidate(false);
                        state.TimeTillReady = 0.1f;
                    }
                    else {
                        state.TimeTillReady = 0.3f;
                    }

                }
                else {
                    state.TimeTillReady = 0.1f;
                }

            }
            catch (System.Exception ex) {
                // An exception is reported to the holder and logged with its stack trace, and
                // TimeTillReady is left as it was.
                Singleton<AlertManager>.Instance.GenericTextNotificationServer("Building failed unexpectedly", handler.networkView.owner);
                Debug.LogError(ex.Message + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Switches the server-side prefab by destroying the current ghost over the network and
    /// clearing it so UpdateEqippedServer recreates one. The int is cast straight to
    /// EConstructionPrefab, whose enum name later becomes the prefab name.
    /// </summary>
    public void ChangePrefabServer(EquippedHandlerBase handler, int prefab) {
        var state = EquippedState(handler);
        if(state.GhostObject != null)
            Singleton<NetworkManager>.Instance.NetDestroy(state.GhostObject.networkView);
        state.GhostObject = null;
        state.CurrentConstructionItem = (EConstructionPrefab)prefab;
        state.TimeTillReady = 0.1f;
    }

    protected override void UnEquipServer(EquippedHandlerServer player, ConstructionItemEquippedState state, bool gearSlot = false)
    {
        // Only the networked ghost is destroyed; the state field keeps its reference.
        if (state.GhostObject != null)
        {
            Singleton<NetworkManager>.Instance.NetDestroy(state.GhostObject.networkView);
        }
    }

    /// <summary>
    /// Owner-side entry for the ghost the server created. It advances the attachment index by one
    /// (index 0 with 4 points becomes 1) and activates the proximity manager for the ghost's
    /// attachment point type. It then sets the HUD text the same way the primary-held branch does.
    /// </summary>
    public void SetGhostPrefab(EquippedHandlerBase handler, ConstructionPrefab constructionPrefab) {
        var state = EquippedState(handler);
        state.GhostObject = constructionPrefab;      

        state.LocalAttachmentIndex = (state.LocalAttachmentIndex + 1) % state.GhostObject.LocalAttachmentPoints.Length;
        Singleton<AttachmentProximityManager>.Instance.ActivateType(constructionPrefab.AttachmentPointType);


        if (_specificPrefab != null || constructionPrefab.ResourceCostCount == 0) {
            Singleton<EquipmentContextHUD>.Instance.SetTextRaw(string.Empty);
        }
        else {
            var materialsCount = state.Storage.CountItem((int)constructionPrefab.ResourceCostItem);
            InvalidateUI(constructionPrefab.DisplayName, (materialsCount / constructionPrefab.ResourceCostCount));
        }
    }

    /// <summary>
    /// Builder-style setter returning the same item for chaining; a non-null value puts the item
    /// into single-prefab, stack-consuming mode.
    /// </summary>
    public ConstructionItem SpecificPrefab(string specificPrefab) {
        _specificPrefab = specificPrefab;
        return this;
    }

    public override string GetClassTag() {
        return "Tooltips/Placeable Item";
    }
}
