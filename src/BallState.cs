/// <summary>
/// Names the ball states with values 0 to 28 without gaps; ACTIVE is 0, so it is the default.
/// </summary>
public enum BallState : int
{
	ACTIVE						= 0,
	APPEAR						= 1,
	APPEAR_HIGH					= 2,
	SERVE						= 3,
	SERVE_TO_STICK				= 4,
	READY						= 5,
	HITSTUN						= 6,
	CANDYBALL					= 7,
	SHADOWBALL					= 8,
	KICKFLIPBALL				= 9,
	GRAFFITIBALL				= 10,
	CUFFEDBALL					= 11,
	CUFFEDBALL_STAY				= 12,
	BUBBLEBALL					= 13,
	BUBBLEBALL_OUT				= 14,
	SHOCKBALL					= 15,
	PONGBALL					= 16,
	PITCHEDBALL					= 17,
	WALLGRINDBALL				= 18,
	BUNTED						= 19,
	/// <summary>
	/// The four STICK_TO_PLAYER states are consecutive, 20 to 23.
	/// </summary>
	STICK_TO_PLAYER				= 20,
	STICK_TO_PLAYER_SERVE		= 21,
	STICK_TO_PLAYER_CUFFED		= 22,
	STICK_TO_PLAYER_POWERUP		= 23,
	SOUNDBALL					= 24,
	SNIPEBALL					= 25,
	/// <summary>
	/// STANDBY, DEAD and NOT_INGAME close the list at 26 to 28.
	/// </summary>
	STANDBY						= 26,
	DEAD						= 27,
	NOT_INGAME					= 28,
}
