using System;
using System.Collections.Generic;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Defines methods for providing intention mappings
	/// applied to an <see cref="AIEntity"/>.
	/// </summary>
	public interface IAIActionMappingBuilder
	{
		/// <summary>
		/// Returns a dictionary that maps a <see cref="Type">type</see> to another.
		/// </summary>
		/// <param name="entity">An entity to find mappings of</param>
		/// <param name="rootIntentions">A list that can hold root intentions</param>
		Dictionary<Type, Type> GetMappings(AIEntity entity, ref List<IAIRootIntention> rootIntentions);
	}
}
