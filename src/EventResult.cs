/// <summary>
/// Event results, with NONE at 0 and LOST, WON and ABORTED after it.
/// </summary>
public enum EventResult : int
{
	NONE		= 0,
	LOST		= 1,
	WON			= 2,
	ABORTED		= 3
}
