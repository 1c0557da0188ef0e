/// <summary>
/// Three online modes, from HOSTED at 0 through RANKED at 2.
/// </summary>
public enum MMOnlineMode
{
	HOSTED		= 0,
	QUICKMATCH	= 1,
	RANKED		= 2
}
