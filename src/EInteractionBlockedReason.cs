/// <summary>
/// Reasons an interaction is blocked; None, at zero, is the default.
/// </summary>
public enum EInteractionBlockedReason
{
	None,
	NotRipeYet,
	Dead
}
