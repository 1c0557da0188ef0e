/// <summary>
/// Player states 0 to 10; MAX_PLAYER_STATES, at 11, equals their count.
/// </summary>
public enum PlayerState
{
	NORMAL		= 0,
	ACTION		= 1,
	SPECIAL		= 2,
	HITSTUN		= 3,
	HITPAUSE	= 4,
	CROUCH		= 5,
	EXPRESS		= 6,
	DASH		= 7,
	STANDBY		= 8,
	DEAD		= 9,
	DISABLED	= 10,

	MAX_PLAYER_STATES = 11
}
