/*
 * Brings a dead entity back and reverses the death event's effects. Outside client replay ticks it
 * moves the entity and resets stats, crouch, ragdoll, metabolism, animation, perspective,
 * character controller, emotes and the equip lock. The standard client tick resets the view angle,
 * and the owner who is not also server refocuses its camera. The server's standard tick hands out
 * starting loot. Every execution re-enables the name label and movement.
 */
using Assets.Scripts.Core.Tools;
using uLink;
using UnityEngine;

public class NetworkEventRespawn : NetworkEvent
{
    public Vector3 TargetPosition;
    public Quaternion TargetDirection;

    public NetworkEventRespawn()
    {
    }

    public override void Execute(GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // Used unchecked at the end of Execute, so the target must carry a CharacterMotorSimple.
        CharacterMotorSimple motor = target.GetComponent<CharacterMotorSimple>();
        if (source != EEventExecutionSource.ReplayTickClient)
        {
            target.transform.position = TargetPosition;
            // The body rotation is reset to identity. TargetDirection goes to the view angle
            // instead, and only on the standard client tick.
            target.transform.rotation = Quaternion.identity;
            PlayerStatManager stats = target.GetComponent<PlayerStatManager>();
            if (stats != null)
            {
                // Stat triggers are held off until five entity ticks after the current one.
                stats.SuspendStatTriggers(stats.EntityManager.EntityTime+5); //no time to render 
                stats.TriggerPaceChange(true);
                stats.Dead = false;
            }
            motor.State.IsCrouching = false;

            RagdollManager ragoll = target.GetComponent<RagdollManager>();
            if (ragoll != null)
            {
                ragoll.GoNormal();
            }

            EntityStats entstats = target.GetComponent<EntityStats>();
            if (entstats != null)
            {
                entstats.StartMetabolism();
            }

            CharacterAnimationInputs animData = target.GetComponent<CharacterAnimationInputs>();
            if (animData != null)
            {
                animData.Respawn();
            }

            CharacterMotorSimple charMotor = target.GetComponent<CharacterMotorSimple>();
            if (charMotor != null)
            {
                charMotor.State.Perspective = EPerspective.FirstPerson;
            }

            CharacterController cc = target.GetComponentByInterface<CharacterController>();
            if (cc != null)
            {
                cc.detectCollisions = true;
                cc.enabled = true;
            }
            EmoteManagerServer emoteManager = target.GetComponent<EmoteManagerServer>();
            if(emoteManager) { emoteManager.EndEmoteServer(true); }

            EquippedHandlerBase equippedHandler = target.GetComponent<EquippedHandlerBase>();
            if (equippedHandler != null)
            {
                //unblock block old switch weapon commands
                equippedHandler.SetEquipOverride(false);
            }
        }

        // Only the standard client tick resets the view angle. Replay and server executions leave
        // it alone.
        if (source == EEventExecutionSource.StandardTickClient)
        {
            var fpsCont = target.GetComponent<FPSInputController>();
            fpsCont.ResetViewAngle(TargetDirection);
            uLink.NetworkView nv = target.GetComponent<uLink.NetworkView>();
            if (nv.isMine)
            {
                // A peer that is also the server skips the camera and first-person changes.
                if (uLink.Network.isServer == false) //is a client, not a listen server
                {
                    Singleton<CameraManager>.Instance.FocusPlayer(target);
                    Singleton<CameraManager>.Instance.SetPerspective(EPerspective.FirstPerson);
                    target.GetComponent<CharacterAnimationInputs>().SetFirstPerson(true);
                }
            }
        }

        // Starting loot is given only in the server's standard tick.
        if (source == EEventExecutionSource.StandardTickServer)
        {
            Inventory inventory = target.GetComponent<Inventory>();
            if (inventory != null)
            {
                inventory.GiveStartingLoot();
            }
        }
        // The name label and the movement reset run for every source, including client replay
        // ticks.
        DisplayProxyName nameObject = target.GetComponent<DisplayProxyName>();
        if (nameObject != null)
        {
            nameObject.Enable();
        }
        // Velocity is zeroed before movement is re-enabled, so the entity restarts at rest.
        motor.CurrentVelocity = Vector3.zero;
        motor.EnableMovement();
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        stream.Write(TargetPosition);
        stream.Write(TargetDirection);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        TargetPosition = stream.Read<Vector3>();
        TargetDirection = stream.Read<Quaternion>();
    }
}
