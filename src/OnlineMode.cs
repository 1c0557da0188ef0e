/// <summary>
/// Values are one above the matching names in MMOnlineMode, with NONE at 0.
/// </summary>
public enum OnlineMode : int
{
	NONE		= 0,
	HOSTED		= 1,
	QUICKMATCH	= 2,
	RANKED		= 3,
}
