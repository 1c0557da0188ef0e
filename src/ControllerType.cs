/// <summary>
/// The kind of a Controller, nested in it so that files importing Rewired see Rewired's own
/// ControllerType under that name.
/// </summary>
public partial struct Controller
{
	/// <summary>
	/// NONE is 0, and ALL at 1 is a plain value, not a bit mask.
	/// </summary>
	public enum ControllerType : int
	{
		NONE			= 0,
		ALL				= 1,
		MOUSE_KEYBOARD	= 2,
		JOYSTICK		= 3,
	}
}
