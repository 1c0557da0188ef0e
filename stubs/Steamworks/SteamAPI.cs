// Stand-in for Steamworks' start-up and client API (SteamAPI, the version checks, SteamClient,
// SteamUser, SteamFriends, SteamApps): one local user, signed in at Init, who owns no other app.
using System;
using System.Text;

namespace Steamworks
{
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public static class SteamAPI
	{
		internal static bool inited;

		/// <summary>Signs the user in: binds the P2P socket and publishes its port in the network folder.</summary>
		public static bool Init()
		{
			if (inited) return true;
			if (!SteamNetworking.Start()) return false;
			inited = true;
			AppDomain.CurrentDomain.ProcessExit += OnExit;
			return true;
		}

		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }

		/// <summary>Takes in what arrived (packets, lobby changes) and delivers the queued callbacks and call results.</summary>
		public static void RunCallbacks()
		{
			if (inited) {
				SteamNetworking.Poll();
				SteamMatchmaking.Poll();
			}
			Dispatcher.Deliver();
		}

		/// <summary>Leaves every lobby and signs out.</summary>
		public static void Shutdown()
		{
			if (!inited) return;
			AppDomain.CurrentDomain.ProcessExit -= OnExit;
			SteamMatchmaking.LeaveAll();
			SteamNetworking.Stop();
			inited = false;
		}

		private static void OnExit(object sender, EventArgs e)
		{
			try { Shutdown(); } catch (Exception) { }
		}
	}

	public static class Packsize
	{
		public static bool Test() { return true; }
	}

	public static class DllCheck
	{
		public static bool Test() { return true; }
	}

	public static class NativeMethods
	{
		/// <summary>Non-zero while signed in.</summary>
		public static IntPtr SteamClient() { return SteamAPI.inited ? (IntPtr)1 : IntPtr.Zero; }
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
	}

	public static class SteamUser
	{
		/// <summary>The user from -playerId N, else STEAM_PLAYER_ID, else 1.</summary>
		public static CSteamID GetSteamID() { return Store.UserId; }
		public static bool BLoggedOn() { return true; }
	}

	public static class SteamFriends
	{
		/// <summary>The name from -playerName NAME, else STEAM_PLAYER_NAME, else "Player" and the id.</summary>
		public static string GetPersonaName() { return Store.UserName; }
		public static void SetPlayedWith(CSteamID steamIDUserPlayedWith) { }
		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) { }
		public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID) { }
		public static void ActivateGameOverlayToWebPage(string pchURL) { }
	}

	public static class SteamApps
	{
		/// <summary>No other app is owned here.</summary>
		public static bool BIsSubscribedApp(AppId_t appID) { return false; }
	}
}
