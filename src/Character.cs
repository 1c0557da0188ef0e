/// <summary>
/// Characters 0 to 9 lie below _MAX_NORMAL; DUMMY, NONE and RANDOM start at 100.
/// </summary>
public enum Character : int
{
	KID				= 0,
	ROBOT			= 1,
	CANDY			= 2,
	BOOM			= 3,
	CROC			= 4,
	PONG			= 5,
	BOSS			= 6,
	COP				= 7,
	ELECTRO			= 8,
	SKATE			= 9,

	_FIRST			= KID,
	_MAX_NORMAL		= 10,

	DUMMY			= 100,
	NONE			= 101,
	RANDOM			= 102
}
