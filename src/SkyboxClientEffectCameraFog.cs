/*
 * Adds a fog component to the main camera on Initialise and destroys it on Teardown. Each tick
 * intensity moves halfway toward the player weight and sets the height density; the fog is off at
 * zero.
 */
using UnityEngine;

public class SkyboxClientEffectCameraFog : SkyboxClientEffectSimple {
	public Color FogColor;
	[Range(0f, 10f)]
	public float TargetDensity = 5f;
	private Camera _cam;
	private LegacyGlobalFog _fog;
	private float _currentIntensity;
	
	protected override void Initialise() {
		_cam = Camera.main;
		_fog = _cam.gameObject.AddComponent<LegacyGlobalFog>();
		_fog.FogColor = FogColor;
		_fog.UseRadialDistance = true;
	}

	public override void Teardown() {
		Destroy(_fog);
	}

	public override void Tick(float deltaTime) {
		_currentIntensity = Mathf.Lerp(_currentIntensity, GetPlayerWeight(), 0.5f);
		float n = _currentIntensity * TargetDensity;
		_fog.enabled = n > 0;
		_fog.heightDensity = Mathf.Clamp(n, 0, 10f);
	}
}
