/// <summary>
/// Rematch choices, with NONE at 0 as the default, then REMATCH and QUIT.
/// </summary>
public enum RematchChoice : int
{
	NONE	= 0,
	REMATCH	= 1,
	QUIT	= 2
}
