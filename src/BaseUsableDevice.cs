/*
 * Tracks on the server which players are touching and which are using a usable object, and sends
 * the prompt state to other peers. Players join the touch set through StartTouch and leave it
 * through EndTouch. Client requests arrive as the AU and AEU RPCs, which move a player into or out
 * of the use set and fire the begin and end hooks that subclasses override or listeners subscribe
 * to. A use request needs touch, or a distance inside a positive MinDistanceDontDeny, and with
 * ExclusiveUse it also needs an empty use set. Display data goes out as a buffered RPC that
 * replaces the previous buffered copy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Core.Features.UserInterface;
using Assets.Scripts.Core.World;

/// <summary>
/// Prompt state shared between server and client; WriteInteractionData and ReadInteractionData must
/// keep the same field order and the same light flag, or the reader falls out of step with the
/// stream.
/// </summary>
[System.Serializable]
public class InteractionDisplayData
{
    public EInteractionVerb InteractionVerb;

    public EInteractionBlockedReason BlockedReason;
    public EItemCode ItemIcon;
    public int ItemStackSize;
    public float HoldStartTime;
    public float HoldEndTime;
    public bool HoldToUse;

    /// <summary>
    /// Light mode writes only the verb and the blocked reason, one byte each, so their enum values
    /// must fit in 0 to 255. Full mode adds the hold times as offsets from the writer's Time.time,
    /// so the reader can rebase them onto its own clock. For example, a start of 12.0 written at
    /// 10.0 is sent as 2.0, and a reader whose clock shows 50.0 gets 52.0. The stack size is
    /// written as Int16, so it must fit in the short range.
    /// </summary>
    public void WriteInteractionData(uLink.BitStream data, bool light)
    {
        data.WriteByte((byte)InteractionVerb);
        data.WriteByte((byte)BlockedReason);
        if (!light)
        {
            float curTime = Time.time;
            data.WriteSingle(HoldStartTime - curTime);
            data.WriteSingle(HoldEndTime - curTime);
            data.WriteInt32((int)ItemIcon);
            data.WriteInt16((short)ItemStackSize);
            data.WriteBoolean(HoldToUse);
        }
    }

    /// <summary>
    /// Turns the time offsets back into absolute times on this peer's clock; the light flag must
    /// match the writer's.
    /// </summary>
    public void ReadInteractionData(uLink.BitStream data, bool light)
    {
        InteractionVerb = (EInteractionVerb)data.ReadByte();
        BlockedReason = (EInteractionBlockedReason)data.ReadByte();
        if (!light)
        {
            float curTime = Time.time;
            HoldStartTime = curTime + data.ReadSingle();
            HoldEndTime = curTime + data.ReadSingle();
            ItemIcon = (EItemCode)data.ReadInt32();
            ItemStackSize = data.ReadInt16();
            HoldToUse = data.ReadBoolean();
        }
    }
}

public class BaseUsableDevice : RefTrackedBehavior<BaseUsableDevice>, IUsable
{
    /// <summary>
    /// Players touching the device; IsAllowed checks this set, so it grants permission to use.
    /// </summary>
    protected HashSet<WorldItemInteractServer> _currentlyInteracting;
    /// <summary>
    /// Players whose use request was accepted; an entry leaves through AEU, or through EndTouch
    /// ending its use first.
    /// </summary>
    protected HashSet<WorldItemInteractServer> _currentlyUsing;

    public InteractionDisplayData DisplayData;

    public UnityEngine.Events.UnityAction<WorldItemInteractServer> OnStartTouch;
    public UnityEngine.Events.UnityAction<WorldItemInteractServer> OnEndTouch;

    public UnityEngine.Events.UnityAction<WorldItemInteractServer> OnBeginUseEvent;
    public UnityEngine.Events.UnityAction<WorldItemInteractServer> OnEndUseEvent;
    public bool IsHoldToUse;

    public bool ExclusiveUse;

    /// <summary>
    /// Radius within which a use request is granted without touch; zero or a negative value turns
    /// it off, and the check compares squared distances.
    /// </summary>
    public float MinDistanceDontDeny = -1f;

    /// <summary>
    /// The collections are built in the constructor so they exist before any Unity callback; each
    /// network instantiation clears them, so a reused instance starts empty.
    /// </summary>
    public BaseUsableDevice()
    {
        DisplayData = new InteractionDisplayData();
        _currentlyInteracting = new HashSet<WorldItemInteractServer>();
        _currentlyUsing = new HashSet<WorldItemInteractServer>();
    }

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        _currentlyInteracting.Clear();
        _currentlyUsing.Clear();
    }

    public void StartTouch(WorldItemInteractServer usedBy)
    {
        _currentlyInteracting.Add(usedBy);
        if (OnStartTouch != null)
        {
            OnStartTouch(usedBy);
        }
    }

    /// <summary>
    /// Ending touch also ends an active use, so OnEndUse fires before OnEndTouch. The player is
    /// removed from the touch set only after the OnEndTouch callback, so handlers still see the
    /// player as allowed.
    /// </summary>
    public void EndTouch(WorldItemInteractServer usedBy)
    {
        if ( _currentlyUsing.Contains(usedBy))
        {
            _currentlyUsing.Remove(usedBy);
            OnEndUse(usedBy);
        }

        if (OnEndTouch != null)
        {
            OnEndTouch(usedBy);
        }

        _currentlyInteracting.Remove(usedBy);
    }

    public bool IsAllowed(WorldItemInteractServer player)
    {
        return _currentlyInteracting.Contains(player);
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public bool HoldToUse()
    {
        return IsHoldToUse;
    }

    /// <summary>
    /// Light mode goes out as SyncDD with verb and reason only; full mode goes out as SyncDF with
    /// every field. Removing the earlier buffered RPC of the same name means late joiners get only
    /// the latest state. The pooled stream goes back to the pool only if the RPC call kept no
    /// reference to it.
    /// </summary>
    public void SyncDisplayData(bool isLight = true)
    {
        BitStreamPooled pooledStream = Singleton<NetworkManager>.Instance.BitStreamPool.GetStream();
        DisplayData.WriteInteractionData(pooledStream.Stream, isLight);

        string rpc = isLight ? "SyncDD" : "SyncDF";
        RemoveRPCsByName(rpc);
        RPCS(rpc, uLink.RPCMode.OthersBuffered, true, pooledStream);

        if (!pooledStream.HasReference())
        {
            Singleton<NetworkManager>.Instance.BitStreamPool.Release(pooledStream);
        }
    }

    [uLink.RPC]
    public void AU(uLink.NetworkMessageInfo info)
    {
        WorldItemInteractServer player = GameManager.GetPlayerEntity(info.sender).GetComponent<WorldItemInteractServer>();
        if (player == null)
        {
            return;
        }

        // With ExclusiveUse, any entry in the use set blocks the request, even when that entry is
        // the same player asking again.
        bool isOtherUsing = ExclusiveUse && _currentlyUsing.Count > 0;


        if (IsAllowed(player) && !isOtherUsing)
        {
            _currentlyUsing.Add(player);
            OnBeginUse(player);
        }
        else if (!isOtherUsing && MinDistanceDontDeny > 0 && Vector3.SqrMagnitude(player.transform.position - transform.position) < MinDistanceDontDeny*MinDistanceDontDeny)
        {
            _currentlyUsing.Add(player);
            OnBeginUse(player);
        }
        else
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer(isOtherUsing ? "Somebody already using" : "No touch on server " + (player.transform.position-transform.position).magnitude, info.sender);
            Debug.Log("Player denied permission to " + gameObject.name);
            this.RPC("UseDenied", info.sender);
        }
    }

    [uLink.RPC]
    public void AEU(uLink.NetworkMessageInfo info)
    {
        WorldItemInteractServer player = GameManager.GetPlayerEntity(info.sender).GetComponent<WorldItemInteractServer>();
        if (player != null && _currentlyUsing.Contains(player))
        {
            _currentlyUsing.Remove(player);
            OnEndUse(player);
        }
        else
        {
            Debug.Log("Player not using " + gameObject.name);
        }
    }

    /// <summary>
    /// Virtual hook; an override that does not call the base will not raise OnBeginUseEvent.
    /// </summary>
    public virtual void OnBeginUse(WorldItemInteractServer player)
    {
        if (OnBeginUseEvent != null)
        {
            OnBeginUseEvent(player);
        }
    }

    public virtual void OnEndUse(WorldItemInteractServer player)
    {
        if (OnEndUseEvent != null)
        {
            OnEndUseEvent(player);
        }
    }

    public HashSet<WorldItemInteractServer> GetCurrentlyInteracting()
    {
        return _currentlyInteracting;
    }

    /// <summary>
    /// HashSet order is unspecified, so with several users this returns any one of them; it returns
    /// null when nobody is using.
    /// </summary>
    public WorldItemInteractServer GetCurrentUser()
    {
        return _currentlyUsing.FirstOrDefault();
    }
}
