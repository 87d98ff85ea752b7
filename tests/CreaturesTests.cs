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
        return Object.FindObjectsOfType<Inventory>().Count(x => x.name.StartsWith("WorldItem"));
    }

    private static void Hurt(GameObject animal, GameObject attacker, float amount)
    {
        var hit = new EntityEffectSourceData { EntitySource = attacker, Velocity = new Vector3(35f, 0f, -50f) };
        WorldTests.Stat(animal, EEntityFluidEffectType.Health).AddValue(-amount, hit);
        TestWorld.Frames(55);
    }

    // J70
    [Fact]
    public void AnimalDeathDropsLootAlertsNeighboursAndDespawns()
    {
        WorldTests.Host(23320);
        GameObject victim = WorldTests.Spawn("Shigi", Vector3.zero);
        GameObject neighbour = WorldTests.Spawn("Shigi", new Vector3(30f, 0f, 0f));
        GameObject far = WorldTests.Spawn("Shigi", new Vector3(200f, 0f, 0f));
        GameObject killer = WorldTests.Spawn("Yeti", new Vector3(5f, 0f, 0f));
        int killerId = killer.GetComponent<MemoryObject>().GetUID();

        Hurt(victim, killer, 1000f);
        Assert.True(victim.GetComponent<AnimalStatManager>().Dead);
        int items = WorldItems();
        Assert.True(items >= 2);
        Assert.Contains(killerId, neighbour.GetComponent<AIPerception>().GetCurrentPerceptionBuffer());
        Assert.DoesNotContain(killerId, far.GetComponent<AIPerception>().GetCurrentPerceptionBuffer());

        // Dying twice drops nothing more.
        victim.GetComponent<EntityStats>().HandleEvent(new EntityEventData { EventType = EEntityEventType.Die });
        Assert.Equal(items, WorldItems());

        TestWorld.Frames(55);
        Assert.False(victim.activeInHierarchy);
    }

    [Fact]
    public void PooledAnimalComesBackAlive()
    {
        WorldTests.Host(23321);
        GameObject animal = WorldTests.Spawn("Shigi", Vector3.zero);
        Hurt(animal, null, 1000f);
        TestWorld.Frames(55);
        GameObject again = WorldTests.Spawn("Shigi", new Vector3(3f, 0f, 0f));
        Assert.Same(animal, again);
        Assert.False(again.GetComponent<AnimalStatManager>().Dead);
        Assert.Equal(100f, WorldTests.Stat(again, EEntityFluidEffectType.Health).GetValue());
    }

    // J71
    [Fact]
    public void RangedCreatureLobsItsProjectileOntoTheTarget()
    {
        WorldTests.Host(23322);
        GameObject yeti = WorldTests.Spawn("Yeti", Vector3.zero);
        var attack = yeti.GetComponent<RangedCreatureAttackBehavior>();
        var target = new Vector3(0f, 0f, 30f);
        int before = Object.FindObjectsOfType<NetworkEntityManagerProjectileServer>().Length;
        attack.PreAttack(target, Vector3.zero);
        var rock = Object.FindObjectsOfType<NetworkEntityManagerProjectileServer>();
        Assert.Equal(before + 1, rock.Length);

        attack.AttackServer(target, Vector3.zero);
        Transform flying = rock.Last().transform;
        Assert.True(Vector3.Distance(new Vector3(0f, 2f, 0.5f), flying.position) < 0.01f);
        float highest = 0f;
        for (int i = 0; i < 400 && flying.position.y >= 0f; i++)
        {
            TestWorld.Frames(1);
            highest = Mathf.Max(highest, flying.position.y);
        }
        // A ballistic arc under gravity 25 that comes down within the spread of the target.
        Assert.True(highest > 10f);
        Assert.InRange(Vector3.Distance(new Vector3(flying.position.x, 0f, flying.position.z), target), 0f, 3f);
    }

    // J72
    private static GameObject[] Near(Vector3 position, float range)
    {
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

        c.transform.position = new Vector3(5f, 0f, 0f);
        TestWorld.Frames(55);
        Assert.Equal(new[] { b, a, c }, Near(Vector3.zero, 60f));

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
        Assert.Empty(Near(Vector3.zero, 50f));
        Assert.Equal(edge, Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(Vector3.zero, 50f).Single().GetGameObject());
    }

    // J73
    [Fact]
    public void AnimationFollowsTheMovementResults()
    {
        TestWorld.Start();
        var proxy = (GameObject)Object.Instantiate(Resources.Load("ShigiProxy"));
        var inputs = proxy.GetComponent<RafagaAnimationInputs>();
        var animator = proxy.GetComponentInChildren<Animator>();
        inputs.SetIsGrounded(true, false);
        inputs.SetVelocity(new Vector3(0.5f, 0f, 0f));
        TestWorld.Frames(2);
        Assert.True(animator.GetBool("Grounded"));
        Assert.True(animator.GetBool("RandomLook"));

        inputs.SetVelocity(new Vector3(0f, 1f, 2f));
        TestWorld.Frames(1);
        Assert.False(animator.GetBool("Grounded"));
        Assert.True(animator.GetBool("Flap"));
    }

    [Fact]
    public void WanderDriftsTowardPositiveXAndZ()
    {
        TestWorld.Start();
        var wanderer = new GameObject("Wanderer").AddComponent<SimpleWander>();
        TestWorld.Frames(20);
        Vector3 moved = wanderer.transform.position;
        Assert.True(moved.x > 0f && moved.z > 0f);
        Assert.InRange(moved.magnitude, 0.15f, 0.25f);
    }
}
