/// <summary>
/// Names six challenge specials after NONE, which is 0 and the default.
/// </summary>
public enum ChallengeSpecial : int
{
	NONE				= 0,
	TEAM				= 1,
	STRIKERS			= 2,
	POINTS				= 3,
	SHADOW				= 4,
	BOSS				= 5,
	VOLLEYBALL			= 6
}
