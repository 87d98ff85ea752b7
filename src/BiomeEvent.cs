/*
 * UnityEvent carrying an IBiomeAffectedObject argument.
 */
using UnityEngine;

using Assets.Scripts.Events;

public class BiomeEvent : UnityEngine.Events.UnityEvent<IBiomeAffectedObject>
{

}
