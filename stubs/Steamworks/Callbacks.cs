// Stand-in for Steamworks' callback dispatch: Callback<T> (every posted T) and CallResult<T> (the
// one result of a call), both delivered only inside SteamAPI.RunCallbacks, in the order posted.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	internal static class Dispatcher
	{
		private struct Posted
		{
			public object data;
			public ulong call;
			public bool broadcast;
		}

		private static readonly object gate = new object();
		private static readonly List<Posted> queue = new List<Posted>();
		private static readonly Dictionary<Type, List<Action<object>>> listeners = new Dictionary<Type, List<Action<object>>>();
		private static readonly Dictionary<ulong, Action<object>> results = new Dictionary<ulong, Action<object>>();
		private static ulong lastCall;

		/// <summary>A new call handle, never 0.</summary>
		internal static SteamAPICall_t NewCall()
		{
			lock (gate) return new SteamAPICall_t(++lastCall);
		}

		/// <summary>Queues data for the next RunCallbacks: to the CallResult set on call (if any), and to every Callback of its type if broadcast.</summary>
		internal static void Post(object data, SteamAPICall_t call = default, bool broadcast = true)
		{
			lock (gate) queue.Add(new Posted { data = data, call = call.m_SteamAPICall, broadcast = broadcast });
		}

		internal static void Listen(Type type, Action<object> handler)
		{
			lock (gate) {
				if (!listeners.TryGetValue(type, out List<Action<object>> list)) listeners[type] = list = new List<Action<object>>();
				list.Add(handler);
			}
		}

		internal static void Expect(ulong call, Action<object> handler)
		{
			lock (gate) {
				if (handler == null) results.Remove(call);
				else results[call] = handler;
			}
		}

		/// <summary>A handler that throws is logged, as the engine logs a script's exception, and the others still run.</summary>
		private static void Call(Action<object> handler, object data)
		{
			try { handler(data); }
			catch (Exception e) { UnityEngine.Debug.LogException(e); }
		}

		/// <summary>Delivers what was queued before this call; what the handlers post waits for the next one.</summary>
		internal static void Deliver()
		{
			List<Posted> batch;
			lock (gate) {
				if (queue.Count == 0) return;
				batch = new List<Posted>(queue);
				queue.Clear();
			}
			foreach (Posted p in batch) {
				Action<object> result = null;
				List<Action<object>> list = null;
				lock (gate) {
					if (p.call != 0) results.Remove(p.call, out result);
					if (p.broadcast && listeners.TryGetValue(p.data.GetType(), out list)) list = new List<Action<object>>(list);
				}
				if (result != null) Call(result, p.data);
				if (list != null) foreach (Action<object> handler in list) Call(handler, p.data);
			}
		}
	}

	/// <summary>Calls its handler with every T posted from now on.</summary>
	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		private Callback(DispatchDelegate handler)
		{
			Dispatcher.Listen(typeof(T), data => handler?.Invoke((T)data));
		}

		public static Callback<T> Create(DispatchDelegate handler) { return new Callback<T>(handler); }
	}

	/// <summary>Calls its handler once with the result of the call it was set on (the bool: I/O failure, never here).</summary>
	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate handler;
		private ulong pending;

		public static CallResult<T> Create(APIDispatchDelegate handler = null) { return new CallResult<T> { handler = handler }; }

		public void Set(SteamAPICall_t call, APIDispatchDelegate handler = null)
		{
			if (handler != null) this.handler = handler;
			if (pending != 0) Dispatcher.Expect(pending, null);
			pending = call.m_SteamAPICall;
			Dispatcher.Expect(pending, data => {
				pending = 0;
				this.handler?.Invoke((T)data, false);
			});
		}
	}

	public struct UserStatsReceived_t
	{
		public EResult m_eResult;
		public CSteamID m_steamIDUser;
	}

	public struct LobbyCreated_t
	{
		public EResult m_eResult;
		public ulong m_ulSteamIDLobby;
	}

	public struct LobbyEnter_t
	{
		public ulong m_ulSteamIDLobby;
		public bool m_bLocked;
		public uint m_EChatRoomEnterResponse;
	}

	public struct LobbyMatchList_t
	{
		public uint m_nLobbiesMatching;
	}

	/// <summary>Lobby data changed (member == lobby) or a member's data (member == that user).</summary>
	public struct LobbyDataUpdate_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDMember;
		public byte m_bSuccess;
	}

	public struct LobbyChatUpdate_t
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDUserChanged;
		public ulong m_ulSteamIDMakingChange;
		public uint m_rgfChatMemberStateChange;
	}

	/// <summary>Posted when the user accepts an invite in the overlay; the stand-in has no overlay, so never.</summary>
	public struct GameLobbyJoinRequested_t
	{
		public CSteamID m_steamIDLobby;
		public CSteamID m_steamIDFriend;
	}

	/// <summary>Posted when the overlay opens or closes; the stand-in has no overlay, so never.</summary>
	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	public struct P2PSessionRequest_t
	{
		public CSteamID m_steamIDRemote;
	}

	public struct P2PSessionConnectFail_t
	{
		public CSteamID m_steamIDRemote;
		public byte m_eP2PSessionError;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoreUploaded_t
	{
		public byte m_bSuccess;
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public int m_nScore;
		public byte m_bScoreChanged;
		public int m_nGlobalRankNew;
		public int m_nGlobalRankPrevious;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}
}
