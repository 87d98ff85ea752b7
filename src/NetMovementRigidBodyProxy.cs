/*
 * Plays back server-simulated rigid bodies on peers. Each update stores a position, rotation and
 * resting flag into the history slot for its tick. UpdateToTick interpolates between the two
 * slices around the current entity time and stops moving the body once it lands on a resting
 * slice. A moving update that arrives while the proxy is resting wakes it through UnRest, which
 * pulls the older slice's time forward so interpolation resumes from there.
 */
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

/// <summary>
/// History slot contents; Reset lets slots be reused by returning them to the origin, identity
/// rotation and not resting.
/// </summary>
public class NetMovementRigidBodyProxyState : IResetable {
    public Vector3 Position;
    public Quaternion Rotation;
    public bool IsResting;

    public void Reset() {
        Position = Vector3.zero;
        Rotation = Quaternion.identity;
        IsResting = false;
    }
}

public class NetMovementRigidBodyProxy : NetworkEntityComponentBase {

    private Transform _transform;

    public HistoryBufferNonSeq<NetMovementRigidBodyProxyState> _history;

    public bool IsResting;

    private Vector3 _correctionOffset;

    public void Awake() {
        _history = new HistoryBufferNonSeq<NetMovementRigidBodyProxyState>();
        _transform = GetComponent<Transform>();
    }

    protected override void NetworkStart() {
        base.NetworkStart();

        IsResting = false;

        _history.Clear();
        _correctionOffset = Vector3.zero;
    }

    public void ReadServerUpdate(int time, bool restFrame, BitStream stream, NetworkMessageInfo info) {

        Vector3 updatePosition = stream.ReadVector3();
        Quaternion updateRotation = stream.ReadQuaternion();

        // Any NaN coordinate drops the update before a history slot is claimed.
        if (float.IsNaN(updatePosition.x) ||
            float.IsNaN(updatePosition.y) ||
            float.IsNaN(updatePosition.z)) {
            return;
        }
        NetMovementRigidBodyProxyState timeSlice = _history.GetForSave(time);

        if (timeSlice == null) {
            return;
        }

        timeSlice.Position = updatePosition;
        timeSlice.Rotation = updateRotation;
        timeSlice.IsResting = restFrame;

        // Only a change from resting to moving calls UnRest; resting updates are picked up later
        // by UpdateToTick.
        if (IsResting && !restFrame) {
            UnRest(time);
        }

    }

    private void UnRest(int unRestTime) {
        IsResting = false;

        HistoryBufferTimeContainerNonSeq<NetMovementRigidBodyProxyState> lastSlice;

        HistoryBufferTimeContainerNonSeq<NetMovementRigidBodyProxyState> nextSlice;

        // The return value is ignored; only the older neighbouring slice is used.
        _history.FindTime(networkManager.EntityTimeFluid, out nextSlice, out lastSlice);

        if (lastSlice != null) {
            // Example: an update for tick 100 at entity time 90 moves lastSlice to tick 94, so the
            // blend into the new pose spans at most six ticks; at entity time 97 it becomes 97.
            lastSlice.Time = Mathf.Max(unRestTime - 6f, (float)networkManager.EntityTime);
        }
    }

    public void UpdateToTick(double EntityTimeFluid) {
        int tick = (int)EntityTimeFluid;
        double tickFluid = EntityTimeFluid - tick;
        //This entity is fully at rest and doesn't need interpolation
        if (IsResting) {
            return;
        }

        HistoryBufferTimeContainerNonSeq<NetMovementRigidBodyProxyState> lastSlice;

        HistoryBufferTimeContainerNonSeq<NetMovementRigidBodyProxyState> nextSlice;

        //Lerp between 2 current points

        if (_history.FindTime(EntityTimeFluid, out nextSlice, out lastSlice) ||
            (nextSlice != null && lastSlice != null)) {
            // With the same slice on both sides, the pose snaps to it without the correction
            // offset.
            if (nextSlice == lastSlice) {
                _transform.position = lastSlice.Data.Position;
                _transform.rotation = lastSlice.Data.Rotation;
            } else {

                //workaround
                if (lastSlice.Data.Position.sqrMagnitude < 1 ||
                nextSlice.Data.Position.sqrMagnitude < 1) {
                    return;
                }

                double diff = nextSlice.Time - lastSlice.Time;

                double offsetTick = diff;
                double realTick = tick - lastSlice.Time;
                double realTime = realTick + tickFluid;

                // Same fraction as the character proxy; with slices at 20 and 24 and time 21 it is
                // 1 / 4 = 0.25.
                float lerp = (float)(realTime / offsetTick);

                Vector3 posLerp = Vector3.Lerp(
                    lastSlice.Data.Position,
                    nextSlice.Data.Position,
                    lerp);

                _transform.position = posLerp + _correctionOffset;

                _transform.rotation = Quaternion.Lerp(
                    lastSlice.Data.Rotation,
                    nextSlice.Data.Rotation,
                    lerp);

            }
        } else if (lastSlice != null && lastSlice.Data != null && lastSlice.Data.IsResting == true) {

            _transform.position = lastSlice.Data.Position;
            _transform.rotation = lastSlice.Data.Rotation;
            IsResting = true;
        }
    }

    /// <summary>
    /// Converts to angle and axis, maps angles above 180 to the equal negative angle so the shorter
    /// turn is used, then scales; 270 becomes -90, and a factor of 0.5 gives -45.
    /// </summary>
    private Quaternion ScaleQuaternion(Quaternion input, float scaleFactor) {
        //workaround http://answers.unity3d.com/questions/11474/lerping-quaternions.html
        float angle;
        Vector3 axis;
        input.ToAngleAxis(out angle, out axis);

        if (angle > 180f) {
            angle -= 360f;
        }
        angle *= scaleFactor;
        return Quaternion.AngleAxis(angle, axis);
    }

    /// <summary>
    /// Serverside indicator of if the gameobject is ready to be viewed
    /// </summary>
    /// <returns></returns>
    public bool IsReady() {
        // Ready once the history head index is past 1 or the body is resting.
        return (_history.HeadIndex() > 1 || IsResting);
    }
}
