/// <summary>
/// Three activity states; INACTIVE is 0 and so the default value.
/// </summary>
public enum ActivityState : int
{
	INACTIVE	= 0,
	ACTIVE		= 1,
	PAUSED		= 2
}
