/// <summary>
/// Powerups 0 to 11, then NONE at 12 and MAX at 13.
/// </summary>
public enum Powerup : int
{
	ULTRA_SHOT			= 0,
	BOMB				= 1,
	TRIPLE_BOMB			= 2,
	HEAL				= 3,
	INVISIBLE			= 4,
	SHOCK				= 5,
	RANDOM_ANGLE		= 6,
	SUPER_RANDOM_ANGLE	= 7,
	MULTIBALL			= 8,
	WARP				= 9,
	SUPER_WARP			= 10,
	PHANTOM				= 11,

	NONE				= 12,
	MAX					= 13
}
