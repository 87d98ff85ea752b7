/*
 * Declares two plain data holders for per-equip state, filled in by equip methods. The first, for
 * character-held items, is extended by the gun and melee states. The second holds vehicle
 * attachment references. Both carry ready, get and drawn timers.
 */
using UnityEngine;

public class ItemBaseEquippedState
    {
        public  NetworkEntityManagerBase EntityManager;
        public  CharacterMotorSimple Character;
        public  EntityStats PlayerStats;
        public  CharacterAnimationInputs Animator;
        public float TimeTillReady;
        public float TimeTillGet;
        public float TimeTillDrawn;
        public bool IsOwner;
        public Transform CamPivot;
        public NetMovementClientOwner OwnerMovement;
        public PlayerAudioManager AudioManager;
        public Transform ThirdPersonCamPos;
        public int LastHitTime;
    }

    public class VehicleAttachmentItemBaseEquippedState
    {
        public NetworkEntityManagerBase EntityManager;
        public IVehicleMotor Controller;
        public VehicleMotor4Wheel Motor;
        public VehicleAttachmentManager AttachmentManager;
        public EntityStats Stats;
        public VehicleClientSimple ClientSimple;
        public float TimeTillReady;
        public float TimeTillGet;
        public float TimeTillDrawn;
    }
