/// <summary>
/// Six layers numbered 0 to 5 without gaps.
/// </summary>
public enum Layer
{
	INFRONT_GAMEPLAY2	= 0,
	INFRONT_GAMEPLAY	= 1,
	PLAYER				= 2,
	BEHIND_GAMEPLAY		= 3,
	BEHIND_GAMEPLAY2	= 4,
	GAMEPLAY			= 5
}
