/*
 * Builds the whole scene UI from code under one Canvas, with no art. Child makes RectTransform
 * objects. Window creates a component's object inactive, runs a wiring callback, then activates it
 * so the component's Unity start-up sees filled references. Prefab builds an inactive template
 * registered under a resource path. A single ItemSlot template serves the inventory, hotbar,
 * character, workbench, campfire, fuel machine and vehicle windows, and SlotCopy gives each copy
 * its slot number. Order matters: the slot template and the weapon camera's colour effect come
 * first, machine windows exist before the reference tracker scans, and the health effect links to
 * the colour effect last.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The scene's UI: main menu, loading screen, name prompt, console, chat, HUD windows and gauges,
/// alerts, tooltip, screen effects and beacon markers, with the UI prefabs they copy. No art.
/// </summary>
public static partial class GameSetup
{
    private static void BuildUI()
    {
        // An empty sprite named Unknown is registered under ItemIcons/Unknown before the sprite
        // loader is created.
        var unknown = new Sprite();
        unknown.name = "Unknown";
        Resources.Register("ItemIcons/Unknown", unknown);
        Manager<SpriteResourceLoader>();
        Camera camera = Singleton<CameraManager>.Instance.WeaponCamera;
        // The colour effect is added disabled here so that HealthAmbientEffect, set up at the end
        // of this method, can find it on the weapon camera.
        camera.gameObject.AddComponent<AmplifyColorEffect>().enabled = false;

        var canvasObject = new GameObject("Canvas");
        canvasObject.AddComponent<RectTransform>();
        canvasObject.AddComponent<Canvas>();
        Transform canvas = canvasObject.transform;
        // One slot template, built once, is shared by every window below that shows item slots.
        GameObject slot = ItemSlotPrefab();

        Window<ChangeLogWindow>("ChangeLogWindow", canvas, x =>
        {
            x.LoadingSprite = Child("LoadingSprite", x.transform);
            x.LogText = Child<Text>("LogText", x.transform);
        });
        Window<ServerBrowserWindow>("ServerBrowserWindow", canvas, x =>
        {
            x.LoadingSprite = Child("LoadingSprite", x.transform);
            x.StatusText = Child<Text>("StatusText", x.transform);
            x.ServerList = Child("ServerList", x.transform).transform;
            // The row template gets its Text before it is deactivated, so copies carry the label
            // while the template itself never shows in the list.
            x.RowTemplate = Child<Button>("RowTemplate", x.transform);
            Child<Text>("Text", x.RowTemplate.transform);
            x.RowTemplate.gameObject.SetActive(false);
        });
        MainMenuEvents menu = Window<MainMenuEvents>("MainMenu", canvas, x =>
        {
            x.Background = Child("Background", x.transform);
            x.FadeBackImage = Child("FadeBackImage", x.transform);
            // MenuButton appends Button to the name, so Resume becomes ResumeButton under the main
            // menu, and it binds the listener to this MainMenuEvents instance.
            x.ResumeButton = MenuButton("Resume", x, x.Resume);
            x.DisconnectButton = MenuButton("Disconnect", x, x.Disconnect);
            x.JoinButton = MenuButton("Join", x, x.OpenServerBrowser);
            x.LocalPlayButton = MenuButton("LocalPlay", x, x.ConnectLocal);
            x.HostButton = MenuButton("Host", x, x.HostLocal);
            x.OptionsButton = MenuButton("Options", x, x.OpenOptions);
            x.QuitButton = MenuButton("Quit", x, x.Quit);
            x.ChangeLogButton = MenuButton("ChangeLog", x, x.OpenChangeLog);
            ChangeNameOptionsButton changeName = Child<ChangeNameOptionsButton>("ChangeName", x.transform);
            changeName.Text = Child<Text>("Text", changeName.transform);
        });
        // menu was already assigned by the Window call above, so the focus manager gets the main
        // menu's object.
        Manager<UIFocusManager>(0, x => x.MainMenu = menu.gameObject);

        Window<LevelLoadingText>("LoadingText", canvas, x =>
        {
            x.gameObject.AddComponent<Text>();
            // The loading slider is parented to the canvas, not to the loading text, so it is a
            // sibling of the LoadingText window.
            x.Slider = Child<Slider>("LoadingSlider", canvas);
            // The cancel button is made under the main menu, so it calls menu.CancelConnect, and
            // is then moved under the loading text.
            MenuButton("CancelConnect", menu, menu.CancelConnect).transform.SetParent(x.transform);
        });
        GameObject dialog = Child("NamePromptDialog", canvas);
        Window<NamePrompt>("NamePrompt", dialog.transform, x =>
        {
            x.ErrorBox = Child("ErrorBox", x.transform);
            x.ErrorText = Child<Text>("ErrorText", x.ErrorBox.transform);
            // The name field gets InputFieldSubmitEvent and is reached only through the
            // NamePrompt's hierarchy.
            Child<InputField>("NameInput", x.transform).gameObject.AddComponent<InputFieldSubmitEvent>();
        });

        Window<ConsoleUIManager>("Console", canvas, x =>
        {
            // A panel built with active false stays hidden while its window is active; the chat,
            // emote browser, character window and respawn timer follow the same pattern.
            x.Panel = Child("Panel", x.transform, false);
            x.Input = Child<InputField>("Input", x.Panel.transform);
            x.LogText = Child<Text>("Log", x.Panel.transform);
        });
        Window<ChatWindow>("Chat", canvas, x =>
        {
            x.Panel = Child("Panel", x.transform, false);
            x.Input = Child<InputField>("Input", x.Panel.transform);
        });
        // The chat log sits directly under the canvas, outside the chat window's inactive panel,
        // so its visibility does not follow that panel.
        Singleton<ChatManager>.Instance.ChatText = Child<Text>("ChatLog", canvas);
        Window<EmoteBrowserWindow>("EmoteBrowser", canvas, x =>
        {
            x.Panel = Child("Panel", x.transform, false);
            // There is one button per EEmoteType value.
            x.EmoteButtons = new Button[Enum.GetValues(typeof(EEmoteType)).Length];
            for (int i = 0; i < x.EmoteButtons.Length; i++)
            {
                // Button i is named by casting i to the enum, so names match members only while
                // the values run 0 to n-1; any other value prints as its number.
                x.EmoteButtons[i] = Child<Button>(((EEmoteType)i).ToString(), x.Panel.transform);
            }
        });

        Window<InventoryWindow>("InventoryWindow", canvas, x =>
        {
            x.gameObject.AddComponent<CanvasGroup>();
            Child<GridLayoutGroup>("Slots", x.transform);
            Scrollbar scrollbar = Child<Scrollbar>("Scrollbar", x.transform);
            // The wheel scrolls the window under the pointer; the bar dims while every slot fits.
            x.gameObject.AddComponent<MouseDrivenScrollbar>().Scrollbar = scrollbar;
            scrollbar.gameObject.AddComponent<CanvasGroup>();
            scrollbar.gameObject.AddComponent<SmartScrollbar>();
            // The inventory keeps the shared template's component; the character window's gear
            // copies below use numbers 8 to 14, all under StartAtSlot.
            x.ItemSlot = slot.GetComponent<ItemSlot>();
            x.StartAtSlot = 15;
        });
        Window<CharacterWindow>("CharacterWindow", canvas, x =>
        {
            x.Panel = Child("Panel", x.transform, false);
            CharacterSlotsWindow slots = x.SlotsWindow = Child<CharacterSlotsWindow>("Slots", x.Panel.transform);
            // Each gear slot is a fresh copy of the template with its own number: head 8, chest 9,
            // pants 10, feet 11, hand 13, backpack 14.
            slots.HeadSlot = SlotCopy(slot, slots.transform, 8);
            slots.ChestSlot = SlotCopy(slot, slots.transform, 9);
            slots.PantsSlot = SlotCopy(slot, slots.transform, 10);
            slots.FeetSlot = SlotCopy(slot, slots.transform, 11);
            slots.HandSlot = SlotCopy(slot, slots.transform, 13);
            slots.BackpackSlot = SlotCopy(slot, slots.transform, 14);
        });
        // Both hotbars come from the same helper and template; the tracker below tells them apart
        // by the names Hotbar and HotbarDynamic.
        Hotbar hotbar = HotbarPanel("Hotbar", canvas, slot);
        Hotbar hotbarDynamic = HotbarPanel("HotbarDynamic", canvas, slot);
        Window<DragInventoryItem>("DragItem", canvas, x =>
        {
            // The dragged icon starts inactive, and its Count text lives under the icon.
            x.Icon = Child<Image>("Icon", x.transform, false);
            x.Count = Child<Text>("Count", x.Icon.transform);
        });
        // TooltipPanels is passed as the wiring callback, so every panel exists before the tooltip
        // activates.
        Window<ItemTooltip>("ItemTooltip", canvas, TooltipPanels);
        // Machine windows are built before the tracker, so they are already active when it
        // searches the scene.
        MachineWindows(canvas, slot);
        Manager<UIReferenceTracker>(0, x =>
        {
            x.Mappings.Add(new UIReferenceTracker.StringGameobjectPair { String = "Hotbar", GameObject = hotbar.gameObject });
            x.Mappings.Add(new UIReferenceTracker.StringGameobjectPair { String = "HotbarDynamic", GameObject = hotbarDynamic.gameObject });
            // Interaction windows that other areas put in the scene are found by their class name.
            foreach (InteractionWindowBase window in Object.FindObjectsOfType<InteractionWindowBase>())
            {
                // FindObjectsOfType returns only active objects, so a window that is inactive at
                // this point gets no mapping; each key is the runtime class name.
                x.Mappings.Add(new UIReferenceTracker.StringGameobjectPair { String = window.GetType().Name, GameObject = window.gameObject });
            }
        });

        Window<AlertPanelManager>("Alerts", canvas, x =>
        {
            // Prefab returns the component, and only its GameObject is stored as the alert
            // template.
            x.ItemReceivedAlertPanel = Prefab<ItemReceivedAlertPanel>("UI/ItemReceivedAlert", p =>
            {
                // RarityColors builds a new five-entry array on each call, so this panel and the
                // tooltip panels never share one.
                p.RarityForegroundColors = RarityColors();
                p.EventText = Child<Text>("Event", p.transform);
                p.ItemNameText = Child<Text>("Name", p.transform);
                p.CountText = Child<Text>("Count", p.transform);
                p.ItemIcon = Child<Image>("Icon", p.transform);
            }).gameObject;
            x.GenericTextPanel = Prefab<GenericAlertPanel>("UI/GenericAlert", p =>
            {
                p.EventText = Child<Text>("Event", p.transform);
                p.ItemNameText = Child<Text>("Name", p.transform);
                p.CountText = Child<Text>("Count", p.transform);
            }).gameObject;
        });
        Window<BeaconMarkerOverlay>("BeaconMarkers", canvas, x =>
        {
            x.Container = Child("Container", x.transform);
            GameObject marker = Prefab<BeaconMarker>("UI/BeaconMarker", p =>
            {
                // The marker root carries an Image and a CanvasGroup besides BeaconMarker; its two
                // texts show distance and territory name.
                p.gameObject.AddComponent<Image>();
                p.gameObject.AddComponent<CanvasGroup>();
                p.DistanceText = Child<Text>("Distance", p.transform);
                p.TerritoryName = Child<Text>("Name", p.transform);
            }).gameObject;
            x.BeaconMarkerPrefab = marker;
        });

        Window<HealthCrosshair>("HealthCrosshair", canvas, x =>
        {
            x.gameObject.AddComponent<Image>();
            x.gameObject.AddComponent<ColorLerp>();
            // ColorLerp sits beside the Image; the three states use white, yellow and red.
            x.PassiveColor = Color.white;
            x.ChangingColor = Color.yellow;
            x.AlertColor = Color.red;
        });
        // The hit marker that flashes on the crosshair when the local player's shot lands.
        Window<CrosshairHitIndicator>("CrosshairHit", canvas, x => x.gameObject.AddComponent<Image>());
        Window<TemperatureBar>("TemperatureBar", canvas, x =>
        {
            x.InnerBar = Child<Image>("Inner", x.transform);
            x.OuterBar = Child<Image>("Outer", x.transform);
            // Both bars take the same three colours, blue through white to red, as separate
            // arrays.
            x.InnerColors = new[] { Color.blue, Color.white, Color.red };
            x.OuterColors = new[] { Color.blue, Color.white, Color.red };
            SimpleSpriteAnimation animation = Child<SimpleSpriteAnimation>("OutsideAnimation", x.transform);
            animation.gameObject.AddComponent<Image>();
            // The outside animation gets ten empty sprites as frames.
            animation.Frames = new Sprite[10];
            for (int i = 0; i < animation.Frames.Length; i++)
            {
                animation.Frames[i] = new Sprite();
            }
            x.InnerTextDisplay = Child<Text>("InnerText", x.transform);
            x.InnerTextDisplay.gameObject.AddComponent<ColorLerp>();
            x.OuterTextDisplay = Child<Text>("OuterText", x.transform);
            x.OuterTextDisplay.gameObject.AddComponent<ColorLerp>();
            x.gameObject.AddComponent<Assets.Scripts.UI.MasterColor>().StartColor = Color.white;
        });
        Window<ThrowChargeIndicator>("ThrowCharge", canvas, x => x.gameObject.AddComponent<Image>());
        Window<EquipmentContextHUD>("EquipmentContext", canvas, x => x.ContextText = x.gameObject.AddComponent<Text>());
        Window<RespawnTimer>("RespawnTimer", canvas, x =>
        {
            x.Panel = Child("Panel", x.transform, false);
            x.TimeText = Child<Text>("Time", x.Panel.transform);
        });
        Window<InteractPopupOverlay>("InteractPopup", canvas, x =>
        {
            x.Root = Child("Root", x.transform);
            x.BackgroundImage = Child<Image>("Background", x.Root.transform);
            x.CircleWipeBackground = Child<Image>("WipeBackground", x.Root.transform);
            x.CircleWipe = Child<Image>("Wipe", x.Root.transform);
            x.Icon = Child<Image>("Icon", x.Root.transform);
            x.InteractText = Child<Text>("Text", x.Root.transform);
            // TextAutoFit on the prompt text gets a Bias of 10.
            x.InteractText.gameObject.AddComponent<TextAutoFit>().Bias = 10f;
        });
        Window<AlphaBanner>("AlphaBanner", canvas, x => Child<Text>("Text", x.transform));
        Window<ServerConnectionMonitor>("ServerConnectionMonitor", canvas, x =>
        {
            // Checks every 5 s.
            x.ThinksPerSecond = 0.2f;
            x.NotificationPanel = Child("Panel", x.transform, false);
            x.NotificationPanel.AddComponent<Image>();
            // The notification panel's alpha is randomised within 0.5 to 1, and the panel starts
            // hidden.
            x.NotificationPanel.AddComponent<RandomAlpha>().Range = new Vector2(0.5f, 1f);
            x.TimeText = Child<Text>("Time", x.NotificationPanel.transform);
        });

        Window<DamageEffect>("DamageEffect", canvas, x =>
        {
            // Only the CanvasRenderer of each damage image is stored, not the Image.
            x.DirectionalDamage = Child<Image>("Directional", x.transform).canvasRenderer;
            x.DirectionlessDamage = Child<Image>("Directionless", x.transform).canvasRenderer;
        });
        GameObject effects = Manager<AmbientEffectManager>().gameObject;
        effects.AddComponent<PoisonAmbientEffect>();
        effects.AddComponent<RadiationAmbientEffect>();
        effects.AddComponent<HeatAmbientEffect>();
        // The health effect takes the AmplifyColorEffect added to the weapon camera at the start;
        // the other three effects only share this object.
        effects.AddComponent<HealthAmbientEffect>()._lutEffect = camera.GetComponent<AmplifyColorEffect>();
    }

    /// <summary>
    /// The windows of the devices a player uses: workbench, campfire, fuel machines and vehicle,
    /// each shown through its canvas group and found by its class name.
    /// </summary>
    private static void MachineWindows(Transform canvas, GameObject slot)
    {
        Window<WorkbenchWindow>("WorkbenchWindow", canvas, x =>
        {
            Transform t = x.transform;
            x.gameObject.AddComponent<CanvasGroup>();
            // Drop is an ItemDragRedirect child with no stored reference.
            Child<ItemDragRedirect>("Drop", t);
            x.CategoryContainer = Child("Categories", t);
            // ButtonTemplate returns inactive buttons, so categories and recipes are shown only
            // through copies.
            x.CategoryTemplate = ButtonTemplate("CategoryTemplate", t);
            x.RecipeContainer = Child("Recipes", t);
            x.RecipeTemplate = ButtonTemplate("RecipeTemplate", t);
            // ForcePosition sits on the recipe container itself.
            x.ForceRecipePosition = x.RecipeContainer.AddComponent<ForcePosition>();
            x.QueueContainer = Child("Queue", t);
            x.QueueTemplate = Prefab<WorkbenchQueueItemDisplay>("UI/WorkbenchQueueItem", row =>
            {
                row.ItemName = Child<Text>("Name", row.transform);
                // The queue row's first DisplaySlot is the item icon and the next six are
                // ingredients; all share the name DisplaySlot, so they are told apart only through
                // these fields.
                row.ItemIcon = Shown(row.transform);
                row.Ingredients = new DisplaySlot[6];
                for (int i = 0; i < row.Ingredients.Length; i++)
                {
                    row.Ingredients[i] = Shown(row.transform);
                }
                row.CancelButton = Child<Button>("Cancel", row.transform);
                row.Slider = Child<Slider>("Progress", row.transform);
            }).gameObject;
            // The four required-material slots and the target item slot are read-only DisplaySlots
            // directly under the window.
            x.RequiredMats = new DisplaySlot[4];
            for (int i = 0; i < x.RequiredMats.Length; i++)
            {
                x.RequiredMats[i] = Shown(t);
            }
            x.TargetItemSprite = Shown(t);
            Child<Button>("Craft", t).onClick.AddListener(x.CraftButtonPressed);
            x.StoragePanel = Child("Storage", t);
            // The ten storage slots are real ItemSlot copies numbered 0 to 9 under Storage.
            x.StorageSlots = new ItemSlot[10];
            for (int i = 0; i < x.StorageSlots.Length; i++)
            {
                x.StorageSlots[i] = SlotCopy(slot, x.StoragePanel.transform, i);
            }
        });
        Window<CampfireWindow>("CampfireWindow", canvas, x =>
        {
            Transform t = x.transform;
            x.gameObject.AddComponent<CanvasGroup>();
            x.TitleText = Child<Text>("Title", t);
            x.BurnBar = Child<Slider>("Burn", t);
            x.TemperatureBar = Child<Slider>("Temperature", t);
            // The temperature slider's maximum is 1000.
            x.TemperatureBar.maxValue = 1000f;
            x.TemperatureText = Child<Text>("TemperatureText", t);
            // The fuel slot takes number 0 and the storage slots follow at i + 1, so i = 0 gives 1
            // and i = 4 gives 5.
            x.FuelSlot = SlotCopy(slot, t, 0);
            x.StorageSlots = new ItemSlot[5];
            for (int i = 0; i < x.StorageSlots.Length; i++)
            {
                x.StorageSlots[i] = SlotCopy(slot, t, i + 1);
            }
            x.ToggleButton = Child<Button>("Toggle", t);
            x.LightButtonText = Child<Text>("Text", x.ToggleButton.transform);
            x.ToggleButton.onClick.AddListener(x.TogglePower);
        });
        Window<GenericFuelMachineWindow>("GenericFuelMachineWindow", canvas, x =>
        {
            Transform t = x.transform;
            x.gameObject.AddComponent<CanvasGroup>();
            // The same slot template serves plain, fuel and coolant slots.
            x.ItemSlotPrefab = x.FuelSlotPrefab = x.CoolantSlotPrefab = slot;
            x.WindowText = Child<Text>("Title", t);
            x.SlotContainer = Child("MachineSlots", t).transform;
            x.ItemSlotContainer = Child("Slots", t).transform;
            x.BarContainer = Child("Bars", t).transform;
            x.TogglePowerButton = Child<Button>("Toggle", t);
            Child<Text>("Text", x.TogglePowerButton.transform);
            x.TogglePowerButton.onClick.AddListener(x.TogglePower);
            // The bar template's Background and Handle images sit under its Slider.
            x.MachineDisplayBarPrefab = Prefab<MachineDisplayBar>("UI/MachineDisplayBar", p =>
            {
                p.Label = Child<Text>("Label", p.transform);
                p.Value = Child<Text>("Value", p.transform);
                p.Slider = Child<Slider>("Slider", p.transform);
                p.Background = Child<Image>("Background", p.Slider.transform);
                p.SliderHandle = Child<Image>("Handle", p.Slider.transform);
            }).gameObject;
        });
        // Gear slots 0 to 4 (engine, gearbox, suspension, paint, paint mask) and the cargo tab.
        Window<VehicleWindow>("VehicleWindow", canvas, x =>
        {
            Transform t = x.transform;
            x.gameObject.AddComponent<CanvasGroup>();
            x.EquipmentContainer = Child("Equipment", t).transform;
            for (int i = 0; i < 5; i++)
            {
                // Each pass makes both an ItemSlot copy and a DisplaySlot with the same number i,
                // so gear slot i has one of each.
                SlotCopy(slot, x.EquipmentContainer, i);
                Shown(x.EquipmentContainer).SlotNumber = i;
            }
            Child<Button>("Paint", x.EquipmentContainer).onClick.AddListener(x.ApplyPaint);
            x.InventoryContainer = Child("Cargo", t).transform;
            x.ItemSlotParent = Child("Slots", x.InventoryContainer).transform;
            x.ItemSlotPrefab = slot;
            x.NoInventoryText = Child<Text>("Empty", x.InventoryContainer).transform;
            x.EquipmentToggle = Child<Toggle>("EquipmentTab", t);
            // A tab opens only when its toggle switches on, so the toggle that goes off triggers
            // nothing.
            x.EquipmentToggle.onValueChanged.AddListener(on => { if (on) x.OpenEquipment(); });
            x.InventoryToggle = Child<Toggle>("CargoTab", t);
            x.InventoryToggle.onValueChanged.AddListener(on => { if (on) x.OpenInventory(); });
        });
    }

    /// <summary>
    /// An inactive button with its label, copied for each entry of a list.
    /// </summary>
    private static GameObject ButtonTemplate(string name, Transform parent)
    {
        Button button = Child<Button>(name, parent);
        // The label is added before deactivation, so every copy carries it.
        Child<Text>("Text", button.transform);
        button.gameObject.SetActive(false);
        return button.gameObject;
    }

    /// <summary>
    /// A read-only slot: the item's icon with its count.
    /// </summary>
    private static DisplaySlot Shown(Transform parent)
    {
        DisplaySlot shown = Child<DisplaySlot>("DisplaySlot", parent);
        ItemSprite sprite = Child<ItemSprite>("ItemSprite", shown.transform);
        sprite.Sprite = sprite.gameObject.AddComponent<Image>();
        // The count text starts inactive, and the icon Image sits on the ItemSprite's own object.
        sprite.Count = Child<Text>("Count", sprite.transform, false);
        shown.ItemSprite = sprite;
        return shown;
    }

    /// <summary>
    /// A scene object under parent with component T; wire sets its references before it wakes.
    /// </summary>
    private static T Window<T>(string name, Transform parent, Action<T> wire) where T : Component
    {
        GameObject obj = Child(name, parent, false);
        T component = obj.AddComponent<T>();
        // wire runs while the object is inactive, so T's Awake and OnEnable have not run yet;
        // under an inactive parent they still wait after SetActive(true).
        wire(component);
        obj.SetActive(true);
        return component;
    }

    private static GameObject Child(string name, Transform parent, bool active = true)
    {
        var obj = new GameObject(name);
        // Every UI object gets a RectTransform before it is parented, replacing its plain
        // Transform.
        obj.AddComponent<RectTransform>();
        obj.transform.SetParent(parent);
        obj.SetActive(active);
        return obj;
    }

    private static T Child<T>(string name, Transform parent, bool active = true) where T : Component
    {
        // With active false, T is added to an inactive object and does not wake until that object
        // and its parents are active.
        return Child(name, parent, active).AddComponent<T>();
    }

    private static Button MenuButton(string name, MainMenuEvents menu, UnityEngine.Events.UnityAction action)
    {
        // Every menu button is parented to the menu itself; callers may move it afterwards, as
        // CancelConnect does.
        var button = Child<Button>(name + "Button", menu.transform);
        button.onClick.AddListener(action);
        return button;
    }

    /// <summary>
    /// A UI prefab: registered as an asset, so its copies come out active and it never runs itself.
    /// </summary>
    private static T Prefab<T>(string path, Action<T> wire) where T : Component
    {
        // The object is named after the last path segment, so UI/ItemSlot gives ItemSlot; a path
        // with no slash gives LastIndexOf -1 and start 0, which keeps the whole path.
        var obj = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
        // Deactivating before AddComponent keeps the template's own component from waking.
        obj.SetActive(false);
        obj.AddComponent<RectTransform>();
        T component = obj.AddComponent<T>();
        wire(component);
        Resources.Register(path, obj);
        return component;
    }

    /// <summary>
    /// An inventory slot: a button with a background image, and the item icon with its count.
    /// </summary>
    private static GameObject ItemSlotPrefab()
    {
        return Prefab<ItemSlot>("UI/ItemSlot", x =>
        {
            x.gameObject.AddComponent<Image>();
            ItemSprite sprite = Child<ItemSprite>("ItemSprite", x.transform);
            sprite.Sprite = sprite.gameObject.AddComponent<Image>();
            sprite.Count = Child<Text>("Count", sprite.transform, false);
        }).gameObject;
    }

    private static ItemSlot SlotCopy(GameObject prefab, Transform parent, int slotNumber)
    {
        // Instantiate copies the whole template, children included, so each slot gets its own
        // ItemSprite and Count.
        ItemSlot copy = Object.Instantiate(prefab).GetComponent<ItemSlot>();
        copy.transform.SetParent(parent);
        copy.SlotNumber = slotNumber;
        return copy;
    }

    private static Hotbar HotbarPanel(string name, Transform parent, GameObject slot)
    {
        return Window<Hotbar>(name, parent, x =>
        {
            x.ItemSlot = slot.GetComponent<ItemSlot>();
            x.SelectionBox = Child("SelectionBox", x.transform);
            // Each hotbar gets its own selection box, with UILerp in local space, and a new empty
            // sprite as its back sprite.
            x.SelectionBox.AddComponent<UILerp>().Local = true;
            x.ItemSlots = Child("Slots", x.transform);
            x.HotbarBackSprite = new Sprite();
        });
    }

    private static Color[] RarityColors()
    {
        return new[] { Color.white, Color.green, Color.blue, new Color(0.6f, 0.2f, 0.8f), new Color(1f, 0.6f, 0f) };
    }

    /// <summary>
    /// One panel of each kind, each filling the texts and images it names.
    /// </summary>
    private static void TooltipPanels(ItemTooltip tooltip)
    {
        Transform t = tooltip.transform;
        tooltip.gameObject.AddComponent<Image>();
        TooltipTitlePanel title = Child<TooltipTitlePanel>("Title", t);
        title.TitleText = Child<Text>("Text", title.transform);
        title.RarityForegroundColors = RarityColors();
        TooltipGenericMainPanel main = Child<TooltipGenericMainPanel>("GenericMain", t);
        main.DescriptiveCategoryText = Child<Text>("Category", main.transform);
        main.ClassText = Child<Text>("Class", main.transform);
        main.StackSize = Child<Text>("StackSize", main.transform);
        main.RarityForegroundColors = RarityColors();
        // Child<TooltipIcon> is evaluated before the right side, so t.Find("Icon") finds the
        // object just made and the Image goes under it; the one-line panels below rely on the same
        // order.
        Child<TooltipIcon>("Icon", t).ItemIcon = Child<Image>("Image", t.Find("Icon"));
        Child<TooltipModifiersMainPanel>("Modifiers", t).ModifiersText = Child<Text>("Text", t.Find("Modifiers"));
        Child<TooltipDescriptionPanel>("Description", t).DescriptionText = Child<Text>("Text", t.Find("Description"));
        Child<TooltipTransitionsPanel>("Transitions", t).TransitionsText = Child<Text>("Text", t.Find("Transitions"));
        TooltipChemicalPanel chemical = Child<TooltipChemicalPanel>("Chemical", t);
        chemical.ChemicalNameLabel = Child("NameLabel", chemical.transform);
        chemical.ChemicalNameText = Child<Text>("Name", chemical.transform);
        chemical.MolecularFormulaLabel = Child("FormulaLabel", chemical.transform);
        chemical.MolecularFormulaText = Child<Text>("Formula", chemical.transform);
        chemical.MeasurementUnitLabel = Child("UnitLabel", chemical.transform);
        chemical.MeasurementUnit = Child<Text>("Unit", chemical.transform);
        Child<TooltipFuelGenericMainPanel>("Fuel", t).FuelStats = Child<Text>("Text", t.Find("Fuel"));
        Child<TooltipCoolantMainPanel>("Coolant", t).CoolantStats = Child<Text>("Text", t.Find("Coolant"));
        Child<TooltipDamagePanel>("Damage", t).DamageText = Child<Text>("Text", t.Find("Damage"));
        Child<TooltipRangePanel>("Range", t).RangeText = Child<Text>("Text", t.Find("Range"));
        Child<TooltipShotpowerPanel>("Shotpower", t).ShotpowerText = Child<Text>("Text", t.Find("Shotpower"));
        Child<TooltipAmmunitionPanel>("Ammunition", t).AmmoText = Child<Text>("Text", t.Find("Ammunition"));
        TooltipDurabilityPanel durability = Child<TooltipDurabilityPanel>("Durability", t);
        durability.DamagedAmountText = Child<Text>("Text", durability.transform);
        // Colours and strings are parallel arrays: index 0 pairs red with Broken and index 3 pairs
        // green with Good.
        durability.DamagedAmountColors = new[] { Color.red, new Color(1f, 0.6f, 0f), Color.yellow, Color.green };
        durability.DamagedAmountStrings = new[] { "Broken", "Damaged", "Worn", "Good" };
        Child<TooltipColorPanel>("Color", t).ColorImage = Child<Image>("Image", t.Find("Color"));
        // The consumable label panel gets no fields set.
        Child<TooltipConsumableLabelPanel>("ConsumableLabel", t);
    }
}
