/*
 * Recipient sets a network event can be addressed to, All through AllExceptProxy.
 */
namespace Assets.Scripts.Core
{
	public enum ENetworkEventRecipients
	{
		All,
		Server,
		Owner,
		Proxy,
		Clients,
		AllExceptProxy
	}
}
