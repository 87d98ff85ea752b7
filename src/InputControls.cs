using UnityEngine;

/// <summary>
/// One tick of player input: the buttons held and the look direction. It is sent to the server and
/// handed to the motors and the equipped items.
/// </summary>
public struct InputControls
{
    public bool Forward;
    public bool Backward;
    public bool StrafeLeft;
    public bool StrafeRight;
    public bool Jump;
    public bool Crouch;
    public bool Sprint;
    public bool Primary;
    public bool Secondary;
    public bool Use;
    public bool Reload;
    public bool DropItem;
    public bool MouseWheelUp;
    public bool MouseWheelDown;
    public bool ChangePerspective;
    /// <summary>
    /// Bit n - 1 is set while hotbar button n is held.
    /// </summary>
    public int HotbarButtons;
    public Vector3 DirectionVector;

    /// <summary>
    /// Hotbar buttons are numbered 1 to 8.
    /// </summary>
    public bool GetHotbarButton(int number)
    {
        return (HotbarButtons & (1 << (number - 1))) != 0;
    }
}
