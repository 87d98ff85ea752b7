/// <summary>
/// Opposites aren't paired by value: Forward 0/Back 2, Down 1/Up 3, Left 4/Right 5.
/// </summary>
public enum EAdjacentListCodes
{
	/// <summary>
	/// Relative North
	/// </summary>
	Forward,
	Down,
	Back,
	Up,
	/// <summary>
	/// Relative West
	/// </summary>
	Left,
	Right,

	adjFront = Forward,
	adjDown = Down,
	adjBack = Back,
	adjUp = Up,
	adjLeft = Left,
	adjRight = Right,
}
