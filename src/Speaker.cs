/// <summary>
/// Speaker identities; UNKNOWN is 100, the next four follow as 101 to 104, and NONE is 999.
/// </summary>
public enum Speaker
{
	RAPTOR,
	SWITCH,
	CANDYMAN,
	SONATA,
	LATCH,
	DICE,
	DOOMBOX,
	NITRO,
	GRID,
	JET,
	UNKNOWN = 100,
	QUEEN,
	WORKBOT,
	MC,
	SAFETY_LEAGUE,
	NONE = 999
}
