using UnityEngine;

/// <summary>
/// Server-side drive of a wheeled vehicle. Each physics step every CustomWheelCollider finds its
/// contact and applies suspension and grip; the motor then pushes grounded wheels forward with
/// ThrottleTorque (divided by the gear in use, cut off at TopSpeed) and turns the body at up to
/// SteerTorque degrees a second. Throttle and Steer (-1..1) and Brake come from the controller.
/// </summary>
public class VehicleMotor4Wheel : MonoBehaviour
{
    public CustomWheelCollider[] WheelArray = new CustomWheelCollider[0];
    public int GearCount = 1;
    public float ThrottleTorque = 1000f;
    public float SteerTorque = 45f;
    public float TopSpeed = 15f;
    public float TractionScale = 1f;

    public float Throttle;
    public float Steer;
    public bool Brake;

    private Rigidbody _rigidbody;
    private bool _wheelsStarted;

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// The wheels switch themselves off on network instantiation; the next step switches them on.
    /// </summary>
    public void OnNetInstantiate()
    {
        _wheelsStarted = false;
    }

    private void FixedUpdate()
    {
        if (!uLink.Network.isServer || _rigidbody == null)
        {
            return;
        }
        if (!_wheelsStarted)
        {
            for (int i = 0; i < WheelArray.Length; i++)
            {
                WheelArray[i].InitializeWheel(transform);
                WheelArray[i].SetEnabled(true);
            }
            _wheelsStarted = true;
        }

        float forwardSpeed = Vector3.Dot(_rigidbody.velocity, transform.forward);
        float gearSpan = TopSpeed / Mathf.Max(1, GearCount);
        int gear = Mathf.Clamp(1 + Mathf.FloorToInt(Mathf.Abs(forwardSpeed) / Mathf.Max(gearSpan, 0.01f)), 1, Mathf.Max(1, GearCount));
        bool belowTopSpeed = Mathf.Abs(forwardSpeed) < TopSpeed || Mathf.Sign(forwardSpeed) != Mathf.Sign(Throttle);
        float torque = belowTopSpeed ? Throttle * ThrottleTorque / gear : 0f;

        Vector3 level = Vector3.Scale(_rigidbody.velocity, new Vector3(1f, 0f, 1f));
        float speed = level.magnitude;
        int grounded = 0;
        for (int i = 0; i < WheelArray.Length; i++)
        {
            var wheel = WheelArray[i];
            wheel.Input.Torque = torque;
            wheel.Input.BrakeAmount = Brake ? 1f : 0f;
            wheel.Input.TractionScale = TractionScale;
            wheel.Input.SuspensionScale = 1f;
            wheel.Input.AntiRollCompressionAmount = wheel.AxleSibling != null ? wheel.AxleSibling.Output.SuspensionCompression : wheel.Output.SuspensionCompression;
            wheel.CalculateContacts();
            wheel.ApplyForces();
            if (wheel.Output.IsGrounded)
            {
                grounded++;
                if (!Brake && !Mathf.Approximately(torque, 0f))
                {
                    _rigidbody.AddForceAtPosition(transform.forward * torque * TractionScale / WheelArray.Length, wheel.transform.position);
                }
            }
        }

        // The wheels' grip in a turn takes the body no faster along the ground than the top speed;
        // the suspension's lift is left alone.
        level = Vector3.Scale(_rigidbody.velocity, new Vector3(1f, 0f, 1f));
        if (level.magnitude > Mathf.Max(speed, TopSpeed))
        {
            _rigidbody.velocity = level.normalized * Mathf.Max(speed, TopSpeed) + Vector3.up * _rigidbody.velocity.y;
        }

        if (grounded > 0)
        {
            var spin = _rigidbody.angularVelocity;
            // Turning needs speed and reverses when backing up.
            spin.y = Steer * SteerTorque * Mathf.Deg2Rad * Mathf.Clamp(forwardSpeed / 2f, -1f, 1f);
            _rigidbody.angularVelocity = spin;
        }
    }
}
