/// <summary>
/// Running is 0, so an unset status reads as still underway.
/// </summary>
public enum EAIActionStatus
{
	/// <summary>
	/// The action is underway.
	/// </summary>
	Running,
	/// <summary>
	/// The action is finished successfully.
	/// </summary>
	Completed,
	/// <summary>
	/// The action cannot be completed because of external factors.
	/// </summary>
	Impossible
}
