/// <summary>
/// Hit pause kinds 0 to 3, with NONE last at 4.
/// </summary>
public enum HitPauseState : int
{
	SWING_PAUSE			= 0,
	SPECIAL_PAUSE 		= 1,
	BUNT_PAUSE 			= 2,
	GRAB_PAUSE			= 3,
	NONE				= 4
}
