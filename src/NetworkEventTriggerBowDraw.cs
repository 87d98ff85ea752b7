/*
 * Proxy event that starts or stops the draw of the equipped BowItem. The flag is serialized as a
 * single bool.
 */
using uLink;
using UnityEngine;

public class NetworkEventTriggerBowDraw : NetworkEventEquipBase<BowItem>
{
    /// <summary>
    /// Defaults to true, so an event that never sets the flag requests a draw. Reading always
    /// overwrites it from the stream.
    /// </summary>
    public bool IsDrawing = true;

    public NetworkEventTriggerBowDraw()
    {
        Recipients = ENetworkEventRecipients.Proxy;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, BowItem item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        item.SetDrawingProxy(handler, IsDrawing);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        stream.Write(IsDrawing);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        IsDrawing = stream.Read<bool>();
    }
}
