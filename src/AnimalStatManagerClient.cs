/*
 * Plays the death network event on peers other than the server when RPCDie arrives with the
 * server's impact vector.
 */
using UnityEngine;

public class AnimalStatManagerClient : HurtMonoBehavior 
{
    [RPC]
    public void RPCDie(Vector3 impactVector)
    {
        if (uLink.Network.isServer)
            return;

        new NetworkEventDie() { ImpactVector = impactVector }.Execute(gameObject, EEventExecutionSource.StandardTickClient, ENetworkEventExecutionTiming.OnTick);
    }
}
