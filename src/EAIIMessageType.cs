/// <summary>
/// Four kinds of message that an AIIMessage reports through GetMessageType.
/// </summary>
public enum EAIIMessageType
{
	Moving,
	Damaged,
	Experience,
	Attacking,
}
