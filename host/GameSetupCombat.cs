using Assets.Scripts.Core;
using uLink;
using UnityEngine;

/// <summary>
/// The scene's Combat objects and network prefabs: the effect players, projectiles and explosives.
/// </summary>
public static partial class GameSetup
{
    private static void BuildCombat()
    {
        WireEffects(Singleton<EffectManager>.Instance);
        Prefabs.Add(Projectile<BulletProjectileImpactBehavior>("BulletProjectile"));
        Prefabs.Add(Projectile<ReclaimableProjectileImpactBehavior>("ArrowProjectile"));
        Prefabs.Add(Spit("TokarSpit", "TokarPoison"));
        Prefabs.Add(Explosive("Dynamite", false));
        Prefabs.Add(Explosive("C4Explosive", true));
    }

    /// <summary>
    /// The particle systems the effect manager moves and emits: one impact per material, near and
    /// far, and the puffs that are moved through their parent.
    /// </summary>
    private static void WireEffects(EffectManager effects)
    {
        GameObject root = effects.gameObject;
        effects.ExplodeParticles = Child(root, "Explode").AddComponent<ParticleSystem>();
        effects.TreePuff = Child(Child(root, "TreePuff"), "Particles").AddComponent<ParticleSystem>();
        effects.RockPuff = Child(Child(root, "RockPuff"), "Particles").AddComponent<ParticleSystem>();
        effects.WaterSplash = Child(root, "WaterSplash").AddComponent<ParticleSystem>();
        GameObject buildPuff = Child(Child(root, "BuildPuff"), "Particles");
        buildPuff.AddComponent<ParticleSystem>();
        effects.BuildPuffItems = new[] { buildPuff.AddComponent<MeshEmitterParticleSystem>() };
        int materials = System.Enum.GetValues(typeof(EMaterialType)).Length;
        effects.MaterialImpacts = new OneShotParticleEffect[materials];
        effects.MaterialImpactsLarge = new OneShotParticleEffect[materials];
        for (int i = 0; i < materials; i++)
        {
            effects.MaterialImpacts[i] = Impact(root, "Impact" + (EMaterialType)i);
            effects.MaterialImpactsLarge[i] = Impact(root, "ImpactLarge" + (EMaterialType)i);
        }
    }

    private static OneShotParticleEffect Impact(GameObject parent, string name)
    {
        GameObject impact = Child(parent, name);
        impact.AddComponent<ParticleSystem>();
        return impact.AddComponent<OneShotParticleEffect>();
    }

    /// <summary>
    /// The server flies and claims; the owner and the proxies fly their own copy for the effects.
    /// </summary>
    private static NetworkView Projectile<TImpact>(string name) where TImpact : Component
    {
        GameObject server = Prefab(name);
        server.AddComponent<TImpact>();
        server.AddComponent<NetworkEntityManagerProjectileServer>();
        GameObject client = Prefab(name + "Client");
        client.AddComponent<TImpact>();
        client.AddComponent<NetworkEntityManagerProjectileClient>();
        NetworkView view = Pooled(server, client);
        // Preloads are made at the world's centre, so every player holds them wherever they are shot.
        server.GetComponent<NetworkInstantiateConfig>().AddToDefaultGroup = true;
        return view;
    }

    /// <summary>
    /// A creature's spit: it falls as the ranged attack aims it, and leaves the named object where it
    /// lands.
    /// </summary>
    private static NetworkView Spit(string name, string leaves)
    {
        NetworkView spit = Projectile<SpawningProjectileImpactBehavior>(name);
        spit.GetComponent<NetworkEntityManagerProjectileServer>().GravityVector = new Vector3(0f, -25f, 0f);
        spit.GetComponent<NetworkInstantiateConfig>().ProxyObject.GetComponent<NetworkEntityManagerProjectileClient>().GravityVector = new Vector3(0f, -25f, 0f);
        foreach (GameObject obj in new[] { spit.gameObject, spit.GetComponent<NetworkInstantiateConfig>().ProxyObject })
        {
            var impact = obj.GetComponent<SpawningProjectileImpactBehavior>();
            impact.SpawnedObject = leaves;
            impact.AlignmentUpVector = Vector3.forward;
        }
        return spit;
    }

