/// <summary>
/// A log row pairing a creation time with a text description.
/// </summary>
public struct ViewLogRow
{
	public float CreateTime;
	public string Description;
}
