/// <summary>
/// Screen transition directions; NONE is zero and therefore the default value.
/// </summary>
public enum ScreenTransition
{
	NONE,
	MOVE_LEFT,
	MOVE_RIGHT,
	MOVE_DOWN,
	MOVE_UP
}
