/*
 * Connects the game's platform layer to Steam through Steamworks.NET. It covers startup checks and
 * SteamAPI init, achievements, and lobby-based matchmaking: hosting, invites, quick match and
 * recreating the lobby of a running match. It also converts peer ids, pauses for the overlay and
 * keeps an XOR-scrambled cloud save. Init and InitMatching register Steam callbacks, and Update
 * dispatches them through SteamAPI.RunCallbacks. Each handler stores its outcome in a
 * CallbackResult, which the coroutine that made the request polls every frame until it is done,
 * failed or timed out. The current lobby, host status, invite target and join state are static,
 * shared by the instance and by the static entry points Rejoin and InvitedOnStart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Steamworks;

public class PlatformSteam : PlatformBase {

	/// <summary>
	/// Set once user stats have arrived, failed or timed out; CInit waits on it before init can
	/// finish.
	/// </summary>
	private bool achievementsRetrieved = false;
	/// <summary>
	/// Held in a field so the callback registration stays referenced for the object's lifetime; the
	/// other Callback fields below follow the same rule.
	/// </summary>
	private Callback<UserStatsReceived_t> onUserStatsReceived;

	#region Start

	/// <summary>
	/// Registers the stats callback before requesting stats, so the reply cannot arrive with no
	/// handler attached.
	/// </summary>
	private void InitAchievements() {

		this.achievementsRetrieved = false;

		this.onUserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

		base.StartCoroutine(CRetrieveAchievements());

	}

	/// <summary>
	/// Waits up to 10 seconds for OnUserStatsReceived. Every outcome, including a failed request or
	/// a timeout, ends with achievementsRetrieved = true, so init is never blocked forever by
	/// stats.
	/// </summary>
	private IEnumerator CRetrieveAchievements() {

		// StartWait must come before RequestCurrentStats, so a reply delivered on the next
		// RunCallbacks finds the result already marked busy.
		this.resultUserStatsReceived.StartWait(10f);

		if (!SteamUserStats.RequestCurrentStats()) {
			Debug.LogError("PlatformSteam: RequestCurrentStats failed");
			this.achievementsRetrieved = true;
			yield break;
		}
		while (this.resultUserStatsReceived.isBusy) {
			yield return null;
		}
		if (this.resultUserStatsReceived.hasTimedOut) {
			Debug.LogError("CRetrieveAchievements: timed out");
		}

		this.achievementsRetrieved = true;

	}

	PlatformSteam.CallbackResult<EResult> resultUserStatsReceived = new PlatformSteam.CallbackResult<EResult>();

	/// <summary>
	/// Records the result even when it is not OK, then marks the wait as failed;
	/// CRetrieveAchievements only cares that the wait ended.
	/// </summary>
	private void OnUserStatsReceived(UserStatsReceived_t info) {

		this.resultUserStatsReceived.Result(info.m_eResult);

		if (info.m_eResult != EResult.k_EResultOK) {
			Debug.LogError("PlatformSteam: OnUserStatsReceived returned " + info.m_eResult);
			this.resultUserStatsReceived.Fail();
			return;
		}

	}

	#endregion
	#region Achievements

	/// <summary>
	/// Returns false both when the Steam call fails (unknown name, stats not loaded) and when the
	/// achievement is not yet unlocked.
	/// </summary>
	protected override bool MGetAchievement(Achievement achievement) {

		bool isAchieved = false;
		if (!SteamUserStats.GetAchievement(AchievementToCode(achievement), out isAchieved)) {
			return false;
		}
		return isAchieved;

	}

	/// <summary>
	/// StoreStats uploads the unlock; if it fails this is only logged, and the method still reports
	/// true because SetAchievement succeeded.
	/// </summary>
	protected override bool MSetAchievement(Achievement achievement) {

		if (!SteamUserStats.SetAchievement(AchievementToCode(achievement))) {
			return false;
		}

		if (!SteamUserStats.StoreStats()) {
			Debug.LogError("MSetAchievement: StoreStats failed");
		}

		return true;

	}

	protected override void MResetAchievements() {

		// The true argument also clears achievements, not just stats.
		SteamUserStats.ResetAllStats(true);

	}

	/// <summary>
	/// The Steam API name is exactly the enum member name, so renaming an Achievement member
	/// changes which Steam achievement it targets.
	/// </summary>
	private static string AchievementToCode(Achievement a) {
		return a.ToString();
	}

	#endregion
	#region Init

	/// <summary>
	/// Lobby data keys. Hosts write all three in KCreateLobby, quick match filters on all three,
	/// and KJoinLobby waits until all three are non-empty.
	/// </summary>
	private const string LOBBYDATA_MPVERSION	 	= "v";
	private const string LOBBYDATA_HOSTSTATUS 	= "hs";
	private const string LOBBYDATA_SESSIONTYPE 	= "st";

	/// <summary>
	/// Registers every matchmaking and P2P callback; called from Init after SteamAPI.Init has
	/// succeeded.
	/// </summary>
	private void InitMatching() {

		this.onLobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
		this.onLobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
		this.onJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnJoinRequested);
		this.onLobbiesFound = Callback<LobbyMatchList_t>.Create(OnLobbiesFound);
		this.onLobbyUpdated = Callback<LobbyChatUpdate_t>.Create(OnLobbyUpdated);
		this.onP2PRequested = Callback<P2PSessionRequest_t>.Create(OnP2PRequested);
		this.onLobbyDataUpdated = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdated);
		this.onP2PConnectFailed = Callback<P2PSessionConnectFail_t>.Create(OnP2PConnectFailed);

	}
	#endregion
	#region Hosted

	public override bool GetLobbyActive() {
		return PlatformSteam.curLobby.IsValid();
	}

	public override bool Invite() {
		if (!PlatformSteam.curLobby.IsValid()) {
			Debug.LogError("Can't invite, no lobby active");
			return false;
		}
		SteamFriends.ActivateGameOverlayInviteDialog(PlatformSteam.curLobby);
		return true;
	}

	/// <summary>
	/// Leaves any current lobby, creates a lobby for onlineMode, then starts the local P2P host.
	/// success becomes true only if both steps complete, and the finalizer reports it through
	/// ResultSuccess.
	/// </summary>
	public override IEnumerator KNewHostedSession(OnlineMode onlineMode, Action<bool> ResultSuccess) {
		Debug.Log("KNewHostedSession (hosted)");

		bool success = false;

		// The finalizer captures success by reference, so it reports whatever value the flag has
		// when the koroutine stops, whether it finishes normally or exits through yield break.
		KoroutineBehaviour.KoroutineId kId = this.SetFinalizer((KoroutineBehaviour.FinalizeAction)delegate {
			Debug.Log("KNewHostedSession result: " + success);
			ResultSuccess(success);
		});
		try {

			this.LeaveSession("KNewHostedSession");

			bool funcResult = false;
			yield return this.StartKoroutine(kId, this.KCreateLobby(onlineMode, delegate(bool res) { funcResult = res; }));
			if (!funcResult) {
				yield break;
			}

			LocalHost peer = P2P.CreateLocalHost();
			PeerImplementation impl = peer.GetNetworkImplementation();
			impl.StartSocket();
			peer.StartHost();
			success = true;

		} finally {
			this.StopKoroutine(kId, true);
		}
	}

	/// <summary>
	/// These values go into lobby data as decimal strings and are compared by search filters and by
	/// KJoinLobby, so every client must use the same numbers.
	/// </summary>
	private enum SessionType {
		UNKNOWN = 0,
		QUICKMATCH = 1,
		HOSTED = 2,
		RECREATING = 3,
		RANKED = 4
	}

	/// <summary>
	/// Requests a lobby and waits up to 10 seconds for OnLobbyCreated, then writes version, host
	/// status and session type. Passing a sessionType, such as RECREATING from KRecreateLobby,
	/// overrides the type derived from onlineMode. Such a lobby does not match the quick-match
	/// search filter until the real type is written.
	/// </summary>
	private IEnumerator KCreateLobby(OnlineMode onlineMode, Action<bool> ResultSuccess, SessionType sessionType = SessionType.UNKNOWN) {

		bool success = false;

		KoroutineBehaviour.KoroutineId kId = this.SetFinalizer((KoroutineBehaviour.FinalizeAction)delegate {
			ResultSuccess(success);
		});
		try {

			this.resultLobbyCreated.StartWait(10f);

			// Hosted lobbies are friends-only with 4 slots, quick match is public with 4, and
			// ranked is invisible with 2. Any other mode exits with success still false.
			switch (onlineMode) {
			case OnlineMode.HOSTED:
				SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 4);
				break;
			case OnlineMode.QUICKMATCH:
				SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 4);
				break;
			case OnlineMode.RANKED:
				SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeInvisible, 2);
				break;
			default:
				Debug.LogError("KCreateLobby: don't know " + onlineMode);
				yield break;
			}

			while (this.resultLobbyCreated.isBusy) {
				yield return null;
			}

			// A failure here covers both an error result and the 10-second timeout.
			if (this.resultLobbyCreated.hasFailed) {
				yield break;
			}

			ulong lobby = this.resultLobbyCreated.result.m_ulSteamIDLobby;

			Debug.Log("Lobby created: " + lobby);

			PlatformSteam.curLobby = new CSteamID(lobby);

			SteamMatchmaking.SetLobbyData(PlatformSteam.curLobby, LOBBYDATA_MPVERSION, Assets.versionMpHard.ToString());
			SteamMatchmaking.SetLobbyData(PlatformSteam.curLobby, LOBBYDATA_HOSTSTATUS, ((int)HostStatus.ACCEPTING_PLAYERS).ToString());
			// The static copy lets KRecreateLobby reapply the status to a new lobby.
			curHostStatus = HostStatus.ACCEPTING_PLAYERS;
			SteamMatchmaking.SetLobbyData(PlatformSteam.curLobby, LOBBYDATA_SESSIONTYPE, ((int)(sessionType == SessionType.UNKNOWN ? GetSessionType(onlineMode) : sessionType)).ToString());

			success = true;

		} finally {
			this.StopKoroutine(kId, true);
		}
	}

	/// <summary>
	/// The last host status chosen by the host, kept even while no lobby exists.
	/// </summary>
	static HostStatus curHostStatus;

	/// <summary>
	/// Does nothing on clients. On the host the lobby stays joinable only while accepting players,
	/// and the numeric status written here is what the quick-match filter compares against.
	/// </summary>
	private void ChangeHostStatus(HostStatus status) {
		if (!P2P.isHost) {
			return;
		}
		curHostStatus = status;
		if (PlatformSteam.curLobby.IsValid()) {
			SteamMatchmaking.SetLobbyData(PlatformSteam.curLobby, LOBBYDATA_HOSTSTATUS, ((int)status).ToString());
			SteamMatchmaking.SetLobbyJoinable(PlatformSteam.curLobby, status == HostStatus.ACCEPTING_PLAYERS);
		}
	}

	Callback<LobbyCreated_t> onLobbyCreated;

	private PlatformSteam.CallbackResult<LobbyCreated_t> resultLobbyCreated = new PlatformSteam.CallbackResult<LobbyCreated_t>();

	/// <summary>
	/// A creation reply that arrives when no one is waiting, for example after the 10-second
	/// timeout, is left at once if it succeeded, so the user does not stay in a lobby nobody
	/// tracks.
	/// </summary>
	private void OnLobbyCreated(LobbyCreated_t info) {

		if (!this.resultLobbyCreated.isBusy) {
			Debug.Log("OnLobbyCreated, but resultLobbyCreated = " + this.resultLobbyCreated);
			if (info.m_eResult == EResult.k_EResultOK) {
				SteamMatchmaking.LeaveLobby(new CSteamID(info.m_ulSteamIDLobby));
			}
			return;
		}

		this.resultLobbyCreated.Result(info);

		if (info.m_eResult != EResult.k_EResultOK) {
			Debug.Log("OnLobbyCreated: error (" + info.m_eResult + ")");
			this.resultLobbyCreated.Fail();
			return;
		}

	}

	Callback<LobbyEnter_t> onLobbyEntered;

	private PlatformSteam.CallbackResult<EChatRoomEnterResponse> resultLobbyEntered = new PlatformSteam.CallbackResult<EChatRoomEnterResponse>();

	/// <summary>
	/// Stores the enter response before checking it, so KJoinLobby can still read a failed response
	/// such as Full.
	/// </summary>
	void OnLobbyEntered(LobbyEnter_t info) {

		EChatRoomEnterResponse response = (EChatRoomEnterResponse)info.m_EChatRoomEnterResponse;

		Debug.Log(Log.DateTimePrefix() + "OnLobbyEntered: lobby " + info.m_ulSteamIDLobby + " locked: " + info.m_bLocked + " result: " + response);
		this.resultLobbyEntered.Result(response);

		if (response != EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess) {
			Debug.Log("OnLobbyEntered: error (" + response + ")");
			this.resultLobbyEntered.Fail();
			return;
		}

	}

	Callback<LobbyChatUpdate_t> onLobbyUpdated;

	/// <summary>
	/// Reacts only during LOBBY_ONLINE and GAME_RESULT. A member who disconnected or left is
	/// removed from P2P with a matching reason; entries and other state changes are ignored.
	/// </summary>
	void OnLobbyUpdated(LobbyChatUpdate_t info) {

		EChatMemberStateChange stateChange = (EChatMemberStateChange)(int)info.m_rgfChatMemberStateChange;

		switch (GameStates.GetCurrent()) {
		case GameState.LOBBY_ONLINE:
		case GameState.GAME_RESULT:
			DisconnectReason reason = DisconnectReason.NONE;
			if (stateChange == EChatMemberStateChange.k_EChatMemberStateChangeDisconnected) {
				reason = DisconnectReason.STEAM_SESSION_DISCONNECTED;
			} else if (stateChange == EChatMemberStateChange.k_EChatMemberStateChangeLeft) {
				reason = DisconnectReason.STEAM_SESSION_LEFT;
			} else {
				break;
			}
			if (P2P.localPeer == null || reason == DisconnectReason.NONE) {
				return;
			}
			this.DisconnectOther(new CSteamID(info.m_ulSteamIDUserChanged), reason);
			break;
		}

	}

	Callback<P2PSessionRequest_t> onP2PRequested;

	/// <summary>
	/// Accepts every incoming P2P session request without a check.
	/// </summary>
	void OnP2PRequested(P2PSessionRequest_t info) {
		Debug.Log("OnP2PRequested by " + info.m_steamIDRemote);
		SteamNetworking.AcceptP2PSessionWithUser(info.m_steamIDRemote);
	}

	/// <summary>
	/// Lobby to join from an invite, set either by the Steam overlay at runtime or by
	/// InvitedOnStart at launch.
	/// </summary>
	static CSteamID invitedLobby = CSteamID.Nil;
	static bool joinInvite = false;
	Callback<GameLobbyJoinRequested_t> onJoinRequested;

	/// <summary>
	/// Only records the target and leaves the current lobby; the join itself happens when the game
	/// state machine handles IR_JOIN_INVITE, presumably through KJoinInvitedSession.
	/// </summary>
	void OnJoinRequested(GameLobbyJoinRequested_t info) {
		invitedLobby = info.m_steamIDLobby;

		LeaveSession("CJoinSessionFromInvite");
		GameStates.Send(Msg.IR_JOIN_INVITE);
	}

	/// <summary>
	/// Text that does not parse or parses as 0 is ignored. A parsed id that is not a valid lobby id
	/// still replaces invitedLobby but does not set joinInvite.
	/// </summary>
	public static void InvitedOnStart(string strLobby) {

		ulong lobby = 0;
		ulong.TryParse(strLobby, out lobby);
		if (lobby == 0) {
			return;
		}

		invitedLobby = new CSteamID(lobby);
		if (invitedLobby.IsValid() && invitedLobby.IsLobby()) {
			joinInvite = true;
		}

	}

	/// <summary>
	/// Does its work only in the finalizer. It tells the caller to go to the menu unless a launch
	/// invite is pending, in which case it sends IR_JOIN_INVITE, and it clears the flag so the
	/// invite is used once.
	/// </summary>
	public override IEnumerator KAfterPressKey(int joystickReId, Action<bool> funcGoToMenu) {

		KoroutineBehaviour.KoroutineId kId = this.SetFinalizer((KoroutineBehaviour.FinalizeAction)delegate {
			funcGoToMenu(!PlatformSteam.joinInvite);
			if (PlatformSteam.joinInvite) {
				GameStates.Send(Msg.IR_JOIN_INVITE);
			}
			PlatformSteam.joinInvite = false;
		});
		
		try {
		} finally {
			this.StopKoroutine(kId, true);
		}

		yield break;

	}

	/// <summary>
	/// Leaves the current lobby, then joins invitedLobby. joinResult stays FAILED unless KJoinLobby
	/// reports otherwise.
	/// </summary>
	public override IEnumerator KJoinInvitedSession(OnlineMode onlineMode, Action<JoinResult> funcResult) {
		Debug.Log("KJoinInvitedSession");

		JoinResult joinResult = JoinResult.FAILED;
		KoroutineBehaviour.KoroutineId kId = this.SetFinalizer((KoroutineBehaviour.FinalizeAction)delegate {
			Debug.Log("KJoinInvitedSession result: " + joinResult);
			funcResult(joinResult);
		});
		try {

			this.LeaveSession("KJoinInvitedSession");

			yield return this.StartKoroutine(this.KJoinLobby(onlineMode, invitedLobby, delegate(JoinResult res) { joinResult = res; }));

		} finally {
			this.StopKoroutine(kId, true);
		}
	}

	/// <summary>
	/// Validates and joins a lobby in stages: wait for its data, check that version and session
	/// type match, enter it, then (unless recreating) connect P2P to the owner. Each failed stage
	/// exits with joinResult still FAILED, except a full lobby, which yields FAILED_GAME_FULL.
	/// funcResult may be null, as when Rejoin calls it.
	/// </summary>
	IEnumerator KJoinLobby(OnlineMode onlineMode, CSteamID lobby, Action<JoinResult> funcResult, SessionType sessionType = SessionType.UNKNOWN) {
		if (sessionType == SessionType.UNKNOWN) {
			sessionType = GetSessionType(onlineMode);
		}

		Debug.Log("KJoinLobby(" + lobby + ", " + sessionType + ")");

		JoinResult joinResult = JoinResult.FAILED;
		KoroutineBehaviour.KoroutineId kId = this.SetFinalizer((KoroutineBehaviour.FinalizeAction)delegate {
			Debug.Log("KJoinLobby: result " + joinResult);
			if (funcResult != null) {
				funcResult(joinResult);
			}
		});
		try {

			if (!lobby.IsValid() || !lobby.IsLobby()) {
				Debug.LogError("KJoinLobby: lobby not set");
				yield break;
			}

			float timeStarted = Time.realtimeSinceStartup;
			bool dataFilled = false;
			// Recreation gets 15 seconds instead of 10, since the host has only just created the
			// lobby and may not have written its data yet.
			float timeout = sessionType == SessionType.RECREATING ? 15f : 10f;
			// Requests lobby data again, with a 1-second pause, until all three keys are present
			// or the overall timeout passes.
			while (Time.realtimeSinceStartup < timeStarted + timeout && !dataFilled) {
				this.lobbyDataReceived.StartWait(timeout);
				SteamMatchmaking.RequestLobbyData(lobby);

				while (this.lobbyDataReceived.isBusy) {
					yield return null;
					// A data update for some other lobby also ends the wait, so the wait is
					// reopened with Continue until this lobby's reply arrives.
					if (!this.lobbyDataReceived.isBusy && this.lobbyDataReceived.result != lobby) {
						this.lobbyDataReceived.Continue();
					}
				}
				if (this.lobbyDataReceived.hasFailed) {
					Debug.Log("KJoinLobby: couldn't retrieve lobby data");
					yield break;
				}

				dataFilled = !string.IsNullOrEmpty(SteamMatchmaking.GetLobbyData(lobby, LOBBYDATA_MPVERSION)) && !string.IsNullOrEmpty(SteamMatchmaking.GetLobbyData(lobby, LOBBYDATA_HOSTSTATUS)) && !string.IsNullOrEmpty(SteamMatchmaking.GetLobbyData(lobby, LOBBYDATA_SESSIONTYPE));
				if (!dataFilled) {
					yield return new WaitForSeconds(1f);
				}
			}

			if (!dataFilled) {
				Debug.Log("KJoinLobby: lobby data timeout");
				yield break;
			}

			string mpVersionLobby = SteamMatchmaking.GetLobbyData(lobby, LOBBYDATA_MPVERSION);
			if (mpVersionLobby != Assets.versionMpHard.ToString()) {
				Debug.LogError("KJoinLobby: mpVersion mismatch! Own version: " + Assets.versionMpHard + ", Lobby version: " + mpVersionLobby);
				yield break;
			}

			string lobbySessionType = SteamMatchmaking.GetLobbyData(lobby, LOBBYDATA_SESSIONTYPE);
			// The only mismatch allowed is a HOSTED join into a QUICKMATCH lobby, which happens
			// when joining a quick-match lobby through Steam. The game then switches its own
			// online mode to match.
			if (lobbySessionType != ((int)sessionType).ToString()) {
				if (lobbySessionType == ((int)SessionType.QUICKMATCH).ToString() && sessionType == SessionType.HOSTED) {
					Debug.Log("Joining a quickmatch session though steam; change to quickmatch onlinemode");
					GameSettings.onlineMode = OnlineMode.QUICKMATCH;
					sessionType = SessionType.QUICKMATCH;
				} else {
					Debug.LogError("KJoinLobby: sessionType mismatch! Own type: " + ((int)sessionType) + " (" + sessionType + "), Lobby type: " + lobbySessionType);
					yield break;
				}
			}

			this.resultLobbyEntered.StartWait(10f);
			SteamMatchmaking.JoinLobby(lobby);

			while (this.resultLobbyEntered.isBusy) {
				yield return null;
			}

			if (this.resultLobbyEntered.hasFailed) {
				if (this.resultLobbyEntered.result == EChatRoomEnterResponse.k_EChatRoomEnterResponseFull) {
					joinResult = JoinResult.FAILED_GAME_FULL;
				}
				Debug.LogError("KJoinLobby: SteamMatchmaking.JoinLobby failed; " + this.resultLobbyEntered.result);
				yield break;
			}

			PlatformSteam.curLobby = lobby;

			// A recreated lobby is joined only as a meeting point: the P2P connection to the host
			// already exists, so no new peer is created.
			if (sessionType != SessionType.RECREATING) {
				PlatformSteam.busyJoin = BusyState.BUSY;
				LocalPeer peer = P2P.CreateLocalPeer();
				PeerImplementation impl = peer.GetNetworkImplementation();
				impl.StartSocket();
				CSteamID idHost = SteamMatchmaking.GetLobbyOwner(PlatformSteam.curLobby);
				impl.ConnectHost(PlatformSteam.SteamToPeer(idHost));
				// busyJoin is set through Notify (JOINED_HOST or JOIN_TIMEOUT) by the networking
				// layer. If neither arrives within 40 seconds, the loop ends with busyJoin still
				// BUSY and the join fails.
				timeout = Time.time + 40f;
				while (PlatformSteam.busyJoin == BusyState.BUSY && Time.time < timeout) {
					yield return null;
				}
				if (PlatformSteam.busyJoin != BusyState.DONE) {
					Debug.LogError("KJoinLobby: NetSteam join failed; " + PlatformSteam.busyJoin);
					yield break;
				}
			}

			joinResult = JoinResult.JOINED;

		} finally {
			this.StopKoroutine(kId, true);
		}
	}

	/// <summary>
	/// State of the P2P connect to the lobby owner: BUSY while waiting, then DONE or FAILED through
	/// JoinedHost.
	/// </summary>
	static BusyState busyJoin;

	private void JoinedHost(bool success) {
		busyJoin = success ? BusyState.DONE : BusyState.FAILED;
	}

	Callback<LobbyDataUpdate_t> onLobbyDataUpdated;

	/// <summary>
	/// Holds the id of the lobby whose data last arrived, so KJoinLobby can tell which request it
	/// answers.
	/// </summary>
	PlatformSteam.CallbackResult<CSteamID> lobbyDataReceived = new PlatformSteam.CallbackResult<CSteamID>();

	private void OnLobbyDataUpdated(LobbyDataUpdate_t info) {
		if (info.m_ulSteamIDLobby == info.m_ulSteamIDMember) {		// Lobby data (not member data) when lobby and member ids are equal
			this.lobbyDataReceived.Result(new CSteamID(info.m_ulSteamIDLobby));
			// Result runs before Fail, so the lobby id is kept even for a failed update.
			if (info.m_bSuccess == 0) {
				this.lobbyDataReceived.Fail();
			}
		}
	}

	/// <summary>
	/// Modes other than the three known ones map to UNKNOWN (0) and log an error.
	/// </summary>
	private SessionType GetSessionType(OnlineMode onlineMode) {
		switch (onlineMode) {
		case OnlineMode.HOSTED:
			return SessionType.HOSTED;
		case OnlineMode.QUICKMATCH:
			return SessionType.QUICKMATCH;
		case OnlineMode.RANKED:
			return SessionType.RANKED;
		default:
			Debug.LogError("PlatformSteam.GetSessionType: don't know " + onlineMode);
			return SessionType.UNKNOWN;
		}
	}

	/// <summary>
	/// Searches for a matching lobby and joins it, or hosts a new one if none is found. On failure
	/// the finalizer removes the local peer with QUICKMATCH_FAILED and leaves any lobby before
	/// reporting.
	/// </summary>
	public override IEnumerator KFindOrCreateSession(OnlineMode onlineMode, Action<bool> ResultSuccess, Action<string> OnStatusChange) {
		Debug.Log("KFindOrCreateSession");
		bool success = false;

		KoroutineBehaviour.KoroutineId kId = this.SetFinalizer((KoroutineBehaviour.FinalizeAction)delegate {
			if (!success) {
				P2P.RemoveSelf(DisconnectReason.QUICKMATCH_FAILED);
				this.LeaveSession("KFindOrCreateSession failed");
			}
			ResultSuccess(success);
		});
		try {

			this.LeaveSession("KFindOrCreateSession");
			OnStatusChange("MSG_SEARCHINGLOBBY");

			// The filters sit right before RequestLobbyList, which applies them: same version
			// string, host accepting players, same session type, at most 10 results.
			SteamMatchmaking.AddRequestLobbyListStringFilter(LOBBYDATA_MPVERSION, Assets.versionMpHard.ToString(), ELobbyComparison.k_ELobbyComparisonEqual);
			SteamMatchmaking.AddRequestLobbyListNumericalFilter(LOBBYDATA_HOSTSTATUS, (int)HostStatus.ACCEPTING_PLAYERS, ELobbyComparison.k_ELobbyComparisonEqual);
			SteamMatchmaking.AddRequestLobbyListNumericalFilter(LOBBYDATA_SESSIONTYPE, (int)GetSessionType(onlineMode), ELobbyComparison.k_ELobbyComparisonEqual);
			SteamMatchmaking.AddRequestLobbyListResultCountFilter(10);

			this.resultLobbyFound.StartWait(10f);
			SteamMatchmaking.RequestLobbyList();
			while (this.resultLobbyFound.isBusy) {
				yield return null;
			}

			// A failed search (no usable lobby or a 10-second timeout) turns into creating and
			// hosting a lobby rather than an error.
			if (this.resultLobbyFound.hasFailed) {

				OnStatusChange("MSG_CREATINGLOBBY");

				this.LeaveSession("KFindOrCreateSession (create)");
				bool funcResult = false;
				yield return this.StartKoroutine(kId, this.KCreateLobby(onlineMode, delegate(bool res) { funcResult = res; }));
				if (!funcResult) {
					Debug.LogError("KFindOrCreateSession: KCreateLobby failed");
					yield break;
				}

				LocalHost peer = P2P.CreateLocalHost();
				PeerImplementation impl = peer.GetNetworkImplementation();
				impl.StartSocket();
				peer.StartHost();

			} else {

				OnStatusChange("MSG_JOININGLOBBY");

				CSteamID lobby = this.resultLobbyFound.result;
				JoinResult funcResult = JoinResult.FAILED;
				yield return this.StartKoroutine(kId, this.KJoinLobby(onlineMode, lobby, delegate(JoinResult res) { funcResult = res; }));
				if (funcResult != JoinResult.JOINED) {
					Debug.LogError("KFindOrCreateSession: KJoinLobby failed");
					// The lobby is skipped by OnLobbiesFound for the next 30 seconds, so a retry
					// does not pick it again.
					this.failedQuickmatchLobbies[lobby] = Time.time;
					yield break;
				}

			}

			success = true;

		} finally {
			this.StopKoroutine(kId, true);
		}
	}

	/// <summary>
	/// Does nothing unless the current lobby id is a valid lobby and the Steam client interface
	/// exists. Leaving also cancels any pending recreation that LOBBY_REENTERED armed.
	/// </summary>
	public override void LeaveSession(string log) {
		if (PlatformSteam.curLobby.IsValid() && PlatformSteam.curLobby.IsLobby() && PlatformSteam.IsSteamClientOk()) {
			Debug.Log("Steam.LeaveLobby(" + log + ")");
			SteamMatchmaking.LeaveLobby(PlatformSteam.curLobby);
			PlatformSteam.curLobby = CSteamID.Nil;
			mayRecreateLobby = false;
		}
	}

	static CSteamID curLobby = CSteamID.Nil;

	#endregion
	#region Matching

	/// <summary>
	/// Maps lobby ids to the Time.time of their last failed join or avoidance.
	/// </summary>
	private Dictionary<CSteamID, float> failedQuickmatchLobbies = new Dictionary<CSteamID, float>();

	private void OtherJoined() {
	}
	Callback<LobbyMatchList_t> onLobbiesFound;
	PlatformSteam.CallbackResult<CSteamID> resultLobbyFound = new PlatformSteam.CallbackResult<CSteamID>();

	/// <summary>
	/// Takes at most 3 lobbies that are not within 30 seconds of a failure, then picks one at
	/// random so that several searchers spread over them. Example: with failures at time 100 and
	/// now 120, the lobby is skipped; at 140 its entry is removed and the lobby is eligible again.
	/// With no eligible lobby the wait fails, which makes the caller create one.
	/// </summary>
	void OnLobbiesFound(LobbyMatchList_t info) {
		uint found = info.m_nLobbiesMatching;
		if (found > 0) {
			CSteamID[] lobbies = new CSteamID[3];
			int numLobbies = 0;
			for (int i = 0; i < found; i++) {
				CSteamID lobby = SteamMatchmaking.GetLobbyByIndex(i);
				if (lobby.IsValid()) {
					float failedTime;
					if (failedQuickmatchLobbies.TryGetValue(lobby, out failedTime)) {
						if (failedTime > Time.time - 30f) {
							continue;
						} else {
							failedQuickmatchLobbies.Remove(lobby);
						}
					}
					lobbies[numLobbies++] = lobby;
					if (numLobbies == lobbies.Length) {
						break;
					}
				}
			}
			if (numLobbies > 0) {
				this.resultLobbyFound.Result(lobbies[UnityEngine.Random.Range(0, numLobbies)]);
				return;
			}
		}
		Debug.Log("OnLobbiesFound: no valid lobby found (n = " + found + ")");
		this.resultLobbyFound.Fail();
	}

	/// <summary>
	/// Marks the current lobby as failed now, so the next quick match search skips it for 30
	/// seconds.
	/// </summary>
	public override void AvoidCurrentLobby() {
		if (PlatformSteam.curLobby.IsValid() && PlatformSteam.curLobby.IsLobby()) {
			this.failedQuickmatchLobbies[PlatformSteam.curLobby] = Time.time;
		}
	}

	#endregion
	#region Recreate

	/// <summary>
	/// Host only. Creates a fresh lobby marked RECREATING, sends its id to all peers in P2P_REJOIN,
	/// and checks every 0.1 seconds for up to 10 seconds until every peer from NetSteam.EOthers is
	/// a member. It then writes the real session type and reapplies the host status, which also
	/// restores joinability. Any failure leaves the new lobby through the finalizer.
	/// </summary>
	private IEnumerator KRecreateLobby(OnlineMode onlineMode) {

		bool success = false;

		KoroutineBehaviour.KoroutineId kId = this.SetFinalizer((KoroutineBehaviour.FinalizeAction)delegate {
			if (!success) {
				this.LeaveSession("KRecreateLobby failed");
			}
		});
		try {

			Debug.Log("KRecreateLobby started");

			if (P2P.localHost == null) {
				yield break;
			}

			bool funcResult = false;
			yield return this.StartKoroutine(this.KCreateLobby(onlineMode, delegate(bool res) { funcResult = res; }, SessionType.RECREATING));
			if (!funcResult) {
				Debug.LogError("KRecreateLobby: couldn't create lobby");
				yield break;
			}

			P2P.SendOthers(new Message(Msg.P2P_REJOIN, -1, -1, PlatformSteam.curLobby.m_SteamID));

			float timeout = Time.time + 10f;
			bool allJoined = false;
			List<CSteamID> members = new List<CSteamID>(4);
			while (!allJoined && Time.time < timeout) {
				for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(PlatformSteam.curLobby); i++) {
					members.Add(SteamMatchmaking.GetLobbyMemberByIndex(PlatformSteam.curLobby, i));
				}
				allJoined = true;
				foreach (CSteamID peerId in NetSteam.EOthers()) {
					if (!members.Contains(peerId)) {
						allJoined = false;
					}
				}
				yield return new WaitForSeconds(.1f);
			}
			if (!allJoined) {
				Debug.LogError("KRecreateLobby: Timed out waiting for joins");
				yield break;
			}

			SteamMatchmaking.SetLobbyData(PlatformSteam.curLobby, LOBBYDATA_SESSIONTYPE, ((int)GetSessionType(onlineMode)).ToString());

			ChangeHostStatus(curHostStatus);

			success = true;
			Debug.Log("KRecreateLobby succeeded");

		} finally {
			this.StopKoroutine(kId, true);
		}
	}

	/// <summary>
	/// Client side of recreation, started when P2P_REJOIN arrives. It refuses when a lobby is
	/// already set, when the game is offline, when there is no local peer, or when this client is
	/// the host. It joins without a result callback and as RECREATING, so no new P2P connection is
	/// made.
	/// </summary>
	public static void Rejoin(OnlineMode onlineMode, CSteamID lobby) {
		if (PlatformSteam.curLobby.IsValid()) {
			Debug.LogError("Rejoin: lobby already set");
			return;
		}
		if (!GameSettings.isOnline) {
			Debug.LogError("Rejoin: not in online mode anymore");
			return;
		}
		if (P2P.localPeer == null) {
			Debug.LogError("Rejoin: no local peer anymore");
			return;
		}
		if (P2P.isHost) {
			Debug.LogError("Rejoin: can't join, am host");
			return;
		}

		// Static, so it goes through the singleton set in Awake.
		PlatformSteam.instance.StartKoroutine(PlatformSteam.instance.KJoinLobby(onlineMode, lobby, null, SessionType.RECREATING));
	}

	Callback<P2PSessionConnectFail_t> onP2PConnectFailed;

	/// <summary>
	/// An error of None is ignored. Unlisted errors still disconnect the peer, with reason UNKNOWN.
	/// </summary>
	void OnP2PConnectFailed(P2PSessionConnectFail_t info) {
		if (P2P.localPeer == null) {
			return;
		}
		EP2PSessionError error = (EP2PSessionError)info.m_eP2PSessionError;
		Debug.Log("OnP2PConnectFailed by " + info.m_steamIDRemote + ", err " + error);
		DisconnectReason reason = DisconnectReason.UNKNOWN;
		switch (error) {
		case EP2PSessionError.k_EP2PSessionErrorNone:
			return;
		case EP2PSessionError.k_EP2PSessionErrorTimeout:
			reason = DisconnectReason.STEAM_CONNECT_FAIL_TIMEOUT;
			break;
		case EP2PSessionError.k_EP2PSessionErrorNotRunningApp:
			reason = DisconnectReason.STEAM_CONNECT_FAIL_NOTRUNNING;
			break;
		case EP2PSessionError.k_EP2PSessionErrorNoRightsToApp:
			reason = DisconnectReason.STEAM_CONNECT_FAIL_NORIGHTS;
			break;
		case EP2PSessionError.k_EP2PSessionErrorDestinationNotLoggedIn:
			reason = DisconnectReason.STEAM_CONNECT_FAIL_NOTLOGGEDIN;
			break;
		}
		this.DisconnectOther(info.m_steamIDRemote, reason);
	}

	/// <summary>
	/// Removes the peer only if the id belongs to a current remote peer; ids of non-members are
	/// ignored.
	/// </summary>
	private void DisconnectOther(CSteamID idDisconnected, DisconnectReason reason) {
		foreach (CSteamID peerId in NetSteam.EOthers()) {
			if (peerId == idDisconnected) {
				P2P.RemoveOther(PlatformSteam.SteamToPeer(peerId), reason);
			}
		}
	}

	#endregion

	public uint AppID {
		get {
			return PlatformSteam.APP_ID;
		}
	}

	public static CSteamID ActiveSteamUserId {
		get {
			return activeUserId;
		}
	}

	private const uint APP_ID = 553310;

	#region General

	/// <summary>
	/// Singleton set in Awake. The static Rejoin and CallbackResult.StartWait start coroutines on
	/// it, so they need Awake to have run.
	/// </summary>
	private static PlatformSteam instance;
	/// <summary>
	/// Gate that CInit waits on together with achievements. Init sets it to DONE, and CCheckMayPlay
	/// can hold it at BUSY and set FAILED.
	/// </summary>
	private BusyState mayPlay;

	private void Awake() {
		GameStates.CheckSingleton<PlatformSteam>(this, ref PlatformSteam.instance);
	}

	public override string GetPlatformName() {
		return "Steam";
	}

	/// <summary>
	/// Sets platform capability flags, then runs the Steam startup checks in order. Each failure
	/// returns false with a numbered message: [1] packsize, [2] binaries, [3] missing DLL, [4]
	/// SteamAPI.Init. On success it caches the user, registers callbacks and starts CInit, which
	/// finishes init asynchronously.
	/// </summary>
	public override bool Init(out string error) {

		this.platformCode = "STEAM";
		this.platformInited = BusyState.BUSY;
		canInvite = true;
		canQuit = true;
		canQuickMatch = true;
		canSwitchUser = false;
		usePlayerPrefs = true;
		usePlayerPrefsForProgress = false;
		canOpenUserInfo = false;
		hasMouseKeyboard = true;
		hasOnline = true;
		showUnityLogo = false;
		delayMusicUntilLoaded = false;
		this.settingRumbleCapabilities = RumbleCapabilities.SHOULD_RUMBLE;
		this.settingCursorSpeed = 1200f;
		enforceVsync = false;
		volumeFactor = .3f;
		retryConnectEach = float.MaxValue;

		error = string.Empty;

		if (!Packsize.Test()) {
			Debug.LogError("PlatformSteam: Packsize Test failed; the wrong version of Steamworks.NET is being run in this platform");
			error = "Failed to initialize Steam [1]";
			return false;
		}

		if (!DllCheck.Test()) {
			Debug.LogError("PlatformSteam: DllCheck Test failed; One or more of the Steamworks binaries seems to be the wrong version");
			error = "Failed to initialize Steam [2]";
			return false;
		}

		try {
			// True means the game was not launched through Steam and Steam will relaunch it, so
			// this process returns false without an error text.
			if (SteamAPI.RestartAppIfNecessary(new AppId_t(PlatformSteam.APP_ID))) {
				Debug.LogWarning("Restarting through Steam");
				return false;
			}
		} catch (DllNotFoundException) {
			Debug.LogError("PlatformSteam: Could not load steam dll");
			error = "Failed to initialize Steam [3]";
			return false;
		}

		if (!SteamAPI.Init()) {
			Debug.LogError("PlatformSteam: SteamAPI_Init() failed");
			error = "Failed to initialize Steam [4]";
			return false;
		}

		PlatformSteam.activeUserId = SteamUser.GetSteamID();
		PlatformSteam.activeUserName = SteamFriends.GetPersonaName();

		Debug.Log("Active user set" + (HasLethalLeague1() ? " (has LL1)" : string.Empty));
		SteamClient.SetWarningMessageHook(OnSteamWarning);

		this.onOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnOverlayActivated);

		this.InitMatching();
		this.InitAchievements();
		this.mayPlay = BusyState.DONE;

		base.StartCoroutine(CInit());

		return true;
	}

	/// <summary>
	/// Copies mayPlay into platformInited once stats are handled, so init ends as DONE or FAILED
	/// according to that gate.
	/// </summary>
	private IEnumerator CInit() {
		while (!this.achievementsRetrieved || mayPlay == BusyState.BUSY) {
			yield return null;
		}
		this.platformInited = this.mayPlay;
	}

	/// <summary>
	/// Fetches a page with a 5-second real-time timeout. The page must contain the marker text to
	/// allow play; a missing marker or a timeout sets FAILED and an init error message.
	/// </summary>
	private IEnumerator CCheckMayPlay() {
		this.mayPlay = BusyState.BUSY;
		using (WWW www = new WWW("http://beta-check.example/llbbeta/")) {
			float timeout = Time.realtimeSinceStartup + 5f;
			while (!www.isDone && Time.realtimeSinceStartup < timeout) {
				yield return null;
			}
			if (www.isDone) {
				if (www.text.Contains("<p>on</p>")) {			// "on"
					this.mayPlay = BusyState.DONE;
				} else {
					this.mayPlay = BusyState.FAILED;
					this.platformInitError = "Beta offline";
				}
			} else {
				this.platformInitError = "Beta check timeout";
				this.mayPlay = BusyState.FAILED;
			}
		}
	}

	private static void OnSteamWarning(int nSeverity, StringBuilder txt) {
		Debug.LogWarning(txt);
	}

	/// <summary>
	/// Checks only that the native client interface pointer is non-zero.
	/// </summary>
	private static bool IsSteamClientOk() {
		return NativeMethods.SteamClient() != IntPtr.Zero;
	}

	public static bool HasLethalLeague1() {
		// Checks the user's subscription to a fixed app id other than this game's; the result is
		// only logged in Init.
		return SteamApps.BIsSubscribedApp(new AppId_t(261180));
	}

	/// <summary>
	/// SteamAPI.Shutdown runs only when init completed as DONE.
	/// </summary>
	protected override void OnDestroy() {

		base.OnDestroy();

		if (platformInited != BusyState.DONE) {
			return;
		}

		SteamAPI.Shutdown();

	}

	static CSteamID activeUserId;
	static string activeUserName;

	/// <summary>
	/// RunCallbacks must run before the init check, because init itself waits on callbacks such as
	/// user stats. On login loss services are disabled, and on regaining a user (or a connection
	/// that was NO_CONNECTION_BUSY) they are reinitialized.
	/// </summary>
	private void Update() {

		SteamAPI.RunCallbacks();

		if (platformInited != BusyState.DONE) {
			return;
		}

		prevOnlineAvailable = onlineAvailable;
		onlineAvailable = SteamUser.BLoggedOn() ? OnlineAvailability.AVAILABLE : OnlineAvailability.NO_USER;

		if (prevOnlineAvailable != onlineAvailable) {
			if (prevOnlineAvailable == OnlineAvailability.AVAILABLE && onlineAvailable == OnlineAvailability.NO_USER) {
				DisableOnlineServices();
			} else if (prevOnlineAvailable == OnlineAvailability.NO_USER || (prevOnlineAvailable == OnlineAvailability.NO_CONNECTION_BUSY && onlineAvailable == OnlineAvailability.AVAILABLE)) {
				ReinitializeOnlineServices();
			}
		}

	}

	#endregion
	#region Names and ids

	public override string GetUserId() {
		return PlatformSteam.SteamToPeer(PlatformSteam.activeUserId);
	}

	public override string GetUserName() {
		return PlatformSteam.activeUserName;
	}

	/// <summary>
	/// Peer ids are the decimal form of the 64-bit Steam id.
	/// </summary>
	public static string SteamToPeer(CSteamID steamId) {
		return steamId.ToString();
	}

	/// <summary>
	/// Text that does not parse, or that parses as 0, gives CSteamID.Nil.
	/// </summary>
	public static CSteamID PeerToSteam(string peerId) {
		ulong steamId = 0;
		ulong.TryParse(peerId, out steamId);
		if (steamId == 0) {
			return CSteamID.Nil;
		}
		return new CSteamID(steamId);
	}

	/// <summary>
	/// Round-trips the peer id through PeerToSteam, so an unparsable id comes back as "0". A null
	/// peer gives an empty string.
	/// </summary>
	public override string PeerToUserID(Peer peer) {
		if (peer == null) {
			return string.Empty;
		}
		CSteamID steamId = PeerToSteam(peer.peerId);
		return steamId.m_SteamID.ToString();
	}

	#endregion
	#region Overlay

	Callback<GameOverlayActivated_t> onOverlayActivated;

	/// <summary>
	/// The game pauses while the overlay is open and unpauses when it closes.
	/// </summary>
	private void OnOverlayActivated(GameOverlayActivated_t info) {
		GameStates.pauseRequested = info.m_bActive != 0;
	}

	#endregion
	#region Save/load

	/// <summary>
	/// Appends a one-byte additive checksum and scrambles the bytes before writing them to Steam
	/// Cloud. Example: data {10, 250} sums to 260, which wraps to 4, so {10, 250, 4} is encrypted
	/// and written. A failed write is only logged.
	/// </summary>
	public override IEnumerator CSaveData(byte[] data, SaveDataPart part, bool machineStorage) {

		byte[] dataToSave = null;
		if (data != null && data.Length > 0) {
			dataToSave = new byte[data.Length + 1];
			byte hash = 0;
			// Copies each byte and adds it into the byte-sized sum, which wraps modulo 256.
			for (int i = 0; i < data.Length; i++) hash += dataToSave[i] = data[i];
			dataToSave[data.Length] = hash;

			this.Encrypt(ref dataToSave);
		}

		if (!SteamRemoteStorage.FileWrite(PlatformSteam.progressFileName, dataToSave, dataToSave.Length)) {
			Debug.LogWarning("Cloud write 'progress.sav' failed");
		}

		yield return null;

	}

	private const string progressFileName = "progress.sav";

	/// <summary>
	/// Reads the cloud file, unscrambles it and checks the trailing checksum. A missing or empty
	/// file and a checksum mismatch both report null; a short read is only logged and is still
	/// checked.
	/// </summary>
	public override IEnumerator CLoadData(int maxSize, SaveDataPart part, bool machineStorage, Action<byte[]> funcResultBytes) {

		int size = SteamRemoteStorage.GetFileSize(PlatformSteam.progressFileName);

		byte[] data = null;
		if (size == 0) {
			data = null;
		} else {
			// The last byte of the file is the checksum, so the payload is one byte shorter.
			data = new byte[size - 1];
			byte[] dataWithHash = new byte[size];
			int read = SteamRemoteStorage.FileRead(PlatformSteam.progressFileName, dataWithHash, dataWithHash.Length);

			if (read != dataWithHash.Length) {
				Debug.LogWarning("Cloud read 'progress.sav' returned " + read + ", expected " + dataWithHash.Length);
			}

			this.Decrypt(ref dataWithHash);

			if (dataWithHash != null) {
				byte hash = 0;
				for (int i = 0; i < data.Length; i++) hash += data[i] = dataWithHash[i];
				if (hash != dataWithHash[data.Length]) {
					if (Debug.isDebugBuild) Debug.LogWarning("Save data hash failed");
					data = null;
				}
			}
		}

		funcResultBytes(data);

		yield return null;

	}

	/// <summary>
	/// XORs each byte with two repeating key streams. One uses the digits of the active Steam id,
	/// read from the last character backwards and offset by index + 100 (for i = 0 and a digit '7',
	/// 55 + 0 + 100 = 155). The other uses the key string, also read backwards. Both indices wrap
	/// to the end when they pass the start.
	/// </summary>
	private void Encrypt(ref byte[] data) {
		if (data == null || data.Length == 0) {
			return;
		}
		string userId = activeUserId.m_SteamID.ToString();		// Yes, *any* other unique id could have been used...
		string steamKey = "SAVE_ENCRYPTION_KEY_PLACEHOLDER";
		int u = -1;
		int k = -1;
		for (int i = 0; i < data.Length; i++) {
			if (u < 0) {
				u = userId.Length - 1;
			}
			if (k < 0) {
				k = steamKey.Length - 1;
			}
			byte newVal = data[i];
			byte keyVal = (byte)((byte)userId[u--] + (byte)i+100);
			byte steamVal = (byte)steamKey[k--];
			data[i] = (byte)(newVal ^ keyVal ^ steamVal);
		}
	}

	/// <summary>
	/// XOR with the same stream undoes itself, so decrypting is encrypting again. This only
	/// restores the data for the same Steam user id; another id gives different bytes that normally
	/// fail the checksum.
	/// </summary>
	private void Decrypt(ref byte[] data) {
		this.Encrypt(ref data);
	}

	#endregion
	#region Notify

	/// <summary>
	/// Entry point for network and game events. JOINED_HOST and JOIN_TIMEOUT end the wait in
	/// KJoinLobby. CHANGE_HOST_STATUS updates lobby data and, if a re-entry armed it, starts one
	/// lobby recreation. LOBBY_LEFT cancels that recreation and leaves the lobby.
	/// </summary>
	public override void Notify(PlatformNotification notification, float value = -1) {
		switch (notification) {
		case PlatformNotification.JOINED_HOST:
			this.JoinedHost(true);
			break;
		case PlatformNotification.OTHER_JOINED:
			this.OtherJoined();
			break;
		case PlatformNotification.JOIN_TIMEOUT:
			this.JoinedHost(false);
			break;
		case PlatformNotification.CHANGE_HOST_STATUS:
			// The status arrives as the float value and is rounded back to the enum.
			ChangeHostStatus((HostStatus)Mathf.RoundToInt(value));
			if (this.mayRecreateLobby) {
				this.StartKoroutine(this.KRecreateLobby(GameSettings.onlineMode), out this.kRecreateLobby);
				this.mayRecreateLobby = false;
			}
			break;
		case PlatformNotification.MATCH_STARTED:
			Debug.Log("MATCH STARTED!");
			List<CSteamID> playedWith = new List<CSteamID>();
			foreach (CSteamID peerId in NetSteam.EOthers()) {
				SteamFriends.SetPlayedWith(peerId);
				if (peerId != activeUserId) {
					playedWith.Add(peerId);
				}
			}
			break;
		case PlatformNotification.LOBBY_ENTERED:
			break;
		case PlatformNotification.LOBBY_LEFT:
			this.StopKoroutine(this.kRecreateLobby, true);
			this.LeaveSession("Left Lobby");
			break;
		case PlatformNotification.LOBBY_REENTERED:
			if (P2P.isHost) {
				this.mayRecreateLobby = true;
			}
			break;
		}
	}
	/// <summary>
	/// Handle of the running KRecreateLobby, so LOBBY_LEFT can stop it.
	/// </summary>
	KoroutineBehaviour.KoroutineId kRecreateLobby = new KoroutineBehaviour.KoroutineId();
	/// <summary>
	/// Set by LOBBY_REENTERED on the host and consumed by the next CHANGE_HOST_STATUS; LeaveSession
	/// clears it.
	/// </summary>
	bool mayRecreateLobby = false;

	#endregion

	public override IEnumerator CSetPlatformUserId(int id) {
		return base.CSetPlatformUserId(id);
	}

	public override Language GetDefaultLanguage() {
		return base.GetDefaultLanguage();
	}

	public override Rumble GetRumble(Controller controller, RumbleEffect rumbleEffect, float str) {
		return base.GetRumble(controller, rumbleEffect, str);
	}

	/// <summary>
	/// Expects the peer id to be the decimal Steam id produced by SteamToPeer.
	/// </summary>
	public override void OpenUserInfo(Player player) {
		base.OpenUserInfo(player);
		CSteamID steamId = new CSteamID();
		steamId.m_SteamID = Convert.ToUInt64(player.peer.peerId);
		SteamFriends.ActivateGameOverlayToUser("steamid", steamId);
	}

	public override IEnumerator KExtraOnlineCheck(Action<bool> funcResultSuccess) {
		return base.KExtraOnlineCheck(funcResultSuccess);
	}

	public override IEnumerator KInitConnection(string otherPeerId, Action<bool> funcResultSuccess) {
		return base.KInitConnection(otherPeerId, funcResultSuccess);
	}

	public override void OnlineUpdate() {
		base.OnlineUpdate();
	}

	public override void ShowPossibleError(bool atStart, bool joinInvite, bool autostartHost, ref string errTitle, ref string errMessage, ref int errTitleSize) {
		base.ShowPossibleError(atStart, joinInvite, autostartHost, ref errTitle, ref errMessage, ref errTitleSize);
	}

	public override void TryReconnect() {
		base.TryReconnect();
	}

	/// <summary>
	/// One pending Steam request. StartWait marks it busy and optionally arms a timeout. The
	/// matching callback calls Result, and then Fail when the result is an error. Pollers loop
	/// while isBusy, then read hasFailed and result. Timing out counts as failed and also sets
	/// hasTimedOut.
	/// </summary>
	private class CallbackResult<T> {

		public bool isBusy {
			get {
				return this.busyState == BusyState.BUSY;
			}
		}

		public bool hasFailed {
			get {
				return this.busyState == BusyState.FAILED;
			}
		}

		public bool hasTimedOut {
			get {
				return this.mTimedOut;
			}
		}

		public T result {
			get {
				return this.mResult;
			}
		}

		public void StartWait(float timeout = -1f) {
			this.busyState = BusyState.BUSY;
			this.mTimedOut = false;
			if (timeout > 0f) {
				PlatformSteam.instance.StartCoroutine(PlatformSteam.instance.TimeOutResult<T>(this, timeout));
			}
		}

		/// <summary>
		/// Reopens the wait without starting a new timeout, so the timer from the earlier StartWait
		/// keeps counting.
		/// </summary>
		public void Continue() {
			this.busyState = BusyState.BUSY;
		}

		public void Result(T _result) {
			this.mResult = _result;
			this.busyState = BusyState.DONE;
		}

		public void Fail() {
			this.busyState = BusyState.FAILED;
		}

		public void TimeOut() {
			this.mTimedOut = true;
			this.busyState = BusyState.FAILED;
		}

		public override string ToString() {
			return this.busyState.ToString();
		}

		private BusyState busyState;
		private T mResult;
		
		private bool mTimedOut = false;
	}

	/// <summary>
	/// Checks every frame in real time, so time scale does not affect it. It stops quietly once the
	/// result is no longer busy; otherwise, when the time runs out, it fails the result as timed
	/// out.
	/// </summary>
	private IEnumerator TimeOutResult<T>(PlatformSteam.CallbackResult<T> callbackResult, float timeout) {
		float startTime = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < startTime + timeout) {
			if (!callbackResult.isBusy) {
				yield break;
			}
			yield return null;
		}
		callbackResult.TimeOut();
	}

}
