using System;
using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Defines methods that allow the <see cref="DirectorInstantiateEvent"/> to
	/// be controlled based on the reference to the source object/position.
	/// </summary>
	public interface IInstantiateEvent
	{
		/// <summary>
		/// Sets the data for the instantiate event using a valid resource path.
		/// </summary>
		IDirectorEvent SetData(String source, Vector3 position, Quaternion rotation);

		/// <summary>
		/// Sets the data for the instantiate event using a valid
		/// <see cref="GameObject"/> reference.
		/// </summary>
		IDirectorEvent SetData(GameObject source, Vector3 position, Quaternion rotation);
	}
}
