/*
 * When a networked entity enters the trigger on the server, this schedules a teleport event to the
 * target transform's position and rotation. The event runs at the entity's time plus the game's
 * future-tick offset.
 */
using UnityEngine;

public class Teleporter : HurtMonoBehavior {

    public Transform TargetLocation;

    public void OnTriggerEnter(Collider other)
    {
        if (!uLink.Network.isServer) return;
        var nem = other.gameObject.GetComponent<NetworkEntityManagerBase>();
        if (nem == null) return;

        var evt = new NetworkEventTeleport
        {
            ExecutionTime = nem.EntityTime + Singleton<GameManager>.Instance.NetEventFutureTickOffset,
            TargetPosition = TargetLocation.position,
            TargetDirection = TargetLocation.rotation
        };

        nem.AddEvent(evt, true, -1);
    }
}
