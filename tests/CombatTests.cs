/*
 * Tests of server and client combat: guns, bows, thrown and armed explosives, melee, hitbox rewind
 * and hit effects. CombatWorld builds the pieces each test needs: server players with equipped
 * items, owner copies, and tick loops that feed held buttons into the equipment handlers. A test
 * first starts a world with Session.Host or TestWorld.Start, then spawns and equips, and then
 * drives time with Think, Update or TestWorld.Frames before checking health, clip counts or
 * spawned objects. All tests share the singletons, the object pool and the session, so each one
 * starts its own world before touching them.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A hosted world where joined clients' players exist on the server (their owners are past the
/// licence check and gone).
/// </summary>
internal static class CombatWorld
{
    /// <summary>
    /// A client joined from behind the licence check: the server accepts it as the master
    /// server's answer would, the client reports its structures built, and its player spawns.
    /// </summary>
    public static GameObject Join(int player)
    {
        // The id is a fixed base plus the player number, so each number gets its own id and a
        // matching name; for example, player 5 joins as "Tester5".
        return Session.Join(player, 76561198000000000UL + (ulong)player, "Tester" + player);
    }

    /// <summary>
    /// Spawns the pooled "Player" prefab on the server, owned by the given network player, and
    /// returns its server equipment handler. Tests that need two players pass 8 for the second one
    /// so that the owners differ from the default 7.
    /// </summary>
    public static EquippedHandlerServer Player(Vector3 position, int owner = 7)
    {
        return Session.Unpacked(ItemsWorld.Spawn<EquippedHandlerServer>("Player", position, new uLink.NetworkPlayer(owner)).gameObject).GetComponent<EquippedHandlerServer>();
    }

    /// <summary>
    /// Puts the items in the player's hotbar from slot 0 and takes slot 0 in hand.
    /// </summary>
    public static ItemInstance Hold(EquippedHandlerServer player, EItemCode code, int count, params ItemInstance[] more)
    {
        // The held item is given before the extras so that it is the one placed in slot 0. The
        // same instance is returned, so tests can watch its AuxData (rounds in the clip) and
        // StackSize change as the server acts on it.
        var held = new ItemInstance(ItemsWorld.Item(code), count);
        player.GetStorage().GiveItemServer(held);
        foreach (ItemInstance item in more)
        {
            player.GetStorage().GiveItemServer(item);
        }
        // Equipping comes after the extras are stored, so a gun or bow can already find its
        // ammunition in storage when it starts reloading.
        player.EquipItem(0, held, 0);
        return held;
    }

    /// <summary>
    /// The owning client's copy of a player holding the item; its storage is filled as the
    /// server's sync would fill it.
    /// </summary>
    public static EquippedHandlerOwner Owner(ItemInstance held, params ItemInstance[] more)
    {
        // The owner prefab is instantiated straight from the pool's config rather than through the
        // network. It is activated by hand so that its components run during frames.
        GameObject owner = Object.Instantiate(Singleton<NetworkObjectPool>.Instance.GetPrefabConfig("Player").Owner.Prefab.gameObject);
        owner.SetActive(true);
        var handler = owner.GetComponent<EquippedHandlerOwner>();
        foreach (ItemInstance item in more)
        {
            // Only the extras go into the inventory. The held item is equipped without being
            // stored, as the owner's hand is given it directly.
            owner.GetComponent<PlayerInventory>().GiveItemServer(item);
        }
        handler.EquipItem(0, held, 0);
        return handler;
    }

    /// <summary>
    /// Runs one owner equipment update per tick, at the network tick size, with the same buttons
    /// held on every tick. A new input is built on each pass, so nothing the handler writes into it
    /// carries over to the next tick.
    /// </summary>
    public static void Update(EquippedHandlerOwner owner, int ticks, bool primary = false, bool secondary = false)
    {
        for (int i = 0; i < ticks; i++)
        {
            var input = new InputControls { Primary = primary, Secondary = secondary };
            owner.UpdateEquiptment(NetworkEntityManagerBase.TickSize, ref input);
        }
    }

    /// <summary>
    /// This is the server-side counterpart of Update. Each call to Think advances the handler by
    /// one tick with the given buttons, so the tick count sets how long a button is held.
    /// </summary>
    public static void Think(EquippedHandlerServer player, int ticks, bool primary = false, bool secondary = false)
    {
        for (int i = 0; i < ticks; i++)
        {
            var input = new InputControls { Primary = primary, Secondary = secondary };
            player.Think(NetworkEntityManagerBase.TickSize, ref input);
        }
    }

    public static IEntityEffect Damage(float amount)
    {
        // The amount is negated, so Damage(10) adds -10 to the Damage fluid, with modifiers
        // applied; tests use it as a plain, known hit.
        return new EntityEffectFluid(EEntityFluidEffectType.Damage, EEntityEffectFluidModifierType.AddValueWithMods, -amount);
    }

    public static float Health(Component entity)
    {
        // Reads the current Health fluid value. The entity must carry EntityStats, because
        // GetComponent returns null otherwise.
        return entity.GetComponent<EntityStats>().GetFluidEffect(EEntityFluidEffectType.Health).GetValue();
    }

    /// <summary>
    /// A stats entity that the entity tracker knows, as creatures and machines are.
    /// </summary>
    public static EntityStats Tracked(Vector3 position)
    {
        // Builds a machine-type stats entity. Its health starts at 3000, as the assertions below
        // show, and the MemoryObject reset is what registers it with the tracker.
        EntityStats stats = StatsWorld.Entity<EntityStatsBuilderMachine>(position);
        stats.gameObject.AddComponent<MemoryObject>().ResetEntity();
        return stats;
    }
}

public class CombatTests
{
    [Fact]
    public void EffectManagerPlaysImpactsNearOrFarAndCapsEffectsPerFrame()
    {
        // No host is started here: impact and explosion effects are played locally.
        TestWorld.Start();
        EffectManager effects = Singleton<EffectManager>.Instance;
        // The stone puff at 10 m plays from MaterialImpacts and the wood puff at 50 m plays from
        // MaterialImpactsLarge, while the wood entry in the near set stays idle. The distance
        // alone picks which set plays.
        EffectManager.StandardPuff(EMaterialType.Stone, new Vector3(0, 0, 10), Vector3.up);
        EffectManager.StandardPuff(EMaterialType.Wood, new Vector3(0, 0, 50), Vector3.zero);
        Assert.True(effects.MaterialImpacts[(int)EMaterialType.Stone].GetComponent<ParticleSystem>().isPlaying);
        Assert.True(effects.MaterialImpactsLarge[(int)EMaterialType.Wood].GetComponent<ParticleSystem>().isPlaying);
        Assert.False(effects.MaterialImpacts[(int)EMaterialType.Wood].GetComponent<ParticleSystem>().isPlaying);

        // Four explosions are requested, but only the first two fit under this frame's cap. Each
        // one that plays emits 200 particles.
        for (int i = 0; i < 4; i++)
        {
            effects.RPCExplode(Vector3.zero, Vector3.up, null);
        }
        // Two puffs and two explosions fill this frame's four.
        Assert.Equal(400, effects.ExplodeParticles.particleCount);
        // A new frame resets the cap, so one more explosion plays and adds its 200 particles: 400
        // + 200 = 600.
        TestWorld.Frames(1);
        effects.RPCExplode(Vector3.zero, Vector3.up, null);
        Assert.Equal(600, effects.ExplodeParticles.particleCount);
    }

    [Fact]
    public void GunPreloadsProjectilesReloadsFromStorageAndFires()
    {
        // Each test hosts with its own number.
        Session.Host(23210);
        EquippedHandlerServer player = CombatWorld.Player(Vector3.zero);
        // The gun is given 7 bullets in storage, and its clip starts at AuxData 0.
        ItemInstance gun = CombatWorld.Hold(player, EItemCode.BoltAction, 1, new ItemInstance(ItemsWorld.Item(EItemCode.Bullet), 7));

        // Ready after 0.7 s; the empty clip then reloads, the rounds moving in after 80 % of 3 s.
        CombatWorld.Think(player, 60);
        // The four projectile objects that exist are queued ahead of any shot, before a single
        // round is loaded.
        Assert.Equal(4, Object.FindObjectsOfType<NetworkEntityManagerProjectileServer>().Length);
        Assert.Equal(0, gun.AuxData);
        CombatWorld.Think(player, 20);
        // After 20 more ticks the reload has finished: 5 rounds are in the clip and 7 - 5 = 2
        // remain in storage.
        Assert.Equal(5, gun.AuxData);
        Assert.Equal(2, player.GetStorage().CountItem((int)EItemCode.Bullet));

        // One tick with the trigger pressed fires one round, taking the clip from 5 to 4.
        CombatWorld.Think(player, 1, primary: true);
        Assert.Equal(4, gun.AuxData);
        TestWorld.Frames(5);
        // The fired round is the only projectile past 1 m ahead, and its height above 1 m shows
        // that it left from above the ground.
        NetworkEntityManagerProjectileServer shot = Object.FindObjectsOfType<NetworkEntityManagerProjectileServer>().Single(x => x.transform.position.z > 1f);
        Assert.True(shot.transform.position.y > 1f);
        // Held down, the trigger gives one shot; the queue is filled up again.
        CombatWorld.Think(player, 5, primary: true);
        Assert.Equal(4, gun.AuxData);
        // 5 projectile objects are counted: the one in flight plus a queue topped up to four
        // again.
        Assert.Equal(5, Object.FindObjectsOfType<NetworkEntityManagerProjectileServer>().Length);
    }

    [Fact]
    public void HitboxHistoryRecordsEachTicksPoseForClaimsToRewindTo()
    {
        // The hitbox history records one row of hitbox poses on each entity tick.
        Session.Host(23211);
        GameObject target = CombatWorld.Player(new Vector3(0, 0, 10)).gameObject;
        var entity = target.GetComponent<NetworkEntityManagerPlayerServer>();
        var history = target.GetComponent<HitboxHistoryManager>();
        Transform head = history.GetHitboxTransform(EHitboxItem.Head);
        // The head is turned before any tick, so the recorded rotation is not the identity and the
        // rotation check below means something.
        head.localRotation = Quaternion.Euler(0, 90, 0);

        // The first tick records the head's pose at EntityTime, which is kept as the claim time.
        entity.Tick();
        int then = entity.EntityTime;
        Vector3 was = head.position;
        // The head is moved 2 m only after its pose was recorded, and the next tick records the
        // moved pose as the latest row.
        head.localPosition += new Vector3(2, 0, 0);
        entity.Tick();

        Collider collider;
        Assert.Equal(was, history.GetRowData(then, EHitboxItem.Head, out collider).Position);
        Assert.Equal(head.rotation, history.GetRowData(then, EHitboxItem.Head, out collider).Rotation);
        Assert.Equal(head.position, history.GetRowData(entity.EntityTime, EHitboxItem.Head, out collider).Position);
        HitInfo hit;
        Vector3 offset;
        // A ray from the old head position, checked at the old tick, passes. The offset it gives
        // is how far the hitbox has moved since that tick.
        Assert.True(history.VerifyHit(then, EHitboxItem.Head, was, Vector3.forward, out hit, out offset));
        Assert.Equal(head.position - was, offset);
        // The current head position does not match what was recorded for the old tick, so this
        // claim fails.
        Assert.False(history.VerifyHit(then, EHitboxItem.Head, head.position, Vector3.forward, out hit, out offset));
    }

    [Fact]
    public void ProjectileHitClaimsAreCheckedAgainstWhereTheTargetWas()
    {
        Session.Host(23212);
        GameObject shooter = CombatWorld.Player(Vector3.zero).gameObject;
        // The target is owned by player 8, so it is not the shooter.
        GameObject target = CombatWorld.Player(new Vector3(0, 0, 10), 8).gameObject;
        var entity = target.GetComponent<NetworkEntityManagerPlayerServer>();
        Transform head = target.GetComponent<HitboxHistoryManager>().GetHitboxTransform(EHitboxItem.Head);
        // The same record-move-record sequence as above, so the old head position exists only in
        // the history.
        entity.Tick();
        int then = entity.EntityTime;
        Vector3 was = head.position;
        head.localPosition += new Vector3(2, 0, 0);
        entity.Tick();

        // The catalogue gun's 25 (its Damage hit; its creature hit is cancelled) in the chest,
        // doubled on the head.
        float full = CombatWorld.Health(target.transform);
        // The chest is claimed at the old tick, where the chest hitbox has not moved.
        Fire(shooter, target, target.GetComponent<HitboxHistoryManager>().GetHitboxTransform(EHitboxItem.Chest).position, then, EHitboxItem.Chest);
        Assert.Equal(full - 25f, CombatWorld.Health(target.transform), 3);
        // The old head position, claimed at the old tick, takes 50 more: 25 doubled, for a total
        // of 75.
        Fire(shooter, target, was, then);
        float hit = CombatWorld.Health(target.transform);
        Assert.Equal(full - 75f, hit, 3);
        // Aimed where the head is now, but claimed for a tick when it was elsewhere: denied.
        Fire(shooter, target, head.position, then);
        Assert.Equal(hit, CombatWorld.Health(target.transform));

        // A rifle shot whose first tick reaches the head 5 m or 8 m on, claimed before and after its
        // launch reaches the server, while the server's copy is still at the muzzle.
        foreach (float before in new[] { 5f, 8f })
        {
            foreach (bool preclaimed in new[] { false, true })
            {
                // Health is put back before each round, so every granted head shot must take
                // exactly 50.
                WorldTests.Stat(target, EEntityFluidEffectType.Health).SetValue(full);
                // Tick 0 with the bullet starting 5 m or 8 m short at 600 m/s, claimed both with
                // and without a preclaim. Each case must give the same single head hit.
                Fire(shooter, target, was, then, before: before, tick: 0, speed: 600f, preclaimed: preclaimed);
                Assert.Equal(full - 50f, CombatWorld.Health(target.transform), 3);
            }
        }
    }

    /// <summary>
    /// A catalogue gun's bullet flying on from before (2 m) short of the point; with a target, the
    /// shooter's client claims the hitbox there at the tick given, after the launch or before it.
    /// </summary>
    private static void Fire(GameObject shooter, GameObject target, Vector3 at, int targetTime, EHitboxItem hitbox = EHitboxItem.Head,
        float before = 2f, int tick = 3, float speed = 40f, bool preclaimed = false)
    {
        // The server bullet starts at the origin and gets the catalogue BoltAction's effects, so
        // its damage matches the gun (25 to the chest, 50 to the head).
        var bullet = ItemsWorld.Spawn<NetworkEntityManagerProjectileServer>("BulletProjectile", Vector3.zero);
        bullet.GetImpactBehavior().EntityEffects = ((GunItem)ItemsWorld.Item(EItemCode.BoltAction)).GetEffects();
        // With preclaimed set, the claim is registered before Launch, as happens when it reaches
        // the server ahead of the launch.
        if (preclaimed)
        {
            bullet.ClaimHit(target.GetComponent<uLink.NetworkView>().viewID, hitbox, tick, targetTime, at);
        }
        // The start point lies 'before' metres behind the aimed point; with the defaults that is 2
        // m short at 40 m/s along +z.
        bullet.Launch(at - Vector3.forward * before, Quaternion.identity, Vector3.forward * speed, shooter);
        // With a null target no claim is made and the bullet relies on its own flight, as the fir
        // and Roach test does.
        if (target != null && !preclaimed)
        {
            bullet.ClaimHit(target.GetComponent<uLink.NetworkView>().viewID, hitbox, tick, targetTime, at);
        }
    }

    [Fact]
    public void BulletsLoseStrengthThroughEachEntityAndStopAtTheWorld()
    {
        Session.Host(23213);
        GameObject shooter = CombatWorld.Player(Vector3.zero).gameObject;
        // The impact behaviour is driven directly, without any flight, with a 10-point Damage
        // effect.
        var bullet = ItemsWorld.Spawn<BulletProjectileImpactBehavior>("BulletProjectile", Vector3.zero);
        bullet.EntityEffects = new List<IEntityEffect> { CombatWorld.Damage(10f) };
        // Three tracked machines stand 1 m, 2 m and 3 m ahead, each starting at 3000 health.
        EntityStats[] targets = { CombatWorld.Tracked(Vector3.forward), CombatWorld.Tracked(Vector3.forward * 2), CombatWorld.Tracked(Vector3.forward * 3) };
        Vector3 velocity = Vector3.forward * 100f;
        foreach (EntityStats target in targets)
        {
            Assert.False(bullet.IsDone());
            // Each impact returns the weakened velocity, which is fed into the next impact, so
            // strength carries from target to target.
            velocity = bullet.ImpactServer(new HitInfo { Transform = target.transform, Point = target.transform.position, Normal = Vector3.back }, velocity, shooter);
        }
        // The damage falls by 30% per body: 10, 7, then 4.9, giving 2990, 2993 and 2995.1. After
        // the third body the bullet is done.
        Assert.Equal(new[] { 2990f, 2993f, 2995.1f }, targets.Select(x => (float)System.Math.Round(CombatWorld.Health(x), 1)));
        Assert.True(bullet.IsDone());

        var second = ItemsWorld.Spawn<BulletProjectileImpactBehavior>("BulletProjectile", Vector3.zero);
        second.EntityEffects = bullet.EntityEffects;
        Transform ground = Object.FindObjectOfType<GroundMarker>().transform;
        // Hitting world geometry returns zero velocity and ends the bullet at once, even with
        // strength left.
        Assert.Equal(Vector3.zero, second.ImpactServer(new HitInfo { Transform = ground }, velocity, shooter));
        Assert.True(second.IsDone());
    }

    [Fact]
    public void BowArrowsAreLeftAsArrowsWhereTheyLand()
    {
        Session.Host(23214);
        EquippedHandlerServer player = CombatWorld.Player(Vector3.zero);
        ItemInstance bow = CombatWorld.Hold(player, EItemCode.Bow, 1, new ItemInstance(ItemsWorld.Item(EItemCode.Arrow), 5));
        // 80 ticks load the 5 arrows from storage into the bow.
        CombatWorld.Think(player, 80);
        Assert.Equal(5, bow.AuxData);
        // Drawn, then let go.
        CombatWorld.Think(player, 10, primary: true);
        // The tick without primary is the release that shoots, taking the count from 5 to 4.
        CombatWorld.Think(player, 1);
        Assert.Equal(4, bow.AuxData);
        TestWorld.Frames(2);
        var arrow = Object.FindObjectsOfType<ReclaimableProjectileImpactBehavior>().Single(x => x.transform.position.z > 1f);

        Transform ground = Object.FindObjectOfType<GroundMarker>().transform;
        // The arrow lands on the ground 20 m ahead.
        arrow.ImpactServer(new HitInfo { Transform = ground, Point = new Vector3(0, 0, 20) }, Vector3.forward * 40f, player.gameObject);
        Assert.True(arrow.IsDone());
        TestWorld.Frames(1);
        // One frame after the impact, a single world item holding exactly one arrow is left where
        // it landed.
        Inventory left = Object.FindObjectsOfType<Inventory>().Single(x => x.name.StartsWith("WorldItem"));
        Assert.Equal(1, left.CountItem((int)EItemCode.Arrow));
    }

    [Fact]
    public void ThrowingChargesReleasesOneItemAndCancelsOnPrimary()
    {
        Session.Host(23215);
        EquippedHandlerServer player = CombatWorld.Player(Vector3.zero);
        ItemInstance dynamite = CombatWorld.Hold(player, EItemCode.Dynamite, 3);

        // Secondary charges the throw. Pressing primary while charging cancels it, so the release
        // that follows throws nothing.
        CombatWorld.Think(player, 10, secondary: true);
        CombatWorld.Think(player, 1, primary: true, secondary: true);
        CombatWorld.Think(player, 1);
        Assert.Empty(Object.FindObjectsOfType<ExplosiveDynamicObjectServer>());

        // A full charge held for 81 ticks, then released, throws one dynamite and takes the stack
        // from 3 to 2.
        CombatWorld.Think(player, 81, secondary: true);
        CombatWorld.Think(player, 1);
        Assert.Equal(2, dynamite.StackSize);
        Rigidbody thrown = Object.FindObjectsOfType<ExplosiveDynamicObjectServer>().Single().GetComponent<Rigidbody>();
        // 4 s of a 5 s charge gives 4 of the throw strength of 5.
        Assert.Equal(4f, thrown.velocity.z, 3);
    }

    // A reused dynamite, thrown by setting its velocity, flies and lands each time; a
    // client's copy comes to rest where the server's lands.
    [Fact]
    public void EachDynamiteFromThePoolFliesFromTheHandAndLands()
    {
        Session.Host(23805);
        // The player stands well away from the origin, so the landing check is made relative to
        // the player.
        EquippedHandlerServer player = CombatWorld.Player(new Vector3(20f, 0f, 20f));
        CombatWorld.Hold(player, EItemCode.Dynamite, 3);
        ExplosiveDynamicObjectServer thrown = null;
        for (int i = 0; i < 3; i++)
        {
            // The previous dynamite is destroyed so that only one exists at a time and the next
            // one comes back from the pool.
            if (thrown != null)
            {
                Singleton<NetworkManager>.Instance.NetDestroy(thrown.networkView);
            }
            CombatWorld.Think(player, 50, secondary: true);
            CombatWorld.Think(player, 1);
            thrown = Object.FindObjectsOfType<ExplosiveDynamicObjectServer>().Single();
            // 100 frames give the thrown dynamite time to fall and come to rest before it is
            // checked.
            TestWorld.Frames(100);
            // It leaves the hand inside its thrower, so it may graze him on its way out: its middle
            // lands at least 0.2 m in front of him.
            Vector3 middle = thrown.GetComponent<Collider>().bounds.center;
            Assert.True(thrown.GetComponent<Rigidbody>().IsSleeping() && middle.y < 0.5f && middle.z > 20.2f, i + " at " + middle);
        }
        uLink.NetworkView view = thrown.networkView;
        // The last buffered "R" RPC for this view is the landing data that a client joining later
        // would receive.
        uLink.BitStream rest = Session.Net.GetNetworkGroupData(view, out bool _).Views.First(x => x.NetworkView == view).BufferedRPCs.Last(x => x.RPCName == "R").Stream.Stream;
        Vector3 landed = view.transform.position;

        // The world is restarted as a client, and a client copy of the dynamite arrives.
        TestWorld.Start();
        GameObject shown = Session.Arrive("Dynamite", 41);
        // The buffered bytes are replayed into the proxy's "R" handler; the proxy must reach the
        // server's landing spot within the wait.
        Session.Call(shown.GetComponent<NetworkEntityManagerWorldItemProxy>(), "R", 0, new uLink.BitStream(rest._data, false));
        Assert.True(Session.WaitFor(() => shown.transform.position == landed, 5), "shown at " + shown.transform.position + ", server at " + landed);
    }

    [Fact]
    public void DynamiteGoesOffAfterItsFuseDamagingByDistance()
    {
        Session.Host(23216);
        // One machine stands inside the blast and one far outside it.
        EntityStats near = CombatWorld.Tracked(new Vector3(3, 0, 0));
        EntityStats far = CombatWorld.Tracked(new Vector3(20, 0, 0));
        var dynamite = ItemsWorld.Spawn<ExplosiveDynamicObjectServer>("Dynamite", Vector3.zero);
        Assert.True(dynamite.IsArmed);
        // After 1490 frames the fuse has not yet gone off.
        TestWorld.Frames(1490);
        Assert.Equal(3000f, CombatWorld.Health(near));
        TestWorld.Frames(20);
        Assert.False(dynamite.gameObject.activeSelf);
        // After 20 more frames the dynamite is gone, the near machine has lost 3000 - 2965 = 35,
        // and the far one is untouched.
        Assert.Equal(2965f, CombatWorld.Health(near), 3);
        Assert.Equal(3000f, CombatWorld.Health(far));
    }

    [Fact]
    public void HoldingUseForFiveSecondsArmsAndThenDiffusesAC4Charge()
    {
        Session.Host(23217);
        GameObject player = CombatWorld.Join(5);
        var c4 = ItemsWorld.Spawn<ExplosiveDynamicArmableServer>("C4Explosive", player.transform.position + Vector3.forward);
        var usable = c4.GetComponent<BaseUsableDevice>();
        // The use messages come from network player 5, the joined player, and address the device's
        // view.
        var info = new uLink.NetworkMessageInfo(new uLink.NetworkPlayer(5), 0, 0, 0, usable.networkView);
        usable.StartTouch(player.GetComponent<WorldItemInteractServer>());

        // A use that is held for 200 frames and then ended is too short to arm the charge.
        usable.AU(info);
        TestWorld.Frames(200);
        usable.AEU(info);
        TestWorld.Frames(100);
        Assert.False(c4.IsArmed);
        // A use held for 260 frames arms the charge, and the verb offered to the player becomes
        // Diffuse.
        usable.AU(info);
        TestWorld.Frames(260);
        usable.AEU(info);
        Assert.True(c4.IsArmed);
        Assert.Equal(EInteractionVerb.Diffuse, usable.DisplayData.InteractionVerb);

        // Another 260-frame hold defuses the charge. The object is destroyed, so Unity's equality
        // makes it compare equal to null, and one C4 goes back to the user's inventory.
        usable.AU(info);
        TestWorld.Frames(260);
        Assert.True(c4 == null);
        Assert.Equal(1, player.GetComponent<PlayerInventory>().CountItem((int)EItemCode.C4Explosive));

        // The next charge comes unarmed; one that is killed goes off.
        var next = ItemsWorld.Spawn<ExplosiveDynamicArmableServer>("C4Explosive", Vector3.zero);
        Assert.False(next.IsArmed);
        // 500 Damage kills the new charge, which then goes off and is destroyed within 40 frames.
        StatsWorld.Hit(next.GetComponent<EntityStats>(), EEntityFluidEffectType.Damage, -500f);
        TestWorld.Frames(40);
        Assert.True(next == null);
    }

    [Fact]
    public void MeleeSwingsOnceAndGrantsRewoundHitClaims()
    {
        Session.Host(23218);
        EquippedHandlerServer attacker = CombatWorld.Player(Vector3.zero);
        CombatWorld.Hold(attacker, EItemCode.Spear, 1);
        var spear = (MeleeWeaponItem)ItemsWorld.Item(EItemCode.Spear);
        var swing = (MeleeWeaponEquippedState)attacker.EquippedState;

        // One pressed tick starts the swing with 0.55 s until the blade's hit point.
        CombatWorld.Think(attacker, 1, primary: true);
        Assert.Equal(0.55f, swing.TimeTillUse, 3);
        // Held through the swing, it does not start again; a miss then waits 0.5 s.
        CombatWorld.Think(attacker, 11, primary: true);
        Assert.True(swing.TimeTillUse <= 0f);
        Assert.Equal(0.5f, swing.TimeTillReady, 3);

        // The owner saw the blade meet the head, which sits 3 m ahead at the pivot's height.
        GameObject target = CombatWorld.Player(new Vector3(0, -0.1f, 3), 8).gameObject;
        var entity = target.GetComponent<NetworkEntityManagerPlayerServer>();
        entity.Tick();
        int then = entity.EntityTime;
        // The target moves 3 m sideways after its pose is recorded, so only a claim rewound to the
        // old tick can reach it.
        target.transform.position += new Vector3(3, 0, 0);
        entity.Tick();
        float full = CombatWorld.Health(target.transform);
        spear.ClaimHit(attacker, target.GetComponent<uLink.NetworkView>(), EHitboxItem.Head, then, 0);
        float hit = CombatWorld.Health(target.transform);
        Assert.True(hit < full);
        // A claim at the current tick, where the target is now 3 m to the side, does no damage.
        spear.ClaimHit(attacker, target.GetComponent<uLink.NetworkView>(), EHitboxItem.Head, entity.EntityTime, 0);
        Assert.Equal(hit, CombatWorld.Health(target.transform));
    }

    [Fact]
    public void ProxiesReplayShotsAndReloadsFromEquipEvents()
    {
        Session.Host(23219);
        // A proxy player is made straight from the pool's proxy prefab.
        GameObject proxy = Object.Instantiate(Singleton<NetworkObjectPool>.Instance.GetPrefabConfig("Player").Proxy.Prefab.gameObject);
        proxy.SetActive(true);
        var handler = proxy.GetComponent<EquippedHandlerProxy>();
        // Events whose SessionId differs from the 3 given here are ignored, as the reload with 2
        // shows.
        handler.EquipItem(0, new ItemInstance(ItemsWorld.Item(EItemCode.BoltAction), 1), 3);
        Animator animator = proxy.GetComponentInChildren<Animator>();

        // A fire event for the equipped session sets the animator's Fire flag.
        new NetworkEventTriggerFire { SessionId = 3 }.Execute(proxy, EEventExecutionSource.StandardTickProxy, ENetworkEventExecutionTiming.OnTick);
        Assert.True(animator.GetBool("Fire"));
        new NetworkEventTriggerReload { SessionId = 2 }.Execute(proxy, EEventExecutionSource.StandardTickProxy, ENetworkEventExecutionTiming.OnTick);
        Assert.False(animator.GetBool("SingleLoad"));
        new NetworkEventTriggerReload { SessionId = 3 }.Execute(proxy, EEventExecutionSource.StandardTickProxy, ENetworkEventExecutionTiming.OnTick);
        Assert.True(animator.GetBool("SingleLoad"));
    }

    [Fact]
    public void OwnerFiresThePreloadedProjectileAndReloadsWhenEmpty()
    {
        Session.Host(23220);
        // The clip holds a single round, so one shot empties it.
        var gun = new ItemInstance(ItemsWorld.Item(EItemCode.BoltAction), 1) { AuxData = 1 };
        EquippedHandlerOwner owner = CombatWorld.Owner(gun, new ItemInstance(ItemsWorld.Item(EItemCode.Bullet), 3));
        GameObject bullet = Object.Instantiate(Singleton<NetworkObjectPool>.Instance.GetPrefabConfig("BulletProjectile").Owner.Prefab.gameObject);
        bullet.SetActive(true);
        ((GunItem)gun.Item).SetPreloadedProjectileOwner(owner, bullet.GetComponent<NetworkEntityManagerProjectileClient>());

        // 15 updates put the equipped gun's context text on the HUD.
        CombatWorld.Update(owner, 15);
        Assert.NotEqual(string.Empty, Singleton<EquipmentContextHUD>.Instance.ContextText.text);
        // Standing on the ground (no landing dips the view), one movement tick puts the fire
        // position at the eyes.
        TestWorld.Frames(1);
        owner.GetComponent<CharacterMotorSimple>().IsGrounded = true;
        owner.GetComponent<NetMovementClientOwner>().Tick();
        // The shot uses the last round, leaving the clip at 0.
        CombatWorld.Update(owner, 1, primary: true);
        Assert.Equal(0, gun.AuxData);
        // Three frames later the preloaded bullet has flown past 1 m ahead.
        TestWorld.Frames(3);
        Assert.True(bullet.transform.position.z > 1f);
        // The emptied clip reloads at once; the rounds themselves come from the server.
        Assert.True(owner.GetComponent<CharacterAnimationInputs>().Animator.GetBool("SingleLoad"));
    }

    [Fact]
    public void OwnerChargeFillsTheIndicatorUntilTheThrow()
    {
        TestWorld.Start();
        // The owner holds two dynamite and no extra items.
        EquippedHandlerOwner owner = CombatWorld.Owner(new ItemInstance(ItemsWorld.Item(EItemCode.Dynamite), 2));
        Image fill = Singleton<ThrowChargeIndicator>.Instance.GetComponent<Image>();
        // Holding secondary for 51 ticks fills the indicator to half of a full charge.
        CombatWorld.Update(owner, 51, secondary: true);
        TestWorld.Frames(60);
        Assert.Equal(0.5f, fill.fillAmount, 2);
        // The throw on release empties the indicator.
        CombatWorld.Update(owner, 1);
        Assert.Equal(0f, fill.fillAmount);
    }

    [Fact]
    public void ServerSwingAndFlownBulletHitTheTargetInTheirPath()
    {
        Session.Host(23221);
        EquippedHandlerServer attacker = CombatWorld.Player(Vector3.zero);
        CombatWorld.Hold(attacker, EItemCode.Spear, 1);
        // The target stands 1.5 m ahead, inside the spear's reach.
        GameObject target = CombatWorld.Player(new Vector3(0f, 0f, 1.5f), 8).gameObject;
        float full = CombatWorld.Health(target.transform);
        // 12 pressed ticks cover the swing up to its hit point, so the server's own swing lands
        // the hit.
        CombatWorld.Think(attacker, 12, primary: true);
        float swung = CombatWorld.Health(target.transform);
        Assert.True(swung < full);

        // Shot by a creature of the server's, the bullet meets the target's hitbox in flight.
        GameObject shigi = ItemsWorld.Spawn<AnimalStatManager>("Shigi", new Vector3(0f, 0f, 20f)).gameObject;
        var bullet = ItemsWorld.Spawn<NetworkEntityManagerProjectileServer>("BulletProjectile", Vector3.zero);
        bullet.GetImpactBehavior().EntityEffects = new List<IEntityEffect> { CombatWorld.Damage(30f) };
        // The bullet starts 10 m ahead at 1.2 m height and flies back towards the target at 100
        // m/s, with the creature as its shooter.
        bullet.Launch(new Vector3(0f, 1.2f, 10f), Quaternion.identity, Vector3.back * 100f, shigi);
        TestWorld.Frames(10);
        Assert.True(CombatWorld.Health(target.transform) < swung);
    }

    [Fact]
    public void SpearHurtsACreatureAndItsHeadThriceAsMuch()
    {
        Session.Host(23222);
        EquippedHandlerServer attacker = CombatWorld.Player(Vector3.zero);
        CombatWorld.Hold(attacker, EItemCode.Spear, 1);
        // Facing away: the blade meets its body before its head.
        GameObject shigi = WorldTests.Spawn("Shigi", new Vector3(0f, 0f, 2.5f));
        CombatWorld.Think(attacker, 12, primary: true);
        // The swing deals 25, taking the creature from 100 to 75.
        Assert.Equal(75f, CombatWorld.Health(shigi.transform));

        ((MeleeWeaponItem)ItemsWorld.Item(EItemCode.Spear)).ClaimHit(attacker, shigi.GetComponent<uLink.NetworkView>(), EHitboxItem.Head, 0, 0);
        // A head claim deals three times 25, which is 75, taking it to 0 and killing it.
        Assert.Equal(0f, CombatWorld.Health(shigi.transform));
        Assert.True(shigi.GetComponent<AnimalStatManager>().Dead);
    }

    [Fact]
    public void ShotsClaimedOnACreatureCountWhereItsHitboxesAre()
    {
        Session.Host(23223);
        GameObject shooter = CombatWorld.Player(Vector3.zero).gameObject;
        GameObject shigi = WorldTests.Spawn("Shigi", new Vector3(0f, 0f, 10f));
        Vector3 head = shigi.GetComponent<HitboxHistoryManager>().GetHitboxTransform(EHitboxItem.Head).position;
        // A claim 1 m above the head hitbox misses it and is denied, so health stays at 100.
        Fire(shooter, shigi, head + Vector3.up, 1);
        Assert.Equal(100f, CombatWorld.Health(shigi.transform));
        // Granted, the server's bullet flies on through the body, which leaves it to the claim: one hit.
        Fire(shooter, shigi, head, 1);
        TestWorld.Frames(10);
        Assert.Equal(25f, CombatWorld.Health(shigi.transform), 0);
        // A second granted head claim kills the creature.
        Fire(shooter, shigi, head, 1);
        Assert.True(shigi.GetComponent<AnimalStatManager>().Dead);
    }

    // What takes hits as Damage is hurt by weapons: a spear's swing on a fir, a gun's bullets
    // in a machine and the Roach.
    [Fact]
    public void SpearAndGunHurtAFirAMachineAndTheRoach()
    {
        Session.Host(23040);
        EquippedHandlerServer attacker = CombatWorld.Player(Vector3.zero);
        CombatWorld.Hold(attacker, EItemCode.Spear, 1);
        GameObject fir = WorldTests.Spawn("Fir", new Vector3(0f, 0f, 2.5f));
        CombatWorld.Think(attacker, 12, primary: true);
        // The fir takes the swing's 25, going from 100 to 75.
        Assert.Equal(75f, CombatWorld.Health(fir.transform));

        GameObject bench = WorldTests.Spawn("Workbench", new Vector3(5f, 0f, 5f));
        GameObject roach = WorldTests.Spawn("Roach", new Vector3(10f, 0f, 5f));
        foreach (GameObject target in new[] { bench, roach })
        {
            // No target is claimed, so each bullet must meet the object's collider on its own
            // while flying.
            Fire(attacker.gameObject, null, target.GetComponent<Collider>().bounds.center, 0);
        }
        TestWorld.Frames(5);
        // The workbench has lost one bullet's 25 from its 3000.
        Assert.Equal(2975f, CombatWorld.Health(bench.transform));
        // The Roach mends 50 a second.
        Assert.InRange(CombatWorld.Health(roach.transform), 2975f, 2990f);
    }

    // A weapon's tooltip shows its Damage hit, and a charge's the range and damage of the charge
    // that goes off, in the figures of the shipped translation.
    [Fact]
    public void WeaponTooltipShowsItsDamage()
    {
        UITests.StartWithShippedTranslations();
        PlayerInventory inventory = UITests.Player().GetComponent<PlayerInventory>();
        ItemsWorld.Put(inventory, 1, EItemCode.BoltAction, 1);
        ItemsWorld.Put(inventory, 2, EItemCode.Dynamite, 1);
        TestWorld.Frames(1);
        var texts = new System.Collections.Generic.List<string>();
        foreach (string slot in new[] { "HotbarSlot1", "HotbarSlot2" })
        {
            // Hovering the slot and waiting 51 frames lets the tooltip appear.
            Object.FindObjectOfType<Hotbar>().ItemSlots.transform.Find(slot).GetComponent<ItemSlot>().OnPointerEnter(new PointerEventData(EventSystem.current));
            TestWorld.Frames(51);
            texts.Add(ItemTooltip.Instance.GetComponentInChildren<TooltipDamagePanel>().DamageText.text);
        }
        Assert.Equal(new[] { "-25 DAMAGE", "50 DAMAGE" }, texts);
        // The range check runs after the loop, so it reads the last hovered slot's tooltip, which
        // is the dynamite's.
        Assert.Equal("10 M RANGE", ItemTooltip.Instance.GetComponentInChildren<TooltipRangePanel>().RangeText.text);
    }

    // A client's bullets meet an animal's body (low, below its hitboxes) and a player's
    // chest, and sound as flesh.
    [Fact]
    public void ClientBulletsSoundAsFleshOnAnimalsAndPlayers()
    {
        TestWorld.Start();
        NetworkObjectPool pool = Singleton<NetworkObjectPool>.Instance;
        string[] targets = { "Shigi", "Player" };
        for (int i = 0; i < targets.Length; i++)
        {
            // Proxies of each target are placed side by side, 10 m apart and 5 m ahead.
            GameObject target = Object.Instantiate(pool.GetPrefabConfig(targets[i]).Proxy.Prefab.gameObject);
            target.SetActive(true);
            target.transform.position = new Vector3(i * 10f, 0f, 5f);
            GameObject shot = Object.Instantiate(pool.GetPrefabConfig("BulletProjectile").Proxy.Prefab.gameObject);
            shot.SetActive(true);
            // The creature's shot flies low at 0.2 m and the player's at 1.2 m, each with no
            // shooter.
            shot.GetComponent<NetworkEntityManagerProjectileClient>().Launch(new Vector3(i * 10f, 0.2f + i, 0f), Quaternion.identity, Vector3.forward * 100f, null);
        }
        TestWorld.Frames(5);
        // Each bullet's pooled audio source last played the flesh impact sound.
        Assert.Equal(new[] { "FleshImpact", "FleshImpact" }, Object.FindObjectsOfType<PooledAudioSource>().Select(x => x.GetComponent<AudioSource>().LastOneShot.name));
    }

    // A thrown C4 is met by the look ray on the server and on a client, so holding
    // Use on it arms it, and its blast alerts a Shigi to the thrower, which it forgets when pooled; a
    // client that lets go early ends the use.
    [Fact]
    public void HoldingUseOnAThrownC4ArmsIt()
    {
        Session.Host(23830);
        GameObject player = CombatWorld.Join(5);
        EquippedHandlerServer hand = player.GetComponent<EquippedHandlerServer>();
        CombatWorld.Hold(hand, EItemCode.C4Explosive, 1);
        // A short charge followed by a release throws the C4; 200 frames let it land.
        CombatWorld.Think(hand, 10, secondary: true);
        CombatWorld.Think(hand, 1);
        TestWorld.Frames(200);
        var c4 = Object.FindObjectOfType<ExplosiveDynamicArmableServer>();
        // This is the direction from the camera pivot to the C4's centre, sent as the player's
        // look.
        Vector3 look = c4.GetComponent<Collider>().bounds.center - player.GetComponentInChildren<Assets.Scripts.Core.CamPivot>().transform.position;
        foreach (int ahead in new[] { 1, 10 })
        {
            var stream = new uLink.BitStream(false);
            // Each packet is an entity time, 1 or 10 ticks ahead, followed by the input. The bytes
            // are re-wrapped as a stream for reading before the router gets them.
            stream.WriteInt32(player.GetComponent<NetworkEntityManagerBase>().EntityTime + ahead);
            NetworkEntityManagerPlayerServer.WriteInput(stream, new InputControls { DirectionVector = look });
            player.GetComponent<PlayerServerRPCRouter>().C(new uLink.BitStream(stream._data, false), ItemsWorld.Info(null, new uLink.NetworkPlayer(5)));
        }
        // Once the server's look ray meets the C4, player 5's use, held for 260 frames, arms it.
        c4.GetComponent<BaseUsableDevice>().AU(ItemsWorld.Info(c4.networkView, new uLink.NetworkPlayer(5)));
        TestWorld.Frames(260);
        Assert.True(c4.IsArmed);
        TestWorld.Frames(1440);
        // The creature is spawned 6 m from the armed charge just before it goes off.
        GameObject shigi = WorldTests.Spawn("Shigi", c4.transform.position + Vector3.right * 6f);
        TestWorld.Frames(60);
        Assert.True(c4 == null);
        // The blast leaves the thrower's UID in the creature's perception buffer.
        Assert.Contains(player.GetComponent<MemoryObject>().GetUID(), shigi.GetComponent<AIPerception>().GetCurrentPerceptionBuffer());
        // Made again from the pool, it perceives nothing.
        Session.Net.NetDestroy(shigi.GetComponent<uLink.NetworkView>());
        // A spawn after NetDestroy hands back the same pooled object, and its perception buffer
        // must be empty again.
        Assert.Same(shigi, WorldTests.Spawn("Shigi", Vector3.zero));
        Assert.Empty(shigi.GetComponent<AIPerception>().GetCurrentPerceptionBuffer());

        TestWorld.Start(false);
        WorldItemInteractClient user = UITests.Player().GetComponent<WorldItemInteractClient>();
        Transform eyes = user.GetComponentInChildren<Assets.Scripts.Core.CamPivot>().transform;
        // The client's C4 sits 2 m ahead of the eyes and 0.2 m lower, in the look ray.
        Session.Arrive("C4Explosive", 42).transform.position = eyes.position + eyes.forward * 2f - Vector3.up * 0.2f;
        var input = new InputControls();
        user.Think(ref input);
        Assert.Equal(EInteractionVerb.Arm, Singleton<InteractPopupOverlay>.Instance.Data.InteractionVerb);
        // Use is pressed for 50 frames and then let go; the early release ends the use, and the
        // popup is hidden.
        foreach (bool use in new[] { true, false })
        {
            input.Use = use;
            user.Think(ref input);
            TestWorld.Frames(50);
        }
        Assert.False(Singleton<InteractPopupOverlay>.Instance.Root.activeSelf);
    }
}
