/*
 * Networked item reacting to a material hit at a position and normal.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
	public interface IEquipMaterialHit : INetSerialiable<EItemStateType>, IItem
	{
		void HitMaterial(EquippedHandlerBase handler, EMaterialType type, Vector3 position, Vector3 normal, bool isGood);
	}
}
