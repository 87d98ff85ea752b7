/*
 * Client side of a usable device. Start and end of use are sent to the server as the AU and AEU
 * RPCs, and the local hooks run at once without waiting for a reply. The server pushes display
 * data through SyncDD or SyncDF, and sends UseDenied to end the local touch. Subclasses override
 * the empty virtual hooks.
 */
using UnityEngine;

using Assets.Scripts.Core.UserInterface;

public class BaseUsableDeviceClient : HurtMonoBehavior, IUsableClient
{
    public InteractionDisplayData DisplayData;
    protected WorldItemInteractClient _localUser;

    public bool IsHoldToUse;

    public BaseUsableDeviceClient()
    {
        DisplayData = new InteractionDisplayData();
    }

    public override void OnNetInstantiate()
    {
        _localUser = null;
    }

    public InteractionDisplayData GetDisplayData()
    {
        return DisplayData;
    }

    public virtual void StartTouchClient()
    {
    }

    public virtual void EndTouchClient()
    {
    }

    /// <summary>
    /// The local user is stored and OnStartUse runs straight away; if the server refuses, UseDenied
    /// calls EndTouch on this stored user.
    /// </summary>
    public void StartUse(WorldItemInteractClient usedBy)
    {      
        RPC("AU", uLink.RPCMode.Server);
        _localUser = usedBy;
        OnStartUse();
    }

    /// <summary>
    /// _localUser is not cleared here, so ClientCloseInteraction and UseDenied can still reach the
    /// last user.
    /// </summary>
    public void EndUse(WorldItemInteractClient usedBy)
    {        
        RPC("AEU", uLink.RPCMode.Server);       
        OnEndUse();
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public virtual bool HoldToUse()
    {
        return IsHoldToUse;
    }

    public virtual void ClientCloseInteraction()
    {
        if (_localUser != null)
        {
            _localUser.EndTouch();
        }
    }

    public virtual bool IsActive()
    {
        return gameObject.activeInHierarchy;
    }

    /// <summary>
    /// These RPC names match the strings used by BaseUsableDevice.SyncDisplayData, and each one
    /// reads with the matching light flag.
    /// </summary>
    [uLink.RPC]
    public void SyncDD(uLink.BitStream stream)
    {
        DisplayData.ReadInteractionData(stream, true);
    }

    [uLink.RPC]
    public void SyncDF(uLink.BitStream stream)
    {
        DisplayData.ReadInteractionData(stream, false);
    }

    [uLink.RPC]
    public void UseDenied()
    {
        Debug.Log("UseDenied");
        OnUseDenied();

        if (_localUser != null)
        {
            _localUser.EndTouch();
        }
    }

    public virtual void OnUseDenied()
    {

    }

    public virtual void OnStartUse()
    {

    }

    public virtual void OnEndUse()
    {

    }
}
