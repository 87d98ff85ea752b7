/// <summary>
/// Slots of the on-screen debug overlay, passed as DebugHelper.Dump's index.
/// </summary>
public enum DebugFlag
{
    Characters,
}
