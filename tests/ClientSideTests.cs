/*
 * Runs xUnit facts against the game's client-side behaviour. Each fact starts its own world
 * through Session, TestWorld, WorldTests or UITests, then drives components by calling their
 * methods directly. Where a job spans both sides, the server half comes first: what the server
 * would send is written into a uLink.BitStream and its _data bytes are kept. A client copy is then
 * started and those bytes are fed to its receiving method together with a made-up message info.
 * The private Look helper does the same for input going the other way. Window, Code, Label, Shown
 * and Texts turn the UI back into plain values to compare, and reflection reaches non-public
 * members that have no public way in.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// What runs on a client: the stall warning, the interaction windows, looking at and using things
/// and the riders' animation, with the server's side where a job has one.
/// </summary>
public class ClientSideTests
{
    /// <summary>
    /// The scene's window of this class, as the UI reference tracker finds it.
    /// </summary>
    private static T Window<T>() where T : Component
    {
        // The window is looked up by the type's simple name, so each window class must be
        // registered with the tracker under exactly that name; renaming either side breaks every
        // test that uses it.
        return Singleton<UIReferenceTracker>.Instance.GetUiComponent<T>(typeof(T).Name);
    }

    private static EItemCode? Code(DisplaySlot slot)
    {
        // Gives null when the slot shows no item, because the ?. stops there, so an empty slot
        // equals a null entry in the EItemCode? arrays the tests expect; otherwise the item id is
        // cast to the enum.
        return (EItemCode?)slot.ItemSprite.Item?.Item.ItemId;
    }

    private static string Label(Transform button)
    {
        // Returns the text of the first Text found under the button, the button itself included,
        // so a button with several texts yields only the first one's string.
        return button.GetComponentInChildren<Text>().text;
    }

    [Fact]
    public void StallWarningShowsTheSilentSecondsAndHidesWhilePacketsCome()
    {
        Session.HeldClient(23700, () =>
        {
            // SetState is not public on GameManager, so reflection moves the game straight to
            // ClientReady; the last assertion checks that the game is still in that state after
            // traffic resumes.
            typeof(GameManager).GetMethod("SetState", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Session.Game, new object[] { EGameState.ClientReady });
            ServerConnectionMonitor monitor = Object.FindObjectOfType<ServerConnectionMonitor>();
            // 1000 frames are run with no traffic from the server; by then the warning must be up
            // and must show a whole number of seconds from 6 to 20.
            TestWorld.Frames(1000);
            Assert.True(monitor.NotificationPanel.activeSelf);
            Assert.Matches("^[0-9]+$", monitor.TimeText.text);
            Assert.InRange(int.Parse(monitor.TimeText.text), 6, 20);

            // The server's packet counter is read first, so the wait below needs a packet newer
            // than this point; serverstatus is run to get traffic flowing. The first wait proves a
            // packet came and the second that the panel then hid, each with a limit of 10.
            long before = uLink.Network.GetStatistics(uLink.NetworkPlayer.server).packetsReceived;
            TestWorld.Run("serverstatus");
            Assert.True(Session.WaitFor(() => uLink.Network.GetStatistics(uLink.NetworkPlayer.server).packetsReceived > before, 10));
            Assert.True(Session.WaitFor(() => !monitor.NotificationPanel.activeSelf, 10));
            Assert.Equal(EGameState.ClientReady, Session.Game.State);
        });
    }

    // On a client, another player's emote plays on its proxy's body.
    [Fact]
    public void EmotePlaysOnTheProxysBodyAnimator()
    {
        Session.HeldClient(23702, () =>
        {
            GameObject proxy = Session.Arrive("Player", 900);
            // The router's RPC method is called directly, as if the message had arrived; two
            // frames pass before the Body child's animator parameters are read.
            proxy.GetComponent<PlayerProxyRPCRouter>().RPCStartEmote(EEmoteType.Point);
            TestWorld.Frames(2);
            Animator body = proxy.transform.Find("Body").GetComponent<Animator>();
            Assert.Equal((int)EEmoteType.Point, body.GetInteger("EmoteIndex"));
            Assert.True(body.GetBool("StartEmote"));
        });
    }

    // With the shipped translations, the owner's emote hint names the key that cancels it.
    [Fact]
    public void OwnersEmoteHintNamesTheKeyThatCancelsIt()
    {
        UITests.StartWithShippedTranslations(() => Session.HeldClient(23852, () =>
        {
            // The client runs inside StartWithShippedTranslations, so ContextText holds the
            // translated English string the assertion names; Arrive with true gives an object that
            // carries EmoteManagerOwner.
            GameObject owner = Session.Arrive("Player", 900, true);
            owner.GetComponent<EmoteManagerOwner>().RPCStartEmote(EEmoteType.Point);
            // 60 frames are run before the HUD's hint is read.
            TestWorld.Frames(60);
            Assert.Equal("Press G to cancel", Singleton<EquipmentContextHUD>.Instance.ContextText.text);
        }, false));
    }

    // The server's stats of a player in a poison zone, then out of it, reach the owner's client,
    // whose screen is tinted and then clear.
    [Fact]
    public void PoisonZoneTintsTheOwnersScreenUntilLeft()
    {
        Session.Host(23704);
        GameObject player = CombatWorld.Join(5);
        ItemsWorld.Spawn<EffectZone>("TokarPoison", player.transform.position);
        var updates = new List<byte[]>();
        // The first pass moves nothing, so the player stays in the zone; the second shifts it 50
        // units on x, which the test counts on being outside the zone. updates[0] therefore
        // carries the poisoned stats and updates[1] the clear ones.
        foreach (Vector3 move in new[] { Vector3.zero, new Vector3(50f, 0f, 0f) })
        {
            player.transform.position += move;
            TestWorld.Frames(60);
            var stream = new uLink.BitStream(false);
            // WriteOwnerUpdate with true writes what the owner's client receives; the raw bytes
            // are kept so they can be replayed once the client session below is running.
            player.GetComponent<EntityStats>().WriteOwnerUpdate(stream, true);
            updates.Add(stream._data);
        }

        Session.HeldClient(23705, () =>
        {
            GameObject owner = Session.Arrive("Player", 900, true);
            Behaviour tint = Singleton<CameraManager>.Instance.WeaponCamera.GetComponent<Colorful.Technicolor>();
            // The updates are replayed in order through the owner's S method with Session.Info(0).
            // 60 frames after each, the Technicolor effect on the weapon camera must be on for the
            // poisoned update and off for the clear one.
            foreach (var (update, tinted) in new[] { (updates[0], true), (updates[1], false) })
            {
                owner.GetComponent<NetMovementClientOwner>().S(new uLink.BitStream(update, false), Session.Info(0));
                TestWorld.Frames(60);
                Assert.Equal(tinted, tint.enabled);
            }
        });
    }

    // A client's bullet and arrow meet the ground and its pickaxe a rock; each puffs
    // and sounds the material it met.
    [Fact]
    public void ClientImpactsPuffAndSoundTheirMaterial()
    {
        TestWorld.Start();
        EffectManager effects = Singleton<EffectManager>.Instance;
        foreach (string name in new[] { "BulletProjectile", "ArrowProjectile" })
        {
            // Each shot is a copy of the proxy prefab the pool registers under that name. It is
            // launched 1 unit up and 5 ahead, straight down at 50 units per second, and three
            // frames are run for it to hit the ground.
            GameObject shot = Object.Instantiate(Singleton<NetworkObjectPool>.Instance.GetPrefabConfig(name).Proxy.Prefab.gameObject);
            shot.SetActive(true);
            shot.GetComponent<NetworkEntityManagerProjectileClient>().Launch(new Vector3(0f, 1f, 5f), Quaternion.identity, Vector3.down * 50f, null);
            TestWorld.Frames(3);
        }
        // Exactly two pooled audio sources must exist, one per shot, and both must last have
        // played DirtImpact; the particle check reads the dirt entry of MaterialImpacts, which is
        // indexed by EMaterialType.
        Assert.Equal(new[] { "DirtImpact", "DirtImpact" }, Object.FindObjectsOfType<PooledAudioSource>().Select(x => x.GetComponent<AudioSource>().LastOneShot.name));
        Assert.True(effects.MaterialImpacts[(int)EMaterialType.Dirt].GetComponent<ParticleSystem>().isPlaying);

        // The rock is placed 1.5 ahead at half height for the stone pickaxe to reach. IsGrounded
        // is set and the movement ticked once before CombatWorld.Update is called with 12 and
        // primary held, after which the impact source's last one-shot must be StoneMined.
        GameObject rock = Object.Instantiate(Resources.Load<GameObject>("Rock"));
        rock.SetActive(true);
        rock.transform.position = new Vector3(0f, 0.5f, 1.5f);
        EquippedHandlerOwner owner = CombatWorld.Owner(new ItemInstance(ItemsWorld.Item(EItemCode.StonePickaxe), 1));
        TestWorld.Frames(1);
        owner.GetComponent<CharacterMotorSimple>().IsGrounded = true;
        owner.GetComponent<NetMovementClientOwner>().Tick();
        CombatWorld.Update(owner, 12, primary: true);
        Assert.Equal("StoneMined", owner.GetComponent<PlayerAudioManager>().ImpactSource.LastOneShot?.name);
        Assert.True(effects.MaterialImpacts[(int)EMaterialType.Stone].GetComponent<ParticleSystem>().isPlaying);
    }

    private static List<string> Shown(GameObject container)
    {
        // Lists only the direct children of container that are active themselves, reading each
        // one's label through Label. activeSelf ignores the parents' state, and the order is
        // sibling order, which the tests rely on.
        return container.transform.Cast<Transform>().Where(x => x.gameObject.activeSelf).Select(Label).ToList();
    }

    [Fact]
    public void WorkbenchWindowListsRecipesByCategoryAndDrawsTheBenchesQueue()
    {
        TestWorld.Start(false);
        GameObject player = UITests.Player();
        WorkbenchWindow window = Window<WorkbenchWindow>();
        // The bench arrives with id 41 and gets 4 flint in slot 0 before a frame passes;
        // OnStartUse then opens the window, and a CanvasGroup alpha of 1 marks it as shown.
        Workbench bench = Session.Arrive("Workbench", 41).GetComponent<Workbench>();
        ItemsWorld.Put(bench.GetComponent<Inventory>(), 0, EItemCode.Flint, 4);
        TestWorld.Frames(1);
        bench.GetComponent<GenericDeviceUsableInterfaceClient>().OnStartUse();
        Assert.Equal(1f, window.GetComponent<CanvasGroup>().alpha);
        // The first four shown categories must be in this order, and the recipe list must hold
        // just the Tools recipes, so opening selects Tools. The first row is the translated first
        // recipe name, and the target is StoneHatchet with Wood and Flint required and the other
        // two slots empty.
        Assert.Equal(new[] { "Tools", "Materials", "Ammo", "Weapons" }, Shown(window.CategoryContainer).Take(4));
        Assert.Equal(bench.RecipeDefinitions.Count(x => x.Category == "UI/WorkbenchCategories/Tools"), Shown(window.RecipeContainer).Count);
        Assert.Equal(LocalizationUtilities.TryTranslation(bench.RecipeNames[0]), Shown(window.RecipeContainer)[0]);
        Assert.Equal(EItemCode.StoneHatchet, Code(window.TargetItemSprite));
        Assert.Equal(new EItemCode?[] { EItemCode.Wood, EItemCode.Flint, null, null }, window.RequiredMats.Select(Code));
        Assert.True(window.StoragePanel.activeSelf);
        Assert.Equal(4, window.StorageSlots[0].Item.StackSize);

        // A category button picks its first recipe; the server's answer redraws the window.
        window.CategoryContainer.transform.GetChild(2).GetComponent<Button>().onClick.Invoke();
        // Child 2 is the Ammo button, the third in the order asserted above, and its first recipe
        // must sit at index 6 in the bench's recipe list.
        Assert.Equal(6, bench.SelectedRecipeIndex);
        // The queue is sent as 50 entries, with -1 marking an empty one. Here recipe 6 (Arrow) and
        // then recipe 0 (StoneHatchet) are queued, and the 6 passed to UpdateStateClient matches
        // the selection.
        int[] queue = Enumerable.Repeat(-1, 50).ToArray();
        queue[0] = 6;
        queue[1] = 0;
        Session.Call(bench, "UpdateStateClient", 0, true, 6, 0.1f, queue);
        Assert.Equal(EItemCode.Arrow, Code(window.TargetItemSprite));
        Assert.Equal(new EItemCode?[] { EItemCode.Wood, EItemCode.Flint, null, null }, window.RequiredMats.Select(Code));
        Assert.Equal(bench.RecipeDefinitions.Count(x => x.Category == "UI/WorkbenchCategories/Ammo"), Shown(window.RecipeContainer).Count);
        WorkbenchQueueItemDisplay[] rows = window.QueueContainer.GetComponentsInChildren<WorkbenchQueueItemDisplay>();
        Assert.Equal(new EItemCode?[] { EItemCode.Arrow, EItemCode.StoneHatchet }, rows.Select(x => Code(x.ItemIcon)));
        TestWorld.Frames(2);
        // Two frames after a state that carried 0.1, the first row's slider must be between 0.5
        // and 0.9, so the client moves the bar forward on its own between server states.
        Assert.InRange(rows[0].Slider.value, 0.5f, 0.9f);
        // The row is checked only after a state with queue[1] cleared to -1 arrives, the answer
        // the server would give to the cancel.
        rows[1].CancelButton.onClick.Invoke();

        queue[1] = -1;
        Session.Call(bench, "UpdateStateClient", 0, true, 6, 0f, queue);
        Assert.False(rows[1].gameObject.activeSelf);
        window.Close();
        Assert.Equal(0f, window.GetComponent<CanvasGroup>().alpha);
        Assert.Null(bench.Invalidated);

        // The inventory's hand-craft button opens the player's own bench, and closes it again.
        Singleton<InventoryWindow>.Instance.ToggleHandCraft();
        Assert.True(window.IsOpen);
        // The hand-craft button uses the player's WorkbenchLocal as the window's bench, and the
        // storage panel that the placed bench showed is hidden.
        Assert.Same(player.GetComponent<WorkbenchLocal>(), window.WorkBench);
        Assert.False(window.StoragePanel.activeSelf);
        Singleton<InventoryWindow>.Instance.ToggleHandCraft();
        Assert.False(window.IsOpen);
    }

    private static string[] Texts(Component container)
    {
        // Collects every Text under container, itself included, in hierarchy order; only active
        // ones count, since GetComponentsInChildren leaves out inactive children by default.
        return container.GetComponentsInChildren<Text>().Select(x => x.text).ToArray();
    }

    [Fact]
    public void FuelMachineWindowShowsEachMachinesSlotsBarsAndPowerVerb()
    {
        TestWorld.Start(false);
        UITests.Player();
        GenericFuelMachineWindow window = Window<GenericFuelMachineWindow>();
        FridgeMachine fridge = Session.Arrive("Fridge", 41).GetComponent<FridgeMachine>();
        ItemsWorld.Put(fridge.GetComponent<Inventory>(), 0, EItemCode.CrudeCoolant, 2);
        TestWorld.Frames(1);
        fridge.GetComponent<GenericDeviceUsableInterfaceClient>().OnStartUse();
        // The state is built by ItemsWorld.Stream from true, 2.5 and -3. The bars then show -3.0
        // under Temperature and 2.5 under Next Coolant, the reverse of the stream's order, each
        // bar giving a label text followed by its one-decimal value.
        Session.Call(fridge, "UpdateStateClient", 0, ItemsWorld.Stream(true, 2.5f, -3f));
        TestWorld.Frames(2);
        Assert.EndsWith("FRIDGE", window.WindowText.text);
        string[] bars = Texts(window.BarContainer);
        // The failure message joins every text with |, so a wrong layout shows what was actually
        // drawn.
        Assert.True(bars[0].EndsWith("Temperature") && bars[1] == "-3.0" && bars[2].EndsWith("Next Coolant") && bars[3] == "2.5", string.Join("|", bars));
        Assert.EndsWith("TURN OFF", Texts(window.TogglePowerButton).Single());
        Assert.Equal(2, window.SlotContainer.GetComponentInChildren<ItemSlot>().Item.StackSize);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, window.ItemSlotContainer.GetComponentsInChildren<ItemSlot>().Select(x => x.SlotNumber));
        fridge.GetComponent<GenericDeviceUsableInterfaceClient>().OnEndUse();

        // The drill reuses the bars; the fridge's coolant slot is hidden for its fuel slot.
        DrillMachine drill = Session.Arrive("AutomaticDrill", 42).GetComponent<DrillMachine>();
        TestWorld.Frames(1);
        drill.GetComponent<GenericDeviceUsableInterfaceClient>().OnStartUse();
        // The drill's state goes to DrillMachineUpdateStateClient with false, false, 40 and 1.
        // Only 40.0 is checked, under Next Resource, and the button offers TURN ON where the
        // powered fridge offered TURN OFF.
        Session.Call(drill, "DrillMachineUpdateStateClient", 0, ItemsWorld.Stream(false, false, 40f, 1f));
        TestWorld.Frames(2);
        Assert.EndsWith("DRILL", window.WindowText.text);
        bars = Texts(window.BarContainer);
        Assert.True(bars.Length == 4 && bars[0].EndsWith("Next Resource") && bars[1] == "40.0" && bars[2].EndsWith("Fuel Burn"), string.Join("|", bars));
        Assert.EndsWith("TURN ON", Texts(window.TogglePowerButton).Single());
        // One slot and two bars are left, where the fridge had four texts in its bars, so the
        // layout the previous machine left must be rebuilt on open.
        Assert.Single(window.SlotContainer.GetComponentsInChildren<ItemSlot>());
        Assert.Equal(2, window.BarContainer.childCount);
    }

    [Fact]
    public void CampfireWindowShowsBurnAndHeatAndHidesTheToggleOfAFireThatCannotBePutOut()
    {
        TestWorld.Start(false);
        UITests.Player();
        CampfireWindow window = Window<CampfireWindow>();
        CampfireMachine fire = Session.Arrive("Campfire", 41).GetComponent<CampfireMachine>();
        ItemsWorld.Put(fire.GetComponent<Inventory>(), 0, EItemCode.Wood, 3);
        TestWorld.Frames(1);
        fire.GetComponent<GenericDeviceUsableInterfaceClient>().OnStartUse();
        Assert.Equal("CAMPFIRE", window.TitleText.text);
        Assert.Equal(3, window.FuelSlot.Item.StackSize);
        Assert.Equal("LIGHT", window.LightButtonText.text);

        // period is the burn time of one wood: a burn speed of 0.25 per second would give 4, and
        // the half-period of 2 sent below must draw the burn bar at 0.5 to three decimals.
        float period = 1f / ((IFuelItem)ItemsWorld.Item(EItemCode.Wood)).GetBurnSpeed();
        Session.Call(fire, "UpdateStateClient", 0, ItemsWorld.Stream(true, period / 2f, 300f));
        TestWorld.Frames(1);
        Assert.Equal("EXTINGUISH", window.LightButtonText.text);
        Assert.Equal(0.5f, window.BurnBar.value, 3);
        // F uses the current culture's number of decimals, and the expected text is formatted the
        // same way, so culture differences cancel out.
        Assert.Equal((300f).ToString("F"), window.TemperatureText.text);
        // A campfire burns down and cannot be put out; a fire pit can.
        Assert.False(window.ToggleButton.gameObject.activeSelf);
        fire.GetComponent<GenericDeviceUsableInterfaceClient>().OnEndUse();
        // Ending use drops alpha to 0 before the fire pit opens the same window.
        Assert.Equal(0f, window.GetComponent<CanvasGroup>().alpha);
        CampfireMachine pit = Session.Arrive("FirePit", 42).GetComponent<CampfireMachine>();
        TestWorld.Frames(1);
        pit.GetComponent<GenericDeviceUsableInterfaceClient>().OnStartUse();
        // The fire pit sends 0 in the middle value and still shows the toggle, so whether the
        // toggle shows depends on the machine and not on that value.
        Session.Call(pit, "UpdateStateClient", 0, ItemsWorld.Stream(true, 0f, 300f));
        TestWorld.Frames(1);
        Assert.Equal("FIRE PIT", window.TitleText.text);
        Assert.True(window.ToggleButton.gameObject.activeSelf);
    }

    [Fact]
    public void VehicleWindowSplitsGearFromCargoAndAppliesPaint()
    {
        TestWorld.Start(false);
        UITests.Player();
        VehicleWindow window = Window<VehicleWindow>();
        // Slot 0 of the equipment area exists both as an editable ItemSlot and as a DisplaySlot,
        // and both are captured before any storage opens.
        ItemSlot engineSlot = window.EquipmentContainer.GetComponentsInChildren<ItemSlot>().Single(x => x.SlotNumber == 0);
        DisplaySlot engineShown = window.EquipmentContainer.GetComponentsInChildren<DisplaySlot>().Single(x => x.SlotNumber == 0);
        // A 30-slot locker fills the cargo pool before the smaller Roach opens.
        GameObject locker = Session.Arrive("StorageLocker", 40);
        GameObject roach = Session.Arrive("Roach", 41);
        IStorable storage = roach.GetComponent<IStorable>();
        ItemsWorld.Put(storage, 0, EItemCode.RoachEngine, 1);
        ItemsWorld.Put(storage, 5, EItemCode.RedPaint, 1);
        TestWorld.Frames(1);
        locker.GetComponent<GenericDeviceUsableInterfaceClient>().OnStartUse();
        locker.GetComponent<GenericDeviceUsableInterfaceClient>().OnEndUse();

        roach.GetComponent<GenericDeviceUsableInterfaceClient>().OnStartUse();
        Assert.Equal(EItemCode.RoachEngine, (EItemCode)engineSlot.Item.Item.ItemId);
        Assert.Equal(EItemCode.RoachEngine, Code(engineShown));
        // On open the equipment tab is shown and AutomoveRestriction is (0, 4); with cargo shown
        // it becomes (5, int.MaxValue), matching cargo slots that start at 5.
        Assert.True(window.EquipmentContainer.gameObject.activeSelf && !window.InventoryContainer.gameObject.activeSelf);
        Assert.Equal(new Pathfinding.Int2(0, 4), storage.AutomoveRestriction);
        window.InventoryToggle.isOn = true;
        ItemSlot[] cargo = window.ItemSlotParent.GetComponentsInChildren<ItemSlot>();
        // Cargo shows five slots numbered 5 to 9, named with three-digit padding as in
        // ItemSlot005, and the red paint put in storage slot 5 is the first of them.
        Assert.Equal(Enumerable.Range(5, 5), cargo.Select(x => x.SlotNumber));
        Assert.Equal("ItemSlot005", cargo[0].name);
        Assert.Equal(EItemCode.RedPaint, (EItemCode)cargo[0].Item.Item.ItemId);
        Assert.False(window.NoInventoryText.gameObject.activeSelf);
        Assert.Equal(new Pathfinding.Int2(5, int.MaxValue), storage.AutomoveRestriction);

        // Renderer.material hands the renderer its own material instance, read before the click,
        // so the later GetColor sees what the Paint button set.
        Material body = roach.transform.Find("Body").GetComponent<Renderer>().material;
        window.EquipmentContainer.Find("Paint").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(Color.red, body.GetColor("_PaintColor0"));
        roach.GetComponent<GenericDeviceUsableInterfaceClient>().OnEndUse();
        // After the window closes, a gearbox put into slot 0 must not reach the display slot,
        // which keeps showing the engine; a closed window no longer follows the storage.
        ItemsWorld.Put(storage, 0, EItemCode.RoachGearbox, 1);
        Assert.Equal(EItemCode.RoachEngine, Code(engineShown));
        // The client's copy runs none of the server's cell tracking.
        Assert.Null(roach.GetComponent<NetworkCullCellTrackerServerOwned>());
    }

    [Fact]
    public void LookedAtThingShowsItsPromptAndUseFollowsTheButtonTimeoutAndRefusal()
    {
        TestWorld.Start(false);
        WorldItemInteractClient user = UITests.Player().GetComponent<WorldItemInteractClient>();
        var item = Session.Arrive("WorldItem", 42).GetComponent<BaseUsableDeviceClient>();
        // The item's display data is written the way the server writes it and fed in through
        // SyncDF, giving a stone icon and the (3) stack count that the popup text must end with.
        var data = new InteractionDisplayData { InteractionVerb = EInteractionVerb.ItemIconDefer, ItemIcon = EItemCode.Stone, ItemStackSize = 3 };
        var stream = new uLink.BitStream(false);
        data.WriteInteractionData(stream, false);
        item.SyncDF(new uLink.BitStream(stream._data, false));
        InteractPopupOverlay popup = Singleton<InteractPopupOverlay>.Instance;
        // think runs one Think with Use held or not and reports whether the popup is up
        // afterwards; it is the only way the test moves the interaction forward.
        System.Func<bool, bool> think = use =>
        {
            var input = new InputControls { Use = use };
            user.Think(ref input);
            return popup.Root.activeSelf;
        };
        // In view, 2 m ahead of the eyes: the look ray touches it on each think.
        Transform eyes = user.GetComponentInChildren<Assets.Scripts.Core.CamPivot>().transform;
        item.transform.position = eyes.position + eyes.forward * 2f;
        // touch is a think without use, done to look at the item again before each case.
        System.Action touch = () => think(false);

        Assert.False(popup.Root.activeSelf);
        touch();
        Assert.True(popup.Root.activeSelf);
        Assert.EndsWith("(3)", popup.InteractText.text);
        // Use held across a 30-frame gap keeps the popup, and releasing keeps it; a fresh press
        // after the release then closes it.
        Assert.True(think(true));
        TestWorld.Frames(30);
        Assert.True(think(true));
        Assert.True(think(false));
        Assert.False(think(true));

        think(false);
        // With IsHoldToUse set, the popup stays while use is held and goes as soon as use is
        // released.
        item.IsHoldToUse = true;
        touch();
        Assert.True(think(true) && think(true));
        Assert.False(think(false));

        // Looked away from, it is let go after the timeout.
        touch();
        // Moved one unit to the eyes' right, the item is off the look ray; 30 frames must outlast
        // the let-go timeout, and the item is then moved back for the next case.
        item.transform.position += eyes.right;
        TestWorld.Frames(30);
        Assert.False(think(false));
        item.transform.position -= eyes.right;

        touch();
        think(true);
        // UseDenied during a use closes the popup at once.
        item.UseDenied();
        Assert.False(popup.Root.activeSelf);

        touch();
        // Destroyed while looked at: after one frame, Think must not keep the popup up for the
        // missing object.
        Object.Destroy(item.gameObject);
        TestWorld.Frames(1);
        Assert.False(think(false));

        // A door's leaf, beside the block the door stands on, hands the look to its door.
        Transform garage = Session.Arrive("GarageDoorWood", 43).transform;
        garage.rotation = Quaternion.LookRotation(eyes.forward);
        // The door is turned to face along the view and placed so that its local point 0.8 right
        // and 1 up lies 2 units ahead of the eyes, which puts the leaf on the look ray.
        garage.position = eyes.position + eyes.forward * 2f - garage.rotation * new Vector3(0.8f, 1f, 0f);
        Assert.True(think(false));
    }

    // A client's loot cache in view shows its prompt, and use opens its storage.
    [Fact]
    public void LootCacheInViewShowsItsPromptAndUseOpensItsStorage()
    {
        Session.HeldClient(23070, () =>
        {
            WorldItemInteractClient user = UITests.Player().GetComponent<WorldItemInteractClient>();
            Transform eyes = user.GetComponentInChildren<Assets.Scripts.Core.CamPivot>().transform;
            // The cache is placed 2 ahead and half a unit below eye height; after one frame, a
            // look without use and then one with use must show the prompt and open the storage in
            // VehicleWindow.
            Session.Arrive("LootCache", 41).transform.position = eyes.position + eyes.forward * 2f - Vector3.up * 0.5f;
            TestWorld.Frames(1);
            foreach (bool use in new[] { false, true })
            {
                var input = new InputControls { Use = use };
                user.Think(ref input);
            }
            Assert.True(Singleton<InteractPopupOverlay>.Instance.Root.activeSelf);
            Assert.True(Window<VehicleWindow>().IsOpen);
        });
    }

    [Fact]
    public void ServerBreaksTouchesBeyondReachOnDeathAndOfDestroyedThings()
    {
        Session.Host(23710);
        GameObject player = ItemsWorld.Remote(5);
        var user = player.GetComponent<WorldItemInteractServer>();
        // A first look settles the player's view before the locker spawns 2 ahead; looking
        // straight ahead after that still leaves the locker not allowed.
        Look(player, Vector3.forward);
        var locker = ItemsWorld.Spawn<BaseUsableDevice>("StorageLocker", player.transform.position + Vector3.forward * 2f);
        Look(player, Vector3.forward);
        Assert.False(locker.IsAllowed(user));

        // Looked at, the locker is touched and can be used.
        Vector3 down = locker.transform.position + Vector3.up * 0.5f - player.GetComponentInChildren<Assets.Scripts.Core.CamPivot>().transform.position;
        Look(player, down);
        locker.AU(ItemsWorld.Info(locker.networkView, new uLink.NetworkPlayer(5)));
        Assert.Same(user, locker.GetCurrentUser());
        // Moved 9 further on z, the locker is beyond reach; after 60 frames the user is no longer
        // allowed and the current user is cleared.
        locker.transform.position += new Vector3(0f, 0f, 9f);
        TestWorld.Frames(60);
        Assert.False(locker.IsAllowed(user));
        Assert.Null(locker.GetCurrentUser());

        // Death ends every touch.
        locker.transform.position -= new Vector3(0f, 0f, 9f);
        Look(player, down);
        Assert.True(locker.IsAllowed(user));
        // A Look is sent after each change to Dead, so the server works through fresh input with
        // the new state.
        player.GetComponent<PlayerStatManager>().Dead = true;
        Look(player, down);
        Assert.False(locker.IsAllowed(user));

        // A touched thing that is destroyed is let go of quietly.
        player.GetComponent<PlayerStatManager>().Dead = false;
        Look(player, down);
        Assert.True(locker.IsAllowed(user));
        Object.Destroy(locker.gameObject);
        TestWorld.Frames(60);
        Assert.False(TestWorld.Logged("Exception"));
    }

    [Fact]
    public void LookingAtADoorsLeafTouchesTheDoorWhoseUseOpensIt()
    {
        Session.Host(23712);
        GameObject player = ItemsWorld.Remote(5);
        var user = player.GetComponent<WorldItemInteractServer>();
        Look(player, Vector3.forward);
        var garage = ItemsWorld.Spawn<GarageDoorServer>("GarageDoorWood", player.transform.position + Vector3.forward * 2f);
        // OwnerIdentity is set to the user's own, so the door belongs to the same identity that
        // then uses it.
        garage.GetComponent<DynamicStructureManager>().OwnerIdentity = user.OwnerIdentity;
        var usable = garage.GetComponent<BaseUsableDevice>();

        // Beside the block the door stands on, the look ray meets only the leaf, which hands the
        // touch to the door.
        Look(player, garage.transform.position + new Vector3(0.8f, 1f, 0f) - player.GetComponentInChildren<Assets.Scripts.Core.CamPivot>().transform.position);
        Assert.True(usable.IsAllowed(user));
        usable.AU(ItemsWorld.Info(garage.networkView, new uLink.NetworkPlayer(5)));
        Assert.True(garage.IsOpen);
    }

    /// <summary>
    /// The owner's input messages ("C") with this look direction, as its client sends them: the
    /// server takes the look, then runs ten ticks with it.
    /// </summary>
    private static void Look(GameObject player, Vector3 direction)
    {
        // Each stream is written, then rebuilt from its _data bytes before C gets it, with no view
        // and player 5 as sender. EntityTime is read again for the second message, so its stamp is
        // ten past whatever time the first one left.
        foreach (int ahead in new[] { 1, 10 })
        {
            var stream = new uLink.BitStream(false);
            stream.WriteInt32(player.GetComponent<NetworkEntityManagerBase>().EntityTime + ahead);
            NetworkEntityManagerPlayerServer.WriteInput(stream, new InputControls { DirectionVector = direction });
            player.GetComponent<PlayerServerRPCRouter>().C(new uLink.BitStream(stream._data, false), ItemsWorld.Info(null, new uLink.NetworkPlayer(5)));
        }
    }

    [Fact]
    public void SeatedRiderGetsTheVehiclesSpeedOnItsAnimatorUntilItLeaves()
    {
        TestWorld.Start();
        GameObject roach = Session.Arrive("Roach", 41);
        var rider = Session.Arrive("Player", 43).GetComponent<CharacterMotorSimple>();
        var seat = roach.GetComponent<VehicleController4Wheel>();
        Assert.True(seat.EnterVehicle(rider));
        Animator animator = rider.GetComponent<CharacterAnimationInputs>().Animator;
        // 60 frames of 0.04 per frame make 2.4 units, which at 50 frames a second is 2 per second;
        // VehicleSpeed must read between 1.5 and 2.2.
        for (int i = 0; i < 60; i++)
        {
            roach.transform.position += new Vector3(0.04f, 0f, 0f);
            TestWorld.Frames(1);
        }
        Assert.InRange(animator.GetFloat("VehicleSpeed"), 1.5f, 2.2f);
        seat.ExitVehicle(rider, Vector3.zero);
        TestWorld.Frames(60);
        // After leaving, vehicleindex returns to 0 and the rider is unparented, but VehicleSpeed
        // keeps its last value above 1.5 and is not reset.
        float left = animator.GetFloat("VehicleSpeed");
        Assert.Equal(0, animator.GetInteger("vehicleindex"));
        Assert.True(left > 1.5f && rider.transform.parent == null);
    }

    [Fact]
    public void WheelsWithNoGroundBelowGiveNoDriveOrTurn()
    {
        WorldTests.Host(23711);
        // Spawned 50 up with no ground below, at full throttle and steer for 20 frames, no wheel
        // may be grounded, compressed or turning. The body may gain no horizontal speed and no
        // yaw, while its vertical speed is left unchecked.
        GameObject roach = WorldTests.Spawn("Roach", new Vector3(0f, 50f, 0f));
        var motor = roach.GetComponent<VehicleMotor4Wheel>();
        motor.Throttle = motor.Steer = 1f;
        TestWorld.Frames(20);
        Assert.All(motor.WheelArray, x => Assert.True(!x.Output.IsGrounded && x.Output.SuspensionCompression == 0f && x.Output.RPM == 0f));
        Rigidbody body = roach.GetComponent<Rigidbody>();
        Assert.Equal(Vector2.zero, new Vector2(body.velocity.x, body.velocity.z));
        Assert.Equal(0f, body.angularVelocity.y);
    }

    // A loot cache and a workbench, touched on the server, send their items to
    // their user, a dropped stack none; its client's copies then hold them in their slots.
    [Fact]
    public void ServerOwnedStoragesSendTheirItemsToTheirUsersClientCopies()
    {
        Session.Host(23750);
        GameObject player = ItemsWorld.Remote(5);
        var user = player.GetComponent<WorldItemInteractServer>();
        Look(player, Vector3.forward);
        Vector3 eyes = player.GetComponentInChildren<Assets.Scripts.Core.CamPivot>().transform.position;
        // Renders the first Capacity entries as id x count, with - for an empty slot, such as
        // -,-,-,(Wood's id)x12,…, so the server's and client's copies compare as one string.
        System.Func<Inventory, string> slots = x => string.Join(",", x.Items.Take(x.Capacity).Select(y => y == null ? "-" : y.Item.ItemId + "x" + y.StackSize));
        var sent = new List<(string Prefab, byte[] Items, string Slots)>();
        foreach (string prefab in new[] { "LootCache", "Workbench", "WorldItem" })
        {
            var storage = ItemsWorld.Spawn<Inventory>(prefab, player.transform.position + Vector3.forward * 2f);
            ItemsWorld.Put(storage, 3, EItemCode.Wood, 12);
            Look(player, storage.transform.position + Vector3.up * 0.5f - eyes);
            // The users it sent its items to when they began touching it (no public member tells);
            // a dropped stack's proxy takes no items, so it sends none.
            var synced = (HashSet<WorldItemInteractServer>)typeof(Inventory).GetField("_cleanUsers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(storage);
            Assert.Equal(prefab != "WorldItem", synced.Contains(user));
            if (prefab == "WorldItem")
            {
                continue;
            }
            // What that sync carries (SyncPlayer's stream); the remote user has no connection here.
            var stream = new uLink.BitStream(false);
            storage.WriteItemsToStream(stream);
            sent.Add((prefab, stream._data, slots(storage)));
            // Each storage is destroyed before the next prefab spawns at the same spot, so the
            // next look meets only the new one.
            Object.Destroy(storage.gameObject);
            TestWorld.Frames(1);
        }

        // The client half starts a fresh world and arrives a copy of each captured prefab with ids
        // 41 and 42. Each copy gets its bytes through RPCSyncItems, and its slot string must equal
        // the one recorded on the server.
        TestWorld.Start();
        int id = 41;
        foreach (var (prefab, items, shown) in sent)
        {
            var copy = Session.Arrive(prefab, id++).GetComponent<Inventory>();
            copy.RPCSyncItems(new uLink.BitStream(items, false), Session.Info(0));
            Assert.Equal(shown, slots(copy));
        }
    }
}
