/// <summary>
/// Background states, with NOT_SET at 0 being the default value.
/// </summary>
public enum BGState : int
{
	NOT_SET		= 0,
	NORMAL		= 1,
	ECLIPSE		= 2,
	HEAVEN		= 3,
	BLACK		= 4
}
