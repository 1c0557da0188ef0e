/// <summary>
/// Unlockable modes; _MAX equals ten, the count of real entries before it.
/// </summary>
public enum UnlockableMode
{
	BATTLE_ROYALE,
	ONE_V_ONE,
	TEAM,
	VOLLEYBALL,
	STRIKERS,
	STORY,
	CHALLENGE,
	TRAINING,
	TUTORIAL,
	ADVANCED_TUTORIAL,
	_MAX
}