    /// <summary>
    /// A thrown charge: dynamite arms itself on spawn, C4 is armed and diffused by holding use.
    /// Both strip structure attachments near them when they go off. Every peer shows the armed
    /// state, so the server's copy has the client part too.
    /// </summary>
    private static NetworkView Explosive(string name, bool armable)
    {
        GameObject server = Prefab(name);
        GameObject client = Prefab(name + "Client");
        var explosion = new GameObject(name + "Explosion");
        explosion.SetActive(false);
        foreach (GameObject obj in new[] { server, client })
        {
            obj.AddComponent<Rigidbody>();
            // On the world items' layer (13), which the look ray and shots take.
            obj.layer = 13;
            SphereCollider shape = obj.AddComponent<SphereCollider>();
            shape.center = new Vector3(0f, 0.2f, 0f);
            shape.radius = 0.2f;
            obj.AddComponent<ExplosiveDynamicClient>().ExplosionPrefab = explosion;
        }
        // The server's copy flies; its updates place the client's copy.
        server.AddComponent<NetMovementServerRigidBody>();
        server.AddComponent<NetworkEntityManagerWorldItemServer>();
        client.GetComponent<Rigidbody>().isKinematic = true;
        client.AddComponent<NetMovementRigidBodyProxy>();
        client.AddComponent<NetworkEntityManagerWorldItemProxy>().Renderer = client.AddComponent<MeshRenderer>();
        server.AddComponent<MemoryObject>();
        server.AddComponent<AttachmentAsyncScanner>();
        // A charge that is killed goes off.
        Stats<EntityStatsBuilderMachine>(server).Health = 100f;
        ExplosiveDynamicObjectServer explosive;
        if (armable)
        {
            // Held to arm, as the server's prompt says: letting go ends the use.
            client.AddComponent<BaseUsableDeviceClient>().IsHoldToUse = true;
            server.AddComponent<BaseUsableDevice>();
            explosive = server.AddComponent<ExplosiveDynamicArmableServer>();
        }
        else
        {
            explosive = server.AddComponent<ExplosiveDynamicObjectServer>();
            explosive.ArmOnStart = true;
        }
        explosive.DamageStructures = true;
        explosive.DamageFalloff = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        NetworkView view = Pooled(server, client);
        // A reused C4 would keep its armed state and its use handlers: only dynamite's server
        // copy is reset on reuse.
        server.GetComponent<NetworkInstantiateConfig>().PoolServer = !armable;
        return view;
    }

    /// <summary>
    /// Reused after a net destroy on every peer; the owner and the proxies get the client object.
    /// </summary>
    private static NetworkView Pooled(GameObject server, GameObject client)
    {
        NetworkInstantiateConfig config = server.AddComponent<NetworkInstantiateConfig>();
        config.PoolServer = true;
        config.PoolProxy = true;
        config.OwnerObject = client;
        config.ProxyObject = client;
        return server.GetComponent<NetworkView>();
    }
}

/// <summary>
/// What a creature's attack does to a player it reaches: the creature AI's part, which hands the
/// attack behaviour its effects.
/// </summary>
public class CreatureAttackEffects : UnityEngine.MonoBehaviour
{
    public float Damage = 10f;

    private void Awake()
    {
        gameObject.GetComponentByInterface<ICreatureAttackBehavior>().EntityEffects = new System.Collections.Generic.List<IEntityEffect>
        {
            new EntityEffectFluid(EEntityFluidEffectType.CreatureToPlayerDamage, EEntityEffectFluidModifierType.AddValueWithMods, -Damage)
        };
    }
}
