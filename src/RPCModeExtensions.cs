using uLink;

/// <summary>
/// How HurtMonoBehavior fans an RPCMode out: whether the call is kept for late joiners, whether the
/// owner is left out and whether the server gets a copy.
/// </summary>
public static class RPCModeExtensions
{
    public static bool IsBuffered(this RPCMode mode)
    {
        return mode == RPCMode.OthersBuffered || mode == RPCMode.OthersExceptOwnerBuffered || mode == RPCMode.AllBuffered;
    }

    public static bool ExcludesOwner(this RPCMode mode)
    {
        return mode == RPCMode.OthersExceptOwner || mode == RPCMode.OthersExceptOwnerBuffered;
    }

    public static bool IncludesServer(this RPCMode mode)
    {
        return mode == RPCMode.Server || mode == RPCMode.All || mode == RPCMode.AllBuffered;
    }
}
