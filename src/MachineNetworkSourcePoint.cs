/// <summary>
/// Pairs a facing direction code with a resource port handler.
/// </summary>
public class MachineNetworkSourcePoint
{
    public EAdjacentListCodes Direction;
    public IResourcePortEndHandler Handler;
}
