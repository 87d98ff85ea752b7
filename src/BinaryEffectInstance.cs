/*
 * Tracks one binary effect on an entity. Apply runs the effect and sets the count to one, Stack
 * either extends the expiry or adds a count, and Remove lowers the count, undoing the effect only
 * at zero.
 */
using System;

public class BinaryEffectInstance
{
	public int AppliedCount;
	public EEntityBinaryEffectType Type;

	public readonly IEntityBinaryEffect EffectDefinition;
	public readonly EntityStats Target;

	public bool HasExpired;
	public float ExpireTime = -1;
    public bool NeedsOwnerUpdate =true ;
	public BinaryEffectInstance(EntityStats target, IEntityBinaryEffect definition)
	{
		Target = target;
		EffectDefinition = definition;
		ExpireTime = definition.GetAutoExpireTime();
		HasExpired = false;
	}

	public bool Remove()
	{
		AppliedCount--;

		if (AppliedCount <= 0)
		{
			EffectDefinition.Remove(this,Target);
			HasExpired = true;
			return true;
		}
		return false;
	}

	public void Stack(IEntityBinaryEffect effect)
	{
		var expTime = effect.GetAutoExpireTime();

        // When both times are positive the later expiry wins, so 5 and 8 give 8; otherwise the
        // count rises and one more Remove is needed.
        if (ExpireTime > 0 && expTime > 0)
        {
            ExpireTime = Math.Max(ExpireTime, expTime);
        }
        else
        {
            AppliedCount++;
        }

        NeedsOwnerUpdate = true;
    }
    public void Apply()
	{
		EffectDefinition.ApplyEffect(this, Target);
		AppliedCount = 1;

	}
}
