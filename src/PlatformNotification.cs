/// <summary>
/// Platform notifications numbered 0 to 17 without gaps.
/// </summary>
public enum PlatformNotification : int
{
	JOINED_HOST 		= 0,
	OTHER_JOINED 		= 1,
	JOIN_TIMEOUT 		= 2,
	CHANGE_HOST_STATUS 	= 3,
	/// <summary>
	/// LOBBY entries take 4 to 6 and MATCH entries 7 to 10.
	/// </summary>
	LOBBY_ENTERED		= 4,
	LOBBY_LEFT			= 5,
	LOBBY_REENTERED		= 6,
	MATCH_STARTED		= 7,
	MATCH_PAUSED		= 8,
	MATCH_RESUMED		= 9,
	MATCH_ENDED			= 10,
	MP_ROUND_STARTED	= 11,
	MP_ROUND_ENDED		= 12,
	HIGHEST_BALLSPEED	= 13,
	GAME_PROGRESS		= 14,
	TIMES_TAUNTED		= 15,
	LEVEL_GAINED		= 16,
	WON_ONLINE			= 17
}
