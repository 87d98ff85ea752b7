using UnityEngine;

/// <summary>
/// One movement sample of another player, as NetMovementProxy buffers it for interpolation.
/// </summary>
public class NetMovementProxyState : IResetable
{
    public Vector3 Position;
    public Vector3 Direction;
    public Vector3 GroundNormal;
    public bool IsGrounded;
    public bool IsCrouching;
    public bool IsSighted;

    public void Reset()
    {
        Position = Vector3.zero;
        Direction = Vector3.zero;
        GroundNormal = Vector3.up;
        IsGrounded = false;
        IsCrouching = false;
        IsSighted = false;
    }
}
