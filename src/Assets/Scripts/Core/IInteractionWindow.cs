using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Defines methods that allow any prefab component to handle a UI window.
	/// </summary>
	public interface IInteractionWindow
	{
		void Open(GameObject target);
		/// <summary>
		/// Close takes no target, unlike Open.
		/// </summary>
		void Close();
	}
}
