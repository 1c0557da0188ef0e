/*
 * Wraps a single Steam leaderboard behind the game's Leaderboards base class, using Steamworks
 * asynchronous calls for lookup, score upload and score download. InitLeaderboards must finish
 * first: it looks up the board by name, stores the returned handle and sets the status to Ready.
 * Upload and download each move the status from Ready to a busy state, and their Steam callbacks
 * set it back to Ready. The status therefore lets only one request run at a time. Each call result
 * is kept in a field until its callback fires, and that callback then forwards a success flag and
 * results to the caller's delegate.
 */
using System;
using UnityEngine;

public class Steam_Leaderboards : Leaderboards
{
    private Steamworks.CallResult<Steamworks.LeaderboardFindResult_t> leaderboardFindResult;

    private Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t> scoreUploadedResult;
    private Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t> scoresDownloadedResult;

    /// <summary>
    /// Stays at its default value until OnSteamLeaderboardFound stores the handle that Steam
    /// returns; upload, download and ShowLeaderboard all use it.
    /// </summary>
    private Steamworks.SteamLeaderboard_t leaderboardHandle;

    private readonly string steamLeaderboardID = "season_1";

    public override void Disable()
    {
        base.Disable();
    }

    public override void InitLeaderboards(OnLeaderboardInitializedHandle onComplete = null)
    {
        // The status is set before the availability check, so a failed check still passes through
        // Initializing before ending at None.
        currentLeaderboardStatus = LeaderboardStatus.Initializing;

        // When the platform failed to start or is offline, the method returns without calling
        // onComplete, so the caller gets no callback on this path.
        if (Platform.current.platformInited == BusyState.FAILED || Platform.current.OnlineAvailable() != OnlineAvailability.AVAILABLE)
        {
            initialized = false;
            currentLeaderboardStatus = LeaderboardStatus.None;
            UnityEngine.Debug.LogError($"[Steam_Leaderboard] Could not initialize leaderboard. platformInited: {Platform.current.platformInited} OnlineAvailable {Platform.current.OnlineAvailable().ToString()}");
            return;
        }

        Steamworks.SteamAPICall_t steamAPICall = Steamworks.SteamUserStats.FindLeaderboard(steamLeaderboardID);
        leaderboardFindResult = Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>.Create();
        // The callback clears the field after handling the result, which lets a later init create
        // a fresh call result.
        leaderboardFindResult.Set(steamAPICall, (pCallback, bIOFailure) =>
        {
            OnSteamLeaderboardFound(pCallback, bIOFailure, onComplete);
            leaderboardFindResult = null;
        });
    }

    private void OnSteamLeaderboardFound(Steamworks.LeaderboardFindResult_t pCallback, bool bIOFailure, OnLeaderboardInitializedHandle onComplete = null)
    {
        UnityEngine.Debug.Log(string.Concat(new object[]
        {
            "[Steam_Leaderboard] [",
            1104,
            " - LeaderboardFindResult] - ",
            pCallback.m_hSteamLeaderboard,
            " -- ",
            pCallback.m_bLeaderboardFound
        }));

        // m_bLeaderboardFound is a byte flag, so 0 means Steam found no board with that name; an
        // IO failure is treated the same way.
        if (pCallback.m_bLeaderboardFound == 0 || bIOFailure)
        {
            UnityEngine.Debug.LogError("[Steam_Leaderboard] Failed to retrieve Steam Leaderboard!");
            initialized = false;
            currentLeaderboardStatus = LeaderboardStatus.None;
        }
        else
        {
            UnityEngine.Debug.Log("[Steam_Leaderboard] Steam Leaderboard found");
            leaderboardHandle = pCallback.m_hSteamLeaderboard;
            initialized = true;
            currentLeaderboardStatus = LeaderboardStatus.Ready;
        }
        // onComplete receives the same flag that was just stored in initialized, so true always
        // goes with the Ready status.
        if (onComplete != null)
        {
            onComplete(initialized);
        }
    }

    public override void UploadScoreToLeaderboard(int score, int[] scoreDetails = null, OnLeaderboardUpdatedHandle onComplete = null)
    {
        // When the status is not Ready (not initialized, or another request still running), the
        // upload is dropped silently and onComplete is never called.
        if (currentLeaderboardStatus != LeaderboardStatus.Ready)
        {
            return;
        }
        currentLeaderboardStatus = LeaderboardStatus.UploadingEntry;

        // ForceUpdate makes Steam replace the stored score even if the new one is lower; the
        // detail count is 0 when no details are passed.
        Steamworks.SteamAPICall_t steamAPICall = Steamworks.SteamUserStats.UploadLeaderboardScore(leaderboardHandle, Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, score, scoreDetails, scoreDetails == null ? 0 : scoreDetails.Length);
        scoreUploadedResult = Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t>.Create();
        scoreUploadedResult.Set(steamAPICall, (pCallback, bIOFailure) =>
        {
            OnScoresUploadedToSteam(pCallback, bIOFailure, onComplete);
            scoreUploadedResult = null;
        });
    }

