/// <summary>
/// A notification without arguments, such as a machine's or storage's Invalidated event.
/// </summary>
public delegate void VoidEventHandler();

public static class VoidEventHandlerExtensions
{
    /// <summary>
    /// Invokes the handler when anything is subscribed.
    /// </summary>
    public static void InvokeSafe(this VoidEventHandler handler)
    {
        if (handler != null)
        {
            handler();
        }
    }
}
