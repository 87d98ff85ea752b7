/*
 * Writes and reads a component's state on a uLink.BitStream.
 */
namespace Assets.Scripts.Core
{
	public interface IComponentSerializable
	{
		void Serialize(uLink.BitStream stream);
		void DeSerialize(uLink.BitStream stream);
	}
}
