/*
 * Fades a networked poison area over its lifetime. The server scales the EffectZone weight and
 * destroys the object after Lifetime seconds. Clients, which have no EffectZone, scale the
 * projector's _Strength instead. Both sides sample WeightOverLifetime at normalized age on each
 * slow tick.
 */
using UnityEngine;

public class TokarPoison : SlowUpdater
{
	public float Lifetime = 30;

	public AnimationCurve WeightOverLifetime = new AnimationCurve();
	
	private EffectZone _effectZone;
	private float _timeAlive;
	
	private Projector _projector;
	private Material _materialInstance;
	

	private void Awake()
	{
		_effectZone = GetComponent<EffectZone>();

		// client needs projector
		if(_effectZone == null)
		{
			_projector = GetComponentInChildren<Projector>();
			// The material is copied so that fading changes only this projector, and OnDestroy
			// frees the copy.
			_materialInstance = new Material(_projector.material);
			_projector.material = _materialInstance;
		}
	}

	public override void OnNetInstantiate ()
	{
		_timeAlive = 0f;

		if(uLink.Network.isClient)
		{
			_projector.material.SetFloat("_Strength", 1f);
		}
		else
		{
			_effectZone.Weight = 1f;
			Invoke("DelayDestroy", Lifetime);
		}

		base.OnNetInstantiate ();
	}

	void DelayDestroy()
	{
		Singleton<NetworkManager>.Instance.NetDestroy(networkView);
	}
	
	public override float SlowUpdate (float tickSizes)
	{
		_timeAlive += tickSizes;

		// For example, with a Lifetime of 30 and 15 seconds alive, the curve is sampled at 0.5 and
		// the result is clamped to 0..1.
		float amount = Mathf.Clamp(WeightOverLifetime.Evaluate(_timeAlive / Lifetime), 0f, 1f);

		if(uLink.Network.isClient)
		{
			_projector.material.SetFloat("_Strength", amount);
		}
		else
		{
			_effectZone.Weight = amount;
		}

		return 5f;
	}

	public override void OnDestroy ()
	{
		base.OnDestroy();
		
		if(_materialInstance != null)
			GameObject.Destroy(_materialInstance);
	}
}
