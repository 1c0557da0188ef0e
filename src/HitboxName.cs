/// <summary>
/// Hitbox names 0 to 9, then NONE at 10 and MAX at 11.
/// </summary>
public enum HitboxName : int
{
	RIGHT_SWING			= 0,
	LEFT_SWING			= 1,
	SMASH_RIGHT			= 2,
	SMASH_LEFT			= 3,
	SMASH_TOP			= 4,
	DEFLECT_RIGHT		= 5,
	DEFLECT_LEFT		= 6,
	KICKFLIP			= 7,
	RIGHT_WALL_SWING	= 8,
	LEFT_WALL_SWING		= 9,
	NONE				= 10,
	MAX					= 11
}
