/*
 * Relays voice packets on the server. A client calls SendToServer, and the packet is copied into a
 * pooled stream and sent unreliably to the owners of networked characters within CastDistance.
 */
using uLink;
using UnityEngine;

public class VoiceChatServer : HurtMonoBehavior
{
    public float CastDistance = 100;

	[uLink.RPC]
	public void SendToServer(uLink.BitStream stream, uLink.NetworkMessageInfo info)
	{
		//Serverside, UT2K4 style!
		//Check all characters within a sound range of me, and forward the packet on to them!
		//Check ONLY for layer 17, network characters
		//This could use some better physics culling but w/e
		int mask = 131072;
		BitStreamPooled lease = NetworkManager.Instance.BitStreamPool.GetFrameLease();

		//I can do better here but We're all friends here right bros?
		lease.Stream.WriteUInt64(stream.ReadUInt64());
		lease.Stream.WriteByte(stream.ReadByte());
		lease.Stream.WriteBytes(stream.ReadBytes());

		// The sphere is centred on this object, so range is measured from the speaking character's
		// position.
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, CastDistance, mask);

		//We just sent to the client, so we really dont need to send back to ourselves!
		for (int i = 0; i < hitColliders.Length; i++)
		{
			if (hitColliders[i].transform.uLinkNetworkView() != null)
			{
				uLink.NetworkPlayer checkPlayer = hitColliders[i].transform.uLinkNetworkView().owner;

				if(checkPlayer != this.uLinkNetworkView().owner && checkPlayer != uLink.NetworkPlayer.server)
                {
					// The same pooled arguments buffer is reused for every recipient in this loop.
					base.networkView.RPC(uLink.NetworkFlags.Unreliable | uLink.NetworkFlags.TypeUnsafe, "ReceiveFromServer", hitColliders[i].transform.uLinkNetworkView().owner, lease.ArgsBuffer);
				}

			}
		}
	}
}
