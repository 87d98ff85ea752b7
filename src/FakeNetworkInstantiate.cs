using UnityEngine;
using uLink;

// In some cases (proxies/replayers) we don't have a network entity setup
// but we still want networked things like equips and scripts.

// Make one of these in our proxy/replayer
// Use SendMessage to fake that a uLink entity has instantiated.
// Should work great :-)

public class FakeNetworkInstantiate : HurtMonoBehavior {

	// Use this for initialization
	public void Start() {
		// Sends OnNetInstantiate as though the server had instantiated this object, so components
		// on this GameObject such as the equip handlers reset their state.
		gameObject.SendMessage("OnNetInstantiate", new uLink.NetworkMessageInfo(uLink.NetworkPlayer.server, 0, 0, 0, null));
	}
}
