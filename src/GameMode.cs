/// <summary>
/// Modes 0 to 4 lie below _SELECTION_MAX; TRAINING, TUTORIAL and PITCHERGAME start at 100.
/// </summary>
public enum GameMode
{
	FREE_FOR_ALL			= 0,
	_1v1					= 1,
	TEAM					= 2,
	STRIKERS				= 3,
	VOLLEYBALL				= 4,

	_SELECTION_MAX			= 5,

	TRAINING				= 100,
	TUTORIAL				= 101,
	PITCHERGAME				= 102
}
