/// <summary>
/// Six rumble effects numbered 0 to 5 without gaps.
/// </summary>
public enum RumbleEffect : int
{
	HIT			= 0,
	BUNT		= 1,
	PITCH		= 2,
	SMASH		= 3,
	DAMAGED		= 4,
	DIE			= 5
}
