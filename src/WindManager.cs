/*
 * Every ThinkSpeed seconds sums AmbientWind with each registered contributor's player wind, points
 * the WindZone along the sum and sets its strengths from the sum's length. A WindZone must be on
 * the same object.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindManager : Singleton<WindManager>
{
	private WindZone _windZone;
	private List<IWindContributor> _windContributors;
	public Vector3 AmbientWind;
	public float ThinkSpeed = 0.1f;

	public override void Awake()
	{
		base.Awake();
		this._windZone = base.GetComponent<WindZone>();
		this._windContributors = new List<IWindContributor>();
		// The interval is read once here, so later ThinkSpeed changes do not alter it.
		base.InvokeRepeating("Think", this.ThinkSpeed, this.ThinkSpeed);
	}

	private void Think()
	{
		if (_windContributors == null)
		{
			return;
		}
		var v = AmbientWind;
		for (int i = 0; i < _windContributors.Count; i++)
		{
			v += _windContributors[i].GetPlayerWind();
		}
		// A zero vector has no look direction, so in still air the rotation keeps its last value.
		if (v.magnitude > 0f)
		{
			this._windZone.transform.rotation = Quaternion.LookRotation(v);
		}
		float str = v.magnitude;
		// A summed length of 2 gives main 2.4, turbulence 1.2, pulse magnitude 0.8 and pulse
		// frequency 6.
		this._windZone.windMain = str * 1.2f;
		this._windZone.windTurbulence = str * 0.6f;
		this._windZone.windPulseMagnitude = str * 0.4f;
		this._windZone.windPulseFrequency = str * 3f;
	}

	public void RegisterWindContributor(IWindContributor windContributor)
	{
		_windContributors.Add(windContributor);
	}

	public void DeregisterWindContributor(IWindContributor windContributor)
	{
		_windContributors.Remove(windContributor);
	}
}
