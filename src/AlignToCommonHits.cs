/*
 * Tilts the object once at start to the average surface normal found by downward raycasts from
 * offset points, can randomize its yaw, then removes this component on the first Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class AlignToCommonHits : MonoBehaviour
{
	public Vector3[] Points;
	public LayerMask Mask;
	public float RayDistance = 1.0f;
	public bool RandomSpin = true;

	void Start()
	{	
		List<Vector3> normals = new List<Vector3>();
		foreach(Vector3 localPoint in Points)
		{
			RaycastHit hit;
			// Offsets are added in world axes, ignoring the transform's rotation, and rays run
			// along the object's current down.
			if(Physics.Raycast(this.transform.position + localPoint, -this.transform.up, out hit, RayDistance, Mask))
			{
				normals.Add(hit.normal);
			}
		}
		
		Vector3 upNormal = Vector3.zero;
		foreach(Vector3 normal in normals)
		{
			upNormal += normal;
		}
		upNormal /= (float)normals.Count;
		
		// With no hits, world up replaces the average.
		if(normals.Count == 0)
		{
			upNormal = Vector3.up;
		}
		
		// The averaged normal becomes the forward axis, with Vector3.back as the up hint.
		this.transform.rotation = Quaternion.LookRotation(upNormal, Vector3.back);
		
		if(RandomSpin)
			this.transform.eulerAngles = new Vector3(this.transform.eulerAngles.x, Random.Range(0f, 360f), this.transform.eulerAngles.z);
	}
	
	void OnDrawGizmos()
	{
		if(Points == null)
			return;
		
		for(int i=0; i<Points.Length; i++)
		{
			Debug.DrawLine(this.transform.position + Points[i], this.transform.position + Points[i] - this.transform.up * RayDistance);
		}
	}
	
	// dont need this anymore
	void Update()
	{
		GameObject.Destroy(this);
	}
}
