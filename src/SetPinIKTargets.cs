/*
 * Makes the wrist follow a prop by driving a LimbIK arm. Each LateUpdate it moves the wrist-to-pin
 * offset over to PropTarget, solves the limb toward that pose, and then aims both collar bones at
 * their targets. Nothing runs until a game-state change to ClientReady caches the focused player's
 * animation inputs and hitbox history. Any other state stops it again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using RootMotion.FinalIK;

public class SetPinIKTargets : MonoBehaviour
{
    private LimbIK _trig;
    public Transform PinTransform;
    public Transform PropTarget;
    public Transform Wrist;
    public Transform CollarL;
    public Transform CollarR;
    public Transform CollarLTarget;
    public Transform CollarRTarget;
    public Transform CollarUpVec;
    public Transform BendGoalTransform;
    public Vector3 BendGoalOffset;
    public bool EnableLeftHandPin = true;
    private CharacterAnimationInputs _animationInputs;
    private HitboxHistoryManager _hitboxHistoryManager;
    private bool _isInitialised;
    void Awake()
    {
        // The component is disabled here. LateUpdate sets its targets and calls the solver's
        // Update itself, after animation has been applied for the frame.
        _trig = (LimbIK)GetComponent(typeof(LimbIK));
        _trig.Disable();
        Singleton<GameManager>.Instance.OnGameStateChange += OnGameStateChange;
    }

    void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientReady)
        {
            var player = Singleton<GameManager>.Instance.FocusedPlayer;
            _animationInputs = player.GetComponent<CharacterAnimationInputs>();
            _hitboxHistoryManager = player.GetComponent<HitboxHistoryManager>();
            _isInitialised = true;
        }
        else
        {
            _isInitialised = false;
        }
    }

    void LateUpdate()
    {
        if (!_isInitialised) return;

        int weaponType = _animationInputs.GetWeaponType();
        List<int> pinnableWeapons = new List<int>();
        pinnableWeapons.Add(1);
        pinnableWeapons.Add(3);
        // Only weapon types 1 and 3 give full weight. Every other type gives 0, so the arm keeps
        // its animated pose.
        float weight = pinnableWeapons.Contains(weaponType) ? 1 : 0;

        if (EnableLeftHandPin)
        {
            _trig.solver.IKPositionWeight = weight;
            _trig.solver.IKRotationWeight = weight;

            // rotation of pin transform from its current position
            Quaternion diffRot = PropTarget.rotation * (Quaternion.Inverse(PinTransform.rotation));

            // save the wrist rotation so z rotation doesnt break when the rotation is mapped with diffRot
            Quaternion origRot = Wrist.rotation;

            // get the vector from the pin transform to the wrist
            Vector3 pinToWristVector = Wrist.position - PinTransform.position;

            // rotate vector to match pin rotation
            Vector3 rotPinToWristVector = diffRot * pinToWristVector;

            // add rotated vector to the target position to get position for ik
            Vector3 finalPos = PropTarget.position + rotPinToWristVector;

            Wrist.localScale.Scale(finalPos);
            // Example: if PropTarget and PinTransform share a rotation, diffRot is identity. With
            // the pin at (0,0,0), the wrist at (0,-0.1,0) and PropTarget at (1,0,0), the IK
            // position is (1,-0.1,0).
            _trig.solver.IKPosition = finalPos;
            // The wrist's current rotation, read before the solve, is turned by the same rotation
            // that takes the pin onto the prop target.
            _trig.solver.IKRotation = diffRot * Wrist.rotation;
            // BendGoalOffset is given in BendGoalTransform's local frame, so the bend goal turns
            // with that transform.
            _trig.solver.SetBendGoalPosition(BendGoalTransform.position + BendGoalTransform.rotation * BendGoalOffset, 1f);
            _trig.GetIKSolver().Update();

            // put the wrist back where it was so euler angles of the spine etc dont break
            Wrist.rotation = origRot;
        }

        if (uLink.Network.isServer)
        {
            // On the server this runs after the arm solve in the same LateUpdate, so the hitbox
            // history manager is told it may write once the pinned pose is in place.
            _hitboxHistoryManager.ReadyForWrite();
        }

        if (CollarL != null && CollarR != null)
        {
            var collRot = CollarL.transform.rotation;
            // CollarLTarget, CollarRTarget and CollarUpVec must be assigned whenever both collars
            // are set. Each collar first faces its target, using CollarUpVec's left axis as the up
            // hint, then turns 90 degrees about its own new up axis.
            collRot.SetLookRotation(CollarLTarget.transform.position - CollarL.transform.position, CollarUpVec.rotation * Vector3.left);
            collRot = Quaternion.AngleAxis(90f, collRot * Vector3.up) * collRot;
            CollarL.transform.rotation = collRot;

            collRot = CollarR.transform.rotation;
            collRot.SetLookRotation(CollarRTarget.transform.position - CollarR.transform.position, CollarUpVec.rotation * Vector3.left);
            collRot = Quaternion.AngleAxis(90f, collRot * Vector3.up) * collRot;
            CollarR.transform.rotation = collRot;
        }
    }
}
