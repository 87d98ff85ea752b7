/*
 * Drives machine behaviour on a hosted item world by feeding storage, switching power, advancing
 * frames and checking fuel use, stats, lights, pipes and dropped items. Most tests start with
 * Machine<T>, which hosts on a port of its own, takes remote player 5 and places the machine next
 * to it. It also starts that player's touch on the machine, so direct power calls work while RPCs
 * from another player are refused. Stat reads one fluid effect from an entity's stats for
 * temperature and liquid checks.
 */
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using Xunit;

public class MachinesTests
{
    /// <summary>
    /// Network player 5 is the same id that Machine passes to ItemsWorld.Remote, so message infos
    /// built from it come from the player touching the machine.
    /// </summary>
    private static readonly uLink.NetworkPlayer User = new uLink.NetworkPlayer(5);

    /// <summary>
    /// Ports run from 23130 to 23139 so no two tests host on the same port. The touch must start
    /// before any power switch, because the tests show RPCSetPowered from player 6, who is not
    /// touching, being refused.
    /// </summary>
    private static T Machine<T>(int port, string prefab, out GameObject user) where T : Component
    {
        // The host's own player switches the machines from its window.
        ItemsWorld.Join(port, false);
        // Remote player 5 matches User, so the message infos later built from User refer to this
        // entity.
        user = ItemsWorld.Remote(5);
        // The machine is placed one unit along +x from the player's position.
        T machine = ItemsWorld.Spawn<T>(prefab, user.transform.position + Vector3.right);
        // This links the machine to the player's interact server. The later SetPowered and AU
        // calls rely on this link existing.
        machine.GetComponent<BaseUsableDevice>().StartTouch(user.GetComponent<WorldItemInteractServer>());
        return machine;
    }

    /// <summary>
    /// The value comes from the entity's EntityStats component and is compared directly by the
    /// fridge and pipe tests.
    /// </summary>
    private static float Stat(Component entity, EEntityFluidEffectType type)
    {
        return entity.GetComponent<EntityStats>().GetFluidEffect(type).GetValue();
    }

    [Fact]
    public void ACampfireBurnsItsFuelAndGoesOutWithoutIt()
    {
        CampfireMachine fire = Machine<CampfireMachine>(23130, "Campfire", out GameObject user);
        IStorable storage = fire.GetComponent<IStorable>();
        // With empty storage there is no fuel, so the power request is refused.
        fire.SetPowered(true);
        Assert.False(fire.GetPowered());

        ItemsWorld.Give(storage, EItemCode.Stone, 3);
        ItemsWorld.Give(storage, EItemCode.Wood, 2);
        // Slot 0 must hold wood even though the stone was given first.
        Assert.Equal(EItemCode.Wood, (EItemCode)storage.GetSlot(0).Item.ItemId);
        ItemsWorld.Remote(6);
        // Player 6 was created but never touched the fire, so its RPC leaves the fire off.
        Session.Call(fire, "RPCSetPowered", 6, true);
        Assert.False(fire.GetPowered());
        fire.SetPowered(true);
        TestWorld.Frames(2);
        Assert.True(fire.GetPowered());
        // Of the two wood, one is used when the fire lights.
        Assert.Equal(1, storage.Count(EItemCode.Wood));
        TestWorld.Frames(250);
        // After 252 frames both wood are gone but the fire still burns, so the second log is still
        // burning. It goes out by frame 502, and its falloff zone goes off with it.
        Assert.Equal(0, storage.Count(EItemCode.Wood));
        Assert.True(fire.GetPowered());
        Assert.True(fire.GetComponent<DistanceFalloffEffectorZone>().IsPowered);
        TestWorld.Frames(250);
        Assert.False(fire.GetPowered());
        Assert.False(fire.GetComponent<DistanceFalloffEffectorZone>().IsPowered);
    }

    [Fact]
    public void ASandstormPutsOutAFire()
    {
        CampfireMachine fire = Machine<CampfireMachine>(23138, "FirePit", out GameObject user);
        // The pit needs fuel in storage before SetPowered can light it.
        ItemsWorld.Give(fire.GetComponent<IStorable>(), EItemCode.Coal, 10);
        fire.SetPowered(true);
        // At its height, 75 m from the middle of the storm.
        WeatherEffectorServer storm = WorldTests.Spawn("Sandstorm", fire.transform.position + new Vector3(75f, 0f, 0f)).GetComponent<WeatherEffectorServer>();
        storm.TimeAlive = storm.TotalDuration / 2f;
        TestWorld.Frames(2000);
        Assert.False(fire.GetPowered());
        // The log line shows the fire went out because of the wind, not because fuel ran out.
        Assert.True(TestWorld.Logged("Fire went out due to wind"));
    }

