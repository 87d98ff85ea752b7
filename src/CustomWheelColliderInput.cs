/*
 * Per-wheel tuning that CustomWheelCollider reads each step: brake, traction and suspension
 * scales, the anti-roll threshold and the friction blend coefficients.
 */
using System;

[Serializable]
public class CustomWheelColliderInput
{
	public float Torque;

	public float BrakeAmount;

	public float AntiRollCompressionAmount;

	public float TractionScale;

	public float SuspensionScale;

	public bool UseTerrainNormal;

	public float ForceCoefficient = 1f;

	public float WheelTractionCoeficient = 1f;

	public float StaticFrictionCoeficient = 1000f;

	public float StaticFrictionFadeStart = 0.3f;

	public float StaticFrictionFadeEnd = 0.5f;
}
