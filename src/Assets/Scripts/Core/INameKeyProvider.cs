/*
 * Supplies a name key string through a read-only property.
 */
namespace Assets.Scripts.Core
{
	public interface INameKeyProvider
	{
		string NameKey { get; }
	}
}
