/*
 * Holds the timing and movement options for one emote, set through chainable setters that each
 * return the same object. Times are mostly kept as WaitForSeconds objects for coroutines to yield.
 * Any waiter left unset is null, and yielding null waits just one frame.
 */
using UnityEngine;

public class EmoteConfiguration
    {
        public bool CancellableEarly = true; //If true the client can cancel the emote before the entry time has finished
        public const float MinimumCancelWait = 0.2f; //Time before the emote can be cancelled - regardless of CancellableEarly
        public bool DisablesMovement;
        public WaitForSeconds DurationWaiter;
        public bool ForcesThirdPerson;
        public bool EndSelf; //If true the emote will be automatically ended after the duration.
        public WaitForSeconds ExitTimeWaiter;
        public bool Crouch;
        public float EntryTime;
        public WaitForSeconds EntryTimeWaiter;

        public EmoteConfiguration()
        {
            // Without SetEntryTime the entry wait is the 0.2 s minimum while EntryTime stays 0, so
            // the entry-time check in the server's cancel rule passes at once.
            EntryTimeWaiter = new WaitForSeconds(MinimumCancelWait);
        }

        public EmoteConfiguration SetDisablesMovement(bool disablesMovement)
        {
            DisablesMovement = disablesMovement;
            return this;
        }

        public EmoteConfiguration SetExitTime(float exitTime)
        {
            ExitTimeWaiter = new WaitForSeconds(exitTime);
            return this;
        }

        public EmoteConfiguration SetForceThirdPerson(bool forceThirdPerson)
        {
            ForcesThirdPerson = forceThirdPerson;
            return this;
        }

        public EmoteConfiguration SetEndSelf(bool endSelf)
        {
            EndSelf = endSelf;
            return this;
        }

        public EmoteConfiguration SetDuration(float duration)
        {
            DurationWaiter = new WaitForSeconds(duration);
            return this;
        }

        public EmoteConfiguration SetCrouch(bool crouch)
        {
            Crouch = crouch;
            return this;
        }

        public EmoteConfiguration SetCancellableEarly(bool cancellable)
        {
            CancellableEarly = cancellable;
            return this;
        }

        public EmoteConfiguration SetEntryTime(float entryTime)
        {
            EntryTime = entryTime;
            // Keeps the float and the waiter in step: EntryTime is compared against elapsed time,
            // while the waiter is what gets yielded.
            EntryTimeWaiter = new WaitForSeconds(entryTime);
            return this;
        }
    }
