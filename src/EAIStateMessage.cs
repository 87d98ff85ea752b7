/// <summary>
/// Three AI state values, numbered from zero in declared order.
/// </summary>
public enum EAIStateMessage
{
	Alerted,
	Eating,
	Idle,
}
