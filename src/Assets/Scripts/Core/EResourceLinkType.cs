/*
 * Kinds of link a resource connection carries: items, liquid or electricity.
 */
namespace Assets.Scripts.Core
{
	public enum EResourceLinkType
	{
		Item,
		Liquid,
		Electricity
	}
}
