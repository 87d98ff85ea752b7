/*
 * Measurement units that a resource quantity can be expressed in.
 */
namespace Assets.Scripts.Core
{
	public enum EResourceUnit
	{
		Units,
		Liters,
		Moles,
		Grams,
		Kilograms,
		Milliliters
	}
}
