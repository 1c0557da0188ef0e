/// <summary>
/// Event statuses ordered from LOCKED at 0 to FULLY_COMPLETED at 4.
/// </summary>
public enum EventStatus : int
{
	LOCKED					= 0,
	LOCKED_EXTRA			= 1,
	UNLOCKED				= 2,
	COMPLETED				= 3,
	FULLY_COMPLETED			= 4
}
