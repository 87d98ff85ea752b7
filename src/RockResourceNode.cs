/*
 * When destroyed over the network, non-server peers play a rock puff at the node's position.
 */
using UnityEngine;

public class RockResourceNode : UnityEngine.MonoBehaviour
{
	private void OnNetDestroy()
	{
		if (!uLink.Network.isServer && Singleton<EffectManager>.HasInstance())
		{
			Singleton<EffectManager>.Instance.PuffRock(transform.position);
		}
	}

}
