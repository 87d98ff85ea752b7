/// <summary>
/// There is no None member; Salute is 0, so an unset emote reads as Salute.
/// </summary>
public enum EEmoteType
{
	/// <summary>
	/// Salute
	/// </summary>
	Salute,
	/// <summary>
	/// II Gesture
	/// </summary>
	Bird,
	HandsUp,
	/// <summary>
	/// Romper Room
	/// </summary>
	Airhump,
	/// <summary>
	/// Facepalm
	/// </summary>
	Facepalm,
	Surrender,
	Point,
}
