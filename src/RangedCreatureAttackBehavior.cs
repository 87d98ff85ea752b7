/*
 * Lets a creature fire arcing projectiles. On the server, PreAttack instantiates a projectile,
 * locks an aim point and sends both to clients through PP. AttackServer then launches that
 * projectile, loading one itself if none is held. AttackClient launches the client's copy
 * delivered by PP. CalculateShotVelocity turns the locked aim point into a launch velocity with a
 * fixed horizontal speed.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.Audio;

public class RangedCreatureAttackBehavior : NetworkEntityComponentBase, ICreatureAttackBehavior {
	public Vector3 LaunchPosition;

	private Transform _transform;
	public string Projectile;
	public float InaccuracyRange = 5;
	public AudioMixerGroup MixerChannel;

	private IProjectile _loadedProjectile;
	public float MaxFireVelocity = 20;

	private Vector3 _lockedTarget;
	public float XVelocityTarget = 6;

	public float HitVelocity = 10;

	public void Awake() {
		_transform = transform;
	}

	public void OnDead() {
	}


	public bool AttackServer(Vector3 target, Vector3 targetVelocity) {
		Vector3 launchlocation = _transform.position + _transform.rotation*LaunchPosition;

		// The aim comes from the last _lockedTarget set by LoadProjectile or PP, not from the
		// target argument.
		Vector3 initialVelocity = CalculateShotVelocity(launchlocation, _lockedTarget);
		if (_loadedProjectile == null) {
			_loadedProjectile = LoadProjectile(target, targetVelocity);
		}
		_loadedProjectile.Launch(launchlocation, Quaternion.LookRotation(initialVelocity), initialVelocity, gameObject);


		// The projectile is consumed here, so the next attack needs a fresh PreAttack or loads its
		// own.
		_loadedProjectile = null;
		return false;
	}

	public void AttackClient(Vector3 target, Vector3 targetVelocity, bool doAnimation = true) {
		Vector3 launchlocation = _transform.position + _transform.rotation * LaunchPosition;

		Vector3 initialVelocity = CalculateShotVelocity(launchlocation, _lockedTarget);
		
		// On a client nothing is launched unless PP has delivered a projectile.
		if (_loadedProjectile != null) {
			_loadedProjectile.Launch(launchlocation, Quaternion.LookRotation(initialVelocity), initialVelocity, gameObject);
		}

		_loadedProjectile = null;
	}

	// To ensure that the projectile loads correctly
	public void PreAttack(Vector3 target, Vector3 targetVelocity) {
		if (uLink.Network.isServer) {
			_loadedProjectile = LoadProjectile(target, targetVelocity);
			// Sends clients the projectile's view ID and the locked aim point, so their
			// AttackClient computes the same velocity.
			RPC("PP", uLink.RPCMode.Others, _loadedProjectile.GetGameObject().uLinkNetworkView().viewID, _lockedTarget);
		}
	}

	private IProjectile LoadProjectile(Vector3 target, Vector3 targetVelocity) {
		GameObject projectile = Singleton<NetworkManager>.Instance.
			NetInstantiate(Projectile, Vector3.zero, Quaternion.identity, GameManager.GetSceneTime());
		
		NetworkEntityManagerProjectileServer projectileManager = projectile.GetComponent<NetworkEntityManagerProjectileServer>();
		IProjectileImpactBehavior impactBehavior = projectileManager.GetImpactBehavior();
		// The creature's EntityEffects are handed to the impact behavior, which applies them on a
		// hit.
		impactBehavior.EntityEffects = EntityEffects;

		// The aim point is target plus the CalculateInterceptCourse result plus a random
		// horizontal offset within InaccuracyRange. About half the time, the speed passed to the
		// intercept is scaled to 50 to 80% of XVelocityTarget.
		Vector3 launchlocation = _transform.position + _transform.rotation * LaunchPosition;
		// Estimate drop time -- this is a very naive implementation
		_lockedTarget = (target +
		 Mathfx.CalculateInterceptCourse(
			 target, targetVelocity, 
			 launchlocation, 
			 XVelocityTarget * (Random.value > 0.5f ? Random.Range(0.5f, 0.8f) : 1), 
			 10)
		 + (Random.insideUnitCircle * InaccuracyRange).x0z());

		return projectileManager;
	}


	public void BeginConstantAttack() {
	}

	public void EndConstantAttack() {
	}


	public void OnDrawGizmosSelected() {
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position + transform.rotation * LaunchPosition, 0.3f);
	}

	[uLink.RPC]
	public void PP(uLink.NetworkViewID projectile, Vector3 lockedTarget) {
		// Only clients take the loaded projectile from this RPC.
		if (uLink.Network.isServer)
			return;

		uLink.NetworkView view = Singleton<NetworkManager>.Instance.FindView(projectile);
		// An unknown view ID leaves the previous aim point and projectile untouched.
		if (view == null) return;
		_lockedTarget = lockedTarget;
		_loadedProjectile = view.GetComponentByInterface<IProjectile>();
	}

	public Vector3 CalculateShotVelocity(Vector3 source, Vector3 target) {
		Vector3 toVector = target - source;

		float distance = toVector.magnitude;
		// Flight time is distance divided by XVelocityTarget, so xVel always equals
		// XVelocityTarget. For example, 30 units at 6 gives 5 s.
		float time = distance/XVelocityTarget;

		float xVel = distance/time;

		int gravity = 25;

		// Solves target.y = source.y + v*t - 0.5*25*t² for v. With equal heights and t = 5, v =
		// 12.5*25/5 = 62.5.
		float yAtZeroY = (target.y + 0.5f*gravity*time*time - source.y)/time;

		// Turns the (0, vertical, forward) vector so it faces the target on the horizontal plane.
		Quaternion rotation = Quaternion.LookRotation(new Vector3(target.x - source.x, 0, target.z - source.z));

		return rotation*(new Vector3(0, yAtZeroY, xVel));
	}

	public IList<IEntityEffect> EntityEffects { get; set; }
}
