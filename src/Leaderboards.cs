/*
 * Base leaderboard service whose operations report failure to any callback they are given, with a
 * factory that always returns the Steam implementation.
 */
using UnityEngine;
public class Leaderboards {
    /// <summary>
    /// These handler types are passed into the operations as completion callbacks; the download
    /// event is raised separately through OnLeaderboardDownloadedWrapper.
    /// </summary>
    public delegate void OnLeaderboardInitializedHandle(bool success);
    public delegate void OnLeaderboardUpdatedHandle(bool success, LeaderboardEntry newEntry);
    public delegate void OnLeaderboardDownloadedHandle(bool success, LeaderboardEntry[] downloadedEntries);

    public event OnLeaderboardDownloadedHandle OnLeaderboardDownloaded;
    /// <summary>
    /// Raises OnLeaderboardDownloaded only when a handler is attached, so a subclass can call it
    /// when nothing is listening.
    /// </summary>
    protected void OnLeaderboardDownloadedWrapper(bool success, LeaderboardEntry[] downloadedEntries) {
        if (OnLeaderboardDownloaded != null) {
            OnLeaderboardDownloaded(success, downloadedEntries);
        }
    }

    public bool IsInitialized {
        get { return initialized; }
    }

    /// <summary>
    /// The base never sets this to true, so IsInitialized stays false unless a subclass changes it.
    /// </summary>
    protected bool initialized = false;
    protected LeaderboardStatus currentLeaderboardStatus = LeaderboardStatus.None;

    public static Leaderboards Create() {
		return new Steam_Leaderboards();
    }

    public virtual void InitLeaderboards(OnLeaderboardInitializedHandle onComplete = null) {
        if(onComplete != null) {
            onComplete(false);
        }
    }

    /// <summary>
    /// The failure result uses -1 for both rank and value and leaves userId null.
    /// </summary>
    public virtual void UploadScoreToLeaderboard(int score, int[] scoreDetails = null, OnLeaderboardUpdatedHandle onComplete = null) {
        if (onComplete != null) {
            onComplete(false, new LeaderboardEntry() { rank = -1, value = -1 });
        }
    }

    /// <summary>
    /// Failure is reported with a null array, not an empty one.
    /// </summary>
    public virtual void DownloadScoresFromLeaderboard(string[] userIDs, OnLeaderboardDownloadedHandle onComplete = null) {
        if (onComplete != null) {
            onComplete(false, null);
        }
    }

    public virtual void ShowLeaderboard() {
    }

    /// <summary>
    /// Resets only the status; initialized keeps whatever value it had.
    /// </summary>
    public virtual void Disable() {
        currentLeaderboardStatus = LeaderboardStatus.None;
    }
}
