/*
 * Represents an on/off effect made up of a list of IEntityEffects. ApplyEffect applies each one to
 * the target with Hitbox None and a factor of 1, and Remove removes them in the same order. The
 * instance argument is not used. Only the icon name crosses the owner stream, so the reading side
 * gets the icon but neither the effect list nor the expiry time.
 */
using System.Collections.Generic;

public partial class StandardEntityBinaryEffect : IEntityBinaryEffect, IEventReciever
{
    private readonly List<IEntityEffect> _effects;
    private string _iconName;
    /// <summary>
    /// Stays -1 unless AutoExpire sets a time.
    /// </summary>
    private float _autoExpireTime = -1f;

    public StandardEntityBinaryEffect(string iconName)
    {
        _effects = new List<IEntityEffect>();
        _iconName = iconName;
    }

    public StandardEntityBinaryEffect AutoExpire(float time)
    {
        _autoExpireTime = time;
        return this;
    }

    public float GetAutoExpireTime()
    {
        return _autoExpireTime;
    }

    public StandardEntityBinaryEffect AddEffect( IEntityEffect effect)
    {
        _effects.Add(effect);
        return this;
    }

    public void ApplyEffect( BinaryEffectInstance instance, EntityStats target)
    {
        for (int i = 0; i < _effects.Count; i++)
        {
            _effects[i].Apply(target, EHitboxItem.None, 1f);
        }
    }

    public void Remove(BinaryEffectInstance instance, EntityStats target)
    {
        for (int i = 0; i < _effects.Count; i++)
        {
            _effects[i].Remove(target, EHitboxItem.None);
        }
    }

    /// <summary>
    /// Incoming events are ignored.
    /// </summary>
    public void HandleEvent(EntityEventData data)
    {
    }

    public string GetIconName()
    {
        return _iconName;
    }

    public void WriteToOwnerStream(uLink.BitStream stream)
    {
        // ReadFromOwnerStream must read exactly this one string, in this order.
        stream.WriteString(_iconName);
    }

    public void ReadFromOwnerStream(uLink.BitStream stream)
    {
        _iconName = stream.ReadString();
    }
}
