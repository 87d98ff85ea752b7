/// <summary>
/// The server entity manager of a load-test bot: a player without a client, which the server
/// ticks on its own. PlayerStatManager looks for it to leave bots out of analytics.
/// </summary>
public class NetworkEntityManagerPlayerServerLoadTester : NetworkEntityManagerPlayerServer
{
}
