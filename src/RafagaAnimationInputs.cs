/*
 * Receives movement results through IMovementResultHandler and turns stored velocity and grounded
 * state into Animator booleans each frame. Only velocity, target direction and the grounded flag
 * are kept; the crouch, sight and lean calls do nothing, and SetResting only looks up a missing
 * Animator. Update also finds a missing Animator among children and skips that frame.
 */
using UnityEngine;

public class RafagaAnimationInputs : HurtMonoBehavior, IMovementResultHandler
{
    public Animator Animator;
    public Vector3 CurrentDirection;
    public bool IsGrounded;
    public Vector3 CurrentVelocity;
    private EntityStats _stats;

    public void Die()
    {
        Animator.SetTrigger("Dead");
    }

    public void SetCrouchHeight(float value)
    {

    }

    public void SetSightedAmount(float sightedAmount)
    {

    }

    public void SetResting(bool isResting)
    {
        if (Animator == null)
        {
            Animator = GetComponentInChildren<Animator>();
        }
    }

    public void SetLean(float p)
    {
        
    }

    public void SetVelocity(Vector3 velocity)
    {
        CurrentVelocity = velocity;
    }

    public void SetTargetDirection(Vector3 direction)
    {
        CurrentDirection = direction;
    }

    public void SetIsGrounded(bool isGrounded, bool fromJump)
    {
        IsGrounded = isGrounded;
    }

    private float deltaYVelocity;

    private void Start()
    {
        // Stat events are subscribed only on the server, and the handler itself does nothing.
        if (uLink.Network.isServer)
        {
            _stats = GetComponent<EntityStats>();
            _stats.OnEventPublished += StatsOnEventPublished;
        }
    }

    void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        
    }

    public void Respawn()
    {
        // Grounded is forced true and pushed to the Animator immediately instead of waiting for
        // the next Update.
        IsGrounded = true;
        Animator.SetBool("Grounded", IsGrounded);
        Animator.SetBool("RandomLook", true);
    }


    void Update()
    {
        if (Animator == null)
        {
            Animator = GetComponentInChildren<Animator>();
            return;
        }

        float sqrVelocity = CurrentVelocity.sqrMagnitude;
        // Grounded and nearly still (speed under 1, squared under 1) shows grounded with random
        // looking; moving faster or being airborne clears both.
        if (IsGrounded && sqrVelocity < 1.0f)
        {
            Animator.SetBool("Grounded", true);
            Animator.SetBool("RandomLook", true);
        }
        else
        {

            Animator.SetBool("Grounded", false);
            Animator.SetBool("RandomLook", false);

            // The field is replaced by current y velocity minus its own previous value; with y
            // velocity 2 on two frames it becomes 2, then 0.
            deltaYVelocity = CurrentVelocity.y - deltaYVelocity;
            
            // Flap is set when that value exceeds 0.1 or speed is under 3 (squared under 9);
            // nothing here sets Flap back to false.
            if (deltaYVelocity > 0.1f || sqrVelocity < 9f)
            {
                Animator.SetBool("Flap", true);
            }
        }
    }
}
