/*
 * Applies death to an entity. Outside client replay ticks it zeroes health and stops metabolism
 * and AI thinking. On clients it also tells the movement handler, switches to ragdoll, points the
 * local player's camera at the ragdoll, stops waypoint movement and hides the name label. It then
 * takes the character out of any vehicle, disables movement and the character controller, locks
 * equip switching and sends OnDead. NetworkEventRespawn reverses these steps.
 */
using System.Linq;
using Assets.Scripts.Core.Tools;
using uLink;
using UnityEngine;

public class NetworkEventDie : NetworkEvent
{
    public Vector3 ImpactVector = Vector3.zero;
    public EHitboxItem Hitbox = EHitboxItem.None;

    public NetworkEventDie()
    {

    }

    public override void Execute(GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // The whole body is skipped on client replay ticks, so death effects are not reapplied
        // while history is re-simulated.
        if (source != EEventExecutionSource.ReplayTickClient)
        {
            EntityStats stats = target.GetComponent<EntityStats>();
            if (stats != null)
            {
                var health = stats.GetFluidEffect(EEntityFluidEffectType.Health);
                if (health != null)
                {
                    health.SetValue(0, null);
                }
                stats.StopMetabolism();
            }
            AIEntity ai = target.GetComponent<AIEntity>();
            if (ai != null)
            {
                ai.IsThinking = false;
            }
            // A peer can be client and server at once, which is why the isServer checks below are
            // still needed.
            if (uLink.Network.isClient)
            {
                IMovementResultHandler handler = target.GetComponentByInterface<IMovementResultHandler>();
                if (handler != null)
                {
                    handler.Die();
                }

                RagdollManager ragdollManager = target.GetComponent<RagdollManager>();
                if (ragdollManager != null)
                {
                    HitboxHistoryManager hitManager = target.GetComponent<HitboxHistoryManager>();
                    Transform ragdollRoot = null;
                    // Without a HitboxHistoryManager, ragdollRoot stays null.
                    if (hitManager != null)
                    {
                        ragdollRoot = hitManager.GetHitboxTransform(Hitbox);
                    }

                    var networkView = target.GetComponent<uLink.NetworkView>();
                    if (networkView.isMine)
                    {
                        if (!uLink.Network.isServer)
                        {
                            //this stops ragdoll from snapping into 3rd perosn on server
                            target.GetComponent<CharacterAnimationInputs>().SetFirstPerson(false);
                        }
                    }

                    // GoRagdoll receives the hit bone (null when unknown) and ImpactVector. It
                    // returns the ragdoll object that the local camera focuses on below.
                    GameObject ragdollGo = ragdollManager.GoRagdoll(ragdollRoot, ImpactVector);
                    if (networkView.isMine)
                    {
                        if (!uLink.Network.isServer)
                        {
                            Singleton<CameraManager>.Instance.HandleJumpNicely();
                            Singleton<CameraManager>.Instance.FocusRagdoll(ragdollGo);
                        }
                    }
                }
                NetMovementDeterministicWaypointClient pathController = target.GetComponent<NetMovementDeterministicWaypointClient>();
                if (pathController != null)
                {
                    pathController.Stop();
                }
                DisplayProxyName nameObject = target.GetComponent<DisplayProxyName>();
                if (nameObject != null)
                {
                    nameObject.Disable();
                }
            }

            //disable movement
            CharacterMotorSimple motor = target.GetComponentByInterface<CharacterMotorSimple>();
            if (motor != null)
            {
                // The character leaves any vehicle, with a zero exit vector, before movement is
                // disabled.
                if (motor.InsideVehicle != null)
                {
                    motor.InsideVehicle.ExitVehicle(motor, Vector3.zero);
                }
                motor.DisableMovement();
            }

            //turn off cc
            CharacterController cc = target.GetComponentByInterface<CharacterController>();
            if (cc != null)
            {
                cc.detectCollisions = false;
                cc.enabled = false;
            }

            //unequip weapon
            EquippedHandlerBase equippedHandler = target.GetComponent<EquippedHandlerBase>();
            if (equippedHandler != null)
            {
                //block old switch weapon commands
                equippedHandler.SetEquipOverride(true);
            }


            // DontRequireReceiver lets the message go out even when no component handles OnDead.
            target.SendMessage("OnDead", SendMessageOptions.DontRequireReceiver);
        }
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        stream.Write(ImpactVector);
        // Hitbox is sent as one byte, so its enum values must stay below 256.
        stream.Write((byte)Hitbox);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        ImpactVector = stream.Read<Vector3>();
        Hitbox = (EHitboxItem)stream.Read<byte>();
    }
}
