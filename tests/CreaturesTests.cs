/*
 * Drives creature behaviour through hosted or client-held test worlds, spawning creatures by
 * prefab name and advancing whole frames so their server logic, timers and physics run. Hurt is
 * the shared way to kill or wound: it subtracts health with an attacker and a hit velocity
 * attached, then lets 55 frames pass. Server tests use WorldTests.Host with a port of their own.
 * Client tests either run inside Session.HeldClient or load a proxy prefab directly after
 * TestWorld.Start.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Creature jobs: death and loot, attacks, tracking and perception, animation.
/// </summary>
public class CreaturesTests
{
    private static int WorldItems()
    {
        // Dropped loot is found by the name prefix of its Inventory, so counts taken before and
        // after a death show what the death added.
        return Object.FindObjectsOfType<Inventory>().Count(x => x.name.StartsWith("WorldItem"));
    }

    private static void Hurt(GameObject animal, GameObject attacker, float amount)
    {
        // The velocity travels with the hit, and the attacker may be null for a death with no
        // killer.
        var hit = new EntityEffectSourceData { EntitySource = attacker, Velocity = new Vector3(35f, 0f, -50f) };
        WorldTests.Stat(animal, EEntityFluidEffectType.Health).AddValue(-amount, hit);
        // 55 frames let death handling run before the caller asserts.
        TestWorld.Frames(55);
    }

    [Fact]
    public void AnimalDeathDropsLootAlertsNeighboursAndDespawns()
    {
        WorldTests.Host(23320);
        // A neighbour at 30 m and a far one at 200 m bracket the alert radius around the victim;
        // the Yeti 5 m off is the killer.
        GameObject victim = WorldTests.Spawn("Shigi", Vector3.zero);
        GameObject neighbour = WorldTests.Spawn("Shigi", new Vector3(30f, 0f, 0f));
        GameObject far = WorldTests.Spawn("Shigi", new Vector3(200f, 0f, 0f));
        GameObject killer = WorldTests.Spawn("Yeti", new Vector3(5f, 0f, 0f));
        int killerId = killer.GetComponent<MemoryObject>().GetUID();

        Hurt(victim, killer, 1000f);
        Assert.True(victim.GetComponent<AnimalStatManager>().Dead);
        int items = WorldItems();
        Assert.True(items >= 2);
        // Only the neighbour learns the killer's UID.
        Assert.Contains(killerId, neighbour.GetComponent<AIPerception>().GetCurrentPerceptionBuffer());
        Assert.DoesNotContain(killerId, far.GetComponent<AIPerception>().GetCurrentPerceptionBuffer());

        // Dying twice drops nothing more.
        victim.GetComponent<EntityStats>().HandleEvent(new EntityEventData { EventType = EEntityEventType.Die });
        // A repeated Die event leaves the loot count unchanged.
        Assert.Equal(items, WorldItems());

        // After 55 more frames, 110 after the hit, the body is gone from the hierarchy.
        TestWorld.Frames(55);
        Assert.False(victim.activeInHierarchy);
    }

    // Loot that settled on a dead Shigi falls when the body is removed.
    [Fact]
    public void LootOnAShigiFallsToTheGroundWhenItsBodyIsRemoved()
    {
        WorldTests.Host(23803);
        for (int i = 0; i < 10; i++)
        {
            // Ten Shigis 10 m apart, killed without an attacker.
            Hurt(WorldTests.Spawn("Shigi", new Vector3(i * 10f, 0f, 0f)), null, 1000f);
        }
        TestWorld.Frames(150);
        // Each dropped item must be asleep with something within 0.05 below a 0.3 sphere cast from
        // its collider centre, so it rests on ground rather than hanging where a body was.
        Assert.All(Object.FindObjectsOfType<Rigidbody>().Where(x => x.name.StartsWith("WorldItem")), x => Assert.True(x.IsSleeping() && Physics.SphereCast(x.GetComponent<SphereCollider>().bounds.center, 0.3f, Vector3.down, out RaycastHit _, 0.05f), "at " + x.position));
    }

    [Fact]
    public void PooledAnimalComesBackAlive()
    {
        WorldTests.Host(23321);
        GameObject animal = WorldTests.Spawn("Shigi", Vector3.zero);
        Hurt(animal, null, 1000f);
        TestWorld.Frames(55);
        // After the body has gone, spawning another Shigi returns the same pooled object, reset to
        // alive with health 100.
        GameObject again = WorldTests.Spawn("Shigi", new Vector3(3f, 0f, 0f));
        Assert.Same(animal, again);
        Assert.False(again.GetComponent<AnimalStatManager>().Dead);
        Assert.Equal(100f, WorldTests.Stat(again, EEntityFluidEffectType.Health).GetValue());
    }

    [Fact]
    public void RangedCreatureLobsItsProjectileOntoTheTarget()
    {
        WorldTests.Host(23322);
        GameObject yeti = WorldTests.Spawn("Yeti", Vector3.zero);
        var attack = yeti.GetComponent<RangedCreatureAttackBehavior>();
        var target = new Vector3(0f, 0f, 30f);
        int before = Object.FindObjectsOfType<NetworkEntityManagerProjectileServer>().Length;
        // PreAttack adds exactly one projectile, and AttackServer then launches it from (0,2,0.5),
        // two units up and half a unit ahead of the Yeti.
        attack.PreAttack(target, Vector3.zero);
        var rock = Object.FindObjectsOfType<NetworkEntityManagerProjectileServer>();
        Assert.Equal(before + 1, rock.Length);

        attack.AttackServer(target, Vector3.zero);
        Transform flying = rock.Last().transform;
        Assert.True(Vector3.Distance(new Vector3(0f, 2f, 0.5f), flying.position) < 0.01f);
        float highest = 0f;
        // Runs up to 400 frames, stopping once the projectile drops below ground, and records its
        // peak height.
        for (int i = 0; i < 400 && flying.position.y >= 0f; i++)
        {
            TestWorld.Frames(1);
            highest = Mathf.Max(highest, flying.position.y);
        }
        // A ballistic arc under gravity 25 that comes down within the spread of the target.
        Assert.True(highest > 10f);
        Assert.InRange(Vector3.Distance(new Vector3(flying.position.x, 0f, flying.position.z), target), 0f, 3f);
    }

    private static GameObject[] Near(Vector3 position, float range)
    {
        // Maps the values of the tracker's distance-ordered result to their GameObjects.
        return Singleton<EntityTracker>.Instance.GetNearestNeighbours(position, range).Select(x => x.Value.GetGameObject()).ToArray();
    }

    [Fact]
    public void TrackerAnswersRangeQueriesAndFollowsMovement()
    {
        WorldTests.Host(23323);
        GameObject a = WorldTests.Spawn("Shigi", new Vector3(10f, 0f, 0f));
        GameObject b = WorldTests.Spawn("Shigi", new Vector3(0f, 0f, -40f));
        GameObject c = WorldTests.Spawn("Shigi", new Vector3(120f, 0f, 0f));
        // Sorted by distance, farthest first.
        Assert.Equal(new[] { b, a }, Near(Vector3.zero, 60f));
        int uid = c.GetComponent<MemoryObject>().GetUID();
        Assert.Same(c.GetComponent<MemoryObject>(), Singleton<EntityTracker>.Instance.GetObjectByUID(uid));

        // The move of c to 5 m is picked up after 55 frames, and c then comes last as the nearest.
        c.transform.position = new Vector3(5f, 0f, 0f);
        TestWorld.Frames(55);
        Assert.Equal(new[] { b, a, c }, Near(Vector3.zero, 60f));

        // Destroying c removes its UID and its entry within two frames.
        Singleton<NetworkManager>.Instance.NetDestroy(c.GetComponent<uLink.NetworkView>());
        TestWorld.Frames(2);
        Assert.Null(Singleton<EntityTracker>.Instance.GetObjectByUID(uid));
        Assert.Equal(new[] { b, a }, Near(Vector3.zero, 60f));
    }

    [Fact]
    public void SortedRangeIsStrictAndUnsortedInclusive()
    {
        WorldTests.Host(23324);
        GameObject edge = WorldTests.Spawn("Shigi", new Vector3(50f, 0f, 0f));
        // At exactly 50 m the sorted query excludes the creature while the unsorted one includes
        // it.
        Assert.Empty(Near(Vector3.zero, 50f));
        Assert.Equal(edge, Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(Vector3.zero, 50f).Single().GetGameObject());
    }

    [Fact]
    public void AnimationFollowsTheMovementResults()
    {
        TestWorld.Start();
        var proxy = (GameObject)Object.Instantiate(Resources.Load("ShigiProxy"));
        var inputs = proxy.GetComponent<RafagaAnimationInputs>();
        var animator = proxy.GetComponentInChildren<Animator>();
        // Grounded with a slow horizontal velocity sets Grounded and RandomLook.
        inputs.SetIsGrounded(true, false);
        inputs.SetVelocity(new Vector3(0.5f, 0f, 0f));
        TestWorld.Frames(2);
        Assert.True(animator.GetBool("Grounded"));
        Assert.True(animator.GetBool("RandomLook"));

        // A velocity with upward and forward parts clears Grounded and sets Flap without another
        // SetIsGrounded call.
        inputs.SetVelocity(new Vector3(0f, 1f, 2f));
        TestWorld.Frames(1);
        Assert.False(animator.GetBool("Grounded"));
        Assert.True(animator.GetBool("Flap"));
    }

    [Fact]
    public void WeatherZoneWandersOverTheGround()
    {
        WorldTests.Host(23329);
        Transform zone = WorldTests.Spawn("Rain", Vector3.zero).transform;
        Vector3 start = zone.position;
        TestWorld.Frames(20);
        Vector3 moved = zone.position - start;
        Assert.Equal(0f, moved.y);
        // Over 20 frames the zone moves 0.15 to 0.25 units and keeps its height.
        Assert.InRange(moved.magnitude, 0.15f, 0.25f);
    }

    [Fact]
    public void ShigiBiteHurtsAPlayerInReach()
    {
        WorldTests.Host(23325);
        GameObject player = CombatWorld.Player(new Vector3(0f, 0f, 1.2f)).gameObject;
        var shigi = WorldTests.Spawn("Shigi", Vector3.zero).GetComponent<MeleeCreatureAttackBehavior>();
        float full = CombatWorld.Health(player.transform);
        // With the player 1.2 m in front, five frames of constant attack take exactly one 10-point
        // bite.
        shigi.BeginConstantAttack();
        TestWorld.Frames(5);
        shigi.EndConstantAttack();
        Assert.Equal(full - 10f, CombatWorld.Health(player.transform));
    }

    [Fact]
    public void AnimalDiesIntoARagdollOnAClient()
    {
        Session.HeldClient(23326, () =>
        {
            GameObject shigi = Session.Arrive("Shigi", 900);
            shigi.transform.position = new Vector3(5f, 0f, 5f);
            // The server's impact rises by 3 (AnimalStatManager).
            shigi.GetComponent<AnimalStatManagerClient>().RPCDie(new Vector3(0f, 3f, 20f));

            // The ragdoll appears at the animal's position, while the live body is moved to -1000
            // local y and the animator flags Dead.
            Rigidbody doll = Object.FindObjectsOfType<Rigidbody>().Single(x => x.transform.parent.name.StartsWith("ShigiRagdoll"));
            Assert.True(Vector3.Distance(new Vector3(5f, 0f, 5f), doll.transform.position) < 0.01f);
            Assert.Equal(-1000f, shigi.transform.Find("Body").localPosition.y);
            Assert.True(shigi.GetComponentInChildren<Animator>().GetBool("Dead"));
            // The doll, of the animal's weight, takes the impact and comes to rest on the ground nearby.
            TestWorld.Frames(300);
            // After 300 frames the doll is asleep above ground, pushed along +z by the impact but
            // no farther than z = 13.
            Assert.True(doll.IsSleeping() && doll.transform.position.y > -0.01f && doll.transform.position.z > 5.2f && doll.transform.position.z < 13f, "at " + doll.transform.position);
        });
    }

    [Fact]
    public void TokarProxyLaunchesTheSpitTheServerLoaded()
    {
        Session.HeldClient(23332, () =>
        {
            GameObject tokar = Session.Arrive("Tokar", 900);
            uLink.NetworkView spit = Session.Arrive("TokarSpit", 901).GetComponent<uLink.NetworkView>();
            var target = new Vector3(0f, 0f, 10f);
            // PP gives the client proxy the spit object and its target, and no "no RPC receiver"
            // message may be logged.
            tokar.GetComponent<uLink.NetworkView>().RPC("PP", uLink.Network.player, spit.viewID, target);
            Assert.False(TestWorld.Logged("no RPC receiver"), string.Join("\n", TestWorld.Log));

            tokar.GetComponent<RangedCreatureAttackBehavior>().AttackClient(target, Vector3.zero);
            // Up on the arc its server aimed, and down at the target.
            TestWorld.Frames(20);
            Assert.True(spit.transform.position.y > 5f);
            // Twenty frames in, the spit is above 5; it must then come down below 0.5 within the
            // wait and land within 0.5 of the target.
            Assert.True(Session.WaitFor(() => spit.transform.position.y < 0.5f, 10));
            Assert.True(Vector3.Distance(target, spit.transform.position) < 0.5f, spit.transform.position.ToString());
        });
    }

    // The engine calls an animation's events on the animated body by name.
    [Fact]
    public void AttackAnimationPlaysTheCreaturesAttackSound()
    {
        TestWorld.Start();
        var proxy = (GameObject)Object.Instantiate(Resources.Load("ShigiProxy"));
        TestWorld.Frames(1);
        // Sent to the Body child as the animation event would be, and the creature's sound manager
        // then plays ShigiSqueak.
        proxy.transform.Find("Body").gameObject.SendMessage("Attack");
        AudioSource voice = proxy.GetComponent<CreatureSoundManager>().GetAudioSource();
        Assert.True(voice.isPlaying);
        Assert.Equal("ShigiSqueak", voice.clip.name);
    }

    [Fact]
    public void FlyerFliesThroughItsAerialMotor()
    {
        WorldTests.Host(23328);
        var flyer = WorldTests.Spawn("Rafaga", new Vector3(0f, 20f, 0f)).GetComponent<CharacterMotorAerialSimple>();
        flyer.AimTarget = Vector3.forward;
        for (int i = 0; i < 20; i++)
        {
            // Input is set anew before each of the 20 ticks, always with Forward held.
            flyer.InputControls = new InputControls { Forward = true };
            flyer.Simulate(NetworkEntityManagerBase.TickSize);
        }
        // It speeds up along its aim and sinks while it does not flap.
        Assert.True(flyer.transform.position.z > 0.1f, flyer.transform.position.ToString());
        Assert.True(flyer.transform.position.y < 20f);

        // A blast's push past its top speed is damped, not turned round.
        float z = flyer.transform.position.z;
        // A push of 20 along +z: the position may not go back, and speed stays capped at
        // MaxAirSpeed.
        flyer.ApplyForce(Vector3.forward * 20f);
        flyer.Simulate(NetworkEntityManagerBase.TickSize);
        Assert.True(flyer.transform.position.z >= z, flyer.transform.position.ToString());
        Assert.True(flyer.CurrentVelocity.magnitude <= flyer.MaxAirSpeed);
    }
}
