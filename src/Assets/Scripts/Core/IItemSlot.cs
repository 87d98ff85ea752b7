/*
 * Slot that receives an IStorable storage through SetStorage.
 */
namespace Assets.Scripts.Core
{
	public interface IItemSlot
	{
		void SetStorage(IStorable storage);
	}
}
