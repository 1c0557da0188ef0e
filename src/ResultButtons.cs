/// <summary>
/// Result button sets, from NONE at 0 through REMATCH_QUIT at 3.
/// </summary>
public enum ResultButtons : int
{
	NONE			= 0,
	CONTINUE		= 1,
	QUIT			= 2,
	REMATCH_QUIT	= 3
}
