/*
 * Ends a projectile at its first impact and can spawn an object there. ImpactServer alerts AI,
 * applies entity effects, and plays hit sounds when a hitbox was struck. It then
 * network-instantiates SpawnedObject if SpawnOnServer is set and destroys the projectile a second
 * later. ImpactClient plays a material sound and puff, optionally spawns a local copy, and swaps
 * the trail particles for the impact particles. Both methods return zero velocity, and _hasHit
 * makes IsDone true.
 */
using System.Collections.Generic;
using Assets.Scripts.Game;
using UnityEngine;
using UnityEngine.Audio;

public class SpawningProjectileImpactBehavior : NetworkEntityComponentBase, IProjectileImpactBehavior {
	public ParticleSystem ImpactParticleSystem;
	public ParticleSystem TrailParticleEffect;
	public bool SpawnOnServer = true;
	public AudioMixerGroup MixerChannel;
	/// <summary>
	/// Reused and overwritten for each impact.
	/// </summary>
	private readonly EntityEffectSourceData _effectSource;
	private bool _hasHit;
	public string SpawnedObject;
	public bool SpawnOnClient;
	public bool AlignToHit;
	public Vector3 AlignmentUpVector;

	public IList<IEntityEffect> EntityEffects { get; set; }
	public bool SoftHit { get; set; }

	public override void OnNetInstantiate() {
		base.OnNetInstantiate();
		_hasHit = false;
	}

	public SpawningProjectileImpactBehavior() {
		_effectSource = new EntityEffectSourceData();
	}

	public void Initialize() {
		_hasHit = false;

		if (TrailParticleEffect != null) {
			TrailParticleEffect.Emit(1);
		}
	}

	public Vector3 ImpactServer(HitInfo hit, Vector3 velocity, GameObject source) {
		// This should never happen
		if (_hasHit) {
			return Vector3.zero;
		}
		_hasHit = true;

		Vector3 point = hit.Point;
		Vector3 normal = hit.Normal;

		HitboxIdentifier hitboxIdentifier = hit.Transform.GetComponent<HitboxIdentifier>();
		EntityStats stats = hit.Transform.GetComponentInAncestors<EntityStats>();

		// The alert radius is half the impact speed, so a hit at 40 units/s alerts AI within 20
		// units.
		List<ITrackedObject> entities = Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(point, velocity.magnitude/2);

		for (int i = 0; i < entities.Count; i++) {
			AIPerception perception = entities[i].GetGameObject().GetComponent<AIPerception>();
			if (perception != null) {
				perception.ForcePercieve(source);
			}
		}

		if (stats != null) {
			_effectSource.EntitySource = source;
			_effectSource.Location = point;
			_effectSource.Normal = normal;
			_effectSource.HasLocation = true;
			_effectSource.Velocity = velocity;
			// The hitbox comes from a HitboxIdentifier on the struck transform itself, not from
			// HitInfo.HitBox, and is None when that identifier is absent.
			_effectSource.Hitbox = hitboxIdentifier == null ? EHitboxItem.None : hitboxIdentifier.Item;

			for (int i = 0; i < EntityEffects.Count; i++) {
				EntityEffects[i].Apply(stats, _effectSource, _effectSource.Hitbox, 1);
			}
			if (hitboxIdentifier != null) {
				PlayerAudioManagerServer playerAudio = source.GetComponent<PlayerAudioManagerServer>();

				if (playerAudio != null) {
					// The shooter hears a whiff for soft hits and a hit otherwise. The struck
					// entity, if it has its own audio manager, always hears a hit.
					playerAudio.PlayGunshotServer(SoftHit ? ESoundGroupType.ArrowWhiff : ESoundGroupType.ArrowHit);
				}

				playerAudio = stats.GetComponent<PlayerAudioManagerServer>();

				if (playerAudio != null) {
					playerAudio.PlayGunshotServer(ESoundGroupType.ArrowHit);
				}
			}
		}

		// The projectile is network-destroyed one second later. During that second IsDone is
		// already true, so its tick no longer casts.
		Invoke("DelayDestroy", 1);

		if (SpawnOnServer) {
			// The spawn uses this object's position, not hit.Point. With AlignToHit the spawned
			// object faces along the hit normal, otherwise up, with AlignmentUpVector as its up
			// hint.
			Singleton<NetworkManager>.Instance.NetInstantiate(SpawnedObject, transform.position, Quaternion.LookRotation(AlignToHit ? hit.Normal : Vector3.up, AlignmentUpVector), GameManager.GetSceneTime());
		}
		return Vector3.zero;
	}

	public Vector3 ImpactClient(HitInfo hit, Vector3 velocity, GameObject source) {
		if (_hasHit) {
			return Vector3.zero;
		}
		MaterialConfig materialConfig = hit.Transform.GetComponentInAncestors<MaterialConfig>();
		EMaterialType type = EMaterialType.Dirt;
		if (materialConfig != null) {
			type = materialConfig.Material;
		}

		AudioClip clip = Singleton<AudioClipManager>.Instance.GetMeleImpactSound(type, false);

		Singleton<AudioClipManager>.Instance.PlayClipFromPool(clip, hit.Point, 1, MixerChannel);

		// Effect
		EffectManager.StandardPuff(type, hit.Point, Vector3.Reflect(velocity, hit.Normal));

		_hasHit = true;

		if (SpawnOnClient) {
			// Resources.Load treats SpawnedObject as a resource path, and the copy is created with
			// a local Instantiate that is not networked.
			GameObject spawned = Resources.Load<GameObject>(SpawnedObject);

			Instantiate(spawned, transform.position, Quaternion.LookRotation(AlignToHit ? hit.Normal : Vector3.up, AlignmentUpVector));
		}

		if (ImpactParticleSystem != null) {
			ImpactParticleSystem.Play();
		}

		if (TrailParticleEffect != null) {
			TrailParticleEffect.Stop();
		}

		return Vector3.zero;
	}

	public void DelayDestroy() {
		Singleton<NetworkManager>.Instance.NetDestroy(networkView);
	}

	public bool IsDone() {
		return _hasHit;
	}
}
