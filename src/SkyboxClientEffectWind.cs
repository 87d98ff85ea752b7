/*
 * Contributes a wind vector scaled by the player weight to WindManager, registering on Initialise
 * only on clients. Tick does nothing, since WindManager pulls GetPlayerWind on each think.
 */
using UnityEngine;
using uLink;

public class SkyboxClientEffectWind : SkyboxClientEffectSimple, IWindContributor {
	public Vector3 Wind;
	private float _windCoefficient;

	protected override void Initialise() {
		if (Network.isServer)
		{
			return;
		}
		Singleton<WindManager>.Instance.RegisterWindContributor(this);
	}

	public override void Teardown() {
		Singleton<WindManager>.Instance.DeregisterWindContributor(this);
	}

	public override void OnDestroy()
	{
		// These guards skip deregistration on the server and once the manager is gone.
		if (Singleton<WindManager>.HasInstance() && !Network.isServer)
		this.Teardown();
	}

	public override void Tick(float deltaTime) {
		return;
	}

	public Vector3 GetPlayerWind() {
		_windCoefficient = GetPlayerWeight();
		return Wind * _windCoefficient;
	}
}
