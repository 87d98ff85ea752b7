/*
 * Marks whether an item can be equipped; None is the zero default.
 */
namespace Assets.Scripts.Core
{
    public enum EEquipType
    {
        None,
        Equipable
    }
}
