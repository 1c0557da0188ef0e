/// <summary>
/// Names five background visibility rules, with ALWAYS at 0 as the default.
/// </summary>
public enum BGVisibility : int
{
	ALWAYS					= 0,
	NOT_ECLIPSE				= 1,
	ONLY_ECLIPSE			= 2,
	ONLY_SIREN				= 3,
	ONLY_NON_SIREN_ECLIPSE	= 4
}
