/*
 * On use, tries to seat the user's character in the vehicle motor given by TargetObject. On
 * success it schedules an enter-vehicle network event for that user; otherwise it sends the player
 * a seat-full alert.
 */
using Assets.Scripts.Core;
using UnityEngine;

public class VehicleUsable : BaseUsableDevice, IUsable
{
    private IVehicleMotor _vehicleMotor;

    public Component TargetObject;
    public EInteractionVerb InteractionVerb;

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();

        // TargetObject must implement IVehicleMotor, otherwise this cast throws
        // InvalidCastException.
        _vehicleMotor = (IVehicleMotor)TargetObject;

        DisplayData.InteractionVerb = InteractionVerb;
        SyncDisplayData(true);
    }

    public override void OnBeginUse(WorldItemInteractServer usedBy)
    {
        var characterMotor = usedBy.GetComponent<CharacterMotorSimple>();

        if (_vehicleMotor.SetPassenger(characterMotor.gameObject))
        {
            var netManager = usedBy.GetComponent<NetworkEntityManagerBase>();
            var evt = new NetworkEventEnterVehicle();
            // The event is stamped ahead of the entity's current time by the game manager's
            // NetEventFutureTickOffset.
            evt.ExecutionTime = netManager.EntityTime + Singleton<GameManager>.Instance.NetEventFutureTickOffset;
            evt.Vehicle = TargetObject.GetComponent<uLink.NetworkView>();
            netManager.AddEvent(evt, true, 25);
        }
        else
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Seat Full", usedBy.GetComponent<uLink.NetworkView>().owner);
        }
    }

}
