/*
 * Sets height fog on the main camera from the player weight, Power and the Bias curve. The fog
 * component is found or added on the first tick with real power, and Teardown destroys it only
 * when this class added it.
 */
using UnityEngine;

public class SkyboxClientEffectGlobalFog : SkyboxClientEffectSimple
{
	public float Power = 0.3f;
	public Color FogColor;
	private Camera _cam;
	private float _currentIntensity;
	private LegacyGlobalFog _fog;
	private bool _ownsFog;
	protected override void Initialise()
	{
		_cam = Camera.main;
	}

	public override void Teardown()
	{
		if (_ownsFog)
		{
			Destroy(_fog);
		}
	}

	public override void Tick(float deltaTime)
	{
		_currentIntensity = GetPlayerWeight();
		float power = _currentIntensity * Power * this.Bias.Evaluate(_currentIntensity);
		// At or below 0.01 the fog is only disabled, and setup waits for a later tick.
		if (power <= 0.01f)
		{
			if ((bool)_fog)
			{
				_fog.enabled = false;
			}
			return;
		}
		if (_fog == null)
		{
			_fog = _cam.gameObject.GetComponent<LegacyGlobalFog>();
			if (!_fog)
			{
				_fog = _cam.gameObject.AddComponent<LegacyGlobalFog>();
				_ownsFog = true;
			}
			_fog.startDistance = 0f;
			_fog.distanceFog = true;
			_fog.heightFog = true;
			_fog.height = 30f;
		}
		_fog.enabled = true;
		_fog.FogColor = FogColor;
		_fog.heightDensity = power;
	}
}
