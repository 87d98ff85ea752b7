/*
 * Starts the attached particle system when drawing begins and stops it 0.14 seconds after drawing
 * ends; Start must run first to find that particle system.
 */
using UnityEngine;
using System.Collections;
using uLink;

public class DrawBackAdapterGlowHand : DrawBackAdapter {

	ParticleSystem _particles;
	// Use this for initialization
	public void Start () {
		_particles = this.GetComponent<ParticleSystem>();
	}
	
	public override void SetDrawback(bool drawing)
	{
		if (drawing)
		{
			_particles.Play();
		}else
		{
			StartCoroutine(DelayStop());
		}
	}
	public IEnumerator DelayStop()
	{
		yield return new WaitForSeconds(0.14f);
		_particles.Stop();
	}
	public override void Launch()
	{

	}
}
