/*
 * Banks this object around its own z axis according to how fast the yaw of the Transform field
 * changes each frame.
 */
using UnityEngine;

public class BankingRotator : MonoBehaviour 
{
    public float TiltLimit = 20;
    public Transform Transform;

    private float _deltaRoll;
    private float _lastRoll;

    private Transform _transform;

	private void Start ()
	{
        _deltaRoll = 0;
        _transform = GetComponent<Transform>();
        _lastRoll = Transform.eulerAngles.y;
    }
	
	private void Update () 
    {
        float newRoll = Transform.rotation.eulerAngles.y;
        _deltaRoll = _lastRoll - newRoll;

        // _deltaRoll is the old yaw minus the new yaw, so a 1 degree drop aims for 20 degrees of
        // roll at the default TiltLimit. The Lerp step is deltaTime/10, about 0.0017 at 60 fps,
        // and the result is clamped to ±45.
        _transform.eulerAngles = new Vector3(_transform.eulerAngles.x, _transform.eulerAngles.y, Mathf.Clamp(Mathf.Lerp(Mathf.DeltaAngle(0, _transform.eulerAngles.z), _deltaRoll * TiltLimit, Time.deltaTime / 10.0f), -45, 45));

        _lastRoll = newRoll;
    }
}
