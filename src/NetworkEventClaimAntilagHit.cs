/*
 * Server-bound hit claim. It names the hit view, the hitbox and the claimed hit time. The server
 * resolves the view and passes the claim to the equipped weapon.
 */
using uLink;
using UnityEngine;

public class NetworkEventClaimAntilagHit : NetworkEventEquipBase<IWeaponBaseItem>
{
    public uLink.NetworkViewID Target;
    public EHitboxItem Hitbox;
    public int HitTime;

    public NetworkEventClaimAntilagHit()
    {
        Recipients = ENetworkEventRecipients.Server;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, IWeaponBaseItem item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        var view = Singleton<NetworkManager>.Instance.FindView(Target);
        if (view == null) { Debug.Log("Hit claim against invalid view"); return; }
        // The claimed HitTime is passed along with the event's own ExecutionTime.
        item.ClaimHit(handler, view, Hitbox, HitTime, ExecutionTime);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        // The write order (hitbox, hit time, target) must match ReadLocalStream exactly.
        stream.Write(Hitbox);
        stream.Write(HitTime);
        stream.Write(Target);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        Hitbox = stream.Read<EHitboxItem>();
        HitTime = stream.Read<int>();
        Target = stream.Read<uLink.NetworkViewID>();
    }
}
