/*
 * Ties a particle system's emission and material tint to the player's weight in the effect.
 * Initialise records the authored emission rate as the full-weight target and, when tinting or
 * alpha scaling is on, gathers the distinct materials of child renderers. Each tick sets their
 * _TintColor from DayColor, optionally times the sky ambient colour and with alpha shaped by
 * AlphaBias. It can also turn the object toward the player horizontally and snap it back to parent
 * plus Offset when too far.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkyboxClientEffectSimpleParticle : SkyboxClientEffectSimple {
	public AnimationCurve AlphaBias = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.75f, 1f));
	public AnimationCurve ColorChange = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
	public float DistanceLimit = 100f;
	public Color DayColor;
	public bool ScaleAlpha = true;
	public bool TintOverTime = true;
	public bool LimitDistance;
	public bool RotateTowardsPlayerXZ;
	public bool Slave;
	public bool UseAmbient = true;
	private List<Material> _mats;
	private ParticleSystem _particleSystem;
	private float _targetEmissionRate;

	protected override void Initialise() {
		if (!_particleSystem) {
			_particleSystem = GetComponent<ParticleSystem>();
		}
		_targetEmissionRate = _particleSystem.emissionRate;
		if (!ScaleAlpha && !TintOverTime) {
			return;
		}
		_mats = new List<Material>();
		Renderer[] rs = GetComponentsInChildren<Renderer>();
		for (int i = 0; i < rs.Length; i++) {
			// Renderer.material gives per-renderer instances, so tinting leaves shared assets
			// alone; Contains drops only repeats of the same instance.
			Material m = rs[i].material;
			if (!_mats.Contains(m) && m) {
				_mats.Add(m);
			}
		}
	}

	public override void Teardown() {
		if ((bool)_particleSystem)
		{
			_particleSystem.emissionRate = 0f;
		}
	}

	public override void Tick(float time) {
		if (WeatherEffector.Player == null)
		{
			return;
		}
		float playerWeight = GetPlayerWeight();
		if (playerWeight < 0.01f) {
			// At low weight emission stops at once and the tint is left as it was.
			_particleSystem.emissionRate = 0f;
			return;
		}
		Color color = DayColor;
		if (UseAmbient) {
			color *= TOD_Sky.Instance.AmbientColor;
		}
		if (ScaleAlpha) {
			color = new Color(color.r, color.g, color.b, color.a * AlphaBias.Evaluate(GetPlayerWeight()));
		}
		if (TintOverTime) {
			for (int i = 0; i < _mats.Count; i++) {
				_mats[i].SetColor("_TintColor", color);
			}
		}
		if (RotateTowardsPlayerXZ) {
			transform.LookAt(new Vector3(WeatherEffector.Player.transform.position.x, transform.position.y, WeatherEffector.Player.transform.position.z));
		}
		if (LimitDistance) {
			float dist = (transform.position - WeatherEffector.Player.transform.position).sqrMagnitude;
			// Squared distances are compared, so the default limit of 100 is checked as 10000.
			if (dist > DistanceLimit * DistanceLimit) {
				transform.position = transform.parent.position + Offset;
			}
		}
		// A slave keeps the rate set elsewhere; only the low-weight branch above zeroes it.
		if (!Slave) {
			// Half weight with an authored rate of 40 emits 20.
			_particleSystem.emissionRate = playerWeight * _targetEmissionRate;
		}
	}
}
