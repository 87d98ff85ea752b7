using System.Linq;

/// <summary>
/// Represents a class that can send and receive AIMessages
/// </summary>
public interface AIICommunicator
{
	/// <summary>
	/// Sends the message to all interested listeners.
	/// </summary>
	void BroadcastMessage(AIIMessage message);

	/// <summary>
	/// Receives a message from another listener.
	/// </summary>
	void ReceiveMessage(AIIMessage message);
}
