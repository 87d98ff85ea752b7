using System;
using UnityEngine;

/// <summary>
/// Drives a character's animators from movement results and item triggers: the full rig, the cheap
/// rig that replaces it at a distance (UseLowLod) and, while this character is seen in first person,
/// the first-person arms of FirstPersonManager. Clothing and attachments go to CharacterMeshManager.
/// </summary>
public class CharacterAnimationInputs : HurtMonoBehavior, IMovementResultHandler
{
    public Animator Animator;
    public Animator LowLodAnimator;
    /// <summary>
    /// Shown for MuzzleFlashTime at the muzzle offset from the character (or the first-person rig).
    /// </summary>
    public Transform MuzzleFlash;
    public float MuzzleFlashTime = 0.05f;
    public SpringVector3 VelocitySpring = new SpringVector3(Vector3.zero) { Stiffness = 100, Damping = 20 };

    private CharacterMeshManager _meshManager;
    private bool _firstPerson;
    private bool _useLowLod;

    public bool IsGrounded { get; private set; }

    public bool UseLowLod
    {
        get { return _useLowLod; }
        set
        {
            _useLowLod = value;
            if (Animator != null) Animator.enabled = !value;
            if (LowLodAnimator != null) LowLodAnimator.enabled = value;
        }
    }

    private void Awake()
    {
        if (Animator == null)
        {
            Animator = GetComponentInChildren<Animator>();
        }
        _meshManager = GetComponent<CharacterMeshManager>();
        IsGrounded = true;
    }

    private void Update()
    {
        VelocitySpring.Update(Time.deltaTime);
        // The rig turns with the body, so the blend tree takes the velocity in local space.
        Vector3 local = transform.InverseTransformDirection(VelocitySpring.CurrentValue);
        SetFloat("VelocityX", local.x);
        SetFloat("VelocityZ", local.z);
    }

    private void EachAnimator(Action<Animator> action)
    {
        if (Animator != null) action(Animator);
        if (LowLodAnimator != null) action(LowLodAnimator);
        if (_firstPerson && Singleton<FirstPersonManager>.HasInstance() && Singleton<FirstPersonManager>.Instance.Animator != null)
        {
            action(Singleton<FirstPersonManager>.Instance.Animator);
        }
    }

    public void SetTrigger(string name) { EachAnimator(a => a.SetTrigger(name)); }

    public void ResetTrigger(string name) { EachAnimator(a => a.ResetTrigger(name)); }

    public void SetInt(string name, int value) { EachAnimator(a => a.SetInteger(name, value)); }

    public void SetFloat(string name, float value) { EachAnimator(a => a.SetFloat(name, value)); }

    private void SetBool(string name, bool value) { EachAnimator(a => a.SetBool(name, value)); }

    /// <summary>
    /// Leaving the ground right after a jump plays the jump; other falls only clear Grounded.
    /// </summary>
    public void SetIsGrounded(bool isGrounded, bool fromJump)
    {
        if (IsGrounded && !isGrounded && fromJump)
        {
            SetTrigger("JumpTrigger");
        }
        IsGrounded = isGrounded;
        SetBool("Grounded", isGrounded);
    }

    public void SetSprinting(bool isSprinting) { SetBool("Sprinting", isSprinting); }

    /// <summary>
    /// The motor's crouch height is 1 standing and 0 crouched; the animator blends the opposite way.
    /// </summary>
    public void SetCrouchHeight(float value) { SetFloat("CrouchAmount", 1 - value); }

    public void SetSightedAmount(float sightedAmount) { SetFloat("SightedAmount", sightedAmount); }

    public void SetVelocity(Vector3 velocity) { VelocitySpring.TargetValue = velocity; }

    public void SetTargetDirection(Vector3 direction)
    {
        if (direction == Vector3.zero) return;
        SetFloat("LookPitch", Mathf.DeltaAngle(0, Quaternion.LookRotation(direction).eulerAngles.x));
    }

    public void SetResting(bool isResting) { SetBool("Resting", isResting); }

    public void SetLean(float p) { SetFloat("Lean", p); }

    public void Die() { SetTrigger("Dead"); }

    /// <summary>
    /// Only the local player's view switches the first-person arms on and off.
    /// </summary>
    public void SetFirstPerson(bool isFirstPerson)
    {
        _firstPerson = isFirstPerson;
        if (networkView.isMine && Singleton<FirstPersonManager>.HasInstance() && Singleton<FirstPersonManager>.Instance.Animator != null)
        {
            Singleton<FirstPersonManager>.Instance.Animator.enabled = isFirstPerson;
        }
    }

    /// <summary>
    /// Back to a still, standing, unsighted character on the ground.
    /// </summary>
    public void Reset()
    {
        VelocitySpring.CurrentValue = VelocitySpring.TargetValue = VelocitySpring.Velocity = Vector3.zero;
        SetIsGrounded(true, false);
        SetSprinting(false);
        SetCrouchHeight(1);
        SetSightedAmount(0);
        SetFloat("VelocityX", 0);
        SetFloat("VelocityZ", 0);
    }

    public void Respawn()
    {
        Reset();
        ResetTrigger("Dead");
        SetTrigger("Respawn");
    }

    public void SetAttachmentVisible(ECharacterMeshAttachment attachment, bool visible)
    {
        if (_meshManager != null) _meshManager.SetAttachmentVisible(attachment, visible);
    }

    public void SetBodyPartVisible(ECharacterMeshBodyPart part, ECharacterMeshBodyPartItem item, bool visible, int materialIndex)
    {
        if (_meshManager != null) _meshManager.SetBodyPartVisible(part, item, visible, materialIndex);
    }

    public void TriggerMuzzleFlash(Vector3 offset, Vector3 fpsOffset)
    {
        if (MuzzleFlash == null) return;
        bool firstPerson = _firstPerson && Singleton<FirstPersonManager>.HasInstance();
        Transform origin = firstPerson ? Singleton<FirstPersonManager>.Instance.transform : transform;
        MuzzleFlash.position = origin.TransformPoint(firstPerson ? fpsOffset : offset);
        MuzzleFlash.gameObject.SetActive(true);
        CancelInvoke("HideMuzzleFlash");
        Invoke("HideMuzzleFlash", MuzzleFlashTime);
    }

    private void HideMuzzleFlash()
    {
        MuzzleFlash.gameObject.SetActive(false);
    }

    /// <summary>
    /// The equipped item's animation weapon code, as the items write it to "WeaponType".
    /// </summary>
    public int GetWeaponType()
    {
        return Animator != null ? Animator.GetInteger("WeaponType") : 0;
    }
}
