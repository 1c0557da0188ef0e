/// <summary>
/// Ball types 0 to 3 lie below _SELECTION_MAX; MINIGAME at 100 lies above it.
/// </summary>
public enum BallType
{
	REGULAR						= 0,
	BEACH						= 1,
	BIG							= 2,
	GRAVITY						= 3,

	_SELECTION_MAX				= 4,

	MINIGAME					= 100
}
