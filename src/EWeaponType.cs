/// <summary>
/// Weapon pose codes the character animator reads back through GetWeaponType: 1 and 3 are the
/// two-handed guns whose left hand is pinned, 5 is a consumable.
/// </summary>
public enum EWeaponType
{
    Throwable = 6
}
