// Stand-in for Steamworks' user stats API: this user's stats and achievements in the data folder
// (steam/USER/stats.json, written by StoreStats), and leaderboards and each signed-in user's stats
// (stats/USER.json, read by other users' instances) shared in the network folder.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		private sealed class UserStats
		{
			public Dictionary<string, int> stats = new Dictionary<string, int>();
			public HashSet<string> achieved = new HashSet<string>();
		}

		/// <summary>A leaderboard as kept in its file; entries are ranked by score, highest first, then by who was first.</summary>
		private sealed class Board
		{
			public string name;
			public List<Entry> entries = new List<Entry>();
		}

		private sealed class Entry
		{
			public ulong user;
			public int score;
			public int[] details;
			public long time;
		}

		private static UserStats current;
		private static readonly Dictionary<ulong, UserStats> users = new Dictionary<ulong, UserStats>();
		private static readonly Dictionary<ulong, List<(LeaderboardEntry_t entry, int[] details)>> downloads = new Dictionary<ulong, List<(LeaderboardEntry_t, int[])>>();
		private static ulong lastDownload;

		private static UserStats Current { get { return current ?? (current = Load()); } }
		private static string StatsPath { get { return Store.User("", "stats.json"); } }

		private static string SharedPath(CSteamID user) { return Store.Net("stats", user.m_SteamID + ".json"); }

		private static UserStats Load() { return Store.ReadJson<UserStats>(StatsPath) ?? new UserStats(); }

		/// <summary>Reads this user's stats from the data folder and shares them; UserStatsReceived_t follows.</summary>
		public static bool RequestCurrentStats()
		{
			current = Load();
			Store.WriteJson(SharedPath(Store.UserId), current);
			Dispatcher.Post(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK, m_steamIDUser = Store.UserId });
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			return Read(Current, pchName, out pData);
		}

		// A stat of the given stats (0 if never set); false without stats or a name.
		private static bool Read(UserStats stats, string pchName, out int pData)
		{
			pData = 0;
			if (stats == null || string.IsNullOrEmpty(pchName)) return false;
			stats.stats.TryGetValue(pchName, out pData);
			return true;
		}

		/// <summary>Reads the stats the user's instance shared; the call's UserStatsReceived_t fails for a user who never signed in.</summary>
		public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser)
		{
			SteamAPICall_t call = Dispatcher.NewCall();
			UserStats stats = Store.ReadJson<UserStats>(SharedPath(steamIDUser));
			if (stats != null) users[steamIDUser.m_SteamID] = stats;
			Dispatcher.Post(new UserStatsReceived_t { m_eResult = stats == null ? EResult.k_EResultFail : EResult.k_EResultOK, m_steamIDUser = steamIDUser }, call, false);
			return call;
		}

		/// <summary>A stat of a user whose stats were received; false before that.</summary>
		public static bool GetUserStat(CSteamID steamIDUser, string pchName, out int pData)
		{
			UserStats stats;
			users.TryGetValue(steamIDUser.m_SteamID, out stats);
			return Read(stats, pchName, out pData);
		}

		public static bool SetStat(string pchName, int nData)
		{
			if (string.IsNullOrEmpty(pchName)) return false;
			Current.stats[pchName] = nData;
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			bool named = !string.IsNullOrEmpty(pchName);
			pbAchieved = named && Current.achieved.Contains(pchName);
			return named;
		}

		public static bool SetAchievement(string pchName)
		{
			if (string.IsNullOrEmpty(pchName)) return false;
			Current.achieved.Add(pchName);
			return true;
		}

		/// <summary>Writes the stats and achievements set so far to the data folder and shares them.</summary>
		public static bool StoreStats()
		{
			Store.WriteJson(StatsPath, Current);
			Store.WriteJson(SharedPath(Store.UserId), Current);
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			Current.stats.Clear();
			if (bAchievementsToo) Current.achieved.Clear();
			return StoreStats();
		}

		private static string BoardPath(SteamLeaderboard_t board) { return Store.Net("leaderboards", board.m_SteamLeaderboard.ToString("x16") + ".json"); }

		/// <summary>Every name is a leaderboard here: its handle is a hash of the name, and its file is made on first use.</summary>
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			SteamAPICall_t call = Dispatcher.NewCall();
			LeaderboardFindResult_t result = new LeaderboardFindResult_t();
			if (!string.IsNullOrEmpty(pchLeaderboardName)) {
				ulong hash = 14695981039346656037;
				foreach (char c in pchLeaderboardName) hash = (hash ^ c) * 1099511628211;
				result.m_hSteamLeaderboard = new SteamLeaderboard_t(hash == 0 ? 1 : hash);
				string path = BoardPath(result.m_hSteamLeaderboard);
				Store.Locked(() => {
					if (Store.ReadJson<Board>(path) == null) Store.WriteJson(path, new Board { name = pchLeaderboardName });
					return true;
				});
				result.m_bLeaderboardFound = 1;
			}
			Dispatcher.Post(result, call, false);
			return call;
		}

		private static void Rank(Board board)
		{
			board.entries.Sort((a, b) => a.score != b.score ? b.score.CompareTo(a.score) : a.time.CompareTo(b.time));
		}

		/// <summary>Keeps the better of the old and new score (KeepBest) or the new one (ForceUpdate); LeaderboardScoreUploaded_t gives the ranks before and after.</summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			SteamAPICall_t call = Dispatcher.NewCall();
			LeaderboardScoreUploaded_t result = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
			ulong me = Store.UserId.m_SteamID;
			Store.Locked(() => {
				string path = BoardPath(hSteamLeaderboard);
				Board board = Store.ReadJson<Board>(path);
				if (board == null) return false;
				Entry entry = board.entries.Find(e => e.user == me);
				result.m_nGlobalRankPrevious = board.entries.IndexOf(entry) + 1;
				bool better = entry == null || (eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate ? nScore != entry.score : nScore > entry.score);
				if (better) {
					if (entry == null) board.entries.Add(entry = new Entry { user = me });
					int count = pScoreDetails == null ? 0 : Math.Clamp(cScoreDetailsCount, 0, pScoreDetails.Length);
					entry.details = pScoreDetails == null ? new int[0] : pScoreDetails[..count];
					entry.score = nScore;
					entry.time = DateTime.UtcNow.Ticks;
					Rank(board);
					Store.WriteJson(path, board);
				}
				result.m_bSuccess = 1;
				result.m_bScoreChanged = (byte)(better ? 1 : 0);
				result.m_nGlobalRankNew = board.entries.IndexOf(entry) + 1;
				return true;
			});
			Dispatcher.Post(result, call, false);
			return call;
		}

		/// <summary>The entries of the given users who have one, in rank order; LeaderboardScoresDownloaded_t gives the handle for GetDownloadedLeaderboardEntry.</summary>
		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			SteamAPICall_t call = Dispatcher.NewCall();
			Board board = Store.ReadJson<Board>(BoardPath(hSteamLeaderboard)) ?? new Board();
			Rank(board);
			List<ulong> users = new List<ulong>();
			for (int i = 0; prgUsers != null && i < cUsers && i < prgUsers.Length; i++) users.Add(prgUsers[i].m_SteamID);
			List<(LeaderboardEntry_t, int[])> entries = new List<(LeaderboardEntry_t, int[])>();
			for (int rank = 1; rank <= board.entries.Count; rank++) {
				Entry e = board.entries[rank - 1];
				if (!users.Contains(e.user)) continue;
				int[] details = e.details ?? new int[0];
				entries.Add((new LeaderboardEntry_t { m_steamIDUser = new CSteamID(e.user), m_nGlobalRank = rank, m_nScore = e.score, m_cDetails = details.Length }, details));
			}
			downloads[++lastDownload] = entries;
			Dispatcher.Post(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(lastDownload), m_cEntryCount = entries.Count }, call, false);
			return call;
		}

		/// <summary>Entry index of a download; pDetails (if given) receives up to cDetailsMax of its details.</summary>
		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = new LeaderboardEntry_t();
			List<(LeaderboardEntry_t entry, int[] details)> entries;
			if (!downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) || index < 0 || index >= entries.Count) return false;
			pLeaderboardEntry = entries[index].entry;
			int[] details = entries[index].details;
			if (pDetails != null) Array.Copy(details, pDetails, Math.Min(details.Length, Math.Min(cDetailsMax, pDetails.Length)));
			return true;
		}
	}
}
