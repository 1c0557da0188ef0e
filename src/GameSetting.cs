/// <summary>
/// Game settings numbered 0 to 13 without gaps.
/// </summary>
public enum GameSetting
{
	GAME_MODE				= 0,
	STOCKS					= 1,
	POINTS					= 2,
	POINTS_INFINITE			= 3,
	USE_POINTS				= 4,
	TIME					= 5,
	TIME_INFINITE			= 6,
	BALL_TAGGING			= 7,
	BALL_TYPE				= 8,
	MIN_SPEED				= 9,
	ENERGY					= 10,
	USE_HP					= 11,
	HAVE_POWERUPS			= 12,
	HEAD_SIZE				= 13,

	/// <summary>
	/// MAX takes 14, the count of settings above it.
	/// </summary>
	MAX
}
