/*
 * Main menu window contract with only Init and Close.
 */
namespace Assets.Scripts.Core
{
	public interface IMainMenuWindow
	{
		void Close();
		void Init();
	}
}
