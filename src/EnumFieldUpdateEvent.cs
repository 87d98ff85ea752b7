/*
 * A UnityEvent carrying the new index, raised by EnumField's step buttons.
 */
using UnityEngine.Events;

public class EnumFieldUpdateEvent : UnityEvent<int>
{
}
