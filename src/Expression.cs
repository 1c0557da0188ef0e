/// <summary>
/// Expressions implicitly numbered 0 to 5, with NONE last at 5.
/// </summary>
public enum Expression : int
{
	WOW,
	OOPS,
	NICE,
	BRING_IT,
	TAUNT,
	NONE
}
