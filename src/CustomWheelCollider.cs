/*
 * Simulates one raycast wheel that pushes on a shared Rigidbody. CalculateContacts casts down from
 * the wheel, caches the hit and fills Output. ApplyForces then turns that cached state into a
 * suspension force plus smoothed friction and applies it at the wheel position. InitializeWheel
 * must run first to supply the body, and each step must call CalculateContacts before ApplyForces.
 * SetEnabled switches the whole wheel off by zeroing Radius and resetting its contact state.
 */
using UnityEngine;

public class CustomWheelCollider : MonoBehaviour
{
	public float Radius = 0.5f;

	public float SuspensionDistance = 0.5f;

	public float SuspensionSpring = 8000f;

	public float SuspensionDampening = 1000f;

	public float ForwardFriction = 100f;

	public float SidewaysFriction = 100f;

	public float FrictionTorque = 10f;

	public float HandBrakeTorque = 999f;

	public float Mass = 10f;

	public float Inertia = 2f;

	public CustomWheelColliderOuput Output;

	public CustomWheelColliderInput Input;

	private Rigidbody _rigidbody;

	private Transform _transform;

	private Transform _tireTransform;

	private RaycastHit _cachedGroundHit;

	private Vector3 _cachedPosition;

	private Quaternion _cachedBodyRotation;

	private Vector3 _cachedDownVector;

	private Vector3 _velocityAtWheel;

	private float _compression;

	private Vector3 _localWheelVelocity;

	[HideInInspector]
	public CustomWheelCollider AxleSibling;

	private Vector3 _roadForce;

	public bool IsFront;

	private bool _isEnabled;

	private float _savedRadius;

	private Vector3 _surfaceForward;

	public float m_WheelRoadForceDamping = 0.5f;

	public CustomWheelCollider()
	{
		Output = new CustomWheelColliderOuput();
		Input = new CustomWheelColliderInput();
	}

	public void Awake()
	{
		_transform = base.transform;

		// Creates a child frame at the wheel's origin; slip, surface forward and friction are all
		// expressed in its axes.
		GameObject tireObj = new GameObject("TireTrans");
		_tireTransform = tireObj.transform;
		_tireTransform.parent = _transform;
		_tireTransform.localPosition = Vector3.zero;
	}

	public void OnNetInstantiate()
	{
		// Networked instances start disabled, so CalculateContacts and ApplyForces do nothing
		// until SetEnabled(true) is called.
		SetEnabled(false);
	}

	public void InitializeWheel(Transform controller)
	{
		// The wheel pushes on the controller's Rigidbody, not on its own. Every physics method
		// reads _rigidbody, so this call must come first.
		_rigidbody = controller.GetComponent<Rigidbody>();
	}

	public void CalculateContacts()
	{
		if (!_isEnabled)
		{
			return;
		}

		_cachedPosition = _transform.position;
		_cachedBodyRotation = _rigidbody.rotation;
		_cachedDownVector = _cachedBodyRotation * Vector3.down;
		int mask = 6365185;

		// The ray reaches SuspensionDistance + Radius, so with the defaults 0.5 + 0.5, any contact
		// up to 1 unit below the wheel counts as grounded.
		Output.IsGrounded = Physics.Raycast(_cachedPosition, _cachedDownVector, out _cachedGroundHit, SuspensionDistance + Radius, mask);
		if (Output.IsGrounded)
		{
			// Removes the tire radius to get the suspension length, floored at 0.01. Example: a
			// hit at 0.8 with Radius 0.5 gives 0.3.
			_cachedGroundHit.distance = Mathf.Max(_cachedGroundHit.distance - Radius, 0.01f);
			Vector3 tireSpaceNormal = _tireTransform.InverseTransformDirection(_cachedGroundHit.normal);

			_velocityAtWheel = _rigidbody.GetPointVelocity(_cachedPosition);

			Output.GroundNormal = _cachedGroundHit.normal;
			// (0, -n.z, n.y) is the normal rotated about the tire's local x axis. Its dot product
			// with the normal is zero, so it lies along the ground and stays square to the axle.
			_surfaceForward = new Vector3(0f, -tireSpaceNormal.z, tireSpaceNormal.y);
			Output.SurfaceForward = _tireTransform.TransformVector(_surfaceForward);
			// This is the cosine between the ground normal and tire up, clamped so that steep or
			// inverted contacts scale the suspension force toward zero.
			Output.SurfaceAlignmentFactor = Mathf.Clamp01(Vector3.Dot(tireSpaceNormal, Vector3.up));
			_localWheelVelocity = _tireTransform.InverseTransformDirection(_velocityAtWheel);
			Output.TireSlip = _localWheelVelocity;
			// Example: a distance of 0.3 with SuspensionDistance 0.5 gives a compression of 1 -
			// 0.6 = 0.4.
			Output.SuspensionCompression = 1f - Mathf.Clamp01(_cachedGroundHit.distance / SuspensionDistance);
		}
		else
		{
			// When airborne, contact state is cleared so that stale slip and compression don't
			// carry into ApplyForces.
			FullExtension();
		}
	}

