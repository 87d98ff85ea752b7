/*
 * A network event that takes a character out of a vehicle with a given exit velocity, then lifts
 * the weapon equip override so the character can use the hotbar again. The vehicle is sent as its
 * view ID and is looked up again on the receiving side.
 */
using uLink;
using UnityEngine;

public class NetworkEventExitVehicle : NetworkEvent
{
    //what net view is this to?
    public uLink.NetworkView Vehicle;

	public Vector3 Velocity;

	// Use this for initialization
    public NetworkEventExitVehicle()
    {
        // Runs late in the tick and goes to all recipients.
        ExecuteLate = true;
        Recipients = ENetworkEventRecipients.All;
    }

    public override void Execute(GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
       	CharacterMotorSimple motor = target.GetComponent<CharacterMotorSimple>();
		// A view ID that could not be resolved when the event was read leaves Vehicle null.
		if(Vehicle == null){
			Debug.Log("Couldnt enter vehicle, network view was null");
			return;
		}
		
		Vehicle.GetComponentByInterface<IVehicleMotor>().ExitVehicle(motor, Velocity);	
        EquippedHandlerBase eq = target.GetComponent<EquippedHandlerBase>();
        // Lifts only the weapon override; gear override is left as it is.
        eq.SetEquipOverride(false, true);
        if (motor.networkView.isOwner) {
            Singleton<CameraManager>.Instance.HandleJumpNicely();
        }
	}
    protected override void WriteLocalStream(uLink.BitStream stream)
    {
		// Writes the view ID and then the velocity; ReadLocalStream must read them in this same
		// order.
		stream.WriteNetworkViewID(Vehicle.viewID);
		stream.WriteVector3(Velocity);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        uLink.NetworkViewID viewId = stream.ReadNetworkViewID();
		Vehicle = Singleton<NetworkManager>.Instance.FindView(viewId);
		Velocity = stream.ReadVector3();
    }
}
