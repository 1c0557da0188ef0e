/// <summary>
/// Directions plus ALL and NONE; RIGHT, not NONE, is the zero default.
/// </summary>
public enum Side
{
	RIGHT,
	LEFT,
	UP,
	DOWN,
	ALL,
	NONE
}
