/// <summary>
/// Three override values, with DEFAULT at 0 and two FORCE values after it.
/// </summary>
public enum OverrideBoolean : int
{
	DEFAULT		= 0,
	FORCE_TRUE	= 1,
	FORCE_FALSE	= 2
}
