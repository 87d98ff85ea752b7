namespace Assets.Scripts.Core
{
	/// <summary>
	/// Defines a simple chance based modifier.
	/// </summary>
	public interface IItemGenerator
	{
		/// <summary>
		/// The random roll is passed in as an argument, so the caller controls the roll.
		/// </summary>
		ItemInstance GenerateItem(double random);

		string GetName();
		string GetModifiers();
		ItemInstance GetDisplayItem();
	}
}
