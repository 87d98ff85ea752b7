/*
 * Machine contract: get or set powered state, Initialize, and a read-only Invalidated handler.
 */
namespace Assets.Scripts.Core
{
	public interface IMachine
	{
		bool GetPowered();

		VoidEventHandler Invalidated { get; }

		void SetPowered(bool p);

		void Initialize();
	}
}
