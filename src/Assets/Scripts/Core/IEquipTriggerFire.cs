/*
 * Networked item that replays a trigger fire on the proxy side.
 */
namespace Assets.Scripts.Core
{
	public interface IEquipTriggerFire : INetSerialiable<EItemStateType>, IItem
	{
		void TriggerFireProxy(EquippedHandlerBase handeler);
	}
}
