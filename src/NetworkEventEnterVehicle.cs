/*
 * Puts the target character into a vehicle on every peer. Only the vehicle's view ID is sent. The
 * reader resolves it to a NetworkView at read time and keeps the ID in _viewId so it can be logged
 * if the view was not found.
 */
using System;
using uLink;
using UnityEngine;

public class NetworkEventEnterVehicle : NetworkEvent
{
    public uLink.NetworkView Vehicle;
    private uLink.NetworkViewID _viewId;

    public NetworkEventEnterVehicle()
    {
        ExecuteLate = true;
        Recipients = ENetworkEventRecipients.All;
    }

    public override void Execute(GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        CharacterMotorSimple motor = target.GetComponent<CharacterMotorSimple>();
        // Vehicle is null when ReadLocalStream could not find the view.
        if (Vehicle == null) { Debug.Log("Couldnt enter vehicle, network view was null " + _viewId.id); return; }
        // EnterVehicle reports whether the character got in. The equip override and emote ending
        // below happen only on success.
        Boolean success = Vehicle.GetComponentByInterface<IVehicleMotor>().EnterVehicle(motor);
        if (success)
        {
            EquippedHandlerBase equippedHandler = target.GetComponent<EquippedHandlerBase>();
            // Equip switching is overridden while seated, and any running emote is ended.
            equippedHandler.SetEquipOverride(true, true);
            EmoteManagerServer emoteManager = target.GetComponent<EmoteManagerServer>();
            if (emoteManager) { emoteManager.EndEmoteServer(true); }

        }
        // Only the owning peer zeroes its prediction OffsetTransform and lets the camera handle
        // the jump into the vehicle.
        if (motor.networkView.isOwner && success)
        {
            var prediction = motor.GetComponent<NetMovementClientOwner>();
            prediction.OffsetTransform.localPosition = Vector3.zero;
            Singleton<CameraManager>.Instance.HandleJumpNicely();
        }
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        stream.Write(Vehicle.viewID);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        _viewId = stream.Read<uLink.NetworkViewID>();
        Vehicle = Singleton<NetworkManager>.Instance.FindView(_viewId);
    }
}
