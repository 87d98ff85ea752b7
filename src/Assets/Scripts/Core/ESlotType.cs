/*
 * Names equipment and vehicle slots; None is 0 and the named slots run consecutively from 8
 * through 30, so values 1 to 7 are unused.
 */
namespace Assets.Scripts.Core
{
    public enum ESlotType
    {
        None = 0,
        HeadSlot = 8,
        BodySlot = 9,
        LegSlot =  10,
        FeetSlot = 11,
        ArmsSlot = 12,
        HandsSlot = 13,
        BackpackSlot = 14,
        FuelSlot = 15,
        CoolantSlot = 16,
        RoachSidePanel = 17,
        RoachFrontBay = 18,
        RoachRearBay = 19,
        RoachRoofBay = 20,
        Paint = 21,
        Wheel = 22,
        RoachPaintMask = 23,
        Engine = 24,
        Gearbox = 25,
        Suspension = 26,
        RoachBullBar = 27,
        GoatPaintMask = 28,
        GoatBackpanel = 29,
        GoatFrontpanel = 30,

    }
}
