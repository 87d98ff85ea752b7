/*
 * Simulates a launched projectile on the server with a fixed time step. Launch broadcasts the
 * launch, alerts AI perceptions in range, places the projectile and lets Update's accumulator loop
 * start ticking. Each Tick bends the velocity by gravity, sphere-casts along the step and hands
 * the nearest valid hit to the IProjectileImpactBehavior, whose returned velocity replaces the
 * current one. Hits on hitboxes from a source not owned here wait for a ClaimHit RPC, which
 * rewinds to the claimed tick and checks the target's HitboxHistoryManager. OnNetInstantiate
 * resets every per-flight field, so each network instantiation starts from a clean state.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using Assets.Scripts.Game;
using UnityEngine;

public class NetworkEntityManagerProjectileServer : HurtMonoBehavior, IProjectile {
	public float AudibleRange = 100;
	private EHitboxItem _preClaimedHitBox = EHitboxItem.None;
	private GameObject _sourceEntity;
	private Transform _transform;
	public float DampingAmount = 0.01f;

	private Vector3 _currentVelocity;
	bool _hasLaunched;

	public Vector3 GravityVector = new Vector3(0, -30f, 0);
	private IProjectileImpactBehavior _impactBehavior;
	private HashSet<Collider> _ignoredColliders;

	/// <summary>
	/// Holds the inspector value of TimeToLive, copied in Awake. TimeToLive counts down during
	/// flight and is restored from this copy on each instantiate.
	/// </summary>
	private float _maxLifeSpan;
	public float TimeToLive = 10f;
	public float TimeStep = 0.016f;
	/// <summary>
	/// Counts fixed steps simulated since Launch. Tick increments it, Rewind decrements it, and
	/// ClaimHit compares claimed tick numbers against it.
	/// </summary>
	private int _ticksSinceLaunch;
	/// <summary>
	/// Holds real time not yet simulated. Update runs whole TimeSteps while it is positive, so it
	/// can end slightly negative and carry that overshoot into the next frame.
	/// </summary>
	private float _timeAccumulator = 0;

	private int _preClaimedHitTime = 0;
	private uLink.NetworkViewID _preClaimedTargetId;
	private int _preClaimedTargetHitTime = 0;

	public bool LongLivingProjectile = false;

	public float ArrowGlide = 0;

	/// <summary>
	/// True when the source's network view is not owned here. In that case hits on hitbox colliders
	/// wait for ClaimHit instead of impacting directly.
	/// </summary>
	private bool _requireHitClaim = true;

	private Vector3 _preclaimedHitPosition;
	public void Awake() {
		_ignoredColliders = new HashSet<Collider>();
		_impactBehavior = this.GetComponentByInterface<IProjectileImpactBehavior>();
		_transform = transform;
		_maxLifeSpan = TimeToLive;
	}

	protected void OnNetInstantiate() {
		_sourceEntity = null;
		_currentVelocity = Vector3.zero;
		_hasLaunched = false;
		TimeToLive = _maxLifeSpan;
		_ticksSinceLaunch = 0;
		_timeAccumulator = 0;
		_preClaimedHitBox = EHitboxItem.None;
		_preClaimedHitTime = 0;
		_preClaimedTargetId = new uLink.NetworkViewID();
		_preclaimedHitPosition = Vector3.zero;
		_requireHitClaim = true;
		_ignoredColliders.Clear();
	}

	public void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, GameObject source, bool isOwner = false, float initialTime = 0) {
		if (LongLivingProjectile) {
			// Long-living projectiles use a reliable buffered RPC, so clients that connect later
			// still receive the launch. Other projectiles send an unreliable RPC to current
			// clients only.
			RPC("RPCLaunch", uLink.RPCMode.OthersBuffered, fromPosition, initialRotation, initialVelocity, source.GetComponent<uLink.NetworkView>().networkView.viewID);
		} else {
			UnreliableRPC("RPCLaunch", uLink.RPCMode.Others, fromPosition, initialRotation, initialVelocity, source.GetComponent<uLink.NetworkView>().networkView.viewID);
		}
		
		List<ITrackedObject> entities = Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(fromPosition, AudibleRange);

		for (int i = 0; i < entities.Count; i++) {
			AIPerception perception = entities[i].GetGameObject().GetComponent<AIPerception>();
			if (perception != null) {
				perception.ForcePercieve(source);
			}
		}

		_requireHitClaim = !source.GetComponent<uLink.NetworkView>().isMine;
		_sourceEntity = source;
		_transform.position = fromPosition;
		_currentVelocity = initialVelocity;
		_transform.rotation = initialRotation;
		gameObject.SetActive(true);
		_hasLaunched = true;
		_ticksSinceLaunch = 0;

		// A claim that arrived before launch is applied now, once position, velocity and source
		// have been set.
		if (_preClaimedHitBox != EHitboxItem.None) {
			ClaimHit(_preClaimedTargetId, _preClaimedHitBox, _preClaimedHitTime, _preClaimedTargetHitTime, _preclaimedHitPosition);
		}
	}

	public IProjectileImpactBehavior GetImpactBehavior() {
		return _impactBehavior;
	}

	public void Update() {
		if (!_hasLaunched) {
			return;
		}

		_timeAccumulator += Time.deltaTime;

		// With TimeStep 0.016, a 0.05 s frame runs four ticks (0.05, 0.034, 0.018, 0.002, ending
		// at -0.014). Ticking stops early once TimeToLive goes negative.
		while (_timeAccumulator > 0f && TimeToLive >= 0) {
			Tick(TimeStep);
			_timeAccumulator -= TimeStep;
		}
	}

	/// <summary>
	/// Steps back by deltaTime: moves the position back along the current velocity, removes plain
	/// gravity from the velocity, decrements the tick count, and still spends deltaTime of
	/// TimeToLive.
	/// </summary>
	private void Rewind(float deltaTime) {
		_transform.position -= _currentVelocity * deltaTime;
		TimeToLive -= deltaTime;
		_currentVelocity -= GravityVector * deltaTime;
		_ticksSinceLaunch--;
	}

	// Server tick
	private void Tick(float deltaTime) {
		_ticksSinceLaunch++;

		// Below a squared speed of 0.1 the velocity is too small to give a direction, so full
		// gravity is used. Otherwise Mathfx.QuakeClip receives gravity, the flight's local up axis
		// and ArrowGlide.
		Vector3 deltaV = _currentVelocity.sqrMagnitude < 0.1f ? GravityVector : Mathfx.QuakeClip(GravityVector, Quaternion.LookRotation(_currentVelocity)*Vector3.up, ArrowGlide);
		_currentVelocity += deltaV * deltaTime;
		TimeToLive -= deltaTime;
		// Once the lifetime runs out, the projectile is network-destroyed and this tick does
		// nothing else.
		if (TimeToLive < 0) {
			Singleton<NetworkManager>.Instance.NetDestroy(networkView);
			return;
		}
		// After the impact behavior reports done, the projectile stops moving and casting but
		// keeps ageing until it expires.
		if (_impactBehavior.IsDone()) {
			return;
		}

		RaycastHit[] hits = null;
		// Sweeps a sphere of radius 0.1 from the current position along the velocity, exactly as
		// far as this step will travel.
		hits = Physics.SphereCastAll(_transform.position, 0.1f, _currentVelocity.normalized, _currentVelocity.magnitude * deltaTime, -135169);

		RaycastHit? lowestHit = null;
		double lowestDist = double.MaxValue;

		for (int i = 0; i < hits.Length; i++) {
			if (_ignoredColliders.Contains(hits[i].collider)) continue;

			HitboxIdentifier hitboxIndentifier = HitboxIdentifier.GetByTransform(hits[i].transform);
			// The shooter's own colliders are skipped while fewer than 1/TimeStep ticks have
			// passed. At 0.016 that limit is 62.5, so ticks 1 to 62 are covered.
			if (_sourceEntity != null && hits[i].transform.IsChildOf(_sourceEntity.transform) && _ticksSinceLaunch < 1/TimeStep) {
				continue;
			}
			// Triggers that carry no hitbox are passed through.
			if (hitboxIndentifier == null && hits[i].collider.isTrigger) {
				continue;
			}

			if (hits[i].distance < lowestDist) {
				lowestHit = hits[i];
				lowestDist = hits[i].distance;
			}
		}

		// Applies linear damping: each step removes DampingAmount*deltaTime of the velocity, for
		// example 0.01*0.016, which is 0.016% per tick.
		_currentVelocity -= _currentVelocity*DampingAmount*deltaTime;

		if (lowestHit != null) {
			// Defer processing until we get a time claim
			if (!(lowestHit.Value.transform.GetComponent<HitboxIdentifier>() != null && _requireHitClaim)) {
				_transform.position = lowestHit.Value.point;
				// The struck collider is ignored on later casts, so a behavior that returns a
				// continuing velocity does not hit the same collider again.
				_ignoredColliders.Add(lowestHit.Value.collider);
				TriggerImpact(new HitInfo(lowestHit.Value), Vector3.zero, EHitboxItem.None);
				return;
			}
		}
		_transform.position += _currentVelocity * deltaTime;
	}

	private void TriggerImpact(HitInfo hitinfo, Vector3 nowOffset, EHitboxItem hitbox) {
		hitinfo.HitBox = hitbox;
		Vector3 v = _impactBehavior.ImpactServer(hitinfo, _currentVelocity, _sourceEntity);
		_currentVelocity = v;
	}

	// Server-side only resync for preclaim overflows
	[uLink.RPC]
	void ResyncBullets() {
		if (!_sourceEntity) {
			return;
		}
		NetworkEntityManagerBase mgr = _sourceEntity.GetComponent<NetworkEntityManagerBase>();
		EquippedHandlerBase handler = _sourceEntity.GetComponent<EquippedHandlerBase>();

		NetworkEventResyncBulletBuffer e = new NetworkEventResyncBulletBuffer();
		e.ExecutionTime = mgr.EntityTime + 20;
		handler.AddEquipNetworkEvent(e, true);
	}

	[uLink.RPC]
	public void ClaimHit(uLink.NetworkViewID targetId, EHitboxItem hitbox, int bulletHitTime, int targetHitTime, Vector3 position) {
		if (bulletHitTime < 0) {
			return;
		}

		// Rewinds until the simulation stands at the claimed tick; for example, a claim for 40
		// while at tick 43 rewinds three steps. A claim ahead of the simulation is not advanced
		// to.
		while (bulletHitTime < _ticksSinceLaunch) {
			Rewind(TimeStep);
		}

		if (!_hasLaunched) {
			// Before launch, only claims inside the first half second are stored. At 0.016 the
			// limit is (int)31.25 + 1 = 32, so ticks 0 to 31 qualify. A later early claim
			// overwrites an earlier one, and anything beyond the limit requests a resync.
			if (bulletHitTime < (int)(0.5f/TimeStep) + 1) {
				_preClaimedHitBox = hitbox;
				_preClaimedHitTime = bulletHitTime;
				// Can't process time until we have the data
				_preClaimedTargetHitTime = targetHitTime;
				_preClaimedTargetId = targetId;
				_preclaimedHitPosition = position;
			} else {
				ResyncBullets();
			}
			return;
		}

		// Claims for unknown targets are dropped silently.
		uLink.NetworkView view = Singleton<NetworkManager>.Instance.FindView(targetId);
		if (view == null) return;

		Vector3 _currentDirection = _currentVelocity.normalized;
		Vector3 pos = transform.position;

		// Verify hit
		HitboxHistoryManager manager = view.GetComponent<HitboxHistoryManager>();
		if (manager == null) {
			Debug.LogWarning("No history manager");
			return;
		}
		HitInfo hit;
		Vector3 nowOffset;

		// First checks the claimed hitbox against the target's history at targetHitTime, using the
		// claimed position as the hit point. If that fails, any hitbox along the current path is
		// accepted. If neither matches, the other peers receive RPCDenied.
		if (manager.VerifyHit(targetHitTime, hitbox, pos, _currentDirection, out hit, out nowOffset)) {
			hit.Point = position;
			hit.Normal = _currentDirection;
			TriggerImpact(hit, nowOffset, hitbox);
		} else if (manager.VerifyHitAny(targetHitTime, pos, _currentDirection, out hit, out nowOffset, out hitbox)) {
			TriggerImpact(hit, nowOffset, hitbox);
		} else {
			UnreliableRPC("RPCDenied", uLink.RPCMode.Others);
		}
	}

	public GameObject GetGameObject() {
		return gameObject;
	}

	public void SetData(bool isOwner, GameObject source) {
		_sourceEntity = source;
	}
}
