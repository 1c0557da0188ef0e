/// <summary>
/// Four team colours plus NONE, which sits last at value four.
/// </summary>
public enum Team
{
	RED,
	BLUE,
	YELLOW,
	GREEN,
	NONE
}
