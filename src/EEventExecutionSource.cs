/// <summary>
/// Event execution sources: proxy, client and server standard ticks, plus client replay.
/// </summary>
public enum EEventExecutionSource
{
	StandardTickProxy,
	StandardTickClient,
	StandardTickServer,
	ReplayTickClient,
}
