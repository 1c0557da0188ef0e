/// <summary>
/// Four flip modes, with NOT_AUTO at 0 as the default.
/// </summary>
public enum FlipMode : int
{
	NOT_AUTO	= 0,
	MIRROR		= 1,
	LOOK_AT		= 2,
	ROTATE		= 3
}
