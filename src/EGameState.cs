/// <summary>
/// Connection and hosting states, with None as the zero default value.
/// </summary>
public enum EGameState
{
	None,
	Ready,
	Connecting,
	Connected,
	Disconnecting,
	Hosting,
	ClientPending,
	ClientReady,
}
