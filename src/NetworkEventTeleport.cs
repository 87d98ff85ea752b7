using UnityEngine;

using uLink;
/// <summary>
/// Moves the target to TargetPosition. Only the client's standard tick also resets the view angle
/// to TargetDirection.
/// </summary>
public class NetworkEventTeleport : NetworkEvent {
	//For respawing characters
	public Vector3 TargetPosition;
    public Quaternion TargetDirection;

	
	public NetworkEventTeleport()
	{
		ExecuteLate = true;
	}

	public override void Execute (GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
		// Execution sources other than these three leave the target untouched.
		if(source == EEventExecutionSource.StandardTickServer) {
			//Server prediction
			target.transform.position = TargetPosition;
        }
		else if (source == EEventExecutionSource.StandardTickClient) {
			//The server simulated his own jump. The client is predicting. The client is advanced, so lets send him back in time
			target.transform.position = TargetPosition;
			// Needs an FPSInputController on the target.
			FPSInputController controller = target.GetComponent<FPSInputController>();
            controller.ResetViewAngle(TargetDirection);
		}
		else if(source == EEventExecutionSource.ReplayTickClient) {
			//The client got an event thats far behind. 
			//We need to teleport him back in time.
			target.transform.position = TargetPosition;
		}
		
	}
	
	protected override void WriteLocalStream (uLink.BitStream stream)
	{
		stream.WriteVector3(TargetPosition);
		stream.WriteQuaternion(TargetDirection);
	}

	/// <summary>
	/// Read order must match WriteLocalStream: position first, then rotation.
	/// </summary>
	protected override void ReadLocalStream (uLink.BitStream stream)
	{
		TargetPosition = stream.ReadVector3();
		TargetDirection = stream.ReadQuaternion();
	}
}