    [Fact]
    public void ExtinguishPutsOutAPitButNotACampfireThatBurnsDown()
    {
        CampfireMachine pit = Machine<CampfireMachine>(23139, "FirePit", out GameObject user);
        CampfireMachine campfire = ItemsWorld.Spawn<CampfireMachine>("Campfire", user.transform.position + Vector3.left);
        // Each fire is lit and then switched off straight away, in the same frame.
        foreach (CampfireMachine fire in new[] { pit, campfire })
        {
            ItemsWorld.Give(fire.GetComponent<IStorable>(), EItemCode.Coal, 5);
            fire.SetPowered(true);
            fire.SetPowered(false);
        }
        TestWorld.Frames(60);
        Assert.False(pit.GetPowered());
        // The null check comes first because a destroyed Unity object compares equal to null.
        Assert.True(campfire != null && campfire.GetPowered());
        // Five coal minus the one used on lighting leaves 4. The campfire kept burning after
        // SetPowered(false), while the pit went out.
        Assert.Equal(4, campfire.GetComponent<IStorable>().Count(EItemCode.Coal));
    }

    [Fact]
    public void AFridgesDoorSwingsOpenOnUseAndShutsAfter()
    {
        // Only the client side runs here, with no host; Arrive builds the client copy from view id
        // 41.
        TestWorld.Start();
        FridgeInteractionVisuals fridge = Session.Arrive("Fridge", 41).GetComponent<FridgeInteractionVisuals>();
        fridge.StartUseClientVisual();
        TestWorld.Frames(60);
        // DeltaAngle maps a local y of 315 to -45, so the open door reads -45 to one decimal
        // place.
        Assert.Equal(-45f, Mathf.DeltaAngle(0f, fridge.Door.localEulerAngles.y), 1);
        Assert.True(fridge.GetComponent<AudioSource>().isPlaying);
        fridge.EndUseClientVisual();
        TestWorld.Frames(60);
        Assert.Equal(0f, Mathf.DeltaAngle(0f, fridge.Door.localEulerAngles.y), 1);
    }

    [Fact]
    public void AFridgeUsesCoolantAndCoolsItself()
    {
        FridgeMachine fridge = Machine<FridgeMachine>(23132, "Fridge", out GameObject user);
        IStorable storage = fridge.GetComponent<IStorable>();
        fridge.SetPowered(true);
        // There is no coolant yet, so the power request is refused.
        Assert.False(fridge.GetPowered());
        ItemsWorld.Give(storage, EItemCode.CrudeCoolant, 2);
        // The coolant lands in slot 0.
        Assert.NotNull(storage.GetSlot(0));
        // A player who is not using the fridge may not switch it.
        ItemsWorld.Remote(6);
        Session.Call(fridge, "RPCSetPowered", 6, true);
        Assert.False(fridge.GetPowered());
        fridge.SetPowered(true);
        TestWorld.Frames(600);
        Assert.True(fridge.GetPowered());
        Assert.Equal(1, storage.Count(EItemCode.CrudeCoolant));
        // After 600 frames one of the two coolant has been used and the fridge's body temperature
        // is below 18.
        Assert.True(Stat(fridge, EEntityFluidEffectType.BodyTemperature) < 18f);
        fridge.SetPowered(false);
        // Switching off takes effect at once, with no frames needed.
        Assert.False(fridge.GetPowered());
    }

