/// <summary>
/// Numbers the achievements from 1, so none of them equals the enum's default of 0.
/// </summary>
public enum Achievement : int
{
	KILLED_3				= 1,
	RALLY_10				= 2,
	SPEED_1K				= 3,
	SPEED_1M				= 4,
	BUNT_1000				= 5,
	COMPLETE_ANY			= 6,
	COMPLETE_NO_LOSE		= 7,
	COMPLETE_ALL			= 8,
	MATCH_100				= 9,
	MATCH_500				= 10,
	MATCH_1000				= 11,
	COMPLETE_STORY			= 12,
	COMPLETE_STORY_ALL		= 13,
	VOLLEY_16				= 14,
	STRIKERS_250			= 15,
	/// <summary>
	/// MAX is one past the last achievement, and NONE sits after it.
	/// </summary>
	MAX						= 16,
	NONE					= 17
}
