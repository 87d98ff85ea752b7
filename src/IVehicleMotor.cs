/*
 * Vehicle motor contract taking input by reference, seating and releasing a character, and
 * reporting camera, velocity and engine or gearbox presence.
 */
using UnityEngine;

public interface IVehicleMotor
{
    Transform GetTransform();

    // Inputs
    void SendInput( ref InputControls controls );

    Vector3 GetSeatOffset();
    Vector3 GetExitPosition();

    /// <summary>
    /// Returns false when the character is not seated.
    /// </summary>
    bool EnterVehicle(CharacterMotorSimple characterMotorSimple);
    /// <summary>
    /// The passenger leaves with the given velocity vector.
    /// </summary>
    void ExitVehicle(CharacterMotorSimple passenger, Vector3 velocity);

    bool CanExit();

    bool SetPassenger(GameObject characterMotorSimple);

    Transform GetVehicleCamera();

    Vector3 GetVelocity();

    bool LocksRotation();

    void BeginExit();

    void EnsureEmpty();

    void SetHasEngine( bool p );
    void SetHasGearbox( bool p );
}
