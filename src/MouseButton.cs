/// <summary>The mouse buttons, by their number in Input.GetMouseButton.</summary>
public enum MouseButton
{
	LEFT,
	RIGHT,
	MIDDLE
}
