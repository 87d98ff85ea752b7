using System;

/// <summary>
/// Values rise with urgency, Lazy 0 to Leap 3; numeric comparisons depend on this order.
/// </summary>
public enum EAIIntentionUrgency
{
	/// <summary>
	/// Don't hurry, only one task left to do.
	/// </summary>
	Lazy,
	/// <summary>
	/// Cruise mode.
	/// </summary>
	Normal,
	/// <summary>
	/// Sense of urgency.
	/// </summary>
	Urgent,
	/// <summary>
	/// This is an emergency. Drop what you are doing and sort this out!
	/// </summary>
	Leap
}
