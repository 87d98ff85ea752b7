/// <summary>
/// Supplies a liquid packet from a port and removes given packets.
/// </summary>
public interface IResourcePortStartHandler
{
    LiquidPacket GetLiquidPacket(ResourcePortData portData);
    void RemoveLiquidPacket(ResourcePortData portData, LiquidPacket packet);
}
