/*
 * Owner-only event that copies Enabled into the motor's rewind-dependent state as
 * HasSightedWeapon.
 */
using uLink;
using UnityEngine;

public class NetworkEventEnableIronsight : NetworkEvent
{
    public bool Enabled;

    public NetworkEventEnableIronsight()
    {
        Recipients = ENetworkEventRecipients.Owner;
    }

    public override void Execute(GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        CharacterMotorSimple motor = target.GetComponentByInterface<CharacterMotorSimple>();
        // There is no source check, so this runs on client replay ticks as well, unlike the equip
        // events that return early there.
        CharMotorRewindDependantState state = motor.State;
        state.HasSightedWeapon = Enabled;
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
    }
}
