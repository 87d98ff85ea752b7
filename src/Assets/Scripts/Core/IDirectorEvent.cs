/*
 * An event that a director fires through a single Trigger call.
 */
namespace Assets.Scripts.Core
{
	public interface IDirectorEvent
	{
		void Trigger();
	}
}
