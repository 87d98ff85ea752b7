/*
 * Sets mesh paint colours per channel or slot, restores slot defaults, and switches masks by name
 * or to the default.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
	public interface IPaintableMeshManager
	{
		void SetPaintColor(Color color, int channel);
		void SetPaintColorSlot(Color color, int slot);
		void SetMask(string maskName);
		void SetPaintColorSlotDefault(int slot);
		void SetDefaultMask();
	}
}
