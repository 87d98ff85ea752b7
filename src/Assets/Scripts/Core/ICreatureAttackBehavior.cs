using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Defines methods necessary to attack from within the
	/// <see cref="AIAttackRawIntention"/>.
	/// </summary>
	public interface ICreatureAttackBehavior
	{
		IList<IEntityEffect> EntityEffects { get; set; }
		
		/// <summary>
		/// Only the server variant returns a bool, and the client variant can skip the animation
		/// through doAnimation.
		/// </summary>
		bool AttackServer(Vector3 target, Vector3 targetVelocity);
		void AttackClient(Vector3 target, Vector3 targetVelocity, bool doAnimation = true);
		void PreAttack(Vector3 target, Vector3 targetVelocity);
		void BeginConstantAttack();
		void EndConstantAttack();
	}
}
