/*
 * Plays client-side particle and sound effects at world positions, each from a shared particle
 * system or impact effect that is moved to the spot before emitting. A per-frame budget, counted
 * in AccumEffect and reset in Update, drops effects once too many are requested in one frame.
 * Static helpers reach the scene instance through Instance, and the RPC methods let the server
 * trigger the same effects on clients.
 */
using UnityEngine;
using uLink;
using UnityEngine.Audio;

public class EffectManager : Singleton<EffectManager> {
	
	public ParticleSystem ExplodeParticles;
	public ParticleSystem TreePuff;
	public ParticleSystem RockPuff;
	public ParticleSystem WaterSplash;

	public MeshEmitterParticleSystem[] BuildPuffItems;
	public OneShotParticleEffect[] MaterialImpacts;
	public OneShotParticleEffect[] MaterialImpactsLarge;
    
    /// <summary>
    /// With 5, AccumEffect returns true for the first four calls in a frame and false from the
    /// fifth, since the count is increased before the comparison.
    /// </summary>
    public int EffectsPerFrame = 5;
    public int EffectAccum = 0;
    public AudioMixerGroup SFXMixerGroup;

    Transform _camera;
	
	/// <summary>
	/// Squared distance, so effects farther than 30 units from the camera use the large impact
	/// variants.
	/// </summary>
	public static int LargeDistance = 30*30;


    public static bool AccumEffect()
    {
        Instance.EffectAccum++;

        return Instance.EffectAccum < Instance.EffectsPerFrame;
    }

    /// <summary>
    /// CameraManager must exist when Start runs, because StandardPuff reads this camera's position.
    /// </summary>
    public void Start()
    {
        _camera = Singleton<CameraManager>.Instance.transform;
    }


    /// <summary>
    /// Clears the effect budget once per frame.
    /// </summary>
    public void Update()
    {
        EffectAccum = 0;
    }

    public static void StandardPuff(EMaterialType type, Vector3 position, Vector3 normal)
    {
        if (!AccumEffect()) return;
        // The material enum's integer value indexes both arrays, so each array needs an entry for
        // every material type used.
        var effect = (Instance._camera.position - position).sqrMagnitude > LargeDistance ? Instance.MaterialImpactsLarge[(int)type] : Instance.MaterialImpacts[(int)type];
        // A zero normal gives LookRotation no direction to face, so it falls back to up with a
        // warning.
        if (Mathf.Approximately(normal.magnitude, 0))
        {
            Debug.LogWarning("Normal was zero");
            normal = Vector3.up;
        }
		effect.Trigger(position, Quaternion.LookRotation(normal));
	}
	
    [uLink.RPC]
    public void SPR(EMaterialType type, Vector3 position, Vector3 normal)
    {
        // Runs the puff only on clients, so a server receiving this call does nothing.
        if (uLink.Network.isClient)
        {
            StandardPuff(type, position, normal);
        }
    }

	public static void Explode(Vector3 position, Vector3 normal, float strength=1)
    {
        if (!AccumEffect()) return;
        Instance.ExplodeParticles.transform.position = position;
		Instance.ExplodeParticles.transform.rotation = Quaternion.LookRotation(normal);
		// Particle count scales with strength: 0.5 gives 100 and the default gives 200.
		Instance.ExplodeParticles.Emit(Mathf.RoundToInt(200*strength));
	}
    
    public void PuffTree(Vector3 position, Quaternion rotation)
    {
        if (!AccumEffect()) return;
        // Moves the emitter's parent, so the tree puff particle system must have a parent
        // transform.
        TreePuff.transform.parent.rotation = rotation;
		TreePuff.transform.parent.position = position;
		TreePuff.Emit(50);
		Singleton<AudioClipManager>.Instance.PlayClipFromPool(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.TreeGroundImpact), position, .5f, SFXMixerGroup);
	}

	public void PuffRock(Vector3 position)
    {
        // Skips quietly when no rock puff is assigned.
        if (!RockPuff) return;
        if (!AccumEffect()) return;

        RockPuff.transform.parent.position = position;
		RockPuff.Emit(50);
		if (Singleton<AudioClipManager>.HasInstance())
			Singleton<AudioClipManager>.Instance.PlayClipFromPool(
				Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.RockCrumble), position, 1f, SFXMixerGroup);
	}

    [uLink.RPC]
    public void RPCExplode (Vector3 position, Vector3 normal, uLink.NetworkMessageInfo info)
{
        Explode(position, normal, 1);
	}

	[uLink.RPC]
	public void TakeDamage(Vector3 fromDirection, float amount)
	{
        // The server ignores this call; only clients show the damage effect.
        if (uLink.Network.isServer) return;

		Singleton<DamageEffect>.Instance.TakeDamage(fromDirection, amount);
	}

    [uLink.RPC]
    public void RPCPuffTree(Vector3 position, Quaternion normal, uLink.NetworkMessageInfo info)
    {
        PuffTree(position, normal);
    }

    public static void PuffWater(Vector3 position, Quaternion normal)
    {
        if (!AccumEffect()) return;
        Instance.WaterSplash.transform.position = position;
        Instance.WaterSplash.transform.rotation = normal;
        Instance.WaterSplash.Emit(2);
    }

    public void BuildPuffClient(Vector3 position, Quaternion rotation, Vector3 scale, Mesh mesh)
    {
        if (!AccumEffect()) return;
        // One budget slot covers every build puff item, and each item emits from the given mesh.
        for (int i = 0; i < BuildPuffItems.Length; i++)
        {
            var BuildPuff = BuildPuffItems[i];
            BuildPuff.transform.parent.position = position;
            BuildPuff.transform.parent.rotation = rotation;
            BuildPuff.transform.parent.localScale = scale;
            BuildPuff.EmitFromMesh(mesh);
        }
    }
    /// <summary>
    /// Not counted against the per-frame budget.
    /// </summary>
    public void BuildSoundClient(Vector3 position)
    {
        if (Singleton<AudioClipManager>.HasInstance())
            Singleton<AudioClipManager>.Instance.PlayClipFromPool(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.BuildPlacement), position, 1f, null);
    }

    [uLink.RPC]
    public void CarImpact(Vector3 position, Quaternion normal, float scale, uLink.NetworkMessageInfo info)
    {
        // Only impacts with scale above 0.6 emit particles, and this path does not use the budget;
        // the sound always plays, with scale passed on.
        if (scale > 0.6)
        {
            for (int i = 0; i < BuildPuffItems.Length; i++)
            {
                var carPuff = BuildPuffItems[i];
                carPuff.transform.parent.position = position;
                carPuff.EmitFromPoint(position);
            }
        }
        if (Singleton<AudioClipManager>.HasInstance())
            Singleton<AudioClipManager>.Instance.PlayClipFromPool(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.VehicleImpact), position, scale, null);

    }

    [uLink.RPC]
    private void RPCBeaconMarkerSyncClient(Vector3[] positions, string[] names, uLink.NetworkMessageInfo info)
    {
        if (uLink.Network.isServer) return;
        Singleton<BeaconMarkerOverlay>.Instance.RPCBeaconMarkerSyncClient(positions, names);
    }
    [uLink.RPC]
    private void HeadshotClient(Vector3 position, Vector3 velocity)
    {
        if (uLink.Network.isServer) return;
        // Always uses the large flesh impact, with no distance check or budget.
        MaterialImpactsLarge[(int)EMaterialType.Flesh].Trigger(position, Quaternion.LookRotation(velocity));
    }
}
