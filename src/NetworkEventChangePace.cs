/*
 * Sets RunSpeed on the target's CharacterMotorSimple to NewPace for every recipient except
 * proxies. The payload is a single float.
 */
using uLink;
using UnityEngine;

public class NetworkEventChangePace : NetworkEvent
{
    public float NewPace;

    public NetworkEventChangePace()
    {
        ExecuteLate = true;
        Recipients = ENetworkEventRecipients.AllExceptProxy;
    }

    public override void Execute(GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // Precondition: the target must carry a CharacterMotorSimple. No null check is made.
        CharacterMotorSimple motor = target.GetComponent<CharacterMotorSimple>();
        motor.RunSpeed = NewPace;
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        stream.Write(NewPace);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        NewPace = stream.Read<float>();
    }
}
