/*
 * Keeps the local player's and one opponent's leaderboard score and rank, fetches them through
 * GameStates.instance.Leaderboards, and computes and uploads a new player score after a match.
 * Init must succeed first: it downloads the player's entry, or uploads a starting score of 999
 * when none exists, and raises OnRankingInitialized with the outcome. The leaderboard calls are
 * asynchronous, so currentState marks the work in flight, and the callbacks of later downloads and
 * updates set it back to ready. Each stored score also has a shifted copy made from its rank, and
 * score uploads go ahead only when that copy shifts back to the stored score.
 */
using UnityEngine;

public class Ranking
    {
        public delegate void OnRankingInitializedHandle(bool success);
        /// <summary>
        /// Raised only from Init's callbacks: false when the download or the starting upload fails,
        /// true once the player's score and rank are stored. It is not raised when Init returns
        /// early because the leaderboards are not initialized.
        /// </summary>
        public event OnRankingInitializedHandle OnRankingInitialized;

        private string userID;
        private string opponentID;
        /// <summary>
        /// Floor for the result of CalculateScore when clamp is true.
        /// </summary>
        const int defaultScore = 1000;

        /// <summary>
        /// -1 means not known; CalculateScore returns -1 when given such a score, which stops any
        /// upload.
        /// </summary>
        int userScore = -1;
        int userRank = -1;
        int opponentRank = -1;
        int opponentScore = -1;

        int obfUserScore = -1;
        int obfOpponentScore = -1;

        State currentState = State.none;

        public enum State
        {
            none = -1,
            notInitialized = 0,
            initializing = 1,
            ready = 2,
            fetchingRanks = 3,
            updatingRank = 4,
        }

        public int UserScore
        {
            get { return userScore; }
        }

        public int UserRank
        {
            get { return userRank; }
        }

        public int OpponentRank
        {
            get { return opponentRank; }
        }

        public int OpponentScore
        {
            get { return opponentScore; }
        }

        public State CurrentState
        {
            get { return currentState; }
        }

        public bool IsInitialized
        {
            // True for ready, fetchingRanks and updatingRank.
            get { return currentState != State.none && currentState != State.initializing && currentState != State.notInitialized; }
        }

        public void Init(string currentUserID)
        {
            // Without the leaderboards nothing can be fetched, so the state becomes notInitialized
            // and no event is raised.
            if (!GameStates.instance.Leaderboards.IsInitialized)
            {
                currentState = State.notInitialized;
                Debug.LogWarning("[Ranking] Ranking not initialized because leaderboard is not initialized!");
                return;
            }

            userID = currentUserID;
            currentState = State.initializing;

            GameStates.instance.Leaderboards.DownloadScoresFromLeaderboard(new string[] { userID }, delegate (bool success, LeaderboardEntry[] entriesDownloaded)
            {
                if (!success)
                {
                    Debug.LogError("[Ranking] Failed to download user rank on initialization!");
                    currentState = State.notInitialized;

                    if (OnRankingInitialized != null)
                    {
                        OnRankingInitialized(false);
                    }

                    return;
                }

                // More than one entry for a single ID is only logged; the first entry is the one
                // used below.
                if (entriesDownloaded.Length > 1)
                {
                    string additionalInfo = string.Empty;

                    foreach (LeaderboardEntry entry in entriesDownloaded)
                    {
                        additionalInfo += string.Format("\nUserID [{0}] Rank [{1}] Score [{2}]", entry.userId, entry.rank, entry.value);
                    }

                    Debug.LogWarning(string.Format("[Ranking] Two or more entries found for user {0} {1}", userID, additionalInfo));
                }

                if (entriesDownloaded.Length > 0)
                {
                    userRank = entriesDownloaded[0].rank;
                    userScore = entriesDownloaded[0].value;
                    obfUserScore = ObfuscateScore(entriesDownloaded[0].rank, entriesDownloaded[0].value);

                    Debug.Log(string.Format("[Ranking] User rank downloaded Rank [{0}] Score [{1}]", userRank, userScore));

                    currentState = State.ready;

                    if (OnRankingInitialized != null)
                    {
                        OnRankingInitialized(true);
                    }

                    return;
                }
               

                // No entry exists for the player, so a starting score of 999 is uploaded and
                // OnRankInitialized stores the entry the upload returns.
                GameStates.instance.Leaderboards.UploadScoreToLeaderboard(999, null, OnRankInitialized);
            });
        }

        /// <summary>
        /// Make sure rank is disabled before logging out
        /// </summary>
        public void Disable()
        {
            // With notInitialized, UpdateUserRank, DownloadRankFromLeaderboard and
            // RequestRanksFromLeaderboard return at once; Init sets a new state.
            currentState = State.notInitialized;
        }

        private int ObfuscateScore(int r, int s)
        {
            return s << ((r - 11) << Platform.current.GetUserId().Length);
        }

        private int DeObfuscateScore(int s, int r)
        {
            return s >> ((r - 11) << Platform.current.GetUserId().Length);
        }

        private void OnRankInitialized(bool success, LeaderboardEntry newEntry)
        {
            if (!success)
            {
                Debug.LogError("[Ranking] Failed to initialize user rank!");
                // The player's values go back to -1 so later score calculations refuse to run.
                userRank = -1;
                userScore = -1;

                currentState = State.notInitialized;

                if (OnRankingInitialized != null)
                {
                    OnRankingInitialized(false);
                }

                return;
            }

            userRank = newEntry.rank;
            userScore = newEntry.value;
            obfUserScore = ObfuscateScore(userRank, userScore);
            currentState = State.ready;

            if (OnRankingInitialized != null)
            {
                OnRankingInitialized(true);
            }
        }

        public int CalculateScore(float matchResult, int uScore, int opScore, bool clamp = true)
        {
            if (uScore == -1 || opScore == -1)
            {
                return -1;
            }

            const float k = 32f; // Development factor

            float ur = uScore; // User score
            float or = opScore; // Opponent score

            // e is the user's share of the combined score, and the score moves by k times the gap
            // between matchResult and e. Example: 1200 against 1200 gives e = 0.5, so a
            // matchResult of 1 yields 1216 and a matchResult of 0 yields 1184.
            float e = ur / (ur + or); // Expected outcome
            float nur = ur + k * (matchResult - e); // New score

            int result = Mathf.RoundToInt(nur);

            // With clamp on, 1000 losing to 1000 gives 984, which is raised to 1000.
            if (clamp && result < defaultScore)
            {
                result = defaultScore;
            }

            return result;
        }

        // Punish the user because of loss or disconnect during online play
        public void PunishDisconnect()
        {
            // The opponent is taken to be 35% stronger than the user and the match counts as a
            // loss. For userScore 2000: opponent 2700, e = 2000/4700 ≈ 0.426, new score ≈ 1986. A
            // score of -1 gives -1.35, which the int cast truncates to -1, so CalculateScore
            // returns -1.
            float offsetScore = userScore + userScore * 0.35f;

            int newRank = CalculateScore(0f, userScore, (int)offsetScore);

            if (newRank == -1)
            {
                Debug.LogError("[Ranking] Failed to calculate rank for previous match! User rank is invalid!");
                return;
            }

            int uScore = DeObfuscateScore(obfUserScore, userRank);

            // The upload goes ahead only when the shifted copy shifts back to the current score;
            // otherwise the method returns without logging.
            if (userScore != uScore)
            {
                return;
            }

            GameStates.instance.Leaderboards.UploadScoreToLeaderboard(newRank, null, delegate (bool success, LeaderboardEntry newEntry)
            {
                if (!success)
                {
                    Debug.LogError("Failed to update user rank for previous match.");
                }

                // Runs on a failed upload as well. It passes the platform user ID, which
                // DownloadRankFromLeaderboard treats as the opponent whenever it differs from
                // userID.
                DownloadRankFromLeaderboard(Platform.current.GetUserId());
                Debug.Log("Result from previous match uploaded.");
            });
        }

        ///Update user rank after match
        public void UpdateUserRank(float matchResult)
        {
            // Only notInitialized stops the update; every other state, including none, goes on to
            // the score checks.
            if (currentState == State.notInitialized)
            {
                return;
            }

            int newRank = CalculateScore(matchResult, userScore, opponentScore);

            if (newRank == -1)
            {
                Debug.LogError(string.Format("[Ranking] Failed to calculate rank! Either user or opponent rank are invalid! User rank [{0}] opponent rank [{1}]",
                    userScore, opponentScore));

                return;
            }

            int uScore = DeObfuscateScore(obfUserScore, userRank);
            // Both copies must shift back to the plain scores, or nothing is uploaded.
            int oScore = DeObfuscateScore(obfOpponentScore, opponentRank);

            if (userScore != uScore || opponentScore != oScore)
            {
                return;
            }

            // userScore holds the calculated value while the upload runs; the callback replaces it
            // with the server's value, or with -1 on failure.
            userScore = newRank;

            currentState = State.updatingRank;

            GameStates.instance.Leaderboards.UploadScoreToLeaderboard(userScore, null, delegate (bool success, LeaderboardEntry newEntry)
            {
                if (!success)
                {
                    Debug.LogError("[Ranking] Failed to upload user rank!");
                    // With all three at -1, the next UpdateUserRank fails its calculation until
                    // the ranks are downloaded again.
                    userScore = userRank = obfUserScore = -1;
                }
                else
                {
                    Debug.Log("[Ranking] User rank updated successfully!");
                    userScore = newEntry.value;
                    userRank = newEntry.rank;
                    obfUserScore = ObfuscateScore(newEntry.rank, newEntry.value);
                }

                currentState = State.ready;
            });
        }

        /// Download user and opponent ranks.
        public void DownloadRankFromLeaderboard(string uID)
        {
            if (currentState == State.notInitialized)
            {
                return;
            }

            if (string.IsNullOrEmpty(uID))
            {
                Debug.LogError("[Ranking] Can not download rank, UserID not set!");
                // The state is set to ready even though nothing was fetched.
                currentState = State.ready;
                return;
            }

            // Any ID other than userID is treated as the opponent, and the old opponent values are
            // cleared to -1 until the download returns.
            if (uID != userID)
            {
                opponentID = uID;
                opponentRank = opponentScore = obfOpponentScore = -1;
            }

            currentState = State.fetchingRanks;

            GameStates.instance.Leaderboards.DownloadScoresFromLeaderboard(new string[] { uID }, OnRankDownloaded);
        }

        private void OnRankDownloaded(bool success, LeaderboardEntry[] downloadedEntries)
        {
            if (!success)
            {
                Debug.LogError("[Ranking] Failed to download rank from leaderboard");
            }
            else
            {
                // Entries are matched against userID only; any other entry is taken as the
                // opponent and also replaces opponentID.
                foreach (LeaderboardEntry entry in downloadedEntries)
                {
                    if (entry.userId == userID)
                    {
                        userScore = entry.value;
                        userRank = entry.rank;
                        obfUserScore = ObfuscateScore(entry.rank, entry.value);
                    }
                    else
                    {
                        opponentID = entry.userId;
                        opponentScore = entry.value;
                        opponentRank = entry.rank;
                        obfOpponentScore = ObfuscateScore(entry.rank, entry.value);
                    }
                }
            }

            // Set on failure too, leaving the earlier values, or the -1 from
            // DownloadRankFromLeaderboard, in place.
            currentState = State.ready;
        }
        /// <summary>
        /// Request the user and opponent rank from leaderboard
        /// </summary>
        public void RequestRanksFromLeaderboard(string currentUserID, string opponentUserID)
        {
            if (currentState == State.notInitialized)
            {
                return;
            }

            if (string.IsNullOrEmpty(currentUserID) || string.IsNullOrEmpty(opponentUserID))
            {
                Debug.LogError(string.Format("[Ranking] Can not request rank: Invalid userIDs UserID: [{0}] OpponentID: [{1}]", currentUserID, opponentUserID));

                currentState = State.ready;
                return;
            }

            // Both IDs are stored before the download so Leaderboards_OnRanksDownloaded can sort
            // the returned entries by them.
            userID = currentUserID;
            opponentID = opponentUserID;

            Debug.Log(string.Format("[Ranking] Ranking UserIDs set UserID: [{0}] OpponentID: [{1}]", currentUserID, opponentUserID));

            currentState = State.fetchingRanks;

            GameStates.instance.Leaderboards.DownloadScoresFromLeaderboard(new string[] { userID, opponentID }, Leaderboards_OnRanksDownloaded);
        }

        private void Leaderboards_OnRanksDownloaded(bool success, LeaderboardEntry[] downloadedEntries)
        {
            if (!success)
            {
                Debug.LogWarning("[Ranking] No rankings found!");
            }
            else
            {
                // Entries matching neither stored ID are ignored, and either side with no entry
                // keeps its earlier values.
                foreach (LeaderboardEntry entry in downloadedEntries)
                {
                    if (entry.userId == userID)
                    {
                        userScore = entry.value;
                        userRank = entry.rank;
                        obfUserScore = ObfuscateScore(entry.rank, entry.value);
                    }
                    else if (entry.userId == opponentID)
                    {
                        opponentScore = entry.value;
                        opponentRank = entry.rank;
                        obfOpponentScore = ObfuscateScore(entry.rank, entry.value);
                    }
                }
            }

            // The state becomes ready whether or not the download succeeded.
            currentState = State.ready;
        }
    }
