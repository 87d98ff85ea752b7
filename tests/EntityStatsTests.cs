/*
 * Exercises the entity stat system end to end: fluid stats moved by a server tick, binary effects
 * that expire or stack, effect modes applied and removed, hitbox proxies, owner and save streams,
 * respawn, effect zones and a world saved and loaded. StatsWorld builds each entity as a prefab
 * would and gives the tests short ways to read a stat, hit it, wrap an effect and record published
 * events. Most tests call TestWorld.Start first. Those that need a running server also run "host"
 * on a port no other test uses. The last tests use Session.Host and spawned prefabs instead.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// An entity as its prefab holds it: a stats builder, then EntityStats, woken together.
/// </summary>
internal static class StatsWorld
{
    /// <summary>
    /// The object stays inactive while the NetworkView, the builder and EntityStats are added, so
    /// setup can change the builder before the object is made active; the EntityStats is fetched
    /// back from the object at the end.
    /// </summary>
    public static EntityStats Entity<T>(Vector3 position = default(Vector3), System.Action<T> setup = null) where T : EntityStatsBuilder
    {
        var obj = new GameObject(typeof(T).Name);
        obj.SetActive(false);
        obj.transform.position = position;
        obj.AddComponent<uLink.NetworkView>();
        T builder = obj.AddComponent<T>();
        if (setup != null)
        {
            setup(builder);
        }
        // Builder is set before SetActive(true), so EntityStats already has it when the object
        // becomes active.
        obj.AddComponent<EntityStats>().Builder = builder;
        obj.SetActive(true);
        return obj.GetComponent<EntityStats>();
    }

    /// <summary>
    /// An animal with Health 100 and five other starting stats; headshotMultiplier defaults to 2,
    /// but the hitbox test passes 1 so the sums stay simple.
    /// </summary>
    public static EntityStats Animal(float headshotMultiplier = 2f)
    {
        return Entity<EntityStatsBuilderAnimalNode>(default(Vector3), x =>
        {
            x.HeadshotMultiplier = headshotMultiplier;
            x.InitialParametersBuilder.Parameters = new[]
            {
                new InitParamPair { Key = "Health", Value = 100f }, new InitParamPair { Key = "Energy", Value = 50f },
                new InitParamPair { Key = "Pace", Value = 1f }, new InitParamPair { Key = "Bravery", Value = 1f },
                new InitParamPair { Key = "Intimidation", Value = 1f }, new InitParamPair { Key = "Prestige", Value = 1f }
            };
        });
    }

    public static List<EEntityEventType> Events(EntityStats stats)
    {
        var events = new List<EEntityEventType>();
        // Only events published after this call are recorded, in order; the returned list is live
        // and fills as the entity raises events.
        stats.OnEventPublished += (data, source) => events.Add(data.EventType);
        return events;
    }

    public static float Value(EntityStats stats, EEntityFluidEffectType type)
    {
        return stats.GetFluidEffect(type).GetValue();
    }

    public static void Hit(EntityStats stats, EEntityFluidEffectType type, float amount, EHitboxItem hitbox = EHitboxItem.None)
    {
        // A hit goes in as AddValueWithMods with an empty source, so the entity's impact
        // multipliers, offsets and hitbox proxies act on it, as the armour and animal tests rely
        // on.
        new EntityEffectFluid(type, EEntityEffectFluidModifierType.AddValueWithMods, amount).Apply(stats, new EntityEffectSourceData(), hitbox);
    }

    public static EntityEffectAddBinaryEffect Binary(EEntityBinaryEffectType type, float expire, IEntityEffect effect)
    {
        // Wraps one effect in a binary effect that ends after expire; the stacking and respawn
        // tests pass -1 and end it with RemoveBinaryEffect or ReInitialize instead of a tick.
        return new EntityEffectAddBinaryEffect(type, new StandardEntityBinaryEffect("icon").AutoExpire(expire).AddEffect(effect));
    }
}

/// <summary>
/// Event recording is attached after an entity is built, so events raised while it becomes active
/// are not seen.
/// </summary>
public class EntityStatsTests
{
    [Fact]
    public void ServerTickMovesStatsByVelocityContinuousEffectsAndEquilibriaAndPublishesTriggers()
    {
        TestWorld.Start();
        TestWorld.Run("host 23201");
        EntityStats machine = StatsWorld.Entity<EntityStatsBuilderMachine>();
        List<EEntityEventType> events = StatsWorld.Events(machine);
        Assert.Equal(3000f, StatsWorld.Value(machine, EEntityFluidEffectType.Health));

        // Wind goes from 0 to 1, and one second later reads 0.7: the machine's own Wind velocity
        // of -0.3, which the stacking test sees alone, has acted once.
        machine.GetFluidEffect(EEntityFluidEffectType.Wind).AddValue(1f, null);
        // Continuous adds 100 a second to the velocity, so from 0 one second of tick gives the 100
        // asserted.
        machine.GetFluidEffect(EEntityFluidEffectType.ExternalTemperature).AddContinuousEffect("fire", 100f);
        // Health drops from 3000 to 1400, and by the end of the tick this has published Unhealthy.
        machine.GetFluidEffect(EEntityFluidEffectType.Health).AddValue(-1600f, null);
        // Two pulls add up: 5 a second toward 10, and the last 0.1 toward 0.1.
        machine.GetFluidEffect(EEntityFluidEffectType.OilStorage).AddEqualibrium("pump", 10f, 5f);
        machine.GetFluidEffect(EEntityFluidEffectType.OilStorage).AddEqualibrium("seep", 0.1f, 1f);
        // One tick of a whole second, so each velocity acts once at full weight.
        machine.SlowUpdate(1f);

        Assert.Equal(5.1f, StatsWorld.Value(machine, EEntityFluidEffectType.OilStorage), 4);

        Assert.Equal(0.7f, StatsWorld.Value(machine, EEntityFluidEffectType.Wind), 4);
        Assert.Equal(100f, StatsWorld.Value(machine, EEntityFluidEffectType.ExternalTemperature));
        // Body temperature is pulled toward the outside at 0.2 a second.
        Assert.Equal(18.2f, StatsWorld.Value(machine, EEntityFluidEffectType.BodyTemperature), 4);
        Assert.Contains(EEntityEventType.Unhealthy, events);
    }

    [Fact]
    public void ServerExpiresTimedBinaryEffectsAndTheyCanBeAppliedAgain()
    {
        TestWorld.Start();
        TestWorld.Run("host 23202");
        EntityStats machine = StatsWorld.Entity<EntityStatsBuilderMachine>();
        // Wet lasts 2 seconds of ticks and adds a continuous +1 to Dampness while it is on.
        IEntityEffect wet = StatsWorld.Binary(EEntityBinaryEffectType.Wet, 2f, new EntityEffectFluid(EEntityFluidEffectType.Dampness, EEntityEffectFluidModifierType.Continuous, 1f));

        wet.Apply(machine, EHitboxItem.None, 1f);
        // One of its 2 seconds has passed: still on, and Dampness moves at 1 - 0.3 = 0.7.
        machine.SlowUpdate(1f);
        Assert.NotNull(machine.GetBinaryEffect(EEntityBinaryEffectType.Wet));
        Assert.Equal(0.7f, machine.GetFluidEffect(EEntityFluidEffectType.Dampness).GetVelocity(), 4);

        // Now 2.5 seconds in, past 2: Wet ends and takes its +1 with it, leaving -0.3.
        machine.SlowUpdate(1.5f);
        Assert.Null(machine.GetBinaryEffect(EEntityBinaryEffectType.Wet));
        Assert.Equal(-0.3f, machine.GetFluidEffect(EEntityFluidEffectType.Dampness).GetVelocity(), 4);

        // Wet again after drying off: the effect stays until its own time is up.
        wet.Apply(machine, EHitboxItem.None, 1f);
        // Only 0.5 of the fresh 2 seconds has run, so Wet is on again with its +1 back in
        // Dampness.
        machine.SlowUpdate(0.5f);
        Assert.NotNull(machine.GetBinaryEffect(EEntityBinaryEffectType.Wet));
        Assert.Equal(0.7f, machine.GetFluidEffect(EEntityFluidEffectType.Dampness).GetVelocity(), 4);
    }

    [Fact]
    public void BinaryEffectsStackUntilTheLastApplicationIsRemoved()
    {
        TestWorld.Start();
        EntityStats machine = StatsWorld.Entity<EntityStatsBuilderMachine>();
        IEntityEffect snare = StatsWorld.Binary(EEntityBinaryEffectType.Snare, -1f, new EntityEffectFluid(EEntityFluidEffectType.Wind, EEntityEffectFluidModifierType.Continuous, 1f));
        snare.Apply(machine, EHitboxItem.None, 1f);
        // Applied twice, so it takes two removals to clear it.
        snare.Apply(machine, EHitboxItem.None, 1f);

        // The first removal drops only one application; the effect is still there.
        machine.RemoveBinaryEffect(EEntityBinaryEffectType.Snare);
        Assert.NotNull(machine.GetBinaryEffect(EEntityBinaryEffectType.Snare));
        machine.RemoveBinaryEffect(EEntityBinaryEffectType.Snare);
        Assert.Null(machine.GetBinaryEffect(EEntityBinaryEffectType.Snare));
        // With both applications gone, Wind moves by its own -0.3 alone, with no +1 from the
        // snare.
        Assert.Equal(-0.3f, machine.GetFluidEffect(EEntityFluidEffectType.Wind).GetVelocity(), 4);
    }

    [Fact]
    public void EffectsApplyAndRemoveInEachMode()
    {
        TestWorld.Start();
        EntityStats machine = StatsWorld.Entity<EntityStatsBuilderMachine>();
        var armour = new EntityEffectFluid(EEntityFluidEffectType.Health, EEntityEffectFluidModifierType.ImpactMultiplier, -0.5f);
        var plating = new EntityEffectFluid(EEntityFluidEffectType.Health, EEntityEffectFluidModifierType.ImpactOffset, 30f);
        armour.Apply(machine);
        plating.Apply(machine);
        // Damage is routed to Health here, so both Health modifiers act on this hit.
        StatsWorld.Hit(machine, EEntityFluidEffectType.Damage, -100f);
        // Halved to 50, then 30 is taken off.
        Assert.Equal(2980f, StatsWorld.Value(machine, EEntityFluidEffectType.Health));
        // With both modifiers removed, the next hit lands whole: 2980 - 100 = 2880.
        armour.Remove(machine);
        plating.Remove(machine);
        StatsWorld.Hit(machine, EEntityFluidEffectType.Damage, -100f);
        Assert.Equal(2880f, StatsWorld.Value(machine, EEntityFluidEffectType.Health));
        // An add at half weight takes back half.
        foreach (var mode in new[] { EEntityEffectFluidModifierType.AddValuePure, EEntityEffectFluidModifierType.AddValueWithMods })
        {
            // In either add mode, weight 0.5 moves Health by -50 to 2830, and Remove gives back
            // exactly that.
            var wear = new EntityEffectFluid(EEntityFluidEffectType.Health, mode, -100f);
            wear.Apply(machine, EHitboxItem.None, 0.5f);
            Assert.Equal(2830f, StatsWorld.Value(machine, EEntityFluidEffectType.Health));
            wear.Remove(machine);
            Assert.Equal(2880f, StatsWorld.Value(machine, EEntityFluidEffectType.Health));
        }

        // SetValuePure at weight 0.5 sets OilStorage to 8 × 0.5 = 4, and Remove brings it back to
        // its earlier 0.
        var oil = new EntityEffectFluid(EEntityFluidEffectType.OilStorage, EEntityEffectFluidModifierType.SetValuePure, 8f);
        oil.Apply(machine, EHitboxItem.None, 0.5f);
        Assert.Equal(4f, StatsWorld.Value(machine, EEntityFluidEffectType.OilStorage));
        oil.Remove(machine);
        Assert.Equal(0f, StatsWorld.Value(machine, EEntityFluidEffectType.OilStorage));

        // Recording starts here, so only the two raise-event effects below are seen.
        var events = StatsWorld.Events(machine);
        new EntityEffectRaiseEvent(new EntityEventData { EventType = EEntityEventType.Ignite }).Apply(machine);
        // RaiseOnRemove makes Freeze fire when the effect is removed, not when it is applied.
        var onRemove = new EntityEffectRaiseEvent(new EntityEventData { EventType = EEntityEventType.Freeze }).RaiseOnRemove();
        onRemove.Apply(machine);
        Assert.Equal(new[] { EEntityEventType.Ignite }, events);
        onRemove.Remove(machine);
        Assert.Equal(new[] { EEntityEventType.Ignite, EEntityEventType.Freeze }, events);

        // Without translations the format's own name is shown.
        Assert.Equal("Impact Multiplier Debuff", armour.GetDescriptionString());
        // The binary description gives the type and its 5 second expiry; the wrapped armour effect
        // does not show in it.
        Assert.Equal("Adds Snare Effect for 5s", StatsWorld.Binary(EEntityBinaryEffectType.Snare, 5f, armour).GetDescriptionString());
    }

    [Fact]
    public void HitsReachHealthThroughProxiesAndRaiseDamagedRepairedAndDie()
    {
        TestWorld.Start();
        EntityStats machine = StatsWorld.Entity<EntityStatsBuilderMachine>();
        List<EEntityEventType> events = StatsWorld.Events(machine);
        // Both the radial proxy and Repair reach Health: 3000 - 1000 + 400 = 2400, raising Damaged
        // then Repaired, in that order.
        StatsWorld.Hit(machine, EEntityFluidEffectType.RadialDamageProxy, -1000f);
        StatsWorld.Hit(machine, EEntityFluidEffectType.Repair, 400f);
        Assert.Equal(2400f, StatsWorld.Value(machine, EEntityFluidEffectType.Health));
        Assert.Equal(new[] { EEntityEventType.Damaged, EEntityEventType.Repaired }, events);
        // A hit larger than what is left stops Health at 0, not below, and publishes Die.
        StatsWorld.Hit(machine, EEntityFluidEffectType.Damage, -5000f);
        Assert.Equal(0f, StatsWorld.Value(machine, EEntityFluidEffectType.Health));
        Assert.Contains(EEntityEventType.Die, events);

        // A fir's foot takes the hit through its feet proxy.
        EntityStats fir = StatsWorld.Entity<EntityStatsBuilderFir>();
        // The fir starts at 100 Health, and 10 on the right foot takes exactly 10.
        StatsWorld.Hit(fir, EEntityFluidEffectType.Damage, -10f, EHitboxItem.RightFoot);
        Assert.Equal(90f, StatsWorld.Value(fir, EEntityFluidEffectType.Health));
    }

    [Fact]
    public void AnimalHitboxProxiesScaleHeadAndHeartHits()
    {
        TestWorld.Start();
        EntityStats animal = StatsWorld.Animal(headshotMultiplier: 1f);
        List<EEntityEventType> events = StatsWorld.Events(animal);
        // A stomach hit takes the plain 10: 100 down to 90.
        StatsWorld.Hit(animal, EEntityFluidEffectType.PlayerToCreatureDamage, -10f, EHitboxItem.Stomach);
        Assert.Equal(90f, StatsWorld.Value(animal, EEntityFluidEffectType.Health));
        // The multiplier adds to the hit: 1 doubles a head hit, the heart's 2 triples it.
        StatsWorld.Hit(animal, EEntityFluidEffectType.PlayerToCreatureDamage, -10f, EHitboxItem.Head);
        Assert.Equal(70f, StatsWorld.Value(animal, EEntityFluidEffectType.Health));
        StatsWorld.Hit(animal, EEntityFluidEffectType.PlayerToCreatureDamage, -10f, EHitboxItem.Heart);
        Assert.Equal(40f, StatsWorld.Value(animal, EEntityFluidEffectType.Health));
        // Each of the three hits raised one Damaged, whatever its size.
        Assert.Equal(3, events.FindAll(x => x == EEntityEventType.Damaged).Count);
    }

    [Fact]
    public void OwnerUpdateCarriesChangedStatsAndBinaryEffects()
    {
        TestWorld.Start();
        EntityStats server = StatsWorld.Entity<EntityStatsBuilderMachine>();
        EntityStats owner = StatsWorld.Entity<EntityStatsBuilderMachine>();
        // One stream carries each write to the read after it, so the owner copy reads right after
        // every server write.
        var stream = new uLink.BitStream(false);
        // The first exchange brings the owner in line before anything changes.
        server.WriteOwnerUpdate(stream);
        owner.ReadOwnerUpdate(stream);

        StatsWorld.Hit(server, EEntityFluidEffectType.Damage, -500f);
        StatsWorld.Binary(EEntityBinaryEffectType.Bleeding, 10f, new EntityEffectRaiseEvent(new EntityEventData())).Apply(server);
        // The changes cross in this exchange: 500 of damage, leaving 2500, and the new Bleeding
        // with its expire time of 10.
        server.WriteOwnerUpdate(stream);
        owner.ReadOwnerUpdate(stream);
        Assert.Equal(2500f, StatsWorld.Value(owner, EEntityFluidEffectType.Health));
        Assert.Equal(10f, owner.GetBinaryEffect(EEntityBinaryEffectType.Bleeding).ExpireTime);

        // A save of the same layout restores the binary effect on the server.
        var save = new uLink.BitStream(false);
        // true writes the save form; the restored entity reads it with ReadSaveDataServer from a
        // fresh stream over the written bytes.
        server.WriteOwnerUpdate(save, true);
        EntityStats restored = StatsWorld.Entity<EntityStatsBuilderMachine>();
        restored.ReadSaveDataServer(new uLink.BitStream(save._data, false));
        Assert.Equal(10f, restored.GetBinaryEffect(EEntityBinaryEffectType.Bleeding).ExpireTime);

        // Removal crosses too: after the next exchange the owner's Bleeding is gone.
        server.RemoveBinaryEffect(EEntityBinaryEffectType.Bleeding);
        server.WriteOwnerUpdate(stream);
        owner.ReadOwnerUpdate(stream);
        Assert.Null(owner.GetBinaryEffect(EEntityBinaryEffectType.Bleeding));
    }

    [Fact]
    public void RespawnResetsStatsAndDropsBinaryEffects()
    {
        TestWorld.Start();
        TestWorld.Run("host 23203");
        EntityStats machine = StatsWorld.Entity<EntityStatsBuilderMachine>();
        StatsWorld.Hit(machine, EEntityFluidEffectType.Damage, -500f);
        StatsWorld.Binary(EEntityBinaryEffectType.Wet, -1f, new EntityEffectFluid(EEntityFluidEffectType.Wind, EEntityEffectFluidModifierType.Continuous, 1f)).Apply(machine);
        // ReInitialize(false) restores Health to 3000 and clears Wet, and with it Wind's +1,
        // leaving -0.3.
        machine.ReInitialize(false);
        Assert.Equal(3000f, StatsWorld.Value(machine, EEntityFluidEffectType.Health));
        Assert.Null(machine.GetBinaryEffect(EEntityBinaryEffectType.Wet));
        Assert.Equal(-0.3f, machine.GetFluidEffect(EEntityFluidEffectType.Wind).GetVelocity(), 4);
    }

    [Fact]
    public void DeadPlantsAndExplodedMachinesAreRemovedByTheServer()
    {
        TestWorld.Start();
        TestWorld.Run("host 23204");
        EntityStats plant = WorldTests.Spawn("Cotton", default(Vector3)).GetComponent<EntityStats>();
        PlantStatManager dying = plant.GetComponent<PlantStatManager>();
        // At a body temperature of 95, one one-second tick leaves the Cotton plant dead.
        plant.GetFluidEffect(EEntityFluidEffectType.BodyTemperature).SetValue(95f);
        plant.SlowUpdate(1f);
        Assert.True(dying.Dead);

        EntityStats machine = WorldTests.Spawn("LootCache", new Vector3(5, 0, 0)).GetComponent<EntityStats>();
        Inventory storage = machine.GetComponent<Inventory>();
        storage.GiveItemServer(new ItemInstance(Singleton<GlobalItemManager>.Instance.GetItem((int)EItemCode.Wood), 10));
        // An exploding loot cache that holds 10 Wood must leave them in a WorldItemCache a few
        // frames later; Single fails if there is none or more than one.
        machine.HandleEvent(new EntityEventData { EventType = EEntityEventType.Explode });
        TestWorld.Frames(5);
        Inventory dropped = Object.FindObjectsOfType<Inventory>().Single(x => x.name.StartsWith("WorldItemCache"));
        Assert.Equal(10, dropped.CountItem((int)EItemCode.Wood));
    }

    [Fact]
    public void TokarSpitOpensAPoisonZoneThatHoldsWhileThePlayerIsInside()
    {
        Session.Host(23205);
        EntityStats player = CombatWorld.Player(new Vector3(0f, 0f, 10f)).GetComponent<EntityStats>();
        var tokar = WorldTests.Spawn("Tokar", Vector3.zero).GetComponent<RangedCreatureAttackBehavior>();
        // PreAttack then AttackServer at the player's position; the spit must poison the player
        // and leave an EffectZone behind.
        tokar.PreAttack(player.transform.position, Vector3.zero);
        tokar.AttackServer(player.transform.position, Vector3.zero);
        Assert.True(Session.WaitFor(() => player.GetBinaryEffect(EEntityBinaryEffectType.Poisoned) != null, 10));
        Assert.NotNull(Object.FindObjectOfType<EffectZone>());
        IEntityFluidEffect health = player.GetFluidEffect(EEntityFluidEffectType.Health);
        float before = health.GetValue();
        // Standing in the zone, 60 frames lower Health.
        TestWorld.Frames(60);
        Assert.True(health.GetValue() < before);

        // Moving 30 along x takes the player out of the zone, and within 5 frames Poisoned is
        // dropped.
        player.transform.position += new Vector3(30f, 0f, 0f);
        TestWorld.Frames(5);
        Assert.Null(player.GetBinaryEffect(EEntityBinaryEffectType.Poisoned));
    }

    [Fact]
    public void FalloffZoneWeighsEffectsByDistanceWhilePowered()
    {
        TestWorld.Start();
        TestWorld.Run("host 23206");
        var heater = new GameObject("Heater");
        heater.SetActive(false);
        // A heater zone adding 40, with range 10 and a curve falling linearly from 1 at 0 to 0 at
        // 1, all set while the object is inactive.
        heater.AddComponent<EffectZoneBuilderFluidEffect>().Value = 40f;
        DistanceFalloffEffectorZone zone = heater.AddComponent<DistanceFalloffEffectorZone>();
        zone.Range = 10f;
        zone.FalloffCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        heater.SetActive(true);
        EntityStats machine = StatsWorld.Entity<EntityStatsBuilderMachine>(new Vector3(5, 0, 0));
        MemoryObject tracked = machine.gameObject.AddComponent<MemoryObject>();
        tracked.ResetEntity();
        IEntityFluidEffect outside = machine.GetFluidEffect(EEntityFluidEffectType.ExternalTemperature);

        // Unpowered, a tick leaves the outside temperature at 0.
        zone.SlowUpdate(1f);
        Assert.Equal(0f, outside.GetValue());
        zone.SetPowered(true);
        // The curve at 0.25 gives 0.75, and 40 × 0.75 = 30.
        zone.SlowUpdate(1f);
        // 5 of 10 away: the curve is read at 0.25 of the squared range.
        Assert.Equal(30f, outside.GetValue(), 3);
        machine.transform.position = new Vector3(20, 0, 0);
        tracked.SlowUpdate(1f);
        // At 20 the machine is outside the range of 10, and its outside temperature goes back to 0
        // instead of keeping the earlier 30.
        zone.SlowUpdate(1f);
        Assert.Equal(0f, outside.GetValue());
    }

    // A saved machine keeps its stats. The passive pieces come back once, with no point
    // left on a destroyed manager, on the running server and on a new one started from the save,
    // where a joining builder removes the loaded foundation and builds a wall on the edge it shared.
    [Fact]
    public void SavedObjectKeepsItsStatsThroughSaveAndLoad()
    {
        Session.Host(23207);
        // The fridge drops to 2500 Health before the save, the value checked after the load.
        StatsWorld.Hit(WorldTests.Spawn("Fridge", new Vector3(5f, 0f, 0f)).GetComponent<EntityStats>(), EEntityFluidEffectType.Damage, -500f);
        ConstructionManager construction = Singleton<ConstructionManager>.Instance;
        // Attaches a Foundation through the cell manager found for its own position.
        System.Action<Vector3> foundation = at => construction.GetStructureCellManager(at).AttachPassiveObject("Foundation", at, Quaternion.identity);
        foundation(new Vector3(10f, 0f, 10f));
        construction.GetStructureCellManager(new Vector3(10f, 0.25f, 11f)).AttachPassiveObject("Wall", new Vector3(10f, 0.25f, 11f), Quaternion.identity);
        // Names and positions of every piece, sorted, so two states compare as one string whatever
        // order they are found in.
        System.Func<string> pieces = () => string.Join(" ", Object.FindObjectsOfType<ConstructionAttachment>().Select(x => x.name + x.transform.position).OrderBy(x => x));
        string built = pieces();
        TestWorld.Run("saveserver kept");
        TestWorld.Frames(2);
        TestWorld.Run("loadserver kept");
        TestWorld.Frames(2);
        EntityStats loaded = Object.FindObjectsOfType<FridgeMachine>().Single().GetComponent<EntityStats>();
        Assert.Equal(2500f, StatsWorld.Value(loaded, EEntityFluidEffectType.Health));
        Assert.Equal(built, pieces());
        // Every attachment point left after the load names a live structure.
        Assert.All(construction.AttachmentPoints.Values.SelectMany(x => x.Values), x => Assert.True((Object)x.Structure != null));

        // The loaded manager is its cell's: a Foundation beside the loaded one joins it, one on it
        // is refused, and a second save and load keeps one manager with each piece once.
        foundation(new Vector3(12f, 0f, 10f));
        // grown now holds both Foundations and the Wall.
        string grown = pieces();
        foundation(new Vector3(10f, 0f, 10f));
        Assert.Equal(grown, pieces());
        Assert.Single(Object.FindObjectsOfType<StructureManager>());
        TestWorld.Run("saveserver again");
        TestWorld.Frames(2);
        TestWorld.Run("loadserver again");
        TestWorld.Frames(2);
        Assert.Single(Object.FindObjectsOfType<StructureManager>());
        Assert.Equal(grown, pieces());

        string save = GameSerializer.GetSavePath("kept");
        // The save's bytes are read before TestWorld.Start and written back after it, at the path
        // asked for again, so the host started with "kept" finds this file.
        byte[] saved = System.IO.File.ReadAllBytes(save);
        TestWorld.Start();
        save = GameSerializer.GetSavePath("kept");
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(save));
        System.IO.File.WriteAllBytes(save, saved);
        TestWorld.Run("host 23862 diemensland kept");
        TestWorld.Frames(2);
        Assert.Equal(built, pieces());
        // Here too, (10,0,10) is refused and (12,0,10) is added beside it, still under one
        // manager.
        foundation(new Vector3(10f, 0f, 10f));
        foundation(new Vector3(12f, 0f, 10f));
        Assert.Single(Object.FindObjectsOfType<StructureManager>());
        // Remote player 5 gets planks for the wall it builds below.
        ItemsWorld.Give(ItemsWorld.Remote(5).GetComponent<PlayerInventory>(), EItemCode.WoodPlank, 5);
        // With the loaded Foundation taken away, the wall point it shared with the new one stays.
        Assert.True(ConstructionTests.Ghost<RemovalConstructionItem>("RemovalConstructionItem", new Vector3(10f, 0.25f, 10f)).Deploy());
        TestWorld.Frames(1);
        ConstructionPrefab wall = Singleton<NetworkManager>.Instance.NetInstantiate(new uLink.NetworkPlayer(5), "WallConstructionItem", Vector3.zero, Quaternion.identity, 0).GetComponent<ConstructionPrefab>();
        Vector3 eye = new Vector3(11f, 1.6f, 6f);
        // The ghost is aimed from eye at (11,0.25,10), the edge between the two foundations.
        wall.UpdateGhostData(eye, new Vector3(11f, 0.25f, 10f) - eye, 0);
        TestWorld.Frames(3);
        Assert.True(wall.Deploy());
        TestWorld.Frames(1);
        // The loaded Foundation is gone, its old wall stays, and the new wall stands on the shared
        // edge.
        Assert.Equal("Foundation(Clone)" + new Vector3(12f, 0f, 10f) + " Wall(Clone)" + new Vector3(10f, 0.25f, 11f) + " Wall(Clone)" + new Vector3(11f, 0.25f, 10f), pieces());
    }
}
