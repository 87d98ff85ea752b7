/*
 * Handles a reclaimable projectile's impacts. On the server, ImpactServer alerts nearby AI and
 * applies entity effects once to the first entity struck. It lets the projectile continue through
 * hitbox colliders. On other surfaces not on layer 17, it spawns ReclaimItem as a world item and
 * stops. On the client, ImpactClient plays a material-based sound and puff and hides the
 * projectile once a hitbox is hit. IsDone reports the stop, so the projectile's tick ends casting.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using Assets.Scripts.Game;
using UnityEngine;
using UnityEngine.Audio;

public class ReclaimableProjectileImpactBehavior : HurtMonoBehavior, IProjectileImpactBehavior {

	public float AudibleRange = 100;
	public float ImpactForce = 10;
	public float HitboxPenetrationAmount = 1;
	public float TerrainPenetrationAmount = -1;
	public IItem ReclaimItem;

	/// <summary>
	/// One effect-source object is reused and overwritten for every impact.
	/// </summary>
	private readonly EntityEffectSourceData _effectSource;
	private bool _hasHit;

	public AudioMixerGroup MixerChannel;

	public IList<IEntityEffect> EntityEffects { get; set; }
	public bool SoftHit { get; set; }

	/// <summary>
	/// Set on instantiate and cleared after the first entity impact, so damage lands at most once
	/// per flight even when several hitboxes are crossed.
	/// </summary>
	private bool _damageEnabled;


	public void OnNetInstantiate() {
		_hasHit = false;
		_damageEnabled = true;
	}


	public ReclaimableProjectileImpactBehavior() {
		_effectSource = new EntityEffectSourceData();
	}

	public Vector3 ImpactServer(HitInfo hit, Vector3 velocity, GameObject source) {
		if (_hasHit) {
			return Vector3.zero;
		}

		Vector3 point = hit.Point;
		Vector3 normal = hit.Normal;

		EntityStats stats = hit.Transform.GetComponentInAncestors<EntityStats>();


		List<ITrackedObject> entities = Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(point, AudibleRange);

		for (int i = 0; i < entities.Count; i++) {
			AIPerception perception = entities[i].GetGameObject().GetComponent<AIPerception>();
			if (perception != null) {
				perception.ForcePercieve(source);
			}
		}

		if (stats != null) {
			if (_damageEnabled) {
				_effectSource.EntitySource = source;
				_effectSource.Location = point;
				_effectSource.Normal = normal;
				_effectSource.HasLocation = true;
				_effectSource.Velocity = velocity.normalized*ImpactForce;
				_effectSource.Hitbox = hit.HitBox;

				for (int i = 0; i < EntityEffects.Count; i++) {
					EntityEffects[i].Apply(stats, _effectSource, _effectSource.Hitbox, 1);
				}
				if (hit.HitBox == EHitboxItem.Head) {
					PlayerAudioManagerServer playerAudio = source.GetComponent<PlayerAudioManagerServer>();

					if (playerAudio != null) {
						playerAudio.PlayGunshotServer(ESoundGroupType.ArrowHit);
					}

					Singleton<EffectManagerServer>.Instance.HeadShotServer(hit.Point, velocity);
				}
			}
			_damageEnabled = false;

			// Returning the unchanged velocity lets the projectile keep flying through a hitbox.
			// An entity hit on a non-hitbox collider falls through to the spawn logic below.
			if (hit.Collider != null && HitboxIdentifier.GetByTransform(hit.Collider.transform) != null) {
				return velocity;
			}
		}

		if (hit.Transform.gameObject.layer != 17) {
			Rigidbody body = hit.Transform.GetComponentInAncestors<Rigidbody>();

			// When the first body found is kinematic, searches again starting from the parent.
			if (body != null && hit.Transform.parent != null && body.isKinematic) {
				body = hit.Transform.parent.GetComponentInAncestors<Rigidbody>();
			}
			
			// The spawned item is kinematic unless a dynamic body was hit. It is offset along the
			// flight direction by TerrainPenetrationAmount, doubled for dynamic bodies; with the
			// default of -1 it sits one unit back along the flight.
			bool upperRightHand = body == null || body.isKinematic;

			Vector3 rot = velocity.normalized;
			GameObject go = GlobalItemManager.SpawnWorldItem(
				new ItemInstance(ReclaimItem, 1),
				hit.Point + velocity.normalized*TerrainPenetrationAmount*(upperRightHand ? 1 : 2),
				Vector3.zero,
				Quaternion.LookRotation(rot));

			Rigidbody goBody = go.GetComponent<Rigidbody>();
			goBody.isKinematic = upperRightHand;
			// Limits how fast physics separates the spawned item from colliders it overlaps.
			goBody.maxDepenetrationVelocity = 0.5f;

			velocity = Vector3.zero;
			// Zero velocity together with _hasHit makes IsDone true and ends further casts.
			_hasHit = true;
		}

		return velocity;
	}

	public Vector3 ImpactClient(HitInfo hit, Vector3 velocity, GameObject source) {
		if (_hasHit) {
			return Vector3.zero;
		}
		MaterialConfig materialConfig = hit.Collider.transform.GetComponentInAncestors<MaterialConfig>();
		EMaterialType type = EMaterialType.Dirt;
		if (materialConfig != null) {
			type = materialConfig.Material;
		}

		AudioClip clip = Singleton<AudioClipManager>.Instance.GetMeleImpactSound(type, false);

		Singleton<AudioClipManager>.Instance.PlayClipFromPool(clip, hit.Point, 1, MixerChannel);

		// Effect
		EffectManager.StandardPuff(type, hit.Point, Vector3.Reflect(velocity, hit.Normal));

		// Only hitbox hits end the flight on the client. Surface hits play effects and return the
		// velocity unchanged.
		if (hit.HitBox != EHitboxItem.None) {
			_hasHit = true;
		}

		if (_hasHit) {
			gameObject.SetActive(false);
		}

		return _hasHit ? Vector3.zero : velocity;
	}

	public bool IsDone() {
		return _hasHit;
	}
}
