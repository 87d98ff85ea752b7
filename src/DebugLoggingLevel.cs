/// <summary>
/// Four logging levels, valued High 0, Low 1, None 2, Debug 3.
/// </summary>
public enum DebugLoggingLevel
{
	High,
	Low,
	None,
	Debug,
}
