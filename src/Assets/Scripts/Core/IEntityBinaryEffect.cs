namespace Assets.Scripts.Core
{
	/// <summary>
	/// Applies a binary effect to an <see cref="EntityStats"/>.
	/// </summary>
	public interface IEntityBinaryEffect : IEventReciever
	{
		string GetIconName();
		void Remove(BinaryEffectInstance instance, EntityStats target);
		void ApplyEffect(BinaryEffectInstance instance, EntityStats target);
		float GetAutoExpireTime();
		/// <summary>
		/// The write and read methods must mirror each other field for field on the uLink stream.
		/// </summary>
		void WriteToOwnerStream(uLink.BitStream stream);
		void ReadFromOwnerStream(uLink.BitStream stream);
	}
}
