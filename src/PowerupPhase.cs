/// <summary>
/// Powerup phases START, ACTIVE and ANY, numbered 0 to 2.
/// </summary>
public enum PowerupPhase : int
{
	START	= 0,
	ACTIVE	= 1,
	ANY		= 2
}