    private void OnScoresUploadedToSteam(Steamworks.LeaderboardScoreUploaded_t pCallback, bool bIOFailure, OnLeaderboardUpdatedHandle onComplete = null)
    {
        UnityEngine.Debug.Log(string.Concat(new object[]
        {
            "[Steam_Leaderboard] [",
            1106,
            " - LeaderboardScoreUploaded] - ",
            pCallback.m_bSuccess,
            " -- ",
            pCallback.m_hSteamLeaderboard,
            " -- ",
            pCallback.m_nScore,
            " -- ",
            pCallback.m_bScoreChanged,
            " -- ",
            pCallback.m_nGlobalRankNew,
            " -- ",
            pCallback.m_nGlobalRankPrevious
        }));

        // The entry is built even when the upload fails, so callers must check the success flag
        // before trusting rank and value.
        LeaderboardEntry result = new LeaderboardEntry
        {
            userId = PlatformSteam.ActiveSteamUserId.m_SteamID.ToString(),
            rank = pCallback.m_nGlobalRankNew,
            value = pCallback.m_nScore
        };

        // For example, m_bSuccess = 1 with no IO failure gives true, while m_bSuccess = 0 gives
        // false regardless of the IO flag.
        bool resultSucces = pCallback.m_bSuccess != 0 && !bIOFailure;

        if (!resultSucces)
        {
            UnityEngine.Debug.LogError("[Steam_Leaderboard] Failed to upload score to leaderboard!");
        }

        // Ready is restored whatever the outcome, so a failed upload does not block later
        // requests.
        currentLeaderboardStatus = LeaderboardStatus.Ready;
        if (onComplete != null)
        {
            onComplete(resultSucces, result);
        }
    }

    public override void DownloadScoresFromLeaderboard(string[] userIDs, OnLeaderboardDownloadedHandle onComplete = null)
    {
        // The same Ready gate applies as for uploads; if it fails, the request is dropped with no
        // callback.
        if (currentLeaderboardStatus != LeaderboardStatus.Ready)
        {
            return;
        }
        if (userIDs.Length > 1)
        {
            UnityEngine.Debug.Log(string.Format("[Steam_Leaderboard] Downloading leaderboard entries for UserID: [{0}] OpponentID: [{1}]", userIDs[0], userIDs[1]));
        }
        else
        {
            UnityEngine.Debug.Log(string.Format("[Steam_Leaderboard] Downloading leaderboard entries for UserID: [{0}]", userIDs[0]));
        }
        currentLeaderboardStatus = LeaderboardStatus.DownloadingEntries;

        Steamworks.CSteamID[] steamUserIDs = new Steamworks.CSteamID[userIDs.Length];
        for(int i = 0; i < userIDs.Length; i++)
        {
            steamUserIDs[i] = new Steamworks.CSteamID();
            // Each ID must be a decimal string that fits in a UInt64, or Convert.ToUInt64 throws
            // before any Steam call is made.
            steamUserIDs[i].m_SteamID = Convert.ToUInt64(userIDs[i]);
        }

        Steamworks.SteamAPICall_t steamAPICall = Steamworks.SteamUserStats.DownloadLeaderboardEntriesForUsers(leaderboardHandle, steamUserIDs, steamUserIDs.Length);

        scoresDownloadedResult = Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>.Create();
        scoresDownloadedResult.Set(steamAPICall, (pCallback, bIOFailure) =>
        {
            OnScoresDownloadedFromSteam(pCallback, bIOFailure, onComplete);
            scoresDownloadedResult = null;
        });
    }

    private void OnScoresDownloadedFromSteam(Steamworks.LeaderboardScoresDownloaded_t pCallback, bool bIOFailure, OnLeaderboardDownloadedHandle onComplete = null)
    {
        UnityEngine.Debug.Log(string.Concat(new object[]
        {
            "[Steam_Leaderboard] [",
            1105,
            " - LeaderboardScoresDownloaded] - ",
            pCallback.m_hSteamLeaderboard,
            " -- ",
            pCallback.m_hSteamLeaderboardEntries,
            " -- ",
            pCallback.m_cEntryCount
        }));

        LeaderboardEntry[] resultEntries = null;
        // Only an IO failure is treated as an error here; a reply with zero entries produces an
        // empty array and still counts as success.
        if (bIOFailure)
        {
            UnityEngine.Debug.LogError("[Steam_Leaderboard] Failed to download entries from leaderboard!");
        }
        else
        {
            resultEntries = new LeaderboardEntry[pCallback.m_cEntryCount];
            for (int i = 0; i < pCallback.m_cEntryCount; i++)
            {
                Steamworks.LeaderboardEntry_t entry;
                // Passing null and 0 reads only the score, rank and user, with no detail integers.
                Steamworks.SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i, out entry, null, 0);
                resultEntries[i] = new LeaderboardEntry
                {
                    userId = entry.m_steamIDUser.ToString(),
                    value = entry.m_nScore,
                    rank = entry.m_nGlobalRank
                };
            }
        }

        // Ready is restored before the caller is notified, so the caller can start a new request
        // from inside onComplete.
        currentLeaderboardStatus = LeaderboardStatus.Ready;
        if (onComplete != null)
        {
            onComplete(resultEntries != null && !bIOFailure, resultEntries);
        }
    }

    public override void ShowLeaderboard()
    {
        // Builds the community web page address from the app ID and the numeric handle, then opens
        // it in the Steam overlay.
        string appId = (Platform.current as PlatformSteam).AppID.ToString();
        string leaderboardId = leaderboardHandle.m_SteamLeaderboard.ToString();
        Steamworks.SteamFriends.ActivateGameOverlayToWebPage($"https://steamcommunity.com/stats/{appId}/leaderboards/{leaderboardId}");
    }
}
