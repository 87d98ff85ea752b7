/*
 * Network event kinds: a teleport or an item being equipped.
 */
namespace Assets.Scripts.Core
{
	public enum ENetworkEvent
	{
		Teleport,
		EquipItem
	}
}
