/*
 * Proxy-side event that plays a hit of the equipped item on a surface. It sends the position, the
 * normal, the material and a good-hit flag.
 */
using uLink;
using UnityEngine;

public class NetworkEventMaterialHit : NetworkEventEquipBase<IEquipMaterialHit>
{
    public Vector3 Position;
    public Vector3 Normal;
    public EMaterialType Material;
    public bool IsGood;

    public NetworkEventMaterialHit()
    {
        Recipients = ENetworkEventRecipients.Proxy;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, IEquipMaterialHit item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        item.HitMaterial(handler, Material, Position, Normal, IsGood);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        stream.Write(Position);
        stream.Write(Normal);
        // Material and IsGood share one byte, and the top bit is the flag. For example, material 5
        // with IsGood gives 133, and reading gives 133 >= 128 true and 133 % 128 = 5. Material
        // values must stay below 128.
        stream.WriteByte((byte)((int)Material + (IsGood ? 128 : 0)));
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        Position = stream.Read<Vector3>();
        Normal = stream.Read<Vector3>();
        var block2 = stream.Read<byte>();
        IsGood = block2 >= 128;
        Material = (EMaterialType)(block2 % 128);
    }
}
