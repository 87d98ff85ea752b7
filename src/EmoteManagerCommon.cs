/*
 * Runs the emote flow shared by client and server for one character. A config table maps each
 * emote type to its options, and SetData picks the current one. The BeginEmote, UpdateEmote and
 * ExitEmote coroutines then apply and undo perspective, movement and crouch changes on the
 * CharacterMotorSimple while driving the listed animators. Coroutines are started and stopped by
 * name, so those strings must match the method names. Subclasses decide when to start and end, and
 * hook in through Initialize and TickEmote.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class EmoteManagerCommon : HurtMonoBehavior
    {
        /// <summary>
        /// Only animators that are active and enabled receive the emote parameters and triggers.
        /// </summary>
        public Animator[] Animators;

        /// <summary>
        /// True from the end trigger until the exit wait finishes; a new emote must end this exit
        /// before it starts.
        /// </summary>
        protected bool CurrentlyExiting;
        protected CharacterMotorSimple CharacterMotor;
        protected EEmoteType CurrentEmote;
        protected EmoteConfiguration CurrentEmoteConfiguration;
        protected bool CurrentlyEmoting;
        protected float Timer;
        /// <summary>
        /// Crouch and perspective from before the emote, put back when it ends.
        /// </summary>
        protected bool CrouchingCache;
        protected EPerspective PerspectiveCache;

        private Dictionary<EEmoteType, EmoteConfiguration> _emoteMapping;

        protected virtual void Awake()
        {
            // The table is built once per component, before Initialize runs.
            if (_emoteMapping == null)
                BuildMappings();

            CharacterMotor = GetComponent<CharacterMotorSimple>();

            Initialize();
        }

        private void BuildMappings()
        {
            // Each config object is shared by every start of that emote, so none of them may be
            // changed for a single use.
            _emoteMapping = new Dictionary<EEmoteType, EmoteConfiguration>()
            {
                {
                    EEmoteType.Salute,
                    new EmoteConfiguration()
                        .SetForceThirdPerson(true)
                    },
                {
                    EEmoteType.Bird,
                    new EmoteConfiguration()
                        .SetForceThirdPerson(true)
                    },
                {
                    EEmoteType.HandsUp,
                    new EmoteConfiguration()
                        .SetForceThirdPerson(true)
                        .SetCancellableEarly(false)
                        .SetEntryTime(0.5f)
                        .SetExitTime(2f)
                    },
                {
                    EEmoteType.Facepalm,
                    new EmoteConfiguration()
                        .SetForceThirdPerson(true)
                        .SetEndSelf(true)
                        .SetDuration(5.1f)
                    },
                {
                    EEmoteType.Surrender,
                    new EmoteConfiguration()
                        .SetDisablesMovement(true)
                        .SetForceThirdPerson(true)
                        .SetCrouch(true)
                        .SetEntryTime(2f)
                        .SetExitTime(4f)
                    },
                 {
                    EEmoteType.Airhump,
                    new EmoteConfiguration()
                        .SetDisablesMovement(true)
                        .SetForceThirdPerson(true)
                    },
                 {
                    EEmoteType.Point,
                    new EmoteConfiguration()
                        .SetForceThirdPerson(true)
                    },
            };
        }

        protected void SetData(EEmoteType emote)
        {
            // An emote missing from the table makes the dictionary lookup throw
            // KeyNotFoundException.
            CurrentEmoteConfiguration = _emoteMapping[emote];
            CurrentEmote = emote;
        }

        protected IEnumerator BeginEmote(EEmoteType emote)
        {
            if (!uLink.Network.isClient)
            {
                Debug.LogError("Calling this from the server?");
                yield break;
            }

            // A restart during the exit ends that exit first, so the view cached below is the one
            // from before the emote.
            if (CurrentlyExiting)
            {
                StopCoroutine("ExitEmote");
                EndMovement();
                CurrentlyExiting = false;
            }

            CurrentlyEmoting = true;
            if (CurrentEmoteConfiguration.ForcesThirdPerson)
            {
                // EndMovement switches back to this cached view after releasing the lock.
                PerspectiveCache = CharacterMotor.State.Perspective;
                CharacterMotor.ChangePerspective(EPerspective.ThirdPerson);
                CharacterMotor.LockPerspective(true);
            }

            if (CurrentEmoteConfiguration.DisablesMovement)
            {
                CharacterMotor.DisableMovement();
            }

            yield return null;

            for (int i = 0; i < Animators.Length; i++)
            {
                Animator animator = Animators[i];
                if (!animator.isActiveAndEnabled)
                    continue;

                // Clearing a leftover end trigger keeps it from ending the new emote as soon as it
                // starts.
                animator.ResetTrigger("EndEmote");
                animator.SetInteger("EmoteIndex", (int)emote);
                animator.SetTrigger("StartEmote");
            }

            // Crouch is forced only after the entry wait, which is 2 s for Surrender.
            yield return CurrentEmoteConfiguration.EntryTimeWaiter;

            if (CurrentEmoteConfiguration.Crouch)
            {
                CrouchingCache = CharacterMotor.State.IsCrouching;
                CharacterMotor.State.IsCrouching = true;
            }
            // Started by name so that ExitEmote can stop it with StopCoroutine("UpdateEmote").
            StartCoroutine("UpdateEmote");
        }

        private IEnumerator UpdateEmote()
        {
            while (CurrentlyEmoting)
            {
                if (CurrentEmoteConfiguration != null)
                {
                    // Timer grows only while this loop runs, which is after the entry wait.
                    Timer += Time.deltaTime;
                    // Re-applying each frame keeps crouch, the movement lock and third person in
                    // force even if something else changes them.
                    TickMovement();
                    TickEmote();
                }
                else
                {
                    // A null config ends the loop instead of ticking.
                    CurrentlyEmoting = false;
                }
                yield return null;
            }
        }

        protected void TickMovement()
        {
            if (CurrentEmoteConfiguration.Crouch)
            {
                CharacterMotor.State.IsCrouching = true;
            }

            if (CurrentEmoteConfiguration.DisablesMovement)
            {
                CharacterMotor.DisableMovement();
            }

            if (CurrentEmoteConfiguration.ForcesThirdPerson)
            {
                CharacterMotor.ChangePerspective(EPerspective.ThirdPerson);
            }
        }

        protected void EndMovement()
        {
            // The undo reads the current config, so calling SetData for a new emote before this
            // call decides what gets undone.
            if (CurrentEmoteConfiguration.ForcesThirdPerson)
            {
                CharacterMotor.LockPerspective(false);
                CharacterMotor.ChangePerspective(PerspectiveCache);
            }

            if (CurrentEmoteConfiguration.DisablesMovement)
            {
                CharacterMotor.EnableMovement();
            }
        }

        protected IEnumerator ExitEmote()
        {
            if (!uLink.Network.isClient)
            {
                Debug.LogError("Calling this from the server?");
                yield break;
            }

            // UpdateEmote is stopped first so that TickMovement no longer re-forces the crouch
            // restored below.
            StopCoroutine("UpdateEmote");
            CurrentlyEmoting = false;
            CurrentlyExiting = true;
            for (int i = 0; i < Animators.Length; i++)
            {
                Animator animator = Animators[i];
                if (!animator.isActiveAndEnabled)
                    continue;

                animator.SetTrigger("EndEmote");
               
            }

            // Crouch is restored at once, but movement and perspective only after the exit wait:
            // Surrender restores crouch immediately and frees movement 4 s later.
            if (CurrentEmoteConfiguration.Crouch)
            {
                CharacterMotor.State.IsCrouching = CrouchingCache;
            }

            yield return CurrentEmoteConfiguration.ExitTimeWaiter;

            EndMovement();

            CurrentlyExiting = false;
        }

        protected virtual void Initialize()
        {

        }

        protected virtual void TickEmote()
        {
        }
    }
