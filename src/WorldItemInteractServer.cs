/*
 * Server-side counterpart of the client interaction, which can touch several usable objects at
 * once, held in a set. Think raycasts like the client but only adds touches. Touches are removed
 * by the distance check on each SlowUpdate, by BreakAllTouch when the character is in a vehicle or
 * dead, and on destroy. Usables are found through BaseUsableDevice's transform lookup, falling
 * back to UsableRedirectServer's.
 */
using Assets.Scripts.Core;
using System.Collections.Generic;
using UnityEngine;

public class WorldItemInteractServer : SlowUpdater
{
    private const float TOUCHING_BREAK_DIST = 8;
    public const float INTERACTION_RAYCAST_DIST = 10;
    public const float INTERACTION_EYESIGHT_DIST = 5;
    private Transform _camTransform;

    /// <summary>
    /// Set membership keeps StartTouch from being sent twice to the same usable.
    /// </summary>
    private readonly HashSet<IUsable> _currentlyTouching;
    public PlayerIdentity OwnerIdentity;
    private Transform _thirdPersonCamPos;
    private CharacterMotorSimple _character;
    private PlayerStatManager _playerStatManager;

    public uLink.NetworkPlayer Owner;

    /// <summary>
    /// Reused list of usables to untouch, because BreakTouch removes from the set and a HashSet
    /// cannot be changed while it is enumerated.
    /// </summary>
    private readonly List<IUsable> _unTouchBuffer;

    public WorldItemInteractServer()
    {
        _currentlyTouching = new HashSet<IUsable>();
        _unTouchBuffer = new List<IUsable>();
    }

    public void Awake()
    {
        _camTransform = GetComponentInChildren<Assets.Scripts.Core.CamPivot>().gameObject.transform;
        _thirdPersonCamPos = GetComponentInChildren<CamPosition>().transform;
        _character = GetComponent<CharacterMotorSimple>();
        _playerStatManager = GetComponent<PlayerStatManager>();
    }

    public override void NetworkStart()
    {
        Owner = networkView.owner;
    }

    public void Think(ref InputControls _input)
    {
        CheckVicinity();
    }

    public void CheckVicinity()
    {
        // Dead or seated players lose all touches at once and do not search.
        if (_character.InsideVehicle != null || _playerStatManager.Dead)
        {
            BreakAllTouch();
            return;
        }

        Vector3 dir, target;
        if(_character.State.Perspective == EPerspective.FirstPerson)
        {
            var t = _camTransform.rotation;
            dir = t * Vector3.forward;
            target = _camTransform.position;
        }
        else
        {
            var t = _thirdPersonCamPos.rotation;
            dir = t * Vector3.forward;
            target = _thirdPersonCamPos.position;
        }

        RaycastHit hit;

        if (Physics.Raycast(target, dir, out hit, INTERACTION_RAYCAST_DIST, 0x08692000))
        {
            IUsable usableObject = GetUsableInterface(hit.transform);
            if (usableObject != null)
            {
                if (_character.State.Perspective == EPerspective.FirstPerson || EyesightCheck(_camTransform.position, hit.point, hit.collider, 0x08692000))
                {
                    // The limit is compared with a squared distance, so 25.5 allows slightly more
                    // than 5 units; third person relies on the eyesight check instead.
                    if (_character.State.Perspective == EPerspective.ThirdPerson || (hit.point - _camTransform.position).sqrMagnitude < 25.5f)
                    {
                        BeginTouch(usableObject);
                    }
                }
            }
        }
    }

    private IUsable GetUsableInterface(Transform trans)
    {
        IUsable usable = BaseUsableDevice.GetByTransform(trans);
        if (usable == null)
        {
            usable = UsableRedirectServer.GetByTransform(trans);
        }
        return usable;
    }

    private void BeginTouch(IUsable usable)
    {
        if (_currentlyTouching.Contains(usable))
        {
            return;
        }

        usable.StartTouch(this);
        _currentlyTouching.Add(usable);
    }

    public void BreakTouch(IUsable usable)
    {
        if (!_currentlyTouching.Contains(usable))
        {
            return;
        }

        // Removed from the set first; EndTouch is then sent only to usables that are not null or
        // destroyed.
        _currentlyTouching.Remove(usable);

        if (!usable.IsNullOrDestroyed())
        {
            usable.EndTouch(this);
        }

    }

    private void BreakAllTouch()
    {
        foreach (IUsable usable in _currentlyTouching)
        {
            if (!usable.IsNullOrDestroyed())
            {
                _unTouchBuffer.Add(usable);
            }
        }

        for (int i = 0; i < _unTouchBuffer.Count; i++)
        {
            var usable = _unTouchBuffer[i];
            BreakTouch(usable);
        }
        _unTouchBuffer.Clear();

        // Destroyed usables were not buffered above, so this Clear is what drops them from the
        // set.
        _currentlyTouching.Clear();
    }

    private bool EyesightCheck(Vector3 origin, Vector3 target, Collider expected, int mask)
    {
        RaycastHit hit;
        if (Physics.Raycast(origin, target - origin, out hit, INTERACTION_EYESIGHT_DIST, mask))
        {
            return hit.collider == expected;
        }

        return false;
    }

    public override float SlowUpdate(float tickSizes)
    {
        CheckDistanceBreakTouch();
        return INTERACTION_RAYCAST_DIST;
    }

    private void CheckDistanceBreakTouch()
    {
        foreach (IUsable usable in _currentlyTouching)
        {
            if (usable.IsNullOrDestroyed())
            {
                _unTouchBuffer.Add(usable);
            }
            else if (Vector3.SqrMagnitude(usable.GetPosition() - _camTransform.position) > Mathf.Pow(TOUCHING_BREAK_DIST, 2))
            {
                _unTouchBuffer.Add(usable);
            }

        }

        for (int i = 0; i < _unTouchBuffer.Count; i++)
        {
            var usable = _unTouchBuffer[i];
            BreakTouch(usable);
        }
        _unTouchBuffer.Clear();
    }

    public Vector3 LookDirection
    {
        get
        {
            return _camTransform.TransformDirection(Vector3.forward);
        }
    }


    public override void OnDestroy()
    {
        base.OnDestroy();
        // Ends the touch on each usable that is not null or destroyed when this player object is
        // destroyed.
        BreakAllTouch();
    }

}
