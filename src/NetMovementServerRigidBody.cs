/*
 * Decides on the server when a physics object's pose must be sent. On each Tick it asks
 * CheckSleeping whether the body has settled. While the body moves, a proxy update is flagged
 * every tick; when it first settles, one rest update is flagged. With ForceReRest set, rest
 * updates are flagged again once it has been still for more than 20 seconds. Whenever an update is
 * due, the pose is captured, and both Write methods send that captured pose and clear the flags.
 */
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

public class NetMovementServerRigidBody : NetworkEntityComponentBase {

    private Transform _transform;
    private Rigidbody _rigidbody;

    private bool _sleeping;

    public bool ForceReRest;

    private Vector3 _lastVelocity;

    //Try to reduce cost on server by not updating
    //things as often.
    public bool NeedsProxyUpdate;
    public bool NeedsRestUpdate;

    private Vector3 _lastUpdatePosition;

    private float _positionStampTime;

    private Quaternion _lastUpdateRotation;

    public void Awake() {
        _transform = transform;
        _rigidbody = GetComponent<Rigidbody>();
    }

    protected override void NetworkStart() {
        _sleeping = false;


        NeedsProxyUpdate = false;
        _lastVelocity = Vector3.zero;
        NeedsRestUpdate = false;

        _lastUpdatePosition = _transform.position;
        _lastUpdateRotation = _transform.rotation;

        base.NetworkStart();


        _rigidbody.isKinematic = false;
    }


    public void FixedUpdate() {
        _lastVelocity += Physics.gravity * Time.deltaTime;
    }

    public void WriteProxyUpdate(BitStream stream) {
        stream.WriteVector3(_lastUpdatePosition);
        stream.WriteQuaternion(_lastUpdateRotation);

        NeedsProxyUpdate = false;
    }

    public void WriteRestUpdate(BitStream stream) {
        stream.WriteVector3(_lastUpdatePosition);
        stream.WriteQuaternion(_lastUpdateRotation);

        NeedsRestUpdate = false;
        NeedsProxyUpdate = false;
    }

    public void Tick(float tickSize) {

        if (!CheckSleeping()) {
            if (_sleeping) {
                _sleeping = false;
            }

            NeedsProxyUpdate = true;

        } else if (!_sleeping) {
            NeedsRestUpdate = true;
            _sleeping = true;
        } else if (ForceReRest && Time.time - _positionStampTime > 20) {
            NeedsRestUpdate = true;
        }


        // The pose is captured only when something will be sent, so the write that follows sends
        // this snapshot.
        if ((NeedsProxyUpdate || NeedsRestUpdate)) {
            _lastUpdatePosition = _transform.position;
            _lastUpdateRotation = _transform.rotation;
        }
    }

    /// <summary>
    /// Determine if this rigidbody should sleep.
    /// </summary>
    /// <returns></returns>
    public bool CheckSleeping() {
        if (_rigidbody.IsSleeping()) {
            return true;
        }

        // A move of less than about 0.055 units (0.003 squared) counts as still, and after more
        // than 4 seconds still the body is treated as asleep. Any larger move restamps the
        // reference position and time.
        if (Vector3.SqrMagnitude(_transform.position - _lastUpdatePosition) < 0.003f) {
            if (Time.time - _positionStampTime > 4) {
                return true;
            }

        } else {
            _lastUpdatePosition = _transform.position;
            _positionStampTime = Time.time;
        }
        // This check also runs while the body is moving; outside -3000 to 10000 in height the
        // object is network-destroyed, and false is still returned.
        if (_lastUpdatePosition.y < -3000f ||
            _lastUpdatePosition.y > 10000) {
            // Workaround for physics bug leading to objects
            // being sent into the air.
            Debug.Log("Object out of bounds, destroying " + name);
            Singleton<NetworkManager>.Instance.NetDestroy(networkView);
        }


        return false;
    }
}
