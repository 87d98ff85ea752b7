/*
 * Plays a weighted ambient sound whose weight follows the player's weight in the effect; the
 * source is created from Non3DSoundManager on the first tick with weight of at least 0.01 and
 * removed on Teardown. With UseRaycast set, a multiplier eases toward RaycastScale while the
 * player is out of local wind, or while a 50-unit ray along RaycastDirection hits RaycastMask, and
 * back toward 1 otherwise.
 */
using UnityEngine;

public class SkyboxClientEffectAudio : SkyboxClientEffectSimple {
	public AudioClip Clip;
	public float RaycastScale = 0.5f;
	public bool UseRaycast;
	public bool UseLocalWind;
	public Vector3 RaycastDirection;
	public LayerMask RaycastMask;
	public WeightedAudioSource.AmbientBlendType BlendType = WeightedAudioSource.AmbientBlendType.Overlay;
	private WeightedAudioSource _audio;
	private float _currentVolume;
	private float _currentVolumeMultiplier = 1f;

	protected override void Initialise() {
		_currentVolumeMultiplier = 1f;
	}

	public override void Teardown() {
		if (_audio != null)
		{
			Singleton<Non3DSoundManager>.Instance.RemoveAmbientSource(_audio);
		}
	}

	public override void Tick(float deltaTime) {
		if (WeatherEffector.Player == null)
		{
			return;
		}
		_currentVolume = GetPlayerWeight();
		// Below 0.01 the tick returns early, so the source keeps its last weight rather than being
		// set to zero.
		if (_currentVolume < 0.01f) {
			return;
		}
		if (_audio == null)
		{
			_audio = Singleton<Non3DSoundManager>.Instance.CreateAmbientSource(Clip);
			_audio.Type = BlendType;
		}
		Vector3 pos = WeatherEffector.Player.transform.position;
		if (UseRaycast)
		{
			if (UseLocalWind)
			{
				if (!Effector.IsInWind(pos))
				{
					// Each tick closes a tenth of the gap: from 1 toward 0.5 the multiplier reads
					// 0.95, then 0.905.
					_currentVolumeMultiplier = Mathf.Lerp(_currentVolumeMultiplier, RaycastScale, 0.1f);
				}
				else
				{
					_currentVolumeMultiplier = Mathf.Lerp(_currentVolumeMultiplier, 1f, 0.1f);
				}
			}
			else
			{
				Debug.DrawLine(pos, pos + RaycastDirection, new Color(1f, 0f, 0f, 0.3f));
				RaycastHit h;
				if (Physics.Raycast(pos, RaycastDirection, out h, 50f, RaycastMask.value))
				{
					Debug.DrawLine(pos, h.point, Color.green);
					_currentVolumeMultiplier = Mathf.Lerp(_currentVolumeMultiplier, RaycastScale, 0.1f);
				}
				else
				{
					_currentVolumeMultiplier = Mathf.Lerp(_currentVolumeMultiplier, 1f, 0.1f);
				}
			}
		}
		_audio.Weight = _currentVolume * _currentVolumeMultiplier;
	}
	
	void OnDrawGizmos()
	{
		if (UseRaycast)
		{
			Gizmos.DrawLine(this.transform.position, this.transform.position + RaycastDirection);
		}
	}
}
