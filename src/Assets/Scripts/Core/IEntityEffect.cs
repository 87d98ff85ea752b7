namespace Assets.Scripts.Core
{
	/// <summary>
	/// Describes an effect that can be applied to a given <see cref="EntityStats"/>.
	/// </summary>
	public interface IEntityEffect
	{
		/// <summary>
		/// Applies its effect to the given target entity.
		/// </summary>
		/// <param name="target">The target entity to affect</param>
		/// <param name="hitbox">The hitbox of the entity that was hit</param>
		/// <param name="weight">
		/// The priority of the effect, by default this is 1 but if a damaging effect hits an entity's hit box
		/// with a weight 2 - it will deal twice the normal weight of damage
		/// </param>
		void Apply(EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1);
		/// <summary>
		/// Unlike Apply, this takes no weight parameter, and hitbox defaults to None as in Apply.
		/// </summary>
		void Remove(EntityStats target, EHitboxItem hitbox = EHitboxItem.None);

		/// <summary>
		/// Applies its effect to the given target entity.
		/// </summary>
		/// <param name="target">The target entity to affect</param>
		/// <param name="sourceData">Data of the source that applies the effect</param>
		/// <param name="hitbox">The hitbox of the entity that was hit</param>
		/// <param name="weight">
		/// The priority of the effect, by default this is 1 but if a damaging effect hits an entity's hit box
		/// with a weight 2 - it will deal twice the normal weight of damage
		/// </param>
		void Apply(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1);
		/// <summary>
		/// A literal null second argument binds to this overload, because null cannot convert to
		/// the value type EHitboxItem.
		/// </summary>
		void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None);

		/// <summary>
		/// Returns a string describing the effect.
		/// Add localization tags if neccecary.
		/// </summary>
		string GetDescriptionString();

		/// <summary>
		/// Sets the key of the effect for the underlying
		/// seperated effects.
		/// </summary>
		void SetSourceKey(object state);
	}
}
