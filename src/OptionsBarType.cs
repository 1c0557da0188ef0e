/// <summary>
/// Seven options bar types, from BUTTON at 0 through ENUM at 6.
/// </summary>
public enum OptionsBarType : int
{
	BUTTON				= 0,
	TOGGLE				= 1,
	IMAGE_TOGGLE		= 2,
	SLIDER				= 3,
	INPUT_CONFIG		= 4,
	ENUM_LANGUAGE		= 5,
	ENUM				= 6
}
