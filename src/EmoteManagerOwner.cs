/*
 * Runs emotes for the locally controlled player. It hooks the EmoteMenu action, plus one action
 * per emote name, into the player's input and turns presses into start or end requests sent to the
 * server. It then starts or ends the shared coroutines when the RPCs come back. While emoting it
 * shows a cancel hint naming the key bound to EmoteMenu. Input is ignored whenever the HUD refuses
 * it or UI focus locks it.
 */
using System.Linq;
using System;
using UnityEngine;

public class EmoteManagerOwner : EmoteManagerCommon
    {
        private PlayerHudManager _hudManager;
        private EEmoteType _lastEmote;

        /// <summary>
        /// OnDestroy removes this same set of delegates with matching arguments.
        /// </summary>
        protected override void Initialize()
        {
            _hudManager = GetComponent<PlayerHudManager>();
            // Press and release share one handler, which tells them apart by event type.
            Singleton<GameManager>.Instance.CurrentPlayerInput.AddInputEventDelegate(OnEmoteMenuButton, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, "EmoteMenu");
            Singleton<GameManager>.Instance.CurrentPlayerInput.AddInputEventDelegate(OnEmoteMenuButton, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, "EmoteMenu");
            Singleton<GameManager>.Instance.CurrentPlayerInput.AddInputEventDelegate(OnEmoteMenuButtonDoublePressed, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonDoublePressed, "EmoteMenu");

            // Every emote name must exist as an input action, because the hotkey handler parses
            // the action name back into an emote.
            var allEmoteNames = Enum.GetNames(typeof(EEmoteType)).ToArray();
            for (int i = 0; i < allEmoteNames.Length; i++)
            {
                Singleton<GameManager>.Instance.CurrentPlayerInput.AddInputEventDelegate(OnEmoteHotkeyButton, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, allEmoteNames[i]);
                Singleton<GameManager>.Instance.CurrentPlayerInput.AddInputEventDelegate(OnEmoteHotkeyButton, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, allEmoteNames[i]);
            }

        }

        void OnEmoteMenuButtonDoublePressed(Rewired.InputActionEventData obj)
        {
            if (!_hudManager.AcceptInput || Singleton<UIFocusManager>.Instance.InputLocked)
                return;

            // Replays the last emote that RPCStartEmote set; before any emote, _lastEmote holds
            // the enum's default value.
            if (!CurrentlyEmoting)
            {
                BeginEmoteOwner(_lastEmote);
            }
        }

        void OnEmoteMenuButton(Rewired.InputActionEventData obj)
        {
            if (!_hudManager.AcceptInput || Singleton<UIFocusManager>.Instance.InputLocked)
                return;

            // Releasing the key closes the browser if it is open, so the browser stays up only
            // while EmoteMenu is held.
            if (obj.eventType == Rewired.InputActionEventType.ButtonJustReleased && Singleton<EmoteBrowserWindow>.Instance.IsOpen)
            {//if menu button is released,  close the window
                Singleton<EmoteBrowserWindow>.Instance.Close();
            }

            if (obj.eventType == Rewired.InputActionEventType.ButtonJustPressed)
            {
                if (CurrentlyEmoting)
                {
                    EndEmoteOwner();
                }
                else
                {
                    // The browser stays shut during an exit; an emote chosen in it calls
                    // BeginEmoteOwner through the listener added here.
                    if (!CurrentlyExiting)
                    {
                        Singleton<EmoteBrowserWindow>.Instance.Open();
                        Singleton<EmoteBrowserWindow>.Instance.OnEmoteButtonPressed.AddListener(BeginEmoteOwner);
                    }
                }
            }
        }

        void OnEmoteHotkeyButton(Rewired.InputActionEventData obj)
        {
            if (!_hudManager.AcceptInput || Singleton<UIFocusManager>.Instance.InputLocked)
                return;

            // Enum.Parse throws ArgumentException if an action name matches no emote.
            var emote = (EEmoteType)Enum.Parse(typeof(EEmoteType), obj.actionName);

            if (obj.eventType == Rewired.InputActionEventType.ButtonJustPressed)
            {
                // While emoting, only the same hotkey ends the emote; other hotkeys and all
                // releases do nothing.
                if (CurrentlyEmoting)
                {
                    if (CurrentEmote == emote)
                    {
                        EndEmoteOwner();
                    }
                }
                else
                {
                    BeginEmoteOwner(emote);
                }
            }
        }
        private new void OnDestroy()
        {
            // Skips cleanup when the game manager or its input is already gone.
            if (!Singleton<GameManager>.HasInstance() || Singleton<GameManager>.Instance.CurrentPlayerInput == null)
                return;

            try
            {

            Singleton<GameManager>.Instance.CurrentPlayerInput.RemoveInputEventDelegate(OnEmoteMenuButton, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, "EmoteMenu");
            Singleton<GameManager>.Instance.CurrentPlayerInput.RemoveInputEventDelegate(OnEmoteMenuButton, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, "EmoteMenu");
            Singleton<GameManager>.Instance.CurrentPlayerInput.RemoveInputEventDelegate(OnEmoteMenuButtonDoublePressed, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonDoublePressed, "EmoteMenu");


            var allEmoteNames = Enum.GetNames(typeof(EEmoteType)).ToArray();
            for (int i = 0; i < allEmoteNames.Length; i++)
            {
                Singleton<GameManager>.Instance.CurrentPlayerInput.RemoveInputEventDelegate(OnEmoteHotkeyButton, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, allEmoteNames[i]);
                Singleton<GameManager>.Instance.CurrentPlayerInput.RemoveInputEventDelegate(OnEmoteHotkeyButton, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, allEmoteNames[i]);
            }

            }
            catch (NullReferenceException)
            {
                //Temporary work around for TTP 22225
            }
        }



        public void BeginEmoteOwner(EEmoteType emote)
        {
            if (!uLink.Network.isClient)
                return;

            // Only asks the server; nothing changes locally until the server's RPCStartEmote
            // arrives.
            RPC("RPCStartEmote", uLink.RPCMode.Server, emote);
        }

        [uLink.RPC]
        public void RPCStartEmote(EEmoteType type)
        {
            _lastEmote = type;
            SetData(type);
            // Stopping by name first makes a repeated start restart BeginEmote instead of running
            // two copies.
            StopCoroutine("BeginEmote");
            StartCoroutine("BeginEmote", type);
        }

        protected override void TickEmote()
        {
            // Once Timer passes EntryTime, the hint is rewritten every frame with the cancel text,
            // whose placeholder gets the translated name of the EmoteMenu binding.
            if (Timer > CurrentEmoteConfiguration.EntryTime)
            {
                var cancelString = LocalizationUtilities.TryTranslation("UI/Emotes/Cancel Emote");
                var otherSideString = LocalizationUtilities.TryTranslation(string.Format("UI/InputElements/{0}",Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("EmoteMenu")));
                Singleton<EquipmentContextHUD>.Instance.SetTextRaw(string.Format(cancelString, otherSideString));
            }
        }

        public void EndEmoteOwner()
        {
            if (!uLink.Network.isClient)
                return;

            RPC("RPCEndEmote", uLink.RPCMode.Server);
        }

        [uLink.RPC]
        public void RPCEndEmote()
        {
            if (!uLink.Network.isClient)
                return;
            
            StopCoroutine("ExitEmote");

            // The hint is cleared before the active check, so it is cleared even when the object
            // is inactive.
            Singleton<EquipmentContextHUD>.Instance.SetTextRaw(string.Empty);

            // Unity cannot start a coroutine on an inactive object, so the exit is skipped in that
            // case.
            if (!gameObject.activeInHierarchy)
                return;
            
            StartCoroutine("ExitEmote");
        }
    }
