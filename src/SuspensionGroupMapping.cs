/// <summary>
/// The wheels (indices into VehicleMotor4Wheel.WheelArray) that a suspension part acts on.
/// </summary>
public class SuspensionGroupMapping
{
    public int[] WheelIndexList = new int[0];
}
