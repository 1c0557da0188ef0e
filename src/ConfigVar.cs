/// <summary>
/// Config variables are grouped by hundreds, with volumes in the 200s and INPUT at 400; NONE is 0.
/// </summary>
public enum ConfigVar
{
	NONE						= 0,

	SCREEN_SHAKE				= 100,
	LANGUAGE					= 101,
	SCREEN_FLICKER				= 102,
	RUMBLE						= 103,

	VOLUME_GLOBAL				= 200,
	VOLUME_SFX					= 201,
	VOLUME_MUSIC				= 202,
	VOLUME_VOICE				= 203,
	VOLUME_MUTE					= 204,

	VSYNC						= 300,
	FULLSCREEN					= 301,
	MSAA						= 302,
	SHADOWRES					= 303,

	/// <summary>
	/// FIRST_TIME_PLAYING takes 305, leaving 304 unused, and the resolution values follow it.
	/// </summary>
	FIRST_TIME_PLAYING			= 305,

	RESOLUTION_WIDTH			= 306,
	RESOLUTION_HEIGHT			= 307,
	RESOLUTION_RR				= 308,

	INPUT						= 400
}
