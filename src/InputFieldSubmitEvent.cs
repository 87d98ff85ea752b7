/*
 * Turns a Rewired button-down on ActionName into the OnEnterSubmit UnityEvent, registering with
 * the current player input on Start and unregistering on destroy.
 */
using Rewired;
using System;
using UnityEngine;
using UnityEngine.Events;

public class InputFieldSubmitEvent : MonoBehaviour
{
    public UnityEvent OnEnterSubmit = new UnityEvent();
    /// <summary>
    /// The same name is used to add and remove the delegate, so a change made after Start leaves
    /// the original registration in place.
    /// </summary>
    public string ActionName = "TextChat";

    void Start()
    {
        Singleton<GameManager>.Instance.CurrentPlayerInput.AddInputEventDelegate(OnSubmitEvent, UpdateLoopType.Update,
            InputActionEventType.BoolButtonDown, ActionName);
    }

    private void OnSubmitEvent(InputActionEventData inputActionEventData)
    {
        if (OnEnterSubmit == null)
        {
            return;
        }
        OnEnterSubmit.Invoke();
    }

    void OnDestroy()
    {
        try
        {
            // Checks that GameManager and its input still exist, so teardown at shutdown does not
            // fail; any exception during removal is ignored and destruction continues.
            if (Singleton<GameManager>.HasInstance() &&
            Singleton<GameManager>.Instance.CurrentPlayerInput != null)
            {
                Singleton<GameManager>.Instance.CurrentPlayerInput.RemoveInputEventDelegate(OnSubmitEvent, UpdateLoopType.Update,
                    InputActionEventType.BoolButtonDown, ActionName);

            }
        }
        catch(Exception)
        {
        }
        
    }
}
