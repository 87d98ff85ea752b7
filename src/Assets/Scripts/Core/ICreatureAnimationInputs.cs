/*
 * Creature animation inputs: resting state, named triggers and timed attacks.
 */
namespace Assets.Scripts.Core
{
	public interface ICreatureAnimationInputs
	{
		void SetResting(bool p);
		void SetTrigger(string p);
		void AttackAtTime(float p);
		void ClearResting();
	}
}
