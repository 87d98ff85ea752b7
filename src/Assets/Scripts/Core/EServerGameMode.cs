/*
 * Server game modes; Survival is the only member and the default.
 */
namespace Assets.Scripts.Core
{
	public enum EServerGameMode
	{
		Survival
	}
}
