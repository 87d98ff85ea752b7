/*
 * OnTick, Late or Asap timing choices for running a network event.
 */
namespace Assets.Scripts.Core
{
	public enum ENetworkEventExecutionTiming
	{
		OnTick,
		Late,
		Asap
	}
}
