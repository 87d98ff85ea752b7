/*
 * Sends RPCs through pooled bit streams, routed by network group instead of uLink's own broadcast.
 * The RPCMode overloads write the arguments once and fan the same stream out to each recipient
 * with the per-player RPCS. Buffered modes register the stream with NetworkManager so it can be
 * replayed later through RPCC. The per-player overloads take a frame-lease stream and send to one
 * player only.
 */
using UnityEngine;
using uLink;
using SimpleJson;
using Assets.Scripts.Game.Entities.Networking;
using RPCMode = uLink.RPCMode;
using NetworkPlayer = uLink.NetworkPlayer;
using Network = uLink.Network;

// Custom RPC all the things (sigh). 
public partial class HurtMonoBehavior : uLink.MonoBehaviour
{
	public void UnreliableRPC(string rpcName, RPCMode mode, params object[] args)
	{
		// The first argument picks a stream that lasts for buffered modes and a frame lease
		// otherwise.
		var stream = Singleton<NetworkManager>.Instance.BitStreamPool.GetStream(mode.IsBuffered(), 1);
		
        stream.WriteArgs(args);
        RPCS(rpcName, mode, false, stream);
		// A stream still referenced, for example by a buffered registration, stays out of the
		// pool.
		if(!stream.HasReference())
			Singleton<NetworkManager>.Instance.BitStreamPool.Release(stream);
	}
	
	public void RPC(string rpcName, RPCMode mode, params object[] args)
	{
        var stream = Singleton<NetworkManager>.Instance.BitStreamPool.GetStream(mode.IsBuffered(), 2);
		
        stream.WriteArgs(args);
        RPCS(rpcName, mode, true, stream);
		if(!stream.HasReference())
			Singleton<NetworkManager>.Instance.BitStreamPool.Release(stream);
	}
	
	public void RPCS(string rpcName, RPCMode mode, bool isReliable, BitStreamPooled stream)
    {
        // A view with no assigned ID has nothing to address, so the call is dropped.
        if (networkView.viewID.isUnassigned) {
            //Do not send rpcs from unassigned viewids.
            return;
        }
		
		if(mode == RPCMode.Owner) {
			RPCS(rpcName, networkView.owner, isReliable, stream);
		} else if( mode == RPCMode.Server) {
			// RPCs to the server from a view waiting to be destroyed are dropped.
			if(Singleton<NetworkManager>.Instance.HasPendingDestroy(networkView)) {
				return;
			}
			RPCS(rpcName, NetworkPlayer.server, isReliable, stream);
		} else { // All buffered, AllExceptOwner, OthersBuffered
			//Send to the owner if server and doesnt exclude owner
			if(Network.isServer && (!mode.ExcludesOwner())) {
				// An owner that is the server is skipped here; the server send further down covers
				// it.
				if(!networkView.owner.isServer)
					RPCS(rpcName, networkView.owner, isReliable, stream);
			}
			
			//Send to all other players.			

            bool partialAvaliable;
			// The owner is skipped in both subscriber loops because it was handled above, so it
			// does not get the RPC twice.
			NetworkGroupData groupData = Singleton<NetworkManager>.Instance.GetNetworkGroupData(networkView, out partialAvaliable);
            if (groupData != null) {
                for (int i = 0; i < groupData.SubscribedPlayers.Count; i++) {
                    NetworkPlayer player = groupData.SubscribedPlayers[i];
                    if (player == networkView.owner) continue;
                    RPCS(rpcName, player, isReliable, stream);
                }

                if (partialAvaliable) {
                    for (int i = 0; i < groupData.PartiallySubscribedPlayers.Count; i++) {
                        NetworkPlayer player = groupData.PartiallySubscribedPlayers[i];
                        if (player == networkView.owner) continue;
                        RPCS(rpcName, player, isReliable, stream);
                    }
                }
            }
			
			//Send to server if its included
			if(mode.IncludesServer()) {
				RPCS(rpcName, NetworkPlayer.server, isReliable, stream);
			}
			
			if(mode.IsBuffered()) {
				// A frame-lease stream cannot be buffered, so it is logged and not registered,
				// though it was already sent.
				if(stream.FrameLease){
					Debug.LogError("Frame lease stream used for buffered RPC. Use a long term one. Not buffered");
					return;
				}
				Singleton<NetworkManager>.Instance.RegisterBufferedRPC(networkView, rpcName, isReliable, stream);
			} else {
				if(!stream.FrameLease){
					Debug.LogWarning("Long term stream used for non-buffered RPC. Use a frame lease. ");
				}
			}
		}
    }

    public void RPC(string rpcName, NetworkPlayer player, params object[] args) {
		// Frame-lease streams are not released here.
		var stream = Singleton<NetworkManager>.Instance.BitStreamPool.GetFrameLease();
        stream.WriteArgs(args);
        RPCS(rpcName, player, true, stream);
    }

    public void UnreliableRPC(string rpcName, NetworkPlayer player, params object[] args) {
		var stream = Singleton<NetworkManager>.Instance.BitStreamPool.GetFrameLease();
		stream.WriteArgs(args);
        RPCS(rpcName, player, false, stream);
    }

    public void RPCS(string rpcName, NetworkPlayer player, bool isReliable, BitStreamPooled stream)
    {
        // Sends to disconnected players are skipped.
        if (!player.isConnected) {
            return;
        }
        // Send errors are logged and swallowed, so one failing recipient doesn't stop the rest of
        // the fan-out.
        try {
            if (isReliable) {
                networkView.RPC(rpcName, player, stream.ArgsBuffer);
            }
            else {
                networkView.RPC(uLink.NetworkFlags.Unreliable, rpcName, player, stream.ArgsBuffer);
            }
        }
        catch (System.Exception e) {
			Debug.LogError("Exception when sending from " + gameObject.name + " rpcname: " + rpcName + " isReliable: " + isReliable + " viewId: " + networkView.viewID.subID + " " + e.Message + " " + e.StackTrace);
        }
    }
	
	public void RPCC(BufferedRPCConfig config, NetworkPlayer target) {
		// Replays a stored buffered RPC to one player, always as a reliable send.
		RPCS(config.RPCName, target, true, config.Stream);
	}
	
	public void RemoveRPCsByName(string rpcName) {
		Singleton<NetworkManager>.Instance.RemoveRPCsByName(networkView, rpcName);
	}
	
	public void RemoveAllRPCs() {
		Singleton<NetworkManager>.Instance.RemoveAllRPCs(networkView);
	}
}
