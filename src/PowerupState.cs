/// <summary>
/// Powerup states 0 to 8; HIDE_AND_WAIT and NOT_IN_GAME follow implicitly as 9 and 10.
/// </summary>
public enum PowerupState : int
{
	OFF			= 0,
	COMING_IN	= 1,
	IDLE		= 2,
	ROLLING		= 3,
	RESULT		= 4,

	POWERUP_IN_MATCH = 5,
	POWERUP_TIME_OVER = 6, 
	POWERUP_BURST_OVER = 7,
	STANDBY = 8,
	HIDE_AND_WAIT,
	NOT_IN_GAME
}
