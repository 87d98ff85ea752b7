/*
 * Drives the local player's HUD windows: three Rewired button actions (Inventory, TextChat, Menu)
 * and the death event open or close the inventory, character, chat and interaction windows. Each
 * frame Update recomputes AcceptInput, which gates the inventory and chat handlers, then tells
 * UIFocusManager whether any HUD window holds focus. InteractionWindowOpened and
 * InteractionWindowClosed record the active interaction window and its storage, which
 * GetAutoMoveTarget uses to pick where an item slot should be sent. Start destroys the component
 * on copies that are not owned locally, so the wiring exists only on the owning client.
 */
using System;
using Assets.Scripts.Core;
using Pathfinding;
using UnityEngine;

public class PlayerHudManager : HurtMonoBehavior
{
    /// <summary>
    /// Seconds that must pass after the focus state last changed before an unfocused HUD reports
    /// HudLoseFocus.
    /// </summary>
    private const float NonInteractionTimeout = 0.1f;
    private CharacterWindow _characterWindow;
    private InventoryWindow _playerInventoryWindow;
    private ConstructionBrowserWindow _constructionBrowserWindow;
    private IInteractionWindow _interactionWindow;
    private ConsoleUIManager _consoleManager;
    private ChatWindow _chatManager;
    private EntityStats _entityStats;
    private IStorable _backpackStorage;
    private IStorable _interactionStorage;
    private Rewired.Player _currentPlayerInput;
    private EmoteBrowserWindow _emoteBrowserWindow;
    /// <summary>
    /// Starting at the full timeout delays the first HudLoseFocus by about 0.1 s after the
    /// component starts.
    /// </summary>
    private float _nonInteractionTimer = NonInteractionTimeout;
    private bool _lastHudFocusState;

    public bool AcceptInput { get; set; }

#pragma warning disable 108,114

    /// <summary>
    /// Marks this object as GameManager's focused player; unlike Start, it has no ownership check
    /// of its own.
    /// </summary>
    private void OnNetInstantiate()
    {
        Debug.Log("Assigning");
        Singleton<GameManager>.Instance.FocusedPlayer = gameObject;
    }

    private void Start()
    {
        // Remote copies remove this component before any window lookup or input subscription
        // happens.
        if (!networkView.isMine)
        {
            Destroy(this);
            return;
        }

        _backpackStorage = GetComponent<Inventory>();
        AcceptInput = false;
        _playerInventoryWindow = Singleton<InventoryWindow>.Instance;
        _characterWindow = Singleton<CharacterWindow>.Instance;
        _consoleManager = Singleton<ConsoleUIManager>.Instance;
        _constructionBrowserWindow = Singleton<ConstructionBrowserWindow>.Instance;
        _entityStats = GetComponent<EntityStats>();
        // A Die event closes every HUD window through CloseAll.
        _entityStats.OnEventPublished += EntityStatsOnOnEventPublished;
        _chatManager = Singleton<ChatWindow>.Instance;
        _emoteBrowserWindow = Singleton<EmoteBrowserWindow>.Instance;

        // Both the fixed and the dynamic hotbar panels are bound to this player object.
        Singleton<UIReferenceTracker>.Instance
            .GetUiComponent<Hotbar>("Hotbar")
            .InitPanel(gameObject);

        Singleton<UIReferenceTracker>.Instance
            .GetUiComponent<Hotbar>("HotbarDynamic")
            .InitPanel(gameObject);

        // Each handler fires on Rewired's Update loop on the frame its button is first pressed;
        // OnDestroy removes them with the same four arguments.
        _currentPlayerInput = Singleton<GameManager>.Instance.CurrentPlayerInput;
        _currentPlayerInput.AddInputEventDelegate(
            OnInventoryActionPressed,
            Rewired.UpdateLoopType.Update,
            Rewired.InputActionEventType.ButtonJustPressed,
            "Inventory");

        _currentPlayerInput.AddInputEventDelegate(
            OnTextChatActionPressed,
            Rewired.UpdateLoopType.Update,
            Rewired.InputActionEventType.ButtonJustPressed,
            "TextChat");

        _currentPlayerInput.AddInputEventDelegate(
            OnMenuActionPressed,
            Rewired.UpdateLoopType.Update,
            Rewired.InputActionEventType.ButtonJustPressed,
            "Menu");
    }

#pragma warning restore 108,114

