/*
 * Describes where an entity effect came from: a localization key for the cause, an optional source
 * object, optional hit position, normal and velocity, a hitbox, and a value. The static presets
 * cover causes that have no attacker or hit point. They all share Hitbox None, an upward Normal
 * and zero Velocity, and differ only in SourceDescriptionKey. PlayerStatManager reads these fields
 * when a death or damage event is published.
 */
using UnityEngine;

public class EntityEffectSourceData
{
    public string SourceDescriptionKey;
    /// <summary>
    /// Null for every preset. On a death with infamy looting, PlayerStatManager searches this
    /// object's parents for EntityStats and PlayerStatManager to credit the killer.
    /// </summary>
    public GameObject EntitySource;

    public bool HasLocation;
    public Vector3 Location;
    public Vector3 Normal;
    public Vector3 Velocity;
    public EEntityFluidEffectType LastEffectSource;
    public EHitboxItem Hitbox;
    /// <summary>
    /// On a Damaged event the server passes this, together with Velocity, to
    /// EffectManagerServer.TakeDamageServer. The presets leave it at 0.
    /// </summary>
    public float Value;

    /// <summary>
    /// All fields are left at their defaults: null key and source, HasLocation false, zero vectors.
    /// Callers pass it where an effect change needs no cause, such as infamy and respawn-time
    /// adjustments.
    /// </summary>
    public static readonly EntityEffectSourceData None = new EntityEffectSourceData();

    /// <summary>
    /// Each preset is a single shared instance with public mutable fields, so any caller that
    /// writes to a field changes it for every later use of that preset.
    /// </summary>
    public static readonly EntityEffectSourceData FallDamage = new EntityEffectSourceData()
    {
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Fall Damage"
    };

    public static readonly EntityEffectSourceData StatRelated = new EntityEffectSourceData()
    {
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Damage Over Time"
    };

    public static readonly EntityEffectSourceData RadPoison = new EntityEffectSourceData()
    {
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Radiation Poisoning"
    };
    public static readonly EntityEffectSourceData Starvation = new EntityEffectSourceData()
    {
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Starvation"
    };
    public static readonly EntityEffectSourceData Hypothermia = new EntityEffectSourceData()
    {
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Hypothermia"
    };
    public static readonly EntityEffectSourceData Hyperthermia = new EntityEffectSourceData()
    {
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Hyperthermia"
    };

    public static readonly EntityEffectSourceData Asphyxiation = new EntityEffectSourceData()
    {
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Asphyxiation"
    };

    public static readonly EntityEffectSourceData Poison = new EntityEffectSourceData()
    {
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Poison"
    };

    public static readonly EntityEffectSourceData Burning = new EntityEffectSourceData()
    {
        Hitbox = EHitboxItem.None,
        Normal = Vector3.up,
        Velocity = Vector3.zero,
        SourceDescriptionKey = "EntityStats/Sources/Burning"
    };
}
