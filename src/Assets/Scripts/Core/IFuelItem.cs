/*
 * Fuel item properties: burn speed, burn temperature and a measurement unit string.
 */
namespace Assets.Scripts.Core
{
	public interface IFuelItem
	{
		float GetBurnSpeed();
		float GetBurnTemperature();
		string GetMeasurementUnit();
	}
}
