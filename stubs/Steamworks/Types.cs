// Stand-in for Steamworks' id and handle types and enums: a 64-bit user/lobby id (account number,
// instance, account type, universe), app ids, call and leaderboard handles, and the result codes.
namespace Steamworks
{
	/// <summary>
	/// Steamworks defines more account types, such as clan and game server, which are missing here.
	/// </summary>
	public enum EAccountType { k_EAccountTypeInvalid = 0, k_EAccountTypeIndividual = 1, k_EAccountTypeChat = 8 }
	/// <summary>
	/// Only OK and Fail here; Steamworks has many more result codes.
	/// </summary>
	public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }
	public enum ELobbyType { k_ELobbyTypePrivate = 0, k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2, k_ELobbyTypeInvisible = 3 }
	public enum ELobbyComparison
	{
		k_ELobbyComparisonEqualToOrLessThan = -2, k_ELobbyComparisonLessThan = -1, k_ELobbyComparisonEqual = 0,
		k_ELobbyComparisonGreaterThan = 1, k_ELobbyComparisonEqualToOrGreaterThan = 2, k_ELobbyComparisonNotEqual = 3
	}
	public enum EChatRoomEnterResponse
	{
		k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist = 2, k_EChatRoomEnterResponseNotAllowed = 3,
		k_EChatRoomEnterResponseFull = 4, k_EChatRoomEnterResponseError = 5
	}
	public enum EChatMemberStateChange
	{
		k_EChatMemberStateChangeEntered = 0x1, k_EChatMemberStateChangeLeft = 0x2, k_EChatMemberStateChangeDisconnected = 0x4
	}
	/// <summary>
	/// Steamworks also has UnreliableNoDelay and ReliableWithBuffering.
	/// </summary>
	public enum EP2PSend { k_EP2PSendUnreliable = 0, k_EP2PSendReliable = 2 }
	public enum EP2PSessionError
	{
		k_EP2PSessionErrorNone = 0, k_EP2PSessionErrorNotRunningApp = 1, k_EP2PSessionErrorNoRightsToApp = 2,
		k_EP2PSessionErrorDestinationNotLoggedIn = 3, k_EP2PSessionErrorTimeout = 4
	}
	public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1, k_ELeaderboardUploadScoreMethodForceUpdate = 2 }

	/// <summary>A user or lobby id. The account number is the low 32 bits.</summary>
	public struct CSteamID : System.IEquatable<CSteamID>
	{
		private const uint PublicUniverse = 1, DesktopInstance = 1, LobbyInstanceFlag = 0x40000;

		public static readonly CSteamID Nil = new CSteamID();

		public ulong m_SteamID;

		public CSteamID(ulong id) { m_SteamID = id; }

		internal static CSteamID Make(uint account, EAccountType type)
		{
			uint instance = type == EAccountType.k_EAccountTypeChat ? LobbyInstanceFlag : DesktopInstance;
			return new CSteamID((ulong)PublicUniverse << 56 | (ulong)type << 52 | (ulong)instance << 32 | account);
		}

		private uint Account { get { return (uint)m_SteamID; } }
		private uint Instance { get { return (uint)(m_SteamID >> 32) & 0xFFFFF; } }
		private uint Universe { get { return (uint)(m_SteamID >> 56); } }

		public EAccountType GetEAccountType() { return (EAccountType)((m_SteamID >> 52) & 0xF); }
		public bool BIndividualAccount() { return GetEAccountType() == EAccountType.k_EAccountTypeIndividual; }
		public bool IsLobby() { return GetEAccountType() == EAccountType.k_EAccountTypeChat && (Instance & LobbyInstanceFlag) != 0; }

		public bool IsValid()
		{
			if (Universe == 0 || Universe > 4 || Account == 0) return false;
			EAccountType type = GetEAccountType();
			if (type == EAccountType.k_EAccountTypeIndividual) return Instance <= 4;
			return type == EAccountType.k_EAccountTypeChat;
		}

		public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
		public override bool Equals(object obj) { return obj is CSteamID other && Equals(other); }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public override string ToString() { return m_SteamID.ToString(); }
		public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
		public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
	}

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public override string ToString() { return m_AppId.ToString(); }
	}

	/// <summary>The handle of an asynchronous call whose one result a CallResult receives.</summary>
	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
		public override string ToString() { return m_SteamAPICall.ToString(); }
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
		public override string ToString() { return m_SteamLeaderboard.ToString(); }
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;
		public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
		public override string ToString() { return m_SteamLeaderboardEntries.ToString(); }
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
		public int m_cDetails;
	}
}
