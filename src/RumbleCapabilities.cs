/// <summary>
/// Rumble capability levels, from NONE at 0 to SHOULD_RUMBLE at 2.
/// </summary>
public enum RumbleCapabilities : int
{
	NONE			= 0,
	MAY_RUMBLE		= 1,
	SHOULD_RUMBLE	= 2
}
