/*
 * Keeps this object's rotation equal to the focused player's camera pivot while the game is in the
 * client-ready state. Awake subscribes to GameManager state changes, which set or clear the cached
 * pivot transform. LateUpdate copies the rotation once per frame, after Update has run.
 */
using Assets.Scripts.Core;
using UnityEngine;

public class FirstPersonManager : Singleton<FirstPersonManager>
{
    public Animator Animator;
    Transform _focusedPlayerTransform;
    CharacterAnimationInputs _focusedPlayerCharacterAnimationInputs;

    public override void Awake()
    {
        base.Awake();
        Singleton<GameManager>.Instance.OnGameStateChange += OnGameStateChange;
        Animator = GetComponentInChildren<Animator>();
    }

    void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        // On any other state, if a pivot was cached, the player's animation inputs are reset and
        // the pivot is dropped, which stops LateUpdate copying.
        if (newState == EGameState.ClientReady)
        {
            _focusedPlayerTransform = Singleton<GameManager>.Instance.FocusedPlayer
                .GetComponentInChildren<CamPivot>().transform;
        }
        else if (_focusedPlayerTransform)
        {
            // Looked up from the pivot's ancestors only once and then reused on later state
            // changes.
            if(_focusedPlayerCharacterAnimationInputs == null)
                _focusedPlayerCharacterAnimationInputs =
                    _focusedPlayerTransform.GetComponentInAncestors<CharacterAnimationInputs>();
            _focusedPlayerCharacterAnimationInputs.Reset();
            _focusedPlayerTransform = null;
        }
    }

    void LateUpdate()
    {
        // Skips the copy while the child Animator is inactive or disabled, or before any pivot is
        // cached.
        if (!Animator.isActiveAndEnabled ||
            !_focusedPlayerTransform) return;
        transform.rotation = _focusedPlayerTransform.rotation;
    }
}
