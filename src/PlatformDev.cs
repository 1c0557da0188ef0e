/*
 * Implements the platform layer for development builds on top of MatchMakerClient for lobbies and
 * P2P for host and peer connections. Init fills the capability flags, picks a user id and name and
 * starts the match-maker client; Update then mirrors the client's connection state into
 * onlineAvailable. The session koroutines call MatchMakerClient, poll its static result fields
 * with two-second timeouts, record the lobby in lobbyIdCurrent, and report through a finalizer
 * delegate that reads a result flag set only on full success. Peers exchange id, name and port
 * base as a quote-separated string that fills knownMachines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PlatformDev : PlatformBase {
	/// <summary>
	/// Static so that JoinedHost, reached through Notify, can end the wait in KJoinLobby; it is
	/// BUSY while waiting and DONE or FAILED once the host answers or times out.
	/// </summary>
	private static BusyState busyJoin;

    private const string LOBBYDATA_MPVERSION = "v";
    private const string LOBBYDATA_HOSTSTATUS = "hs";
    private const string LOBBYDATA_SESSIONTYPE = "st";
    private const string LOBBYDATA_SESSIONPLAYERS = "sp";

    /// <summary>
    /// Null or negative means no lobby, and every check here treats both the same.
    /// </summary>
    private int? lobbyIdCurrent;
    /// <summary>
    /// Set by Invited and read by KJoinInvitedSession.
    /// </summary>
    private int? lobbyIdInvited;

    private Dictionary<string, Machine> knownMachines = new Dictionary<string, Machine>();

    /// <summary>
    /// The MatchMakerClient component is added only when the game object lacks one, and then the
    /// client is started.
    /// </summary>
    void InitMatching()
    {
        if (GetComponent<MatchMakerClient>() == null)
        {
            gameObject.AddComponent<MatchMakerClient>();
        }
        MatchMakerClient.StartClient();
    }

    public override bool Invite() {
        if (!lobbyIdCurrent.HasValue || lobbyIdCurrent.Value < 0)
        {
            return false;
        }
        MatchMakerClient.InviteOthers(lobbyIdCurrent.Value);
        return true;
    }


    void OtherJoined() {
		
	}
	

	void JoinedHost( bool success ) {
		busyJoin = success ? BusyState.DONE : BusyState.FAILED;
	}
	
	
	/// <summary>
	/// Only the host changes the lobby, opening it for ACCEPTING_PLAYERS and closing it for any
	/// other status.
	/// </summary>
	void ChangeHostStatus( HostStatus hostStatus ) {
		if( ! P2P.isHost)
			return;
        if (lobbyIdCurrent.HasValue && lobbyIdCurrent.Value > -1)
        {
            MatchMakerClient.SetLobbyOpen(lobbyIdCurrent.Value, hostStatus == HostStatus.ACCEPTING_PLAYERS);
        }
    }
	
	public override bool GetLobbyActive() {
		return lobbyIdCurrent.HasValue && lobbyIdCurrent.Value>-1;
	}

    /// <summary>
    /// The id is cleared even when no valid lobby was held, so a following GetLobbyActive returns
    /// false.
    /// </summary>
    public override void LeaveSession(string log)
    {
        if (lobbyIdCurrent.HasValue && lobbyIdCurrent.Value > -1)
        {
            MatchMakerClient.LeaveLobby(lobbyIdCurrent.Value);
        }
        lobbyIdCurrent = null;
	}
	
	
	#region Koroutines
	
	public override IEnumerator KFindOrCreateSession(OnlineMode onlineMode, System.Action<bool> callbackResult, System.Action<string> callbackStatusChange)
	{
		Debug.Log("KFindOrCreateSession");

		bool success = false;

		// success is set only after the last step, so every yield break leaves it false, and the
		// finalizer then removes this peer, leaves the session and reports false.
		KoroutineBehaviour.KoroutineId kId = SetFinalizer(delegate {
			if( ! success ) {
				P2P.RemoveSelf(  DisconnectReason.QUICKMATCH_FAILED );
				LeaveSession("KFindOrCreateSession failed");
			}
			callbackResult.Invoke(success);
		});

		try {
		
			LeaveSession("KFindOrCreateSession");
			
			callbackStatusChange.Invoke("MSG_SEARCHINGLOBBY");
			// The found id is cleared before the request so the loop waits for this reply; the
			// timeout uses real time, which the game time scale does not affect.
			MatchMakerClient.lobbyIdFound = null;
            MatchMakerClient.FindLobby(OnlineModeToMM(onlineMode));

            float timeout = Time.realtimeSinceStartup + 2;
            while (Time.realtimeSinceStartup < timeout && !MatchMakerClient.lobbyIdFound.HasValue)
            {
                yield return null;
            }
            if (!MatchMakerClient.lobbyIdFound.HasValue)
            {
                Debug.LogError("MatchMakerClient.FindLobby timeout");
                yield break;
            }
			// A negative id means no lobby matched, so one is created and this machine becomes the
			// host; otherwise the found lobby is joined as a peer.
			if( MatchMakerClient.lobbyIdFound.Value <0) {
				callbackStatusChange.Invoke("MSG_CREATINGLOBBY");
				LeaveSession("KFindOrCreateSession (create)");
				bool _success = false;
				yield return StartKoroutine(kId, KCreateLobby( onlineMode, res => { _success = res; } ));
				if( ! _success ) {
					Debug.LogError("KFindOrCreateSession: KCreateLobby failed");
					yield break;
				}
				LocalHost host = P2P.CreateLocalHost();
                host.GetNetworkImplementation().StartSocket();
				host.StartHost();
			} else {
				callbackStatusChange.Invoke("MSG_JOININGLOBBY");
				JoinResult joinResult = JoinResult.FAILED;
				yield return StartKoroutine(kId, KJoinLobby( onlineMode, MatchMakerClient.lobbyIdFound.Value, res => {joinResult = res; } ));

				if( joinResult != JoinResult.JOINED ) {
					Debug.LogError("KFindOrCreateSession: KJoinLobby failed");
					// A failed join still waits five seconds before the finalizer reports false.
					yield return new WaitForSeconds(5);
					yield break;
				}
			}
		
			success = true;
		} finally {
			StopKoroutine(kId, true);
		}
	}

	
	/// <summary>
	/// Always creates a new lobby and hosts it, reporting success only after the local host has
	/// started.
	/// </summary>
	public override IEnumerator KNewHostedSession(OnlineMode onlineMode, System.Action<bool> callbackResult)
	{
		Debug.Log("KNewHostedSession (hosted)");
		bool success = false;

		KoroutineBehaviour.KoroutineId kId = SetFinalizer(delegate {
			Debug.Log("KNewHostedSession result: " + success);
			callbackResult.Invoke(success);
		});
		try {
		
			LeaveSession("KNewHostedSession");

			bool _success = false;
			yield return StartKoroutine(kId, KCreateLobby( onlineMode, res => { _success = res; } ));
			if( ! _success ) {
				yield break;
			}

            LocalHost host = P2P.CreateLocalHost();
            host.GetNetworkImplementation().StartSocket();
            host.StartHost();

			success = true;
		} finally {
			StopKoroutine(kId, true);
		}
	}
	
	
	IEnumerator KCreateLobby( OnlineMode onlineMode, System.Action<bool> callbackResult) {
		bool success = false;
		KoroutineBehaviour.KoroutineId kId = SetFinalizer(delegate {
			callbackResult.Invoke(success);
		});
		try {
            // The created id is reset before the request; if no id arrives within two seconds,
            // lobbyIdCurrent stays unchanged and the result is false.
            MatchMakerClient.lobbyIdCreated = null;
            MatchMakerClient.CreateLobby(OnlineModeToMM(onlineMode));

            float timeout = Time.realtimeSinceStartup + 2;
            while (Time.realtimeSinceStartup < timeout && !MatchMakerClient.lobbyIdCreated.HasValue)
            {
                yield return null;
            }
            if (!MatchMakerClient.lobbyIdCreated.HasValue)
            {
                Debug.LogError("MatchMakerClient.CreateLobby timeout");
                yield break;
            }
            lobbyIdCurrent = MatchMakerClient.lobbyIdCreated.Value;

            success = true;
		} finally {
			StopKoroutine(kId, true);
		}
	}
	
	
	IEnumerator KJoinLobby( OnlineMode onlineMode, int lobbyId, System.Action<JoinResult> funcResult ) {
		Debug.Log( "KJoinLobby(" + lobbyId + ")");

		
		JoinResult joinResult = JoinResult.FAILED;

		KoroutineBehaviour.KoroutineId kId = SetFinalizer(delegate {
			Debug.Log("KJoinLobby: result " + joinResult);
			if( funcResult != null )
				funcResult.Invoke(joinResult);
		});
		try {
			// A negative lobby id ends the join at once with FAILED.
			if( lobbyId < 0) {
				Debug.LogError("KJoinLobby: lobby not set");
				yield break;
			}

            MatchMakerClient.lobbyJoined = null;
            MatchMakerClient.JoinLobby(lobbyId);
            float timeout = Time.realtimeSinceStartup + 2;
            while (Time.realtimeSinceStartup < timeout && !MatchMakerClient.lobbyJoined.HasValue)
            {
                yield return null;
            }
            // lobbyJoined has three states: no reply in time gives FAILED, false gives
            // FAILED_GAME_FULL, and only true goes on to connect.
            if (!MatchMakerClient.lobbyJoined.HasValue || !MatchMakerClient.lobbyJoined.Value)
            {
                joinResult = MatchMakerClient.lobbyJoined.HasValue ? JoinResult.FAILED_GAME_FULL : JoinResult.FAILED;
                Debug.LogError("MatchMakerClient.JoinLobby failed (" + joinResult + ")");
                yield break;
            }

            lobbyIdCurrent = lobbyId;

			// busyJoin is set to BUSY before the peer connects, so a later JOINED_HOST or
			// JOIN_TIMEOUT notification ends the wait below.
			busyJoin = BusyState.BUSY;
			LocalPeer peer = P2P.CreateLocalPeer();

            PeerImplementation impl = peer.GetNetworkImplementation();
            impl.StartSocket();
            impl.ConnectHost(MatchMakerClient.lobbyHostPeerId);

            // This wait uses scaled game time and allows forty seconds for the host connection,
            // far longer than the two-second lobby replies.
            timeout = Time.time +40;
			while (busyJoin == BusyState.BUSY && Time.time < timeout) {
				yield return null;
			}
            if (busyJoin != BusyState.DONE) {
                Debug.LogError("KJoinLobby: Dev join failed; " + busyJoin);
                yield break;
            }

            joinResult = JoinResult.JOINED;
		} finally {
			StopKoroutine(kId, true);
		}
	}
	
	
	public override IEnumerator KJoinInvitedSession(OnlineMode onlineMode, System.Action<JoinResult> funcResult )
	{
		Debug.Log("KJoinInvitedSession");

		JoinResult joinResult = JoinResult.FAILED;
		KoroutineBehaviour.KoroutineId kId = SetFinalizer(delegate {
			Debug.Log("KJoinInvitedSession result: " + joinResult);
			funcResult.Invoke(joinResult);
		});
		try {
			LeaveSession("KJoinInvitedSession");
		
			// Without a valid invite the result stays FAILED.
			if( ! lobbyIdInvited.HasValue || lobbyIdInvited.Value < 0 ) 
				yield break;

			// The join result comes back through the lambda into joinResult, which the finalizer
			// reports.
			yield return StartKoroutine(KJoinLobby( onlineMode, lobbyIdInvited.Value, res => { joinResult = res; } ));
		} finally {
			StopKoroutine(kId, true);
		}
	}
	
	#endregion
	
	#region Peer Id / Info
	
	public override string GetPlatformPeerInfo( Peer peer ) {
		string peerId = peer.peerId;
		Machine machine = GetMachine(peerId);
		if( machine == null) {
			Debug.Log("Don't know peer '" + peerId + "'!");
			return string.Empty;
		}
		// The format is peer id, quote, name, quote, port base; for peer abc named Bob with base
		// 7000 it yields abc"Bob"7000, which HandlePlatformPeerInfo splits back apart.
		return peerId + "\"" + machine.playerName + "\"" + machine.portBase;
	}
	
	public override void HandlePlatformPeerInfo( string memberInfo ) {
		if( memberInfo == null || memberInfo.Length == 0) {
			return;
		}
        // Exactly three parts are required, so a string whose name holds a double quote is
        // rejected. An unparsable port leaves portBase at 0, since TryParse writes 0 on failure.
        string[] split = memberInfo.Split('\"');
        if (split.Length != 3)
        {
            Debug.LogError("HandlePlatformPeerInfo(Dev): got invalid '" + memberInfo + "'");
            return;
        }
        string peerId = split[0];
        string playerName = split[1];
        int portBase = -1;
        int.TryParse(split[2], out portBase);

        // Peers that are already known keep their stored name and port; only new ids are added.
        if (!knownMachines.ContainsKey(peerId))
        {
            Debug.Log("HandlePlatformPeerInfo(Dev): Didn't know peerId " + peerId +" (portBase " + portBase + "), adding to members");
            AddMachine(peerId, playerName, portBase);
        }
    }
	
	/// <summary>
	/// Returns the machine's listening-port field, not its port base, and -1 for an unknown peer.
	/// </summary>
	public int GetPort(string peerId) {
		Machine machine = GetMachine(peerId);
		if( machine == null) {
			Debug.LogError("PlatformDev.GetPort: Don't know peer "+ peerId);
			return -1;
		}
        Debug.Log("GetPort(" + peerId +") -> " + machine.portListenSockets);
		return machine.portListenSockets;
	}
	
	public void AddMachine( string _peerId, string _playerName, int _portBase) {
		if( knownMachines.ContainsKey(_peerId)) {
			Debug.Log( "PlatformDev.AddMachine: already have " + _peerId);
			return;
		}
        Debug.Log("Add known machine " + _peerId + ", portBase " +_portBase);
        knownMachines.Add(_peerId, new Machine() {
            playerName = _playerName,
            peerId = _peerId,
            portBase = _portBase,
        });
	}
	#endregion

    private Machine GetMachine( string peerId) {
        Machine machine;
        if (knownMachines.TryGetValue(peerId, out machine)) {
            return machine;
        }
        return null;
    }
	
	#region Invites
	/// <summary>
	/// Leaves the current lobby and stores the invited id before sending the join-invite message,
	/// so KJoinInvitedSession can find it.
	/// </summary>
	public void Invited( int lobbyId ) {
		Debug.Log("Invited to lobby: " + lobbyId);
		LeaveSession( "Invited");
		lobbyIdInvited = lobbyId;
		GameStates.Send( Msg.IR_JOIN_INVITE, -1,-1);
	}
	#endregion
	
	/// <summary>
	/// An unmapped mode is logged and falls back to HOSTED.
	/// </summary>
	private static MMOnlineMode OnlineModeToMM(OnlineMode mode)
    {
        switch (mode)
        {
            case OnlineMode.HOSTED: return MMOnlineMode.HOSTED;
            case OnlineMode.QUICKMATCH: return MMOnlineMode.QUICKMATCH;
            case OnlineMode.RANKED: return MMOnlineMode.RANKED;
        }
        Debug.LogError("PlatformDev.OnlineModeToMM: don't know " + mode);
        return MMOnlineMode.HOSTED;
    }

    #region Platform interface Inits

    static PlatformDev instance;
	
	
	public override string GetPlatformName() {
		return "Dev";	
	}


	public override bool Init( out string error ) {
		platformCode = "DEV";

		platformInited = BusyState.BUSY;
		
		canInvite = true;
		canQuit = true;
		canQuickMatch = true;

		canSwitchUser = false;

		usePlayerPrefs = true;
		usePlayerPrefsForProgress = true;
		
		canOpenUserInfo = false;
		hasMouseKeyboard = true;
		hasOnline = true;
		showUnityLogo = false;

		delayMusicUntilLoaded = false;

		settingRumbleCapabilities = RumbleCapabilities.SHOULD_RUMBLE;
		settingCursorSpeed = 1200;

		enforceVsync = false;
		volumeFactor = 0.3f;

		retryConnectEach = float.MaxValue;

		error = string.Empty;

        // The command line can fix the user id and name; otherwise the id is random in 1000 to
        // 9999, because Random.Range excludes its integer upper bound, and the name comes from
        // Player.GetRandomName.
        activeUserId = (CommandLine.playerId != null) ? CommandLine.playerId.Value : UnityEngine.Random.Range(1000, 10000);
        activeUserName = CommandLine.playerName != null ? CommandLine.playerName : Player.GetRandomName();
        Debug.Log("Active user: '" + activeUserName + "', " + activeUserId);

        // platformInited stays BUSY until matching has started, which keeps Update from reading
        // the client earlier.
        InitMatching();
        platformInited = BusyState.DONE;
		return true;
	}
	
	void Awake() {
		GameStates.CheckSingleton( this, ref instance);
	}
	

	void Update() {
        if (platformInited != BusyState.DONE) return;
        onlineAvailable = MatchMakerClient.isConnected ? OnlineAvailability.AVAILABLE : OnlineAvailability.NO_CONNECTION;
    }
	
	#endregion

    #region Get USER INfo

    private static int activeUserId;
    private static string activeUserName;
    public override string  GetUserId() {
		return activeUserId.ToString();
	}
	
	public override string GetUserName() {
        return activeUserName;
	}
	#endregion
	
	#region Public Methods
	
	public override void Notify( PlatformNotification notification, float value=-1 ) {
		switch( notification ) {
			case PlatformNotification.JOINED_HOST:
				JoinedHost(true);
				break;
			case PlatformNotification.OTHER_JOINED:
				OtherJoined();
				break;
			case PlatformNotification.JOIN_TIMEOUT:
				JoinedHost(false);
				break;
			case PlatformNotification.CHANGE_HOST_STATUS:
				// The status enum value travels in value as a float and is rounded back to the
				// nearest HostStatus.
				ChangeHostStatus( (HostStatus) Mathf.RoundToInt(value));
				break;
		}
	}
	
	/// <summary>
	/// These overrides forward to PlatformBase unchanged.
	/// </summary>
	public override IEnumerator CSetPlatformUserId(int id)
    {
        return base.CSetPlatformUserId(id);
	}
	
	public override Language GetDefaultLanguage() {
        return base.GetDefaultLanguage();
	}
	
	public override Rumble GetRumble( Controller controller, RumbleEffect rumbleEffect, float str) {
        return base.GetRumble(controller, rumbleEffect, str);
	}
	
	public override void OpenUserInfo( Player player ) {
        base.OpenUserInfo(player);
	}
	
	public override IEnumerator KExtraOnlineCheck( Action<bool> funcResultSuccess  )
    {
        return base.KExtraOnlineCheck(funcResultSuccess);
	}

    public override IEnumerator KInitConnection(string otherPeerId, System.Action<bool> funcResultSuccess)
    {
        return base.KInitConnection(otherPeerId, funcResultSuccess);
    }

	
	public override void OnlineUpdate() {
        base.OnlineUpdate();
    }

	public override void ShowPossibleError( bool atStart, bool joinInvite, bool autostartHost, ref string errTitle, ref string errMessage, ref int errTitleSize) {
        base.ShowPossibleError(atStart, joinInvite, autostartHost, ref errTitle, ref errMessage, ref errTitleSize);
    }
	
	public override void TryReconnect() {
		base.TryReconnect();
	}
	#endregion
}
