/*
 * Drives the game's UI the way a player or the server would, by simulated Rewired button presses,
 * direct calls on pointer handlers and calls on singleton managers, then steps frames with
 * TestWorld.Frames and asserts on what panels, windows, overlays and camera effects show. Most
 * tests start the world with TestWorld.Start or Session.Host, then call Player to get a focused
 * local entity. Some also call Join so the game manager has an accepted, focused player before
 * input reaches the windows or the HUD. StartWithShippedTranslations sets the data path only for
 * the length of one start. Tests that open ports, an HTTP listener or a separate server process
 * each use their own port, and they restore environment variables or stop processes in finally
 * blocks.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Assets.Scripts.Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UITests
{
    /// <summary>
    /// A computed property, so every access looks up player 0 again and follows whatever ReInput
    /// holds after a test restarts the world.
    /// </summary>
    private static Rewired.Player Input => Rewired.ReInput.players.GetPlayer(0);

    /// <summary>
    /// A press is a down then an up with no frame stepped between. The tests assert straight after
    /// Press, so what reacts to the button must see it without an extra frame.
    /// </summary>
    private static void Press(string action)
    {
        Input.SetButton(action, true);
        Input.SetButton(action, false);
    }

    private static T Find<T>(string name) where T : Component
    {
        // Only active objects are searched. First throws InvalidOperationException when no object
        // of type T has that name, and if several share the name the one returned depends on the
        // order of FindObjectsOfType.
        return Object.FindObjectsOfType<T>().First(x => x.name == name);
    }

    /// <summary>
    /// The local player's entity as the server's owner instantiate makes it on this client, which
    /// focuses it. A host gets no owner instantiate: there its pool makes the owner's copy, owned
    /// by the host.
    /// </summary>
    internal static GameObject Player()
    {
        GameObject player;
        if (uLink.Network.isServer)
        {
            PooledNetworkObjectConfig owner = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig("Player").Owner;
            // View ID 900 and the owner are the host's own player. The client branch asks
            // Session.Arrive for the same ID 900, so both branches give the entity the same view
            // ID.
            var args = new uLink.NetworkInstantiateArgs(Vector3.zero, Quaternion.identity, new uLink.NetworkViewID(900, uLink.Network.player), uLink.Network.player,
                0, "PlayerProxy", "PlayerOwner", "Player", null, null, 0, false, null);
            player = Singleton<NetworkObjectPool>.Instance.CreateInstance(owner, args).gameObject;
            // Sent by hand so that components which set themselves up in OnNetInstantiate also run
            // on the host's pooled copy. DontRequireReceiver means there is no error if nothing
            // listens.
            player.SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            // On a client the entity arrives as an owner instantiate; the true argument is passed
            // as it stands.
            player = Session.Arrive("Player", 900, true);
        }
        // Steps one frame so the new entity's per-frame setup has run before the caller drives or
        // inspects it.
        TestWorld.Frames(1);
        return player;
    }

    /// <summary>
    /// A display build started as from the repository root: the data folder's sibling is the
    /// shipped Translations folder.
    /// </summary>
    internal static void StartWithShippedTranslations(System.Action start = null)
    {
        var root = new DirectoryInfo(System.AppContext.BaseDirectory);
        // Walks up from the test binary's folder until it finds a directory holding Translations.
        // If no ancestor has one, root.Parent becomes null at the filesystem root and the next
        // check throws NullReferenceException.
        while (!Directory.Exists(Path.Combine(root.FullName, "Translations")))
        {
            root = root.Parent;
        }
        // The start reads UNITY_DATA_PATH, so it must be set before start runs. It points at Data
        // under the root that was found.
        System.Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(root.FullName, "Data"));
        try
        {
            (start ?? (() => TestWorld.Start(false)))();
        }
        finally
        {
            // Cleared in finally, even if the start throws, so later tests in the same process
            // start without this data path.
            System.Environment.SetEnvironmentVariable("UNITY_DATA_PATH", null);
        }
    }

    /// <summary>
    /// The server's replies to a joining client (behind the licence check): accepted, then spawned.
    /// </summary>
    private static void Join(GameObject player)
    {
        // Calls the accept reply directly with a default message info, as if it had come from the
        // server.
        Singleton<GameManager>.Instance.Accepted("DiemensLand", default(uLink.NetworkMessageInfo));
        // Making the entity the focused player is what later tests rely on for input reaching
        // windows and for the HUD following the entity's stats.
        Singleton<GameManager>.Instance.FocusedPlayer = player;
        // One frame so the UI reacts to the new game state before the caller asserts.
        TestWorld.Frames(1);
    }

    [Fact]
    public void GenericAlertShowsTranslatedTextCountsRepeatsAndExpires()
    {
        TestWorld.Start();
        // The key has no translation in this world, so the panel shows its last segment, "Storage
        // Full". That is the fallback the last test checks directly.
        Singleton<AlertManager>.Instance.GenericTextClient("Alerts/Storage Full");
        // A second identical alert merges into the same panel and raises its count to 2 instead of
        // taking a second panel.
        Singleton<AlertManager>.Instance.GenericTextClient("Alerts/Storage Full");
        GenericAlertPanel panel = Object.FindObjectsOfType<GenericAlertPanel>().Single();
        Assert.Equal("Storage Full", panel.ItemNameText.text);
        Assert.Equal("2", panel.CountText.text);

        // Worked timing: the repeat comes 200 frames after the first alert, the panel is still up
        // 200 frames after the repeat, and it is gone 100 frames after that. So the lifetime runs
        // from the latest repeat and is longer than 200 frames but no more than 300.
        TestWorld.Frames(200);
        Singleton<AlertManager>.Instance.GenericTextClient("Alerts/Storage Full");
        TestWorld.Frames(200);
        Assert.True(panel.gameObject.activeSelf);
        TestWorld.Frames(100);
        Assert.False(panel.gameObject.activeSelf);

        // Back at the end of the pool, the panel shows the twentieth new alert afresh.
        for (int i = 0; i < 20; i++)
        {
            // Twenty distinct keys cycle through the whole pool, so the twentieth one lands on
            // this panel again.
            Singleton<AlertManager>.Instance.GenericTextClient("Alert " + i);
        }
        Assert.Equal("Alert 19", panel.ItemNameText.text);
        // A first, unrepeated alert hides the count text rather than showing 1.
        Assert.False(panel.CountText.enabled);
    }

    [Fact]
    public void ItemReceivedAlertShowsIconRarityColourNameAndTotal()
    {
        TestWorld.Start(false);
        Singleton<AlertManager>.Instance.ItemReceivedClient((int)EItemCode.Wood, 3);
        // Two deliveries of the same item merge into one panel, so 3 then 2 shows a total of 5.
        Singleton<AlertManager>.Instance.ItemReceivedClient((int)EItemCode.Wood, 2);
        ItemReceivedAlertPanel panel = Object.FindObjectsOfType<ItemReceivedAlertPanel>().Single();
        Assert.Equal("Wood", panel.ItemNameText.text);
        // The name colour is RarityForegroundColors indexed by the item's rarity value cast to
        // int, so the array must have an entry for every rarity.
        Assert.Equal(panel.RarityForegroundColors[(int)ItemsWorld.Item(EItemCode.Wood).GetItemRarity()], panel.ItemNameText.color);
        Assert.Equal("Unknown", panel.ItemIcon.sprite.name);
        Assert.Equal("5", panel.CountText.text);
    }

    [Fact]
    public void AlertsUseAtMostTwentyPanelsAndTheServerSkipsItselfForText()
    {
        TestWorld.Start();
        // Twenty-one alerts, yet only twenty panels exist afterwards: the pool stops growing at
        // twenty and the twenty-first alert reuses a panel.
        for (int i = 0; i < 21; i++)
        {
            Singleton<AlertManager>.Instance.GenericTextClient("Alert " + i);
        }
        Assert.Equal(20, Object.FindObjectsOfType<GenericAlertPanel>().Length);

        // After hosting no GenericAlertPanel remains. Neither the client-side text call nor a text
        // notification addressed to the server player shows one on the server.
        Session.Host(23501, false);
        Singleton<AlertManager>.Instance.GenericTextClient("Alerts/Seat Full");
        Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Seat Full", uLink.NetworkPlayer.server);
        Assert.Empty(Object.FindObjectsOfType<GenericAlertPanel>());
        // Item-received notifications still show on the server when addressed to itself, unlike
        // text alerts.
        Singleton<AlertManager>.Instance.ItemReceivedServer(ItemsWorld.Item(EItemCode.Stone), 2, uLink.NetworkPlayer.server);
        Assert.Equal("2", Object.FindObjectsOfType<ItemReceivedAlertPanel>().Single().CountText.text);
    }

    [Fact]
    public void InventoryKeyOpensWindowsAndMenuOrDeathClosesThem()
    {
        TestWorld.Start();
        GameObject player = Player();
        Join(player);
        // Right after joining the main menu has focus, and the Inventory button is ignored while
        // it does.
        Assert.True(Singleton<UIFocusManager>.Instance.IsMenuFocused());
        Press("Inventory");
        Assert.False(Singleton<InventoryWindow>.Instance.IsOpen);

        // Resume leaves the menu; the frame lets the focus change settle before the next press.
        Singleton<MainMenuEvents>.Instance.ResumeButton.onClick.Invoke();
        TestWorld.Frames(1);
        Press("Inventory");
        // A single Inventory press opens both the inventory and the character window.
        Assert.True(Singleton<InventoryWindow>.Instance.IsOpen);
        Assert.True(Singleton<CharacterWindow>.Instance.IsOpen);
        TestWorld.Frames(1);
        // With windows open, the first Menu press only closes them and does not bring up the menu.
        // After 10 frames a second press opens it.
        Press("Menu");
        Assert.False(Singleton<InventoryWindow>.Instance.IsOpen);
        Assert.False(Singleton<CharacterWindow>.Instance.IsOpen);
        Assert.False(Singleton<UIFocusManager>.Instance.IsMenuFocused());
        TestWorld.Frames(10);
        Press("Menu");
        Assert.True(Singleton<UIFocusManager>.Instance.IsMenuFocused());

        Singleton<MainMenuEvents>.Instance.ResumeButton.onClick.Invoke();
        TestWorld.Frames(1);
        Press("Inventory");
        Assert.True(Singleton<InventoryWindow>.Instance.IsOpen);
        // A Die event on the entity's stats closes the open inventory window.
        player.GetComponent<EntityStats>().HandleEvent(new EntityEventData { EventType = EEntityEventType.Die });
        Assert.False(Singleton<InventoryWindow>.Instance.IsOpen);
    }

    [Fact]
    public void TextChatOpensChatWhichLocksInput()
    {
        TestWorld.Start();
        Player();
        // Toggles the main menu that has focus at start, then steps a frame, so the TextChat press
        // reaches gameplay input.
        Singleton<UIFocusManager>.Instance.ToggleMainMenu();
        TestWorld.Frames(1);
        Press("TextChat");
        Assert.True(Singleton<ChatWindow>.Instance.IsOpen);
        // While chat is open input is locked, so the Inventory press that follows opens nothing.
        Assert.True(Singleton<UIFocusManager>.Instance.InputLocked);
        Press("Inventory");
        Assert.False(Singleton<InventoryWindow>.Instance.IsOpen);
    }

    [Fact]
    public void AutoMoveTargetFollowsTheOpenWindows()
    {
        TestWorld.Start();
        GameObject player = Player();
        PlayerHudManager hud = player.GetComponent<PlayerHudManager>();
        IStorable backpack = player.GetComponent<PlayerInventory>();
        IStorable target;
        int min, max;

        // Worked example with no storage window open: slot 10 or slot 20 moves into slots 0–7, but
        // slot 3 already lies in 0–7, so it gets no target and the call returns false.
        Assert.False(hud.GetAutoMoveTarget(backpack, 3, out target, out min, out max));
        Assert.True(hud.GetAutoMoveTarget(backpack, 10, out target, out min, out max));
        Assert.Equal((backpack, 0, 7), (target, min, max));
        Assert.True(hud.GetAutoMoveTarget(backpack, 20, out target, out min, out max));
        Assert.Equal((backpack, 0, 7), (target, min, max));

        Inventory container = Session.Arrive("StorageLocker", 41).GetComponent<Inventory>();
        var window = Singleton<UIReferenceTracker>.Instance.GetUiComponent<VehicleWindow>("VehicleWindow");
        // Opening an interaction window for a container makes that container the target for
        // backpack items, across its whole range 0 to Capacity − 1.
        hud.InteractionWindowOpened(window, container);
        Assert.True(hud.GetAutoMoveTarget(backpack, 20, out target, out min, out max));
        Assert.Equal((container, 0, container.Capacity - 1), (target, min, max));
        // AutomoveRestriction (2, 4) narrows the range to slots 2 through 4 inclusive.
        container.AutomoveRestriction = new Pathfinding.Int2(2, 4);
        hud.GetAutoMoveTarget(backpack, 20, out target, out min, out max);
        Assert.Equal((container, 2, 4), (target, min, max));
        // While the container is open, items from hotbar slot 3 and items coming out of the
        // container both go to backpack slots 14 to Capacity − 1.
        hud.GetAutoMoveTarget(backpack, 3, out target, out min, out max);
        Assert.Equal((backpack, 14, backpack.Capacity - 1), (target, min, max));
        hud.GetAutoMoveTarget(container, 0, out target, out min, out max);
        Assert.Equal((backpack, 14, backpack.Capacity - 1), (target, min, max));

        // A close from a window that is no longer current leaves the newer one's storage.
        hud.InteractionWindowClosed(Singleton<UIReferenceTracker>.Instance.GetUiComponent<CampfireWindow>("CampfireWindow"));
        // CloseAll leaves the interaction storage in place, as the next check shows. Only
        // InteractionWindowClosed with the window that opened it clears it, and then auto-move
        // falls back to slots 0–7.
        hud.CloseAll();
        hud.GetAutoMoveTarget(backpack, 20, out target, out min, out max);
        Assert.Equal(container, target);
        hud.InteractionWindowClosed(window);
        hud.GetAutoMoveTarget(container, 0, out target, out min, out max);
        Assert.Equal((backpack, 0, 7), (target, min, max));
    }

    [Fact]
    public void DeviceInUseOpensTheNamedWindow()
    {
        TestWorld.Start();
        GameObject player = Player();
        GameObject device = Session.Arrive("StorageLocker", 41);
        TestWorld.Frames(1);
        // The window is looked up by the name the device carries, so the device's WindowName must
        // match a window registered with UIReferenceTracker.
        InteractionWindowBase window = Singleton<UIReferenceTracker>.Instance.GetUiComponent<InteractionWindowBase>(device.GetComponent<GenericDeviceUsableInterfaceClient>().WindowName);

        // Starting to use the device opens its window and the inventory together, and makes the
        // device's Inventory the auto-move target for backpack items.
        device.GetComponent<GenericDeviceUsableInterfaceClient>().OnStartUse();
        Assert.True(window.IsOpen);
        Assert.True(Singleton<InventoryWindow>.Instance.IsOpen);
        IStorable target;
        int min, max;
        player.GetComponent<PlayerHudManager>().GetAutoMoveTarget(player.GetComponent<PlayerInventory>(), 20, out target, out min, out max);
        Assert.Same(device.GetComponent<Inventory>(), target);

        // Ending use closes the device's window.
        device.GetComponent<GenericDeviceUsableInterfaceClient>().OnEndUse();
        Assert.False(window.IsOpen);
    }

    [Fact]
    public void InventoryWindowShowsBackpackSlotsAndDragDropAndSplitMoveItems()
    {
        Session.Host(23502, false);
        // Hosting with a display opened the console; nothing in the game closes it again.
        Singleton<ConsoleUIManager>.Instance.Close();
        GameObject player = Player();
        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        // Ten stone go into slot 15, which is the first slot the inventory grid shows.
        ItemsWorld.Put(inventory, 15, EItemCode.Stone, 10);
        Singleton<UIFocusManager>.Instance.ToggleMainMenu();
        TestWorld.Frames(1);
        Press("Inventory");
        TestWorld.Frames(1);

        // The grid holds Capacity − 15 slots. With capacity 40 that is 25, as the end of the test
        // checks.
        ItemSlot[] slots = Singleton<InventoryWindow>.Instance.GetComponentInChildren<GridLayoutGroup>().GetComponentsInChildren<ItemSlot>();
        Assert.Equal(inventory.Capacity - 15, slots.Length);
        ItemSlot from = slots.Single(x => x.SlotNumber == 15);
        ItemSlot to = slots.Single(x => x.SlotNumber == 20);
        Assert.Equal(10, from.Item.StackSize);
        // Alpha 1 means the window is fully shown once it has been opened and a frame has run.
        Assert.Equal(1f, Singleton<InventoryWindow>.Instance.GetComponent<CanvasGroup>().alpha);

        // pointerEnter names the slot under the pointer, which is where a drop lands.
        var drag = new PointerEventData(EventSystem.current) { pointerEnter = to.gameObject };
        // The order matters: begin drag records the source slot on DragInventoryItem, the drop on
        // the target uses that source, and end drag on the source finishes the move. Here the
        // whole stack of 10 moves from slot 15 to slot 20.
        from.OnBeginDrag(drag);
        Assert.Same(from, DragInventoryItem.Instance.SourceItemSlot);
        to.OnDrop(drag);
        from.OnEndDrag(drag);
        Assert.Null(inventory.Items[15]);
        Assert.Equal(10, inventory.Items[20].StackSize);
        Assert.Equal(10, to.Item.StackSize);

        // Pointer ID −2 is the right mouse button in Unity's pointer input. Releasing it on a
        // stack halves it into the next slot, so 10 becomes 5 in slot 20 and 5 in slot 21.
        to.OnPointerUp(new PointerEventData(EventSystem.current) { pointerId = -2 });
        Assert.Equal(5, inventory.Items[20].StackSize);
        Assert.Equal(5, inventory.Items[21].StackSize);

        // A release while SplitStack is held splits an odd stack unevenly: 5 in slot 21 leaves 3
        // there and moves 2 into slot 22. The button is released straight away so later presses
        // aren't affected.
        Input.SetButton("SplitStack", true);
        slots.Single(x => x.SlotNumber == 21).OnPointerUp(new PointerEventData(EventSystem.current));
        Input.SetButton("SplitStack", false);
        Assert.Equal((3, 2), (inventory.Items[21].StackSize, inventory.Items[22].StackSize));

        // Released over no UI, the stack is dropped into the world.
        ItemSlot last = slots.Single(x => x.SlotNumber == 22);
        // No pointerEnter is set, which is what "over no UI" means to the drag handlers.
        var outside = new PointerEventData(EventSystem.current);
        last.OnBeginDrag(outside);
        last.OnEndDrag(outside);
        Assert.Null(inventory.Items[22]);
        // The dropped stack ends up in a new Inventory in the world, holding the 2 stone in its
        // slot 0.
        Assert.Contains(Object.FindObjectsOfType<Inventory>(), x => x.Items[0] != null && x.Items[0].StackSize == 2 && x != inventory);

        // A new capacity rebuilds the window from the same pool of slot objects.
        Transform grid = Singleton<InventoryWindow>.Instance.GetComponentInChildren<GridLayoutGroup>().transform;
        // Capacity 40 gives 25 grid slots and capacity 50 gives 35. A childCount equal to the slot
        // count means no spare slot objects are left under the grid.
        inventory.ChangeCapacity(40);
        Assert.Equal(25, grid.GetComponentsInChildren<ItemSlot>().Length);
        inventory.ChangeCapacity(50);
        Assert.Equal(35, grid.GetComponentsInChildren<ItemSlot>().Length);
        Assert.Equal(35, grid.childCount);
    }

    [Fact]
    public void CharacterSlotsAndHotbarShowThePlayersStorage()
    {
        TestWorld.Start(false);
        GameObject player = Player();
        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        // The beanie in slot 8 is what the character window's head slot shows later, while the
        // stone in slot 2 shows on HotbarSlot2.
        ItemsWorld.Put(inventory, 8, EItemCode.Beanie, 1);
        ItemsWorld.Put(inventory, 2, EItemCode.Stone, 4);

        Transform hotbarSlots = Find<Hotbar>("Hotbar").ItemSlots.transform;
        // The hotbar has eight slot children.
        Assert.Equal(8, hotbarSlots.childCount);
        Assert.Equal(4, hotbarSlots.Find("HotbarSlot2").GetComponent<ItemSlot>().Item.StackSize);
        player.GetComponent<EquippedHandlerOwner>().UnEquipItem(3);
        // The selection box only moves on a frame, so one is stepped before its x position is
        // checked, to three decimal places.
        TestWorld.Frames(1);
        Assert.Equal(-33f, Find<Hotbar>("Hotbar").SelectionBox.transform.localPosition.x, 3);

        Singleton<CharacterWindow>.Instance.Open(player);
        CharacterSlotsWindow character = Singleton<CharacterWindow>.Instance.SlotsWindow;
        // The head slot reads from the player's own inventory, and the feet slot is empty because
        // nothing was put where it reads.
        Assert.Same(inventory, character.HeadSlot.Storage);
        Assert.Equal((int)EItemCode.Beanie, character.HeadSlot.Item.Item.ItemId);
        Assert.Null(character.FeetSlot.Item);
    }

    [Fact]
    public void TooltipShowsTheItemsPanelsAfterTheDelay()
    {
        TestWorld.Start(false);
        GameObject player = Player();
        ItemsWorld.Put(player.GetComponent<PlayerInventory>(), 1, EItemCode.Wood, 7);
        TestWorld.Frames(1);
        ItemSlot slot = Find<Hotbar>("Hotbar").ItemSlots.transform.Find("HotbarSlot1").GetComponent<ItemSlot>();
        ItemTooltip tooltip = ItemTooltip.Instance;

        slot.OnPointerEnter(new PointerEventData(EventSystem.current));
        // The tooltip doesn't appear on enter; it is shown by 51 frames later, so the delay is
        // between 1 and 51 frames.
        Assert.False(tooltip.gameObject.activeSelf);
        TestWorld.Frames(51);
        Assert.True(tooltip.gameObject.activeSelf);
        // The title is the item name in capitals, and the stack line reads current over maximum
        // stack size.
        Assert.Equal("WOOD", tooltip.GetComponentInChildren<TooltipTitlePanel>().TitleText.text);
        Assert.Equal("7/255", tooltip.GetComponentInChildren<TooltipGenericMainPanel>().StackSize.text);
        Assert.Equal("Unknown", tooltip.GetComponentInChildren<TooltipIcon>().ItemIcon.sprite.name);
        // Which child panels exist depends on the item: wood gets the fuel panel and no damage
        // panel.
        Assert.NotNull(tooltip.GetComponentInChildren<TooltipFuelGenericMainPanel>());
        Assert.Null(tooltip.GetComponentInChildren<TooltipDamagePanel>());

        slot.OnPointerExit(new PointerEventData(EventSystem.current));
        // Exit hides the tooltip at once, and it stays hidden 60 frames later, so leaving the slot
        // also cancels the pending delayed show.
        Assert.False(tooltip.gameObject.activeSelf);
        TestWorld.Frames(60);
        Assert.False(tooltip.gameObject.activeSelf);
    }

    // The server's hit confirmation sounds and flashes the hit marker, which fades.
    [Fact]
    public void HitConfirmationFlashesTheHitMarker()
    {
        TestWorld.Start(false);
        PlayerAudioManager audio = Player().GetComponent<PlayerAudioManager>();
        CanvasRenderer marker = Object.FindObjectOfType<CrosshairHitIndicator>().GetComponent<CanvasRenderer>();
        // The sound group byte selects the ArrowHit clip, which plays on GunshotSource. After one
        // frame the marker is close to full alpha.
        audio.PS((byte)ESoundGroupType.ArrowHit);
        TestWorld.Frames(1);
        Assert.InRange(marker.GetAlpha(), 0.9f, 1f);
        Assert.Equal("ArrowHit", audio.GunshotSource.LastOneShot.name);
        // Fifty frames later the marker has faded fully to zero alpha.
        TestWorld.Frames(50);
        Assert.Equal(0f, marker.GetAlpha());
    }

    // The mouse turns the local player and its wheel scrolls the window under the pointer.
    [Fact]
    public void MouseTurnsThePlayerAndScrollsTheWindowUnderThePointer()
    {
        TestWorld.Start(false);
        GameObject player = Player();
        MouseDrivenScrollbar scroll = Object.FindObjectOfType<MouseDrivenScrollbar>();
        // The scrollbar only takes the wheel while the pointer is over it, so enter is called
        // first.
        scroll.OnPointerEnter(new PointerEventData(EventSystem.current));
        try
        {
            UnityEngine.Input.SetAxis("Mouse X", 10f);
            UnityEngine.Input.SetAxis("Mouse ScrollWheel", 0.25f);
            TestWorld.Frames(1);
        }
        finally
        {
            // The axes go back to zero in finally so later tests don't read leftover mouse input,
            // even if the frame throws.
            UnityEngine.Input.SetAxis("Mouse X", 0f);
            UnityEngine.Input.SetAxis("Mouse ScrollWheel", 0f);
        }
        InputControls input = player.GetComponent<CharacterMotorSimple>().InputControls;
        // One frame with Mouse X at 10 turns the look direction 30 degrees about y, checked to one
        // decimal place.
        Assert.Equal(30f, Quaternion.LookRotation(input.DirectionVector).eulerAngles.y, 1);
        Assert.True(input.MouseWheelUp);
        // A wheel of 0.25 sets the scrollbar's value to 0.25 and also flags MouseWheelUp on the
        // player's input.
        Assert.Equal(0.25f, scroll.Scrollbar.value, 3);
    }

    [Fact]
    public void HealthRingAndTemperatureBarFollowThePlayersStats()
    {
        TestWorld.Start();
        GameObject player = Player();
        EntityStats stats = player.GetComponent<EntityStats>();
        // The fluid effects are added before Join so they already exist when the HUD starts
        // following the player's stats.
        var health = new StandardEntityFluidEffect(100f);
        stats.AddFluidEffect(EEntityFluidEffectType.Health, health);
        stats.AddFluidEffect(EEntityFluidEffectType.BodyTemperature, new StandardEntityFluidEffect(37f));
        stats.AddFluidEffect(EEntityFluidEffectType.ExternalTemperature, new StandardEntityFluidEffect());
        Join(player);
        // Sixty frames let the ring fill to match full health.
        TestWorld.Frames(60);
        HealthCrosshair ring = Object.FindObjectOfType<HealthCrosshair>();
        Assert.True(ring.GetComponent<Image>().fillAmount > 0.99f);

        // A hit pops the ring yellow, one into danger red; then it settles white.
        ColorLerp lerp = ring.GetComponent<ColorLerp>();
        // Worked example: 100 to 80 is a hit, so the target colour is yellow; 10 is danger, so it
        // is red. Sixty frames after each, the target is white again, and the fill reads 10/100 =
        // 0.1.
        health.SetValue(80f);
        TestWorld.Frames(1);
        Color hit = lerp.TargetColor;
        TestWorld.Frames(60);
        health.SetValue(10f);
        TestWorld.Frames(1);
        Color danger = lerp.TargetColor;
        TestWorld.Frames(60);
        Assert.Equal(0.1f, ring.GetComponent<Image>().fillAmount, 2);
        Assert.Equal(new[] { Color.yellow, Color.red, Color.white }, new[] { hit, danger, lerp.TargetColor });

        TemperatureBar bar = Object.FindObjectOfType<TemperatureBar>();
        // Pop makes the bar refresh its text, which shows the body temperature of 37 as a whole
        // number.
        bar.Pop(1f);
        TestWorld.Frames(1);
        Assert.Equal("37", bar.InnerTextDisplay.text);
    }

    // With the shipped translations the prompts name the key and the verb or item,
    // the held gun's line shows its rounds, and an effect's description its value.
    [Fact]
    public void ShippedTranslationsFillThePromptsTheGunsLineAndAnEffectsDescription()
    {
        StartWithShippedTranslations();
        GameObject player = Player();
        InteractPopupOverlay popup = Singleton<InteractPopupOverlay>.Instance;
        // The verb's prompt names the key, E, and the verb. The item form names the item in
        // capitals with its stack size in brackets.
        popup.OpenOverlay(new InteractionDisplayData { InteractionVerb = EInteractionVerb.OpenDoor });
        string use = popup.InteractText.text;
        popup.OpenOverlay(new InteractionDisplayData { InteractionVerb = EInteractionVerb.ItemIconDefer, ItemIcon = EItemCode.Stone, ItemStackSize = 3 });
        Assert.Equal(new[] { "PRESS E TO OPENDOOR", "PRESS E TO PICK UP STONE (3)" }, new[] { use, popup.InteractText.text });

        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        // The line reads "1/5 (3 in reserve)": the 1 matches the gun's AuxData and the 3 are the
        // bullets put in slot 5.
        ItemsWorld.Put(inventory, 5, EItemCode.Bullet, 3);
        ItemsWorld.Put(inventory, 1, EItemCode.BackPack, 1);
        var gun = new ItemInstance(ItemsWorld.Item(EItemCode.BoltAction), 1) { AuxData = 1 };
        EquippedHandlerOwner owner = player.GetComponent<EquippedHandlerOwner>();
        owner.EquipItem(0, gun, 0);
        CombatWorld.Update(owner, 15);
        Assert.Equal("Bullet 1/5 (3 in reserve)", Singleton<EquipmentContextHUD>.Instance.ContextText.text);

        TestWorld.Frames(1);
        // Hovering hotbar slot 1, which holds the backpack, shows its modifier with one line per
        // modifier, each ending in a newline.
        Find<Hotbar>("Hotbar").ItemSlots.transform.Find("HotbarSlot1").GetComponent<ItemSlot>().OnPointerEnter(new PointerEventData(EventSystem.current));
        TestWorld.Frames(51);
        Assert.Equal("+25 Storage Capacity\n", ItemTooltip.Instance.GetComponentInChildren<TooltipModifiersMainPanel>().ModifiersText.text);

        // A bow's shot power.
        ItemsWorld.Put(inventory, 2, EItemCode.Bow, 1);
        // As before, the tooltip needs 51 frames of hover before its panels can be read.
        Find<Hotbar>("Hotbar").ItemSlots.transform.Find("HotbarSlot2").GetComponent<ItemSlot>().OnPointerEnter(new PointerEventData(EventSystem.current));
        TestWorld.Frames(51);
        Assert.Equal("40 m/s", ItemTooltip.Instance.GetComponentInChildren<TooltipShotpowerPanel>().ShotpowerText.text);
    }

    [Fact]
    public void EnumFieldStepsThroughTranslatedEntriesWithinItsEnds()
    {
        TestWorld.Start();
        Singleton<MainMenuEvents>.Instance.OpenOptions();
        TestWorld.Frames(1);
        EnumField field = Singleton<MainMenuEvents>.Instance.OptionsMenu.GraphicsContainer.transform.Find("TerrainQuality/Field").GetComponent<EnumField>();
        int changes = 0;
        // The listener counts OnValueChanged calls, to show which button clicks really changed the
        // value.
        field.OnValueChanged.AddListener(x => changes++);
        Assert.Equal("High", field.Output.text);
        // The field starts at its top entry, High, so the increment button is hidden.
        Assert.False(field.IncrementButton.gameObject.activeSelf);

        for (int i = 0; i < 3; i++)
        {
            // Three decrements but only two changes: from High the first two reach Low (value 0),
            // and the third at the bottom end neither changes the value nor fires the event.
            field.DecrementButton.onClick.Invoke();
        }
        TestWorld.Frames(1);
        Assert.Equal((0, 2), (field.Value, changes));
        Assert.Equal("Low", field.Output.text);
        // At the bottom end the decrement button hides and the increment button shows again.
        Assert.False(field.DecrementButton.gameObject.activeSelf);
        Assert.True(field.IncrementButton.gameObject.activeSelf);

        // An unknown name gives null instead of throwing, and the lookup logs the missing name.
        Assert.Null(Singleton<UIReferenceTracker>.Instance.GetUiComponent<Hotbar>("NoSuchWindow"));
        Assert.True(TestWorld.Logged("Could not find object of string NoSuchWindow"));
    }

    [Fact]
    public void AmbientLevelFromStatsTintsTheCameraAndFadesOut()
    {
        TestWorld.Start();
        GameObject player = Player();
        var level = new SetAmbientEffectLevelData(EAmbientEffect.Heat, 1f);
        // The heat level comes to the camera through the stats event, not by a direct call on the
        // effect manager.
        player.GetComponent<EntityStats>().HandleEvent(new EntityEventData { EventType = EEntityEventType.SetAmbientEffectLevel, Data = level });
        // The tint ramps up over frames: after 150 frames its amount is above 0.6.
        TestWorld.Frames(150);
        Colorful.VintageFast vintage = Camera.main.GetComponent<Colorful.VintageFast>();
        Assert.True(vintage.enabled);
        Assert.True(vintage.Amount > 0.6f);

        level = new SetAmbientEffectLevelData(EAmbientEffect.Heat, 0f);
        player.GetComponent<EntityStats>().HandleEvent(new EntityEventData { EventType = EEntityEventType.SetAmbientEffectLevel, Data = level });
        // Level 0 fades the tint out, and once it has faded the component is disabled, which takes
        // no more than 500 frames.
        TestWorld.Frames(500);
        Assert.False(vintage.enabled);
    }

    [Fact]
    public void PoisonAndRadiationLevelsTintTheCameraAndPickTheGeigerLoop()
    {
        TestWorld.Start();
        AmbientEffectManager effects = Singleton<AmbientEffectManager>.Instance;
        Camera camera = Singleton<CameraManager>.Instance.WeaponCamera;
        // Poison applies at once, with no frame stepped: the tint amount equals the level, and
        // level 0 disables the component.
        effects.SetAmbientEffectLevel(EAmbientEffect.Poison, 0.5f);
        Colorful.Technicolor poison = camera.GetComponent<Colorful.Technicolor>();
        Assert.True(poison.enabled);
        Assert.Equal(0.5f, poison.Amount);
        effects.SetAmbientEffectLevel(EAmbientEffect.Poison, 0f);
        Assert.False(poison.enabled);

        RadiationAmbientEffect radiation = Object.FindObjectOfType<RadiationAmbientEffect>();
        Colorful.AnalogTV noise = camera.GetComponent<Colorful.AnalogTV>();
        // At level 0.8 the full Geiger loop has weight 1 and the noise intensity is 0.32. At 0.3
        // the full loop's weight drops to 0 while the noise stays on, and at 0 the noise turns
        // off.
        effects.SetAmbientEffectLevel(EAmbientEffect.Radiation, 0.8f);
        Assert.Equal(1f, radiation.AmbientConfigFull.Weight);
        Assert.Equal(0.32f, noise.NoiseIntensity, 3);
        effects.SetAmbientEffectLevel(EAmbientEffect.Radiation, 0.3f);
        Assert.Equal(0f, radiation.AmbientConfigFull.Weight);
        Assert.True(noise.enabled);
        effects.SetAmbientEffectLevel(EAmbientEffect.Radiation, 0f);
        Assert.False(noise.enabled);
    }

    [Fact]
    public void DamageOverlayPointsAtTheSourceAndFades()
    {
        TestWorld.Start();
        Player();
        DamageEffect effect = DamageEffect.Instance;
        // A damage source at (1, 0, 0) rotates the directional indicator 90 degrees about z and
        // leaves the directionless overlay at zero alpha.
        Singleton<EffectManager>.Instance.TakeDamage(new Vector3(1, 0, 0), 10f);
        TestWorld.Frames(1);
        Assert.True(effect.DirectionalDamage.gameObject.activeSelf);
        Assert.True(effect.DirectionalDamage.GetAlpha() > 0.9f);
        Assert.Equal(0f, effect.DirectionlessDamage.GetAlpha());
        Assert.Equal(90f, effect.DirectionalDamage.transform.rotation.eulerAngles.z, 1);

        // A zero source vector counts as having no direction and flashes the directionless overlay
        // instead.
        Singleton<EffectManager>.Instance.TakeDamage(Vector3.zero, 10f);
        TestWorld.Frames(1);
        Assert.True(effect.DirectionlessDamage.GetAlpha() > 0.9f);
        // Within 500 frames the directional indicator fades and its object is deactivated.
        TestWorld.Frames(500);
        Assert.False(effect.DirectionalDamage.gameObject.activeSelf);
    }

    [Fact]
    public void BeaconMarkersShowDistanceAndNameWhileInGame()
    {
        TestWorld.Start();
        BeaconMarkerOverlay overlay = Singleton<BeaconMarkerOverlay>.Instance;
        // A sync that arrives before the player has joined creates no markers.
        overlay.RPCBeaconMarkerSyncClient(new[] { Vector3.zero }, new[] { "Early" });
        Assert.Empty(Object.FindObjectsOfType<BeaconMarker>());

        Join(Player());
        // The camera sits at the origin, so distances are measured from it: Home is 5 m away and
        // Farm 30 m.
        Camera.main.transform.position = Vector3.zero;
        overlay.RPCBeaconMarkerSyncClient(new[] { new Vector3(0, 0, 5), new Vector3(0, 0, -30) }, new[] { "Home", "Farm" });
        TestWorld.Frames(1);
        BeaconMarker[] markers = Object.FindObjectsOfType<BeaconMarker>().OrderBy(x => x.CurrentName).ToArray();
        Assert.Equal(new[] { "Farm", "Home" }, markers.Select(x => x.TerritoryName.text));
        Assert.Equal("5m", markers[1].DistanceText.text);
        // Worked example: Home at 5 m shows "5m" at alpha 0.25, while Farm at 30 m is fully
        // transparent.
        Assert.Equal(0.25f, markers[1].GetComponent<CanvasGroup>().alpha, 3);
        Assert.Equal(0f, markers[0].GetComponent<CanvasGroup>().alpha);

        // A later sync replaces the whole set, so markers missing from it are removed.
        overlay.RPCBeaconMarkerSyncClient(new[] { new Vector3(0, 0, 5) }, new[] { "Home" });
        Assert.Single(Object.FindObjectsOfType<BeaconMarker>());
        // Disconnecting hides the whole marker container.
        Singleton<GameManager>.Instance.Disconnect();
        Assert.False(overlay.Container.activeSelf);
    }

    [Fact]
    public void ServerSendsTheJoiningPlayersStakes()
    {
        Session.Host(23503);
        uLink.NetworkPlayer joining = uLink.NetworkPlayer.server;
        PlayerIdentity identity = Singleton<GameManager>.Instance.GetOrCreateIdentity(new Steamworks.CSteamID(76561198000000005), "Ann");
        // The server's own player is mapped to the identity, so the server treats itself as the
        // joining player.
        Singleton<GameManager>.Instance.GetIdentityMap()[joining] = identity;
        OwnershipStake home = ItemsWorld.Spawn<OwnershipStake>("OwnershipStake", new Vector3(3, 0, 4));
        home.TerritoryName = "Home";
        // Only Home is authorised for this identity, so the other stake is left out of the sync.
        home.Authorize(identity, null);
        ItemsWorld.Spawn<OwnershipStake>("OwnershipStake", new Vector3(83, 0, 4)).TerritoryName = "Theirs";
        BeaconSyncRecorder recorder = Singleton<EffectManagerServer>.Instance.gameObject.AddComponent<BeaconSyncRecorder>();
        // The recorder is made the observed component of the manager's network view, and the test
        // relies on the sync RPC reaching it there.
        Singleton<EffectManagerServer>.Instance.networkView.observed = recorder;
        Singleton<EffectManagerServer>.Instance.InitialiseClient(joining);
        // Only the authorised stake is sent, with its position and territory name in matching
        // order.
        Assert.Equal(new[] { new Vector3(3, 0, 4) }, recorder.Positions);
        Assert.Equal(new[] { "Home" }, recorder.Names);
    }

    /// <summary>
    /// Stands in for the joining client's receiver of the beacon sync.
    /// </summary>
    private class BeaconSyncRecorder : MonoBehaviour
    {
        /// <summary>
        /// Both arrays stay null until the RPC arrives, and each call replaces the previous values.
        /// </summary>
        public Vector3[] Positions;
        public string[] Names;

        /// <summary>
        /// The name and parameters match the client RPC that InitialiseClient sends.
        /// </summary>
        [uLink.RPC]
        private void RPCBeaconMarkerSyncClient(Vector3[] positions, string[] names)
        {
            Positions = positions;
            Names = names;
        }
    }

    [Fact]
    public void MainMenuSwapsPanelsAndFollowsTheGameState()
    {
        TestWorld.Start();
        MainMenuEvents menu = Singleton<MainMenuEvents>.Instance;
        Assert.False(menu.ResumeButton.gameObject.activeSelf);
        Assert.True(menu.JoinButton.gameObject.activeSelf);

        // The change log and the server browser take turns: opening one closes the other, and each
        // open is logged.
        menu.ChangeLogButton.onClick.Invoke();
        Assert.True(Singleton<ChangeLogWindow>.Instance.gameObject.activeSelf);
        Assert.True(TestWorld.Logged("Change Log Opened"));
        menu.JoinButton.onClick.Invoke();
        Assert.False(Singleton<ChangeLogWindow>.Instance.gameObject.activeSelf);
        Assert.True(Singleton<ServerBrowserWindow>.Instance.gameObject.activeSelf);
        Assert.True(TestWorld.Logged("Server Browser Opened"));

        // Hosting through the console command takes two frames to settle. Afterwards the menu
        // offers Disconnect instead of Resume, and the console is closed.
        TestWorld.Run("host 23504");
        TestWorld.Frames(2);
        Assert.True(menu.DisconnectButton.gameObject.activeSelf);
        Assert.False(menu.ResumeButton.gameObject.activeSelf);
        Assert.False(Singleton<ConsoleUIManager>.Instance.IsOpen);
        // Disconnecting returns the game to Ready and shows the menu background again.
        menu.DisconnectButton.onClick.Invoke();
        Assert.Equal(EGameState.Ready, Singleton<GameManager>.Instance.GameState);
        Assert.False(menu.DisconnectButton.gameObject.activeSelf);
        Assert.True(menu.Background.activeSelf);

        // Once a player is joined, Resume and the fade-back image show and the background hides.
        Join(Player());
        Assert.True(menu.ResumeButton.gameObject.activeSelf);
        Assert.True(menu.FadeBackImage.activeSelf);
        Assert.False(menu.Background.activeSelf);
        // Quit requests that the application close.
        menu.QuitButton.onClick.Invoke();
        Assert.True(Application.IsQuitRequested);
    }

    // A join refused by the licence check goes back to the main menu.
    [Fact]
    public void RefusedJoinReturnsToTheMainMenu()
    {
        TestWorld.Start();
        var output = new System.Collections.Generic.List<string>();
        // Starts a separate server process with these arguments and collects its output lines into
        // output.
        System.Diagnostics.Process server = Session.Server(output, "76561198000000002", "host 23510");
        try
        {
            // Waits until the server reports it has started, so the connect doesn't run ahead of
            // it.
            Session.WaitFor(() => Session.Has(output, "started on"));
            MainMenuEvents menu = Singleton<MainMenuEvents>.Instance;
            Singleton<GameManager>.Instance.Connect("127.0.0.1", 23510);
            bool connected = false;
            // The state passes through Connected and then goes back to Ready. connected |= latches
            // the brief Connected state on any poll, and the wait ends only once Ready follows it.
            Session.WaitFor(() => (connected |= Singleton<GameManager>.Instance.GameState == EGameState.Connected) && Singleton<GameManager>.Instance.GameState == EGameState.Ready);
            Assert.True(connected);
            Assert.Equal(EGameState.Ready, Singleton<GameManager>.Instance.GameState);
            Assert.True(Singleton<UIFocusManager>.Instance.IsMenuFocused());
            Assert.True(menu.gameObject.activeSelf);
            Assert.True(menu.Background.activeSelf);
        }
        finally
        {
            // The server process is always stopped, even if an assertion fails.
            Session.Stop(server);
        }
    }

    [Fact]
    public void NamePromptKeepsWordCharactersAndStoresTheName()
    {
        TestWorld.Start();
        NamePrompt prompt = Object.FindObjectOfType<NamePrompt>();
        Assert.True(prompt.gameObject.activeSelf);
        InputField field = prompt.GetComponentInChildren<InputField>();

        field.text = "";
        // Submitting an empty name shows the error box with "Name Empty" and saves nothing.
        prompt.Submit();
        Assert.True(prompt.ErrorBox.activeSelf);
        Assert.Equal("Name Empty", prompt.ErrorText.text);

        field.text = "Ann Lee!_2.0";
        // The TextChat button submits the prompt. The space and the exclamation mark are dropped,
        // while letters, digits, underscore and dot are kept.
        Press("TextChat");
        Assert.Equal("AnnLee_2.0", PlayerPrefs.GetString("PlayerName"));
        Assert.False(prompt.gameObject.activeSelf);
        Assert.False(prompt.ErrorBox.activeSelf);
        TestWorld.Frames(2);
        // The change-name button shows the stored name in quotes two frames later.
        Assert.Contains("\"AnnLee_2.0\"", Object.FindObjectOfType<ChangeNameOptionsButton>().Text.text);

        // Resetting the stored name to "Unknown Player" brings the prompt back within 260 frames.
        PlayerPrefs.SetString("PlayerName", "Unknown Player");
        TestWorld.Frames(260);
        Assert.True(prompt.gameObject.activeSelf);
        field.text = "ABCDEFGHIJKLMNOPQ";
        TestWorld.Frames(1);
        // Input longer than thirteen characters is cut to its first thirteen on the next frame:
        // seventeen letters become thirteen.
        Assert.Equal("ABCDEFGHIJKLM", field.text);
    }

    [Fact]
    public void LoadingTextFollowsTheGameManager()
    {
        TestWorld.Start();
        Singleton<GameManager>.Instance.Connect("127.0.0.1", 23505);
        TestWorld.Frames(1);
        LevelLoadingText loading = Object.FindObjectOfType<LevelLoadingText>();
        // Connecting shows the address and port in capitals and sets the loading slider to 0.1.
        Assert.Equal("CONNECTING TO 127.0.0.1:23505", loading.GetComponent<Text>().text);
        Assert.Equal(0.1f, loading.Slider.value, 3);
    }

    [Fact]
    public void ChangeLogShowsTheUpdatesSiteTextOrTheError()
    {
        TestWorld.Start();
        // The previous host map is saved so the finally block can restore it.
        string map = System.Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:23506/");
        listener.Start();
        // The listener thread serves one request and then ends. It answers the changelog path with
        // known text and any other path with "?".
        var server = new Thread(() =>
        {
            try
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/update/changelog.txt" ? "v1.1: fixes" : "?");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
            }
        }) { IsBackground = true };
        server.Start();
        try
        {
            // The host map sends requests for the updates host to the local listener.
            System.Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "updates.example=127.0.0.1:23506");
            ChangeLogWindow window = Singleton<ChangeLogWindow>.Instance;
            window.Init();
            Assert.True(window.LoadingSprite.activeSelf);
            // Polls for up to 200 frames, sleeping 10 ms each time, until the loading sprite
            // hides, which it does when the request finishes.
            for (int i = 0; i < 200 && window.LoadingSprite.activeSelf; i++)
            {
                TestWorld.Frames(1);
                Thread.Sleep(10);
            }
            Assert.Equal("v1.1: fixes", window.LogText.text);

            // Nothing listens on port 23507, so the request fails. The window shows the error text
            // and hides the loading sprite.
            System.Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "updates.example=127.0.0.1:23507");
            window.Init();
            for (int i = 0; i < 200 && window.LoadingSprite.activeSelf; i++)
            {
                TestWorld.Frames(1);
                Thread.Sleep(10);
            }
            Assert.StartsWith("Failed to get changelog", window.LogText.text);
            Assert.False(window.LoadingSprite.activeSelf);
        }
        finally
        {
            // Restores the saved host map and stops the listener, which also ends a thread still
            // waiting in GetContext.
            System.Environment.SetEnvironmentVariable("UNITY_HOST_MAP", map);
            listener.Stop();
        }
    }

    [Fact]
    public void TranslationsComeFromTheCsvFilesOrFallBackToTheLastKeySegment()
    {
        TestWorld.Start();
        // A key with no entry falls back to its last path segment, and a null key gives an empty
        // string.
        Assert.Equal("Missing Thing", LocalizationUtilities.TryTranslation("UITest/Deep/Missing Thing"));
        Assert.Equal(string.Empty, LocalizationUtilities.TryTranslation(null));

        // The next start reads the file beside the data folder before it applies the saved language,
        // which only the file has.
        Directory.CreateDirectory(Path.Combine(TestWorld.Folder, "Translations"));
        // The CSV header names the key column and then one column per language, so "Pirate" exists
        // only in this file.
        File.WriteAllText(Path.Combine(TestWorld.Folder, "Translations", "ui.csv"), "Key,English,Pirate\nUITest/Greeting,Hello,Ahoy\n");
        PlayerPrefs.SetString("HWConfig_Language", "Pirate");
        // The term is created before the rebuild, so it still holds its earlier result.
        var term = new LocalizedTerm("UITest/Greeting");
        try
        {
            // Disconnecting and resetting the engine loop before building the game again makes the
            // next frame run the real start that reads the translation files.
            uLink.Network.Disconnect();
            EngineLoop.Reset();
            GameSetup.Build(true);
            EngineLoop.RunFrame();
            Assert.Equal("Pirate", LocalizationManager.CurrentLanguage);
            Assert.Equal("Ahoy", LocalizationUtilities.TryTranslation("UITest/Greeting"));
            // The rebuild marks existing terms invalid, and only Recalculate picks up the new
            // language's text.
            Assert.False(term.Valid);
            term.Recalculate();
            Assert.Equal("Ahoy", term.String);
            Assert.True(term.Valid);
        }
        finally
        {
            // The language goes back to English in finally so later tests don't run in Pirate.
            LocalizationManager.CurrentLanguage = "English";
        }
    }
}
