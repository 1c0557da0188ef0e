/// <summary>
/// Online availability states, with NO_CONNECTION at 0 as the default.
/// </summary>
public enum OnlineAvailability : int
{
	NO_CONNECTION		= 0,
	NO_CONNECTION_BUSY	= 1,
	AVAILABLE			= 2,
	WAIT_FOR_RESULTS	= 3,
	NO_RIGHTS			= 4,
	NO_USER				= 5
}
