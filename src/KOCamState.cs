/// <summary>
/// KO camera states numbered 0 to 11, from STANDBY to DONE.
/// </summary>
public enum KOCamState : int
{
	STANDBY			= 0,
	SHOW_VICTIM		= 1,
	MOVE_TO_WINNER	= 2,
	STAY_AT_WINNER	= 3,
	RETURN			= 4,
	TURNAROUND		= 5,
	HEAD_PAN1		= 6,
	HEAD_PAN2		= 7,
	MULTI_SHOT1		= 8,
	MULTI_SHOT2		= 9,
	MULTI_SHOT3		= 10,
	DONE			= 11
}
