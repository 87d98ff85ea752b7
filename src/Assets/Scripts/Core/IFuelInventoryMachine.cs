/*
 * Machine with power state, a settable Invalidated handler, a window title key and a builder that
 * fills a GenericFuelMachineWindow.
 */
namespace Assets.Scripts.Core
{
	public interface IFuelInventoryMachine
	{
		bool GetPowered();

		VoidEventHandler Invalidated { get; set; }

		void SetPowered(bool p);
		void Initialize();
		string WindowTitleKey { get; }
		void BuildInterface(GenericFuelMachineWindow window);
	}
}
