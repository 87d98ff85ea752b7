using System.Runtime.CompilerServices;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Describes the state the item is in so information can be compressed during transfer.
	/// </summary>
	/// <remarks>
	/// This enum is important, as it defines in which state the equipped item can be in when
	/// being serialized over the network. In general, if the item is invalide-able in it's
	/// container, is dynamic (like a rigid body script), or if you know the contents of a 
	/// storage object can change, choose the Dynamic state. (Might only be useful for storage items)
	/// Under most situations, you want to use Static as all dynamic information is not sent
	/// over with the serialization for the item.
	/// </remarks>
	public enum EItemStateType
	{
		/// <summary>
		/// The state of the equipped item when none of the settings are going to change.
		/// </summary>
		Static,

		/// <summary>
		/// The state of the equipped item when the settings are going to change in real time.
		/// </summary>
		Dynamic,

		StateOwner,
		BaseItem,
		Default,
		Transient
	}
}
