/// <summary>
/// Names the box kinds with values 0 to 17 without gaps, covering hits, grabs, hurts and goals.
/// </summary>
public enum AgainstBoxType : int
{
	HIT_RIGHT_SWING			= 0,
	HIT_LEFT_SWING			= 1,
	HIT_BUNT_RIGHT			= 2,
	HIT_BUNT_LEFT			= 3,
	HIT_BUNT_RIGHT_TOP		= 4,
	HIT_BUNT_LEFT_TOP		= 5,
	HIT_SMASH_TOP			= 6,
	HIT_DOWN_SWING			= 7,
	GRAB_RIGHT				= 8,
	GRAB_LEFT				= 9,
	HURT_CURRENT			= 10,
	HURT_STAND				= 11,
	HURT_CROUCH				= 12,
	HIT_KICKFLIP			= 13,
	/// <summary>
	/// The four GOAL entries are consecutive, from 14 to 17.
	/// </summary>
	GOAL_0					= 14,
	GOAL_1					= 15,
	GOAL_2					= 16,
	GOAL_3					= 17,
	/// <summary>
	/// MAX is 18, the count of entries before it.
	/// </summary>
	MAX						= 18
}
