/// <summary>
/// Registered port at a cell: its facing, handler and port settings.
/// </summary>
public class MachineNetworkEndPoint
{
    public EAdjacentListCodes Direction;
    public IResourcePortEndHandler Handler;
    public ResourcePortData PortData;
}
