/*
 * Adds a screen overlay to the main camera and destroys it on Teardown or destruction. Each tick
 * its intensity is the smoothed player weight times a slow time-based wave times Power.
 */
using UnityEngine;

using UnityStandardAssets.ImageEffects;

public class SkyboxClientEffectCameraOverlay : SkyboxClientEffectSimple {
	public float Power = 0.3f;
	public Texture OverlayTexture;
	public ScreenOverlay.OverlayBlendMode BlendMode;
	private Camera _cam;
	private ScreenOverlay _overlay;
	private float _currentIntensity;

	protected override void Initialise() {
		_cam = Camera.main;
		_overlay = _cam.gameObject.AddComponent<ScreenOverlay>();
		_overlay.texture = OverlayTexture;
		_overlay.blendMode = BlendMode;
		_overlay.intensity = 0;
	}

	public override void Teardown() {
		Destroy(_overlay);
	}

	public override void Tick(float deltaTime) {
		if (_overlay == null) {
			return;
		}
		_currentIntensity = Mathf.Lerp(_currentIntensity, GetPlayerWeight(), 0.5f);
		// Each factor lies in [-1, 1], so the wave stays within ±1/3; negative values disable the
		// overlay, making it pulse on and off.
		float n = Mathf.Sin(Time.time) * Mathf.Cos(Time.time / 10) * Mathf.Sin(Time.time / 5) / 3;
		float i = _currentIntensity * n * Power;
		_overlay.enabled = i > 0;
		_overlay.intensity = Mathf.Clamp(i, 0, 1);
	}

	public override void OnDestroy()
	{
		Destroy(_overlay);
	}
}
