/*
 * Supplies the entity effect that an effect zone applies.
 */
namespace Assets.Scripts.Core
{
	public interface IEffectZoneBuilder
	{
		IEntityEffect GetEffect();
	}
}
