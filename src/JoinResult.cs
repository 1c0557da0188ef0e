/// <summary>
/// Join results; JOINED is 0, so it is also the default.
/// </summary>
public enum JoinResult : int
{
	JOINED				= 0,
	FAILED				= 1,
	FAILED_NO_USER		= 2,
	OTHER_USER			= 3,
	FAILED_GAME_FULL	= 4
}