    private void OnMenuActionPressed(Rewired.InputActionEventData obj)
    {
        // Menu closes the HUD only if a HUD window was open at the last focus refresh and no menu
        // currently has focus.
        if (_lastHudFocusState && !Singleton<UIFocusManager>.Instance.IsMenuFocused())
        {
            CloseAll();
        }
    }

    private void EntityStatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        if (eventData.EventType == EEntityEventType.Die)
        {
            CloseAll();
        }
    }

    private void OnInventoryActionPressed(Rewired.InputActionEventData inputActionEventData)
    {
        // Ignored while a menu or the console is open or UI input is locked; exceptions are logged
        // rather than thrown back into Rewired's dispatch.
        if (!AcceptInput || Singleton<UIFocusManager>.Instance.InputLocked)
        {
            return;
        }
        try
        {
            ToggleInventory();
        }
        catch (Exception e)
        {
            Debug.LogError("Exception in keypress stack " + e.Message + "\n" + e.StackTrace);
        }
    }

    private void OnTextChatActionPressed(Rewired.InputActionEventData inputActionEventData)
    {
        if (!AcceptInput || Singleton<UIFocusManager>.Instance.InputLocked)
        {
            return;
        }
        try
        {
            _chatManager.Open();
        }
        catch (Exception e)
        {
            Debug.LogError("Exception in keypress stack " + e.Message + "\n" + e.StackTrace);
        }
    }

    private void Update()
    {
        // Recomputed every frame, so setting AcceptInput from outside lasts only until the next
        // Update.
        AcceptInput = !(Singleton<UIFocusManager>.Instance.IsMenuFocused() || _consoleManager.IsOpen);
        RefreshFocusState();
    }

    /// <summary>
    /// The interaction window is asked to close but its reference stays set here; only
    /// InteractionWindowClosed clears it. Construction, emote and console windows are not touched.
    /// </summary>
    public void CloseAll()
    {
        if (_interactionWindow != null)
        {
            _interactionWindow.Close();
        }
        if (_playerInventoryWindow.IsOpen)
        {
            _playerInventoryWindow.Close();
        }
        if (_chatManager.IsOpen)
        {
            _chatManager.Close();
        }
        if (_characterWindow.IsOpen)
        {
            _characterWindow.Close();
        }
    }

    /// <summary>
    /// Opening shows both inventory and character windows; closing goes through CloseAll, so chat
    /// and any interaction window close as well.
    /// </summary>
    public void ToggleInventory()
    {
        if (_playerInventoryWindow.IsOpen)
        {
            CloseAll();
        }
        else
        {
            OpenInventory();
        }
    }

    /// <summary>
    /// The guard matters for InteractionWindowOpened, which calls this without checking whether the
    /// inventory is already open.
    /// </summary>
    private void OpenInventory()
    {
        if (_playerInventoryWindow.IsOpen)
        {
            return;
        }

        _playerInventoryWindow.Open(gameObject);
        _characterWindow.Open(gameObject);
    }

    private void RefreshFocusState()
    {
        // An interaction window counts as open while its reference is set, regardless of its own
        // visible state.
        bool currentHudFocusState = _playerInventoryWindow.IsOpen ||
            _interactionWindow != null ||
            _consoleManager.IsOpen ||
            _constructionBrowserWindow.IsOpen ||
            _chatManager.IsOpen ||
            _emoteBrowserWindow.IsOpen;

        // Each change restarts the timer. Focus is gained at once and reasserted every frame while
        // open; losing it waits until the timer goes negative, e.g. after the last window closes,
        // HudLoseFocus first fires once more than 0.1 s of frame time has elapsed, then every
        // frame after.
        if (currentHudFocusState != _lastHudFocusState)
        {
            _nonInteractionTimer = NonInteractionTimeout;
        }

        _lastHudFocusState = currentHudFocusState;

        if (currentHudFocusState)
        {
            Singleton<UIFocusManager>.Instance.HudGainFocus();
        }
        else if (_nonInteractionTimer < 0f)
        {
            Singleton<UIFocusManager>.Instance.HudLoseFocus();
        }

        // Decremented even while focused; the reset on every change keeps that elapsed time from
        // counting.
        _nonInteractionTimer -= Time.deltaTime;
    }

    #region Apis for non-player interaction

    /// <summary>
    /// Refreshes focus right away instead of waiting for Update, then opens inventory and character
    /// windows beside the interaction window.
    /// </summary>
    public void InteractionWindowOpened(IInteractionWindow window, IStorable interactionStorage)
    {
        _interactionStorage = interactionStorage;
        _interactionWindow = window;
        RefreshFocusState();
        OpenInventory();
    }

    public void InteractionWindowClosed(IInteractionWindow window)
    {
        // Only the currently tracked window clears state, so a late close from a window already
        // replaced leaves the newer one registered.
        if (window == _interactionWindow)
        {
            _interactionWindow = null;
            _interactionStorage = null;
        }
    }

    #endregion

    /// <summary>
    /// Picks the storage and inclusive slot range for an item leaving slotNumber of source.
    /// Backpack slots are treated as three bands, 0–7, 8–13 and 14 to Capacity-1, and the answer
    /// depends on which windows are open. It returns false only for a backpack slot below 8 while
    /// the inventory, interaction and character windows are all closed.
    /// </summary>
    public bool GetAutoMoveTarget(
        IStorable source,
        int slotNumber,
        out IStorable target,
        out int minSlot,
        out int maxSlot)
    {
        if (source == _backpackStorage)
        {
            // Example: slot 3 with the inventory open and a Capacity of 40 targets the backpack
            // itself, slots 14 to 39.
            if (slotNumber < 8)
            {
                if (_playerInventoryWindow.IsOpen)
                {
                    target = source;
                    minSlot = 14;
                    maxSlot = source.Capacity - 1;
                }
                else if (_interactionWindow != null && _interactionStorage != null)
                {
                    target = _interactionStorage;
                    minSlot = 0;
                    maxSlot = _interactionStorage.Capacity - 1;
                }
                else if (_characterWindow.IsOpen)
                {
                    target = source;
                    minSlot = 8;
                    maxSlot = 13;
                }
                else
                {
                    target = null;
                    minSlot = 0;
                    maxSlot = 0;
                    return false;
                }
                return true;
            }

            // Slots 8–13 never go to interaction storage: they go to 14 and up with the inventory
            // open, otherwise back to 0–7.
            if (slotNumber < 14)
            {
                if (_playerInventoryWindow.IsOpen)
                {
                    target = source;
                    minSlot = 14;
                    maxSlot = source.Capacity - 1;
                }
                else
                {
                    target = source;
                    minSlot = 0;
                    maxSlot = 7;
                }
                return true;
            }

            // Slots 14 and up prefer open interaction storage; a non-zero AutomoveRestriction
            // narrows it to x..y, e.g. (2,5) allows slots 2 to 5, while Int2.zero means the whole
            // storage.
            if (_interactionWindow != null && _interactionStorage != null)
            {
                var restriction = _interactionStorage.AutomoveRestriction;
                if (restriction != Int2.zero)
                {
                    minSlot = restriction.x;
                    maxSlot = restriction.y;
                    target = _interactionStorage;
                }
                else
                {
                    target = _interactionStorage;
                    minSlot = 0;
                    maxSlot = _interactionStorage.Capacity - 1;
                }
            }
            else if (_characterWindow.IsOpen)
            {
                target = source;
                minSlot = 8;
                maxSlot = 13;
            }
            else
            {
                target = source;
                minSlot = 0;
                maxSlot = 7;
            }
            return true;
        }

        // Any other source sends items into the backpack: slots 14 and up with the inventory
        // window open, otherwise 0–7.
        if (_playerInventoryWindow.IsOpen)
        {
            target = _backpackStorage;
            minSlot = 14;
            maxSlot = _backpackStorage.Capacity - 1;
        }
        else
        {
            target = _backpackStorage;
            minSlot = 0;
            maxSlot = 7;
        }
        return true;
    }

    public void OnDestroy()
    {
        Debug.Log("Destroying");
        // Occasionally OnDestroys get called on the serverside of us 
        if (!Singleton<GameManager>.HasInstance() ||
            Singleton<GameManager>.Instance.CurrentPlayerInput == null)
        {
            return;
        }

        // _currentPlayerInput is still null when Start destroyed a remote copy before subscribing;
        // the empty catch absorbs that and any other removal failure.
        try
        {
            _currentPlayerInput.RemoveInputEventDelegate(OnInventoryActionPressed, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, "Inventory");
            _currentPlayerInput.RemoveInputEventDelegate(OnTextChatActionPressed, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, "TextChat");
            _currentPlayerInput.RemoveInputEventDelegate(OnMenuActionPressed, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, "Menu");

        }
        catch (Exception)
        {
        }
    }
}
