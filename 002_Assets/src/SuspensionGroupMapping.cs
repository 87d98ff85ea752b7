using System;

/// <summary>
/// The wheels (indices into VehicleMotor4Wheel.WheelArray) that the suspension part in one vehicle
/// slot acts on.
/// </summary>
[Serializable]
public class SuspensionGroupMapping
{
    public int SlotNumber;
    public int[] WheelIndexList = new int[0];
}
