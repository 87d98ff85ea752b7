/// <summary>
/// Parameterless delegate with no return value, carrying no target data.
/// </summary>
public delegate void TargetKilledEvent();
