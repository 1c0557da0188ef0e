/// <summary>
/// Leaderboard statuses, with None at 0 as the default.
/// </summary>
public enum LeaderboardStatus : int
{
	None					= 0,
	Initializing			= 1,
	Ready					= 2,
	DownloadingEntries		= 3,
	UploadingEntry			= 4
}
