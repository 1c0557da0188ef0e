// Stand-in for Steamworks' matchmaking API: lobbies are files in the network folder's lobbies/ that
// every instance reads and changes under the folder's lock; members whose instance stopped are dropped.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	public static class SteamMatchmaking
	{
		/// <summary>One lobby as kept in its file. The first member takes over when the owner leaves.</summary>
		internal sealed class Lobby
		{
			public ELobbyType type;
			public int max;
			public bool joinable = true;
			public ulong owner;
			public long created;
			public List<ulong> members = new List<ulong>();
			/// <summary>The last members who left by LeaveLobby, with when (the others who are gone were dropped).</summary>
			public Dictionary<ulong, long> left = new Dictionary<ulong, long>();
			public Dictionary<string, string> data = new Dictionary<string, string>();
		}

		private const int WatchMs = 100;
		/// <summary>How long the servers take to tell the members that one left (a direct P2P packet is faster).</summary>
		private static readonly TimeSpan Relay = TimeSpan.FromMilliseconds(300);
		/// <summary>The lobbies this user is in, as last seen.</summary>
		private static readonly Dictionary<ulong, Lobby> joined = new Dictionary<ulong, Lobby>();
		private static readonly List<Predicate<Lobby>> filters = new List<Predicate<Lobby>>();
		private static readonly List<CSteamID> found = new List<CSteamID>();
		private static readonly Random random = new Random();
		private static int resultCount = 50;
		private static long nextWatch;

		private static ulong Me { get { return Store.UserId.m_SteamID; } }
		private static string LobbyPath(ulong lobby) { return Store.Net("lobbies", lobby + ".json"); }

		/// <summary>
		/// Reads the lobby and, under the lock, drops members who are gone (a new owner if needed, the
		/// file deleted when empty) and applies edit, which returns true if it changed the lobby.
		/// </summary>
		private static Lobby Change(CSteamID id, Func<Lobby, bool> edit = null)
		{
			if (!id.IsLobby()) return null;
			string path = LobbyPath(id.m_SteamID);
			if (edit == null) {
				Lobby seen = Store.ReadJson<Lobby>(path);
				if (seen == null || seen.members.TrueForAll(Store.Alive)) return seen;
			}
			return Store.Locked(() => {
				Lobby l = Store.ReadJson<Lobby>(path);
				if (l == null) return null;
				bool changed = l.members.RemoveAll(m => !Store.Alive(m)) > 0;
				if (edit != null && edit(l)) changed = true;
				if (l.members.Count == 0) {
					Store.Delete(path);
					return null;
				}
				if (!l.members.Contains(l.owner)) l.owner = l.members[0];
				if (changed) Store.WriteJson(path, l);
				return l;
			});
		}

		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			SteamAPICall_t call = Dispatcher.NewCall();
			if (!SteamAPI.inited || cMaxMembers < 1) {
				Dispatcher.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultFail }, call);
				return call;
			}
			Lobby lobby = new Lobby { type = eLobbyType, max = cMaxMembers, owner = Me, created = DateTime.UtcNow.Ticks };
			lobby.members.Add(Me);
			CSteamID id = Store.Locked(() => {
				CSteamID free;
				do free = CSteamID.Make((uint)random.Next(1, int.MaxValue), EAccountType.k_EAccountTypeChat);
				while (File.Exists(LobbyPath(free.m_SteamID)));
				Store.WriteJson(LobbyPath(free.m_SteamID), lobby);
				return free;
			});
			joined[id.m_SteamID] = lobby;
			Dispatcher.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id.m_SteamID }, call);
			Dispatcher.Post(new LobbyEnter_t { m_ulSteamIDLobby = id.m_SteamID, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
			return call;
		}

		/// <summary>Enters the lobby if it is there, not private, joinable and not full; LobbyEnter_t tells which.</summary>
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
		{
			SteamAPICall_t call = Dispatcher.NewCall();
			EChatRoomEnterResponse response = SteamAPI.inited ? EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist : EChatRoomEnterResponse.k_EChatRoomEnterResponseError;
			Lobby lobby = !SteamAPI.inited ? null : Change(steamIDLobby, l => {
				if (l.members.Contains(Me)) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
				else if (l.type == ELobbyType.k_ELobbyTypePrivate || !l.joinable) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
				else if (l.members.Count >= l.max) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
				else {
					l.members.Add(Me);
					l.left.Remove(Me);
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
					return true;
				}
				return false;
			});
			if (lobby != null && response == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess) joined[steamIDLobby.m_SteamID] = lobby;
			Dispatcher.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bLocked = lobby != null && !lobby.joinable, m_EChatRoomEnterResponse = (uint)response }, call);
			return call;
		}

		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			if (!joined.Remove(steamIDLobby.m_SteamID)) return;
			Change(steamIDLobby, l => {
				if (!l.members.Remove(Me)) return false;
				l.left[Me] = DateTime.UtcNow.Ticks;
				if (l.left.Count > 16) foreach (ulong m in l.left.Keys) { l.left.Remove(m); break; }
				return true;
			});
		}

		internal static void LeaveAll()
		{
			foreach (ulong lobby in new List<ulong>(joined.Keys)) LeaveLobby(new CSteamID(lobby));
		}

		/// <summary>Posts LobbyDataUpdate_t for the lobby (success 0 if it is gone); its data is then read with GetLobbyData.</summary>
		public static bool RequestLobbyData(CSteamID steamIDLobby)
		{
			if (!steamIDLobby.IsLobby()) return false;
			Lobby lobby = Change(steamIDLobby);
			Dispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = (byte)(lobby != null ? 1 : 0) });
			return true;
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			Lobby lobby = Change(steamIDLobby);
			string value;
			return lobby != null && lobby.data.TryGetValue(pchKey, out value) ? value : string.Empty;
		}

		/// <summary>Applies edit if this user owns the lobby; true if the user does.</summary>
		private static bool ChangeAsOwner(CSteamID steamIDLobby, Func<Lobby, bool> edit)
		{
			bool owner = false;
			Change(steamIDLobby, l => {
				owner = l.owner == Me;
				return owner && edit(l);
			});
			return owner;
		}

		/// <summary>Only the owner may set data.</summary>
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			return ChangeAsOwner(steamIDLobby, l => {
				string old;
				if (l.data.TryGetValue(pchKey, out old) && old == pchValue) return false;
				l.data[pchKey] = pchValue;
				return true;
			});
		}

		/// <summary>Only the owner may open or close the lobby to joins (and searches).</summary>
		public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
		{
			return ChangeAsOwner(steamIDLobby, l => {
				if (l.joinable == bLobbyJoinable) return false;
				l.joinable = bLobbyJoinable;
				return true;
			});
		}

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
		{
			Lobby lobby = Change(steamIDLobby);
			return lobby != null ? new CSteamID(lobby.owner) : CSteamID.Nil;
		}

		public static int GetNumLobbyMembers(CSteamID steamIDLobby)
		{
			Lobby lobby = Change(steamIDLobby);
			return lobby != null ? lobby.members.Count : 0;
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
		{
			Lobby lobby = Change(steamIDLobby);
			return lobby != null && iMember >= 0 && iMember < lobby.members.Count ? new CSteamID(lobby.members[iMember]) : CSteamID.Nil;
		}

		/// <summary>Lobby filters apply to the next RequestLobbyList only.</summary>
		public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType)
		{
			filters.Add(l => {
				string value;
				return l.data.TryGetValue(pchKeyToMatch, out value) ? Compare(string.CompareOrdinal(value, pchValueToMatch), eComparisonType) : eComparisonType == ELobbyComparison.k_ELobbyComparisonNotEqual;
			});
		}

		public static void AddRequestLobbyListNumericalFilter(string pchKeyToMatch, int nValueToMatch, ELobbyComparison eComparisonType)
		{
			filters.Add(l => {
				string value;
				int number;
				return l.data.TryGetValue(pchKeyToMatch, out value) && int.TryParse(value, out number) ? Compare(number.CompareTo(nValueToMatch), eComparisonType) : eComparisonType == ELobbyComparison.k_ELobbyComparisonNotEqual;
			});
		}

		public static void AddRequestLobbyListResultCountFilter(int cMaxResults) { resultCount = cMaxResults; }

		private static bool Compare(int order, ELobbyComparison comparison)
		{
			switch (comparison) {
			case ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan: return order <= 0;
			case ELobbyComparison.k_ELobbyComparisonLessThan: return order < 0;
			case ELobbyComparison.k_ELobbyComparisonGreaterThan: return order > 0;
			case ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan: return order >= 0;
			case ELobbyComparison.k_ELobbyComparisonNotEqual: return order != 0;
			default: return order == 0;
			}
		}

		/// <summary>
		/// Finds the public and invisible lobbies that are joinable, not full and pass the filters,
		/// oldest first; LobbyMatchList_t gives the count and GetLobbyByIndex each one.
		/// </summary>
		public static SteamAPICall_t RequestLobbyList()
		{
			SteamAPICall_t call = Dispatcher.NewCall();
			List<KeyValuePair<long, CSteamID>> matches = new List<KeyValuePair<long, CSteamID>>();
			foreach (string path in Directory.GetFiles(Path.GetDirectoryName(LobbyPath(0)), "*.json")) {
				ulong number;
				if (!ulong.TryParse(Path.GetFileNameWithoutExtension(path), out number)) continue;
				CSteamID id = new CSteamID(number);
				Lobby l = Change(id);
				if (l == null || l.type == ELobbyType.k_ELobbyTypePrivate || l.type == ELobbyType.k_ELobbyTypeFriendsOnly) continue;
				if (l.joinable && l.members.Count < l.max && filters.TrueForAll(f => f(l))) matches.Add(new KeyValuePair<long, CSteamID>(l.created, id));
			}
			matches.Sort((a, b) => a.Key.CompareTo(b.Key));
			found.Clear();
			for (int i = 0; i < matches.Count && i < resultCount; i++) found.Add(matches[i].Value);
			filters.Clear();
			resultCount = 50;
			Dispatcher.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)found.Count }, call);
			return call;
		}

		public static CSteamID GetLobbyByIndex(int iLobby)
		{
			return iLobby >= 0 && iLobby < found.Count ? found[iLobby] : CSteamID.Nil;
		}

		/// <summary>
		/// Looks at the lobbies this user is in (ten times a second): LobbyChatUpdate_t for each member
		/// who entered, left (Relay after leaving) or was dropped, LobbyDataUpdate_t when data, owner or joinable changed.
		/// </summary>
		internal static void Poll()
		{
			long now = Environment.TickCount64;
			if (now < nextWatch) return;
			nextWatch = now + WatchMs;
			foreach (ulong id in new List<ulong>(joined.Keys)) {
				Lobby old = joined[id];
				Lobby lobby = Change(new CSteamID(id));
				if (lobby == null || !lobby.members.Contains(Me)) {
					joined.Remove(id);
					continue;
				}
				joined[id] = lobby;
				foreach (ulong m in lobby.members) {
					if (!old.members.Contains(m)) ChatUpdate(id, m, EChatMemberStateChange.k_EChatMemberStateChangeEntered);
				}
				foreach (ulong m in old.members) {
					long at;
					if (lobby.members.Contains(m)) continue;
					if (!lobby.left.TryGetValue(m, out at)) ChatUpdate(id, m, EChatMemberStateChange.k_EChatMemberStateChangeDisconnected);
					else if (DateTime.UtcNow.Ticks - at >= Relay.Ticks) ChatUpdate(id, m, EChatMemberStateChange.k_EChatMemberStateChangeLeft);
					else lobby.members.Add(m); // told at a later look
				}
				bool same = old.owner == lobby.owner && old.joinable == lobby.joinable && old.data.Count == lobby.data.Count;
				foreach (KeyValuePair<string, string> pair in lobby.data) {
					string value;
					if (!old.data.TryGetValue(pair.Key, out value) || value != pair.Value) same = false;
				}
				if (!same) Dispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = id, m_ulSteamIDMember = id, m_bSuccess = 1 });
			}
		}

		private static void ChatUpdate(ulong lobby, ulong member, EChatMemberStateChange change)
		{
			Dispatcher.Post(new LobbyChatUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDUserChanged = member, m_ulSteamIDMakingChange = member, m_rgfChatMemberStateChange = (uint)change });
		}
	}
}
