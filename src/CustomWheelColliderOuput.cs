/*
 * Per-wheel results that CustomWheelCollider writes during contact and force passes: contact,
 * slip, suspension load, traction and RPM.
 */
using System;
using UnityEngine;

[Serializable]
public class CustomWheelColliderOuput
{
	public Vector3 TireSlip;

	public float RPM;

	public bool IsGrounded;

	public float SuspensionForceAmount;

	public Vector3 GroundNormal;

	public float SuspensionCompression;

	public float TractionFactor;

	public Vector3 SurfaceForward;

	public float SurfaceAlignmentFactor;
}
