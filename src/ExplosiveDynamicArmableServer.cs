/*
 * Runs the server side of hold-to-use arming and disarming for a placed explosive. StartUse and
 * EndUse are hooked onto the BaseUsableDevice begin and end events, and they set or clear a
 * deadline. CustomUpdate toggles the armed state once that deadline passes. Each change
 * republishes the interaction verb and hold times to clients.
 */
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(BaseUsableDevice))]
public class ExplosiveDynamicArmableServer : ExplosiveDynamicObjectServer
{
    private BaseUsableDevice _usable;

    public float ArmDiffuseTime = 5f;

    /// <summary>
    /// -1 means no hold is in progress; any positive value is the Time.time deadline.
    /// </summary>
    private float _actionTime = -1f;

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        _usable = GetComponent<BaseUsableDevice>();
        _usable.OnBeginUseEvent = (UnityAction<WorldItemInteractServer>)System.Delegate.Combine(_usable.OnBeginUseEvent, new UnityAction<WorldItemInteractServer>(StartUse));
        _usable.OnEndUseEvent = (UnityAction<WorldItemInteractServer>)System.Delegate.Combine(_usable.OnEndUseEvent, new UnityAction<WorldItemInteractServer>(EndUse));
        _actionTime = -1f;
        UpdateInteractDisplayData();
    }

    protected override void CustomUpdate(float time)
    {
        // With ArmDiffuseTime 5, a hold started at 100 acts on the first update after 105, arming
        // if unarmed and disarming if armed.
        if (_actionTime > 0f && _actionTime < time)
        {
            if (IsArmed)
            {
                DiffuseServer();
            }
            else
            {
                ArmServer();
            }
            _actionTime = -1f;
        }
    }

    private void DiffuseServer()
    {
        WorldItemInteractServer currentUser = _usable.GetCurrentUser();
        // With no current user nothing happens; otherwise the user gets one C4 back and the object
        // is destroyed.
        if ((bool)currentUser)
        {
            Singleton<GlobalItemManager>.Instance.GiveItem(EItemCode.C4Explosive, 1, GameObjectExtensions.GetComponentByInterface<IStorable>(currentUser));
            Singleton<NetworkManager>.Instance.NetDestroy(networkView);
        }
    }

    public void StartUse(WorldItemInteractServer usedBy)
    {
        float time = Time.time;
        _actionTime = time + ArmDiffuseTime;
        UpdateInteractDisplayData();
    }

    public void EndUse(WorldItemInteractServer usedBy)
    {
        // Releasing early cancels the pending action.
        _actionTime = -1f;
        UpdateInteractDisplayData();
    }

    private void UpdateInteractDisplayData()
    {
        _usable.DisplayData.InteractionVerb = ((!IsArmed) ? EInteractionVerb.Arm : EInteractionVerb.Diffuse);
        _usable.DisplayData.HoldEndTime = _actionTime;
        // The hold start is stamped when this runs, so clients see the hold span from now until
        // HoldEndTime.
        _usable.DisplayData.HoldStartTime = ((_actionTime > 0f) ? Time.time : (-1f));
        _usable.DisplayData.HoldToUse = true;
        _usable.SyncDisplayData(false);
    }
}
