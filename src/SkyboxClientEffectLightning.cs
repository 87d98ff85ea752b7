/*
 * Fires lightning at random, each tick with probability TargetFrequency times the player weight
 * (0.01 at half weight gives 0.005), keeping the object aimed at the player. A strike flashes the
 * attached Light at the weighted intensity and fades it, plays a pooled clip and starts the
 * attached audio source after a distance-based delay. Initialise must run first, since it fetches
 * the Light.
 */
using UnityEngine;
using System.Collections;

public class SkyboxClientEffectLightning : SkyboxClientEffectSimple {
	public float TargetFrequency = 0.01f;
	public float Intensity = 1f;
	private Light _light;
	private float _weightedIntensity;
	private float _frequency;
	
	public override void Tick(float deltaTime) {
		if (WeatherEffector.Player == null)
		{
			return;
		}
		float w = GetPlayerWeight();
		_frequency = TargetFrequency * w;
		_weightedIntensity = Intensity * w;
		transform.LookAt(WeatherEffector.Player.transform.position);
		float value = Random.value;
		if (value < _frequency) {
			StartCoroutine(Strike());
		}
	}

	private IEnumerator Strike() {
		if (WeatherEffector.Player == null)
		{
			yield break;
		}
		float dist = Vector3.Distance(WeatherEffector.Player.transform.position, transform.position);
		// Sound is delayed by distance over 300, so at 600 units it starts after 2 seconds.
		GetComponent<AudioSource>().PlayDelayed(dist / 300f);
		_light.enabled = true;
		_light.intensity = _weightedIntensity;
		Singleton<AudioClipManager>.Instance.PlayClipFromPool(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.Lightning), transform.position);
		// The fade removes a tenth of Intensity per frame, so at full weight the flash lasts about
		// ten frames.
		while (_light.intensity > 0f) {
			_light.intensity -= (this.Intensity / 10f);
			yield return null;
		}
		yield break;
	}

	private void ThunderClap() {
		
	}

	protected override void Initialise() {
		_light = GetComponent<Light>();
		_light.intensity = this.Intensity;
		_light.enabled = false;
		_frequency = 0;
	}

	public override void Teardown() {
		Destroy(this._light);
	}
}
