/*
 * Eases a RectTransform's position and sizeDelta toward target values each frame, snapping to each
 * target and marking it stable once within its tolerance. The Set calls start a new ease unless
 * the target is unchanged, and the Instant variants jump at once. Local selects between local and
 * world position.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILerp : MonoBehaviour
{
    RectTransform _transform;

    public float Speed = 0.1f;
    public float PositionTolerance = 1f;
    public float SizeTolerance = 1f;

    public Vector3 TargetPosition;
    public Vector2 TargetSizeDelta;
    public bool Local;

    public bool _isPositionStable;
    public bool _isSizeDeltaStable;

    private bool _isInit;

    private Vector3 Position
    {
        // Without a RectTransform, reads return zero or one and writes are ignored.
        get { if (!_transform) return Vector3.zero;
            return Local ? _transform.localPosition : _transform.position;
        }
        set { if (!_transform) return;
            if (Local)
                _transform.localPosition = value;
            else _transform.position = value;
        }
    }

    private Vector2 SizeDelta
    {
        get { if (!_transform) return Vector2.one;
            return _transform.sizeDelta;
        }
        set { if (!_transform) return;
            _transform.sizeDelta = value;
        }
    }

    void Awake()
    {
        Init();
    }

    void Init()
    {
        if (_isInit)
            return;
        _transform = GetComponent<RectTransform>();
        // The current values become the targets, so nothing moves until a new target is set; the
        // first Update then finds zero difference and marks both stable.
        TargetPosition = Position;
        TargetSizeDelta = SizeDelta;
        _isInit = true;
    }

    public void SetTargetSizeDelta(Vector2 vec)
    {
        // An equal target leaves the stable flag as it is, so repeated calls with the same value
        // do nothing.
        if (vec == TargetSizeDelta)
            return;
        _isSizeDeltaStable = false;
        TargetSizeDelta = vec;
    }

    public void SetTargetSizeDeltaInstant(Vector2 vec)
    {
        SizeDelta = vec;
        TargetSizeDelta = vec;
        _isSizeDeltaStable = true;
    }

    public void SetTargetPosition(Vector3 vec)
    {
        if (vec == TargetPosition)
            return;
        _isPositionStable = false;
        TargetPosition = vec;
    }

    public void SetPositionInstant(Vector3 position)
    {
        Position = position;
        TargetPosition = position;
        _isPositionStable = true;
    }

    void Update()
    {
        UpdatePosition();
        UpdateScale();
    }

    void UpdatePosition()
    {
        if (_isPositionStable)
            return;
        var dif = Mathf.Abs((TargetPosition - Position).magnitude);
        if (dif > PositionTolerance)
        {
            // Vector3.Lerp clamps its factor to 1, so Speed 0.1 at 30 fps closes a third of the
            // gap, and any factor at or above 1 reaches the target in one frame.
            Position = Vector3.Lerp(Position, TargetPosition,  Speed * Time.deltaTime * 100f);
        }
        else
        {
            Position = TargetPosition;
            _isPositionStable = true;
        }
    }

    void UpdateScale()
    {
        if (_isSizeDeltaStable)
            return;
        var dif = Mathf.Abs((SizeDelta - TargetSizeDelta).magnitude);
        if (dif > SizeTolerance)
        {
            // Same factor as position: Speed 0.1 at 60 fps moves about 17% of the gap per frame.
            SizeDelta = Vector2.Lerp(SizeDelta, TargetSizeDelta, Speed * Time.deltaTime * 100f);
        }
        else
        {
            SizeDelta = TargetSizeDelta;
            _isSizeDeltaStable = true;
        }
    }
    
}