    [Fact]
    public void ADrillRollsResourcesIntoItsStorageWhilePowered()
    {
        DrillMachine drill = Machine<DrillMachine>(23133, "AutomaticDrill", out GameObject user);
        IStorable storage = drill.GetComponent<IStorable>();
        // This message info comes from User, the player touching the drill, so the toggle calls
        // are treated as that player's.
        var info = ItemsWorld.Info(drill.networkView, User);
        drill.DrillMachineTogglePower(true, info);
        // The drill will not start without wood in its storage.
        Assert.False(drill.GetPowered());
        ItemsWorld.Give(storage, EItemCode.Wood, 20);
        drill.DrillMachineTogglePower(true, info);
        Assert.True(drill.GetPowered());
        TestWorld.Frames(3100);
        Assert.True(storage.Count(EItemCode.Stone) > 0);
        // Of 20 wood, 7 remain after 3100 frames, so 13 were burned while stone was added to
        // storage.
        Assert.Equal(7, storage.Count(EItemCode.Wood));
        drill.DrillMachineTogglePower(false, info);
        Assert.False(drill.GetPowered());
    }

    [Fact]
    public void TorchesLightOnlyAtNightAndGoOutAtDaybreak()
    {
        FireTorchServer torch = Machine<FireTorchServer>(23134, "Torch", out GameObject user);
        BaseUsableDevice usable = torch.GetComponent<BaseUsableDevice>();
        // Game time 0.5 is daytime here, so AU leaves the torch unlit.
        TestWorld.Run("settime 0.5");
        usable.AU(ItemsWorld.Info(torch.networkView, User));
        Assert.False(torch.IsOn);

        TestWorld.Run("settime 0.95");
        // Two frames let the new time take effect before the torch is used.
        TestWorld.Frames(2);
        usable.AU(ItemsWorld.Info(torch.networkView, User));
        Assert.True(torch.IsOn);
        Assert.True(torch.GetComponent<FireTorchClient>().IsLit);
        // One more frame gives the client side time to start the audio.
        TestWorld.Frames(1);
        Assert.True(torch.GetComponent<AudioSource>().isPlaying);
        // While the torch is lit, the client offers Off as its interaction verb.
        Assert.Equal(EInteractionVerb.Off, torch.GetComponent<BaseUsableDeviceClient>().DisplayData.InteractionVerb);
        TestWorld.Run("settime 0.5");
        // Returning to 0.5 and running 200 frames puts the torch out on both the server and the
        // client.
        TestWorld.Frames(200);
        Assert.False(torch.IsOn);
        Assert.False(torch.GetComponent<FireTorchClient>().IsLit);
    }

    [Fact]
    public void LiquidFlowsThroughPipesIntoPortsAndLeaksFromOpenEnds()
    {
        FridgeMachine fridge = Machine<FridgeMachine>(23135, "Fridge", out GameObject user);
        MachineNetworkManager pipes = Singleton<MachineNetworkManager>.Instance;
        long source = ConstructionManager.GetCell(Vector3.zero);
        // No cells are registered yet, so sending from the source cell returns null.
        Assert.Null(pipes.SendLiquidPacket(source, (byte)EAdjacentListCodes.Right, new LiquidPacket { Amount = 5f, Type = EEntityFluidEffectType.OilStorage }));

        var straight = new MachineNetworkCellData();
        // A straight piece is open only to its left and right. The same data object is registered
        // at two cells, 0.25 apart along x.
        straight.AdjacentConnections[(int)EAdjacentListCodes.Left] = straight.AdjacentConnections[(int)EAdjacentListCodes.Right] = true;
        pipes.RegisterCell(straight, ConstructionManager.GetCell(new Vector3(0.25f, 0f, 0f)), Quaternion.identity);
        pipes.RegisterCell(straight, ConstructionManager.GetCell(new Vector3(0.5f, 0f, 0f)), Quaternion.identity);
        // The fridge's input port sits in the third cell, at x = 0.75, which ends the line.
        pipes.RegisterEndPoint(new MachineNetworkEndPoint { Handler = fridge, PortData = new ResourcePortData { InputSlot = true } }, ConstructionManager.GetCell(new Vector3(0.75f, 0f, 0f)));
        LiquidPacket sent = pipes.SendLiquidPacket(source, (byte)EAdjacentListCodes.Right, new LiquidPacket { Amount = 30f, Type = EEntityFluidEffectType.OilStorage });
        // The fridge takes 10 of the 30 sent, which matches the port holding 4 + 6 in the slots
        // test. The returned packet carries the 10 delivered.
        Assert.Equal(10f, sent.Amount);
        Assert.Equal(10f, Stat(fridge, EEntityFluidEffectType.OilStorage));

        var tee = new MachineNetworkCellData();
        tee.AdjacentConnections[(int)EAdjacentListCodes.Left] = tee.AdjacentConnections[(int)EAdjacentListCodes.Right] = tee.AdjacentConnections[(int)EAdjacentListCodes.Forward] = true;
        // Replacing the first cell with a tee opens its Forward side, which has no pipe on it.
        pipes.RegisterCell(tee, ConstructionManager.GetCell(new Vector3(0.25f, 0f, 0f)), Quaternion.identity);
        sent = pipes.SendLiquidPacket(source, (byte)EAdjacentListCodes.Right, new LiquidPacket { Amount = 30f, Type = EEntityFluidEffectType.OilStorage });
        Assert.Equal(30f, sent.Amount);
        ExposedPipeEffect leak = Object.FindObjectsOfType<ExposedPipeEffect>().Single();
        // The open Forward side of the cell at x = 0.25 leaks one cell along z, at (0.25, 0,
        // 0.25). The returned packet carries the full 30.
        Assert.Equal(new Vector3(0.25f, 0f, 0.25f), leak.transform.position);
        TestWorld.Frames(300);
        // The leak effect removes itself within 300 frames.
        Assert.True(leak == null);
    }

