/*
 * Coolant item properties: speed, temperature and a measurement unit string.
 */
namespace Assets.Scripts.Core
{
	public interface ICoolantItem
	{
		float GetCoolantSpeed();
		float GetCoolantTemperature();
		string GetMeasurementUnit();
	}
}
