/*
 * Sends the player sound RPCs that PlayerAudioManager receives, with the enum cast to a byte. FX
 * goes to every other peer, while PS and PF go only to the object's owner and are skipped when
 * this peer owns the object.
 */
using UnityEngine;
using uLink;
using Network = uLink.Network;

public class PlayerAudioManagerServer : HurtMonoBehavior
{
    public void FXEventServer(EPlayerEffectEvent code)
    {
        networkView.RPC("FX", uLink.RPCMode.Others, new object[] {(byte) code});
    }

    public void PlayGunshotServer(ESoundGroupType type)
    {
        if (networkView.isMine)
        {
            return;
        }

        networkView.RPC("PS", networkView.owner, new object[] {(byte) type});
    }

    public void PlaySoundServerFootstepSource(ESoundGroupType type)
    {
        if (networkView.isMine)
        {
            return;
        }

        networkView.RPC("PF", networkView.owner, new object[] { (byte)type });
    }
}
