using UnityEngine;

/// <summary>
/// The local player's camera rig. It sits on the player's CamPivot in first person, follows its
/// CamPosition in third person and watches the ragdoll after death.
/// </summary>
public class CameraManager : Singleton<CameraManager>
{
    public Camera WeaponCamera;
    public float FollowSpeed = 10f;
    public Vector3 RagdollOffset = new Vector3(0, 2, -3);

    private GameObject _player;
    private Transform _target;
    private bool _watchingRagdoll;
    private EPerspective _perspective = EPerspective.FirstPerson;
    private bool _snap;

    public override void Awake()
    {
        base.Awake();
        if (WeaponCamera == null)
        {
            WeaponCamera = GetComponentInChildren<Camera>();
        }
    }

    public void SetTarget(GameObject player)
    {
        FocusPlayer(player);
    }

    public void FocusPlayer(GameObject player)
    {
        _player = player;
        _watchingRagdoll = false;
        _target = PerspectiveTarget();
        HandleJumpNicely();
    }

    /// <summary>
    /// A missing ragdoll (GoRagdoll gives null) keeps the camera where it is. The camera follows
    /// the doll's body, the part that falls, where it has one.
    /// </summary>
    public void FocusRagdoll(GameObject ragdoll)
    {
        if (ragdoll == null) return;
        _watchingRagdoll = true;
        Rigidbody body = ragdoll.GetComponentInChildren<Rigidbody>();
        _target = body != null ? body.transform : ragdoll.transform;
    }

    public void SetPerspective(EPerspective perspective)
    {
        _perspective = perspective;
        if (!_watchingRagdoll)
        {
            _target = PerspectiveTarget();
        }
    }

    /// <summary>
    /// The next update jumps straight to the target instead of gliding after it, for teleports,
    /// vehicle seats and the swap to a ragdoll.
    /// </summary>
    public void HandleJumpNicely()
    {
        _snap = true;
    }

    private Transform PerspectiveTarget()
    {
        if (_player == null) return null;
        Component point = _perspective == EPerspective.FirstPerson
            ? (Component)_player.GetComponentInChildren<CamPivot>()
            : _player.GetComponentInChildren<CamPosition>();
        return point != null ? point.transform : _player.transform;
    }

    private void LateUpdate()
    {
        if (_target == null) return;
        Vector3 position = _watchingRagdoll ? _target.position + RagdollOffset : _target.position;
        bool rigid = _snap || (!_watchingRagdoll && _perspective == EPerspective.FirstPerson);
        transform.position = rigid ? position : Vector3.Lerp(transform.position, position, Mathf.Clamp01(FollowSpeed * Time.deltaTime));
        transform.rotation = _watchingRagdoll ? Quaternion.LookRotation(_target.position - transform.position) : _target.rotation;
        _snap = false;
    }
}