    [Fact]
    public void MachinesTakeItemsIntoTheirPortsSlotsAndDropThemWhenRemoved()
    {
        FridgeMachine fridge = Machine<FridgeMachine>(23136, "Fridge", out GameObject user);
        IStorable storage = fridge.GetComponent<IStorable>();
        // This port covers item slots 2 to 3 only.
        var port = new ResourcePortData { MinItemSlot = 2, MaxItemSlot = 3 };
        Assert.Null(fridge.AcceptItem(port, new ItemInstance(ItemsWorld.Item(EItemCode.Stone), 10)));
        Assert.Equal(10, storage.GetSlot(2).StackSize);
        // The stone took slot 2, so the flint is accepted into the port's other slot.
        Assert.Null(fridge.AcceptItem(port, new ItemInstance(ItemsWorld.Item(EItemCode.Flint), 10)));
        var third = new ItemInstance(ItemsWorld.Item(EItemCode.Clay), 10);
        // Both port slots are full, so the clay comes back as the same instance.
        Assert.Same(third, fridge.AcceptItem(port, third));
        Assert.Equal(4f, fridge.AcceptLiquid(port, new LiquidPacket { Amount = 4f, Type = EEntityFluidEffectType.OilStorage }));
        // Liquid fills to 10: the first 4 is taken, then 6 of the next 9. Radiation is not
        // accepted at all, so 0 is taken.
        Assert.Equal(6f, fridge.AcceptLiquid(port, new LiquidPacket { Amount = 9f, Type = EEntityFluidEffectType.OilStorage }));
        Assert.Equal(0f, fridge.AcceptLiquid(port, new LiquidPacket { Amount = 9f, Type = EEntityFluidEffectType.Radiation }));

        fridge.GetComponent<DynamicStructureManager>().RemoveAttachmentServer(Vector3.zero);
        TestWorld.Frames(2);
        // Removing the attachment destroys the fridge within two frames. Its storage is dropped as
        // a WorldItemCache holding the 10 flint.
        Assert.True(fridge == null);
        Assert.Equal(10, ItemsWorld.Dropped("WorldItemCache").Count(EItemCode.Flint));
    }

    [Fact]
    public void AMachineThatDestroysWhenUnpoweredDropsItsStorageOnceItGoesOut()
    {
        CampfireMachine fire = Machine<CampfireMachine>(23137, "Campfire", out GameObject user);
        ItemsWorld.Give(fire.GetComponent<IStorable>(), EItemCode.Wood, 1);
        ItemsWorld.Give(fire.GetComponent<IStorable>(), EItemCode.Stone, 4);
        TestWorld.Frames(60);
        // After 60 frames unlit, the fire still exists, so it is not destroyed merely for being
        // unpowered.
        Assert.True(fire != null);
        fire.SetPowered(true);
        TestWorld.Frames(400);
        Assert.True(fire == null);
        // Once the single wood burns out, the fire is destroyed and the 4 stone left in its
        // storage drop as a cache.
        Assert.Equal(4, ItemsWorld.Dropped("WorldItemCache").Count(EItemCode.Stone));
    }
}
