/// <summary>
/// Languages 1 to 8 lie strictly between the MIN and MAX bounds.
/// </summary>
public enum Language : int
{
	MIN			= 0,
	ENGLISH		= 1,
	FRENCH		= 2,
	GERMAN		= 3,
	JAPANESE	= 4,
	RUSSIAN		= 5,
	ITALIAN		= 6,
	SPANISH		= 7,
	BRAZ_PORT	= 8,
	MAX			= 9
}
