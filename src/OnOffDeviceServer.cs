/*
 * Server-side toggle: each use of the device on this object flips IsOn, which starts false at
 * network start. SetPowered clears earlier RPCSync calls by name before sending the new state to
 * all peers.
 */
using Assets.Scripts.Core;
using UnityEngine;

public class OnOffDeviceServer : SlowUpdater
{
    BaseUsableDevice _usable;
    public bool IsOn;

    public virtual void Awake()
    {
        _usable = GetComponent<BaseUsableDevice>();
        _usable.OnBeginUseEvent += StartUse;
    }

    public override void NetworkStart()
    {
        IsOn = false;
    }

    public virtual void StartUse(WorldItemInteractServer usedBy)
    {
        SetPowered(!IsOn);
    }

    protected void SetPowered(bool powered)
    {
        IsOn = powered;

        //Sync
        RemoveRPCsByName("RPCSync");
        RPC("RPCSync", uLink.RPCMode.All, IsOn);
    }

}
