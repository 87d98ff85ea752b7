/*
 * Client-side interaction for the local player. Each Think call raycasts from the active camera to
 * find a usable object, touches it, and turns Use button presses into use start and end calls.
 * Touch state is a single object plus the _touching and _using flags, and EndTouch always ends an
 * active use first. A touch breaks when the character is in a vehicle, when nothing usable is seen
 * for the timeout while not using, when the object is null, destroyed or inactive, or when the
 * camera moves too far from the last hit point.
 */
using Assets.Scripts.Core;
using UnityEngine;
using System;

public class WorldItemInteractClient : HurtMonoBehavior
{
    //We use a bigger break dist to account for network lag where the client trys to break touch before server has made touch
    private const float TOUCHING_BREAK_DIST = 5.1f;

    /// <summary>
    /// Seconds without a fresh raycast hit before the touch is dropped; ignored while using.
    /// </summary>
    private const float TOUCHING_USE_TIMEOUT = 0.5f;

    private Transform _camTransform;

    private IUsableClient _currentlyTouching;

    private float _lastTouch;

    private bool _using;

    private bool _touching;

    public PlayerIdentity OwnerIdentity;

    private bool _lastUseButton;

    private Transform _thirdPersonCamPos;

    private CharacterMotorSimple _character;

    private Vector3 _lastTouchPosition;


    private void Start()
    {
        _camTransform = GetComponentInChildren<Assets.Scripts.Core.CamPivot>().gameObject.transform;
        _thirdPersonCamPos = GetComponentInChildren<CamPosition>().transform;

        _character = GetComponent<CharacterMotorSimple>();

    }

    public void Think(ref InputControls input)
    {
        CheckVicinity();

        // Only the press edge starts use or toggles it off; for a hold-to-use object the release
        // edge ends it. Example: on a non-hold object, one tap starts use and the next tap ends
        // the touch, and with it the use.
        if (_touching && HasTouching())
        {
            if (input.Use && !_lastUseButton)
            {
                if (!_using)
                {
                    BeginUse();
                }
                else if (_using && !_currentlyTouching.HoldToUse())
                {
                    EndTouch();
                }
            }
            else if (!input.Use && _lastUseButton && _using && _currentlyTouching.HoldToUse())
            {
                EndTouch();
            }
        }

        _lastUseButton = input.Use;
    }

    public void CheckVicinity()
    {
        Vector3 dir, target;
        if (_character.State.Perspective == EPerspective.FirstPerson)
        {
            dir = _camTransform.rotation * Vector3.forward;
            target = _camTransform.position;
        }
        else
        {
            dir = _thirdPersonCamPos.rotation * Vector3.forward;
            target = _thirdPersonCamPos.position;
        }

        // Being inside a vehicle ends any touch and skips the search.
        if (_character.InsideVehicle != null)
        {
            EndTouch();
            return;
        }

        RaycastHit hit;

        // No search runs while using, so the used object stays touched even when the view leaves
        // it.
        if (!_using && Physics.Raycast(target, dir, out hit, 10, (1 << 13) + (1 << 16) + (1 << 19) + (1 << 21) + (1 << 22) + (1 << 27)))
        {
            var usableObject = hit.transform.gameObject.GetComponentByInterface<IUsableClient>();
            if (usableObject != null)
            {
                // In third person the ray starts at the third-person camera, so the eyesight check
                // confirms that the same collider is visible from the camera pivot within 5 units.
                // First person skips it because its ray already starts at the pivot.
                if (_character.State.Perspective == EPerspective.FirstPerson || EyesightCheck(_camTransform.position, hit.point, hit.collider, (1 << 13) + (1 << 16) + (1 << 19) + (1 << 21) + (1 << 22) + (1 << 27)))
                {
                    if (_character.State.Perspective == EPerspective.ThirdPerson || (hit.point - _camTransform.position).sqrMagnitude < 25) //5 meters, 25 squared
                    {
                        _lastTouch = Time.time;
                        _lastTouchPosition = hit.point;

                        // Hitting the same object again only refreshes the timer and position; a
                        // new object ends the old touch first.
                        if (_currentlyTouching != usableObject)
                        {
                            EndTouch();
                            BeginTouch(usableObject);
                        }
                    }
                }
            }

        }

        //if we last saw a touching object greater than the timeout, break from it, unless the player is using
        if (HasTouching() && Time.time - _lastTouch > TOUCHING_USE_TIMEOUT && !_using)
        {
            EndTouch();
        }

        CheckDistanceBreakTouch();
    }

    private void BeginTouch(IUsableClient touching)
    {
        _touching = true;
        _currentlyTouching = touching;
        _currentlyTouching.StartTouchClient();

        InteractionDisplayData data = _currentlyTouching.GetDisplayData();
        Singleton<InteractPopupOverlay>.Instance.OpenOverlay(data);
    }

    public void EndTouch()
    {
        if (_touching)
        {
            if (_using)
            {
                EndUse();
            }

            _touching = false;
            if (HasTouching())
            {
                _currentlyTouching.EndTouchClient();
            }

            // Only closes the overlay if an instance exists, so ending a touch does not require a
            // live overlay.
            if (Singleton<InteractPopupOverlay>.HasInstance())
            {
                Singleton<InteractPopupOverlay>.Instance.CloseOverlay();
            }
        }
        // Cleared even when not touching, so no reference is kept after EndTouch.
        _currentlyTouching = null;
    }

    private void BeginUse()
    {
        _using = true;
        _currentlyTouching.StartUse(this);
    }

    public void EndUse()
    {
        //Race condition someplace may cause this to be null.
        if (_using)
        {
            _using = false;

            if (HasTouching())
            {
                try
                {
                    _currentlyTouching.EndUse(this);
                }
                catch (Exception e)
                {
                    Debug.Log("End use failed race condition " + e.Message + "\n" + e.StackTrace);
                }      
            }
        }
    }

    //Checks if we can actually see the object we are touching

    private bool EyesightCheck(Vector3 origin, Vector3 target, Collider expected, int mask)
    {
        RaycastHit hit;
        if (Physics.Raycast(origin, target - origin, out hit, 5, mask))
        {
            // True only when the first collider the ray meets is the expected one; anything in
            // front of it, or no hit within 5 units, fails.
            return hit.collider == expected;
        }

        return false;
    }

    private void CheckDistanceBreakTouch()
    {
        if (_touching && !HasTouching())
        {
            EndTouch();
        }
        else if (_touching && Vector3.SqrMagnitude(_lastTouchPosition - _camTransform.position) > Mathf.Pow(TOUCHING_BREAK_DIST, 2))
        {
            EndTouch();
        }
    }

    public Vector3 LookDirection
    {
        get
        {
            return _camTransform.TransformDirection(Vector3.forward);
        }
    }

    private bool HasTouching()
    {
        return !_currentlyTouching.IsNullOrDestroyed() && _currentlyTouching.IsActive();
    }

    private void OnDestroy()
    {
        EndTouch();
    }

}
