/*
 * Holds the server-side emote state for a player. BeginEmoteServer checks and sets the emote, runs
 * the server entry coroutine and sends RPCStartEmote buffered to all other peers. EndEmoteServer
 * checks the cancel rules, drops that buffered call, sends RPCEndEmote and runs Reset. The equip
 * override stays set for the whole emote and is cleared when Reset finishes.
 */
using System.Collections;
using UnityEngine;

public class EmoteManagerServer : EmoteManagerCommon
    {
        private EquippedHandlerServer _equippedHandlerServer;

        protected override void Awake()
        {
            base.Awake();
            _equippedHandlerServer = GetComponent<EquippedHandlerServer>();
        }

        public void BeginEmoteServer(EEmoteType type)
        {
            // Refused while emoting, or while exiting a different emote; the same emote may
            // restart during its own exit, which ends that exit first.
            if (CurrentlyEmoting || (type != CurrentEmote && CurrentlyExiting))
            {
                return;
            }
            SetData(type);
            if (CurrentlyExiting)
            {
                EndMovement();
                CurrentlyExiting = false;
            }
            StopCoroutine("Reset");
            StopCoroutine("EndSelf");

            StopCoroutine("BeginEmoteServerAsync");
            StartCoroutine("BeginEmoteServerAsync");

            // Buffered so that peers joining later also receive the start, until EndEmoteServer
            // removes it.
            RPC("RPCStartEmote", uLink.RPCMode.OthersBuffered, type);
        }

        public IEnumerator BeginEmoteServerAsync()
        {
            // Timer stays 0 through the entry wait, because UpdateEmote, which advances it, starts
            // only after that wait.
            Timer = 0;
            CurrentlyEmoting = true;
            _equippedHandlerServer.SetEquipOverride(true, true);
            if (CurrentEmoteConfiguration.EndSelf)
            {
                StartCoroutine("EndSelf");
            }

            if (CurrentEmoteConfiguration.ForcesThirdPerson)
            {
                PerspectiveCache = CharacterMotor.State.Perspective;
                CharacterMotor.ChangePerspective(EPerspective.ThirdPerson);
                CharacterMotor.LockPerspective(true);
            }

            if (CurrentEmoteConfiguration.DisablesMovement)
            {
                CharacterMotor.DisableMovement();
            }

            yield return CurrentEmoteConfiguration.EntryTimeWaiter;

            if (CurrentEmoteConfiguration.Crouch)
            {
                CrouchingCache = CharacterMotor.State.IsCrouching;
                CharacterMotor.State.IsCrouching = true;
            }
            StartCoroutine("UpdateEmote");
        }

        private IEnumerator EndSelf()
        {
            yield return CurrentEmoteConfiguration.DurationWaiter;
            EndEmoteServer();
        }

        public void EndEmoteServer(bool instant = false)
        {
            if (!CurrentlyEmoting)
                return;

            // Timer counts from the end of the entry wait. HandsUp (0.5 s entry, not
            // early-cancellable) therefore refuses to end until about 1 s after start, and a
            // default emote until about 0.4 s after start.
            if ((!CurrentEmoteConfiguration.CancellableEarly && Timer < CurrentEmoteConfiguration.EntryTime)
               || Timer < EmoteConfiguration.MinimumCancelWait)
                return;

            CurrentlyEmoting = false;
            CurrentlyExiting = true;
            RemoveRPCsByName("RPCStartEmote");

            RPC("RPCEndEmote", uLink.RPCMode.Others);

            StopCoroutine("Reset");
            if (instant)
            {
                // Runs straight through without the exit wait, so it also completes while inactive.
                Reset(true).MoveNext();
            }
            else
            {
                StartCoroutine("Reset", instant);
            }
        }

        private IEnumerator Reset(bool instant)
        {
            // Crouch comes back before the exit wait; equipment, perspective and movement come
            // back after it.
            if (CurrentEmoteConfiguration.Crouch)
            {
                CharacterMotor.State.IsCrouching = CrouchingCache;
            }

            if (!instant)
            {
                yield return CurrentEmoteConfiguration.ExitTimeWaiter;
            }
            _equippedHandlerServer.SetEquipOverride(false, true);
            CurrentlyExiting = false;
            EndMovement();
        }

        private void OnDisable()
        {
            // Ends instantly so the equip override and movement are restored while disabled,
            // provided the cancel rules allow it.
            EndEmoteServer(true);
        }
        
    }