    public void ApplyForces()
    {
        if(!_isEnabled)
        {
            return;
        }
        
        if (Output.IsGrounded)
        {
			// This is a low-pass filter: with damping 0.5, the force is half this step's friction
			// and half the previous value. While airborne, _roadForce keeps its last value.
			_roadForce = (GetRoadForceSimple() * (1f - m_WheelRoadForceDamping)) + (_roadForce * m_WheelRoadForceDamping);
			_rigidbody.AddForceAtPosition(GetSuspensionForce() + ((_roadForce * Input.TractionScale)), _cachedPosition);
        }

		// Converts forward speed to revolutions per minute using the circumference. Radius 0.5
		// gives about 3.14, so 3.14 m/s forward yields 60 RPM; a brake above 0.8 reports zero.
		Output.RPM = Input.BrakeAmount > 0.8f ? 0 : ((Output.TireSlip.z / (Radius * 2f * Mathf.PI)) * 60f);
    }

	private Vector3 GetRoadForceSimple()
    {
		Vector3 localForce = Vector3.zero;
		// Vertical velocity is dropped so that only sliding across the ground plane is resisted.
		Vector3 slip = new Vector3(_localWheelVelocity.x,0,_localWheelVelocity.z);

		//Emulates hand brake
		if(Input.BrakeAmount > 0.5f)
        {
			// Friction opposes the whole planar slip direction, so forward rolling is resisted
			// too. The zero check avoids dividing by a zero magnitude when the wheel is still.
			float mag = slip.magnitude;
			if(!Mathf.Approximately(mag, 0))
            {
				localForce += (slip / mag) * GetFrictionForceAmount(mag);
			}
        }
        else
        {
			// Without the brake, only sideways (local x) slip is resisted, and rolling along z is
			// free.
			localForce += Vector3.right * GetFrictionForceAmount(_localWheelVelocity.x);
		}

		return _tireTransform.TransformDirection(localForce);
    }

	/// <summary>
	/// Blends a force proportional to velocity with a constant SidewaysFriction force against its
	/// sign, using TractionFactor. WheelTractionCoeficient 1 gives the proportional term alone and
	/// 0 gives the constant term alone. The result scales with body mass and frame time.
	/// </summary>
	public float GetFrictionForceAmount(float velocity, float tractionOffset = 0)
	{
		float frictionRatio = -Mathf.Sign(velocity) * SidewaysFriction;
		float simpleFriction = -velocity * Input.StaticFrictionCoeficient;
		Output.TractionFactor = 1f - Input.WheelTractionCoeficient;
		return Mathf.Lerp(simpleFriction, frictionRatio, Output.TractionFactor) * _rigidbody.mass * Time.deltaTime;
	}

	public Vector3 GetSuspensionForce()
	{
		float lastCompression = _compression;
		// This overwrites _compression, so it must run once per step: the change since the
		// previous call drives the damping.
		_compression = 1f - Mathf.Clamp01(_cachedGroundHit.distance / SuspensionDistance);
		// The compression rate is converted to distance per second and scaled by
		// SuspensionDampening. Subtracting it below makes it oppose suspension motion in either
		// direction.
		float dCompression = (lastCompression - _compression) * SuspensionDistance / Time.deltaTime * SuspensionDampening;
		// Example: compression 0.4 against an AntiRollCompressionAmount of 0.5 gives a ratio of
		// 0.8 and a multiplier of 0.32, so the spring force is 2560 with the default 8000.
		float antiRollMultiplyer = _compression * Mathf.Clamp(_compression / Mathf.Max(0.01f, Input.AntiRollCompressionAmount), 0.1f, 1.1f);
		float springForce = antiRollMultiplyer * SuspensionSpring;
		// The force points along body up unless UseTerrainNormal is set. Dividing by 1000 and
		// multiplying by mass makes the tuning relative to the body's weight.
		Vector3 suspensionForce = (springForce - dCompression) * ((!Input.UseTerrainNormal) ? (-_cachedDownVector) : _cachedGroundHit.normal) / 1000f * _rigidbody.mass;
		// Records the magnitude before the alignment factor and SuspensionScale are applied.
		Output.SuspensionForceAmount = suspensionForce.magnitude;
		return suspensionForce * Output.SurfaceAlignmentFactor * Input.SuspensionScale;
	}

	public void OnDrawGizmosSelected()
	{
		// The ray colour shifts from green to red as compression rises, and the magenta line shows
		// SurfaceForward at the last hit.
		Gizmos.color = Color.Lerp(Color.green, Color.red, _compression);
		Gizmos.DrawLine(_cachedPosition, _cachedPosition + _cachedDownVector * (SuspensionDistance + Radius));
		Gizmos.color = Color.magenta;
		if (_tireTransform != null)
		{
			Gizmos.DrawLine(_cachedGroundHit.point, _cachedGroundHit.point + Output.SurfaceForward);
		}
	}

	internal void SetEnabled(bool isEnabled)
	{
		_isEnabled = isEnabled;

		if(!_isEnabled)
        {
			// Radius is saved only when positive, so disabling twice keeps the original value. A
			// zero Radius also shortens the ground ray to SuspensionDistance.
			if (Radius > 0f)
			{
				_savedRadius = Radius;
			}
			Radius = 0;
			Output.RPM = 0;

			FullExtension();
		}
		else if (Radius == 0f && _savedRadius > 0f)
		{
			Radius = _savedRadius;
		}
	}

	/// <summary>
	/// Resets the wheel to an unloaded, airborne state with flat ground and the wheel's forward as
	/// the surface direction.
	/// </summary>
	private void FullExtension()
	{
		Output.IsGrounded = false;
		Output.SuspensionForceAmount = 0f;
		_compression = 0f;
		Output.TireSlip = Vector3.zero;
		_velocityAtWheel = Vector3.zero;
		Output.GroundNormal = Vector3.up;
		Output.SurfaceForward = _transform.forward;
		_localWheelVelocity = Vector3.zero;
		Output.SuspensionCompression = 0f;
	}
}
