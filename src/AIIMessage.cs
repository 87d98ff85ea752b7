/// <summary>
/// An interface for any type of message that can be sent around AI creatures
/// </summary>
public interface AIIMessage
{
	// Properties

	/// <summary>
	/// Represents the entity that sent the message in the first instance.
	/// </summary>
	int Sender{get;}

	/// <summary>
	/// Gets the message type.
	/// </summary>
	EAIIMessageType GetMessageType();
}
