/// <summary>
/// Unlock kinds: three ball types and VARIANT, with NONE as the zero default.
/// </summary>
public enum UnlockType
{
	NONE,
	BALL_BEACH,
	BALL_GRAVITY,
	BALL_BIG,
	VARIANT
}
