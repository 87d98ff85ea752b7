/*
 * A single network role to target: Server, Owner or Proxy.
 */
namespace Assets.Scripts.Core
{
	public enum ENetworkTarget
	{
		Server,
		Owner,
		Proxy
	}
}
