/*
 * Runs the peer-to-peer session from one scene object. Static state holds whether this machine
 * hosts and the single local peer, which CreateLocalPeer or CreateLocalHost must set up before any
 * send, ping or disconnect call uses it. Each frame Update advances the local peer and, while
 * pinging is on, pings every remote player in the match once per interval, removing those whose
 * pings keep timing out. Leaving goes through Disconnect, RemoveSelf and RemoveOther, which unlink
 * peers from players and either end the match with MP_DISCONNECTED or drop one player from sync.
 * Coroutines on the singleton handle delayed sends, time pauses and receive retries, and helpers
 * convert IPv4 addresses and build disconnect texts.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class P2P : MonoBehaviour
{
	public const int HOST_PLAYER_NR = 0;
	
	public const float JOIN_TIMEOUT = 20f;	// time between join request and join accepted
	private const float PING_INTERVAL = 1f;
	public const float PING_TIMEOUT = 3.5f;	// time between ping and ping return
	public const float PING_TIMEOUT_COUNT = 3;	// number of ping timeout events until disconnect
	public const float READY_TIMEOUT = 15f;

	/// <summary>
	/// Assigned in Awake through GameStates.CheckSingleton; the static coroutine helpers below
	/// start their coroutines on it.
	/// </summary>
	public new static P2P instance;

	public static bool isHost;
	public static LocalPeer localPeer;
	/// <summary>
	/// Null when not hosting, and also when localPeer is not actually a LocalHost, because of the
	/// as cast.
	/// </summary>
	public static LocalHost localHost  {
		get {
			return isHost ? localPeer as LocalHost : null;
		}
	}

	/// <summary>
	/// Computed on first read and then cached: 1024 in a build without extraDesyncInfo, 25000 in
	/// the editor or with extraDesyncInfo on. Changing extraDesyncInfo after the first read does
	/// not change the size.
	/// </summary>
	public static int messageBufferSize {
		get {
			if (mMessageBufferSize == 0)
				mMessageBufferSize = !extraDesyncInfo && !Application.isEditor ? 1024 : 25000;
			return mMessageBufferSize;
		}
	}
	public static bool isPinging = false;
	public static bool dontSendMpDisconnected = false;

	static float pingInterval;
	static float timeNextPing;
	static Coroutine coroutineWait;
	/// <summary>
	/// Set when a local peer is created and cleared at the end of Disconnect, so Disconnect does
	/// nothing while no session is open.
	/// </summary>
	static bool isConnected = false;

	public static bool extraDesyncInfo = false;
	static int mMessageBufferSize;


	// === INIT ===

	private void Awake() {
		GameStates.CheckSingleton(this, ref instance);
	}

	public static LocalPeer CreateLocalPeer() {
		isHost = false;
		// The static flag is set here because the private overload's parameter of the same name
		// shadows it.
		return CreateLocalPeer(false);
	}

	public static LocalHost CreateLocalHost() {
		isHost = true;
		return CreateLocalPeer(true) as LocalHost;
	}

	static LocalPeer CreateLocalPeer(bool isHost) {
		isConnected = true;
		if (isHost)
			localPeer = new LocalHost();
		else
			localPeer = new LocalPeer();
		// The network implementation is attached only after localPeer is assigned, so it exists
		// before the peer is returned.
		localPeer.AddNetworkImplementation();
		return localPeer;
	}

	/// <summary>
	/// On a rejoin, if player 2 is already linked to a peer with the same id, that peer is returned
	/// unchanged. If the id differs, a warning is logged and the slot is relinked. An id equal to
	/// the local peer's reuses localPeer, so no duplicate Peer exists for this machine.
	/// </summary>
	public static Peer LinkNewOrExistingPeer(string peerId, string peerName, int newPlayerNr) {
		Peer peer = Player.Get(newPlayerNr).peer;
		// can happen when P2P wants to rejoin, then should use the existing peer
		if (peer != null) {
			if (peer.peerId == peerId)
				return peer;
			else
				Debug.LogWarning("Player " + newPlayerNr + " already was linked to peer " + peer.peerName);
		}
		Peer newPeer = null;
		if (localPeer != null && localPeer.peerId == peerId)
			newPeer = localPeer;
		else {
			newPeer = new Peer(peerId, peerName);
		}
		newPeer.LinkToPlayer(newPlayerNr);
		return newPeer;
	}

	public static void SetPinging(bool mp, float delayStart=0f, float interval=PING_INTERVAL) {
		isPinging = mp;
		pingInterval = interval;
		// delayStart pushes back only the first round; later rounds follow pingInterval.
		timeNextPing = Time.time + delayStart;
	}


	// --- UPDATE ---

	void Update() {
		if (localPeer != null)
			localPeer.DoUpdate();

		if (isPinging && Time.time > timeNextPing) {
			// The per-player delegate is built once and kept in the static td, so later rounds
			// don't allocate a new closure.
			if (td == null)
				td = (player) => {
					Peer otherPeer = player.peer;
					if (otherPeer != null && !player.isLocal) {
						// A peer that has timed out is removed instead of pinged, so the timeout
						// check runs at most once per interval.
						if (otherPeer.IsPingTimeout()) {
							P2P.RemoveOther(player.nr, DisconnectReason.TIMEOUT_PING);
						} else {
							Ping(otherPeer);
						}
					}
				};
			Player.ForAllInMatch(td);
			// The next round is timed from now, not from the previous due time, so a late frame
			// never triggers catch-up rounds.
			timeNextPing = Time.time + pingInterval;
		}

		UIScreen.SetDebugHud("p2p", GetPlayerDebugInfo);
	}


	// === DISCONNECT ===

	public static void Disconnect(DisconnectReason reason) {
		// Disconnect and RemoveSelf call each other. With a local peer, Disconnect calls
		// RemoveSelf, which clears localPeer and calls Disconnect again. isConnected is still true
		// there, so the inner call leaves the platform session and sends MP_DISCONNECTED, and both
		// calls then clear the flag.
		if (!isConnected)
			return;
		if (localPeer == null) {
			Debug.Log("P2P.Disconnect(" + reason + ")");
			Platform.current.LeaveSession("P2P.Disconnect(" + reason + ")");
			if (!dontSendMpDisconnected)
				GameStates.Send(Msg.MP_DISCONNECTED, -1, (int)reason);
		} else {
			RemoveSelf(reason);
		}
		isConnected = false;
	}

	public static void RemoveSelf(DisconnectReason reason) {
		if (localPeer == null)
			return;
		Debug.Log("P2P.RemoveSelf(" + reason + ")");
		// Only for left off reasons; should be stopped if other disconnects.
		Sync.StopNow();
		// The local player's number is read before UnlinkFromPlayer so the loop below can find
		// that slot and keep it marked local.
		int localPlayerNr = localPeer.playerNr;
		PeerImplementation impl = localPeer.GetNetworkImplementation();
		localPeer.ForAllOthers(otherPeer => {
			impl.RemoveOther(otherPeer.peerId);
		});
		localPeer.UnlinkFromPlayer();
		// Every player leaves the match; only the local slot stays local, and every other slot
		// loses its peer.
		Player.ForAll(player => {
			player.LeaveMatch();
			if (player.nr == localPlayerNr)
				player.isLocal = true;
			else
				player.peer = null;
		});
		if (impl != null)
			impl.Destroy();
		isHost = false;
		// localPeer is cleared before the nested Disconnect call so that call takes its
		// platform-leave branch.
		localPeer = null;
		Platform.current.Notify(PlatformNotification.JOIN_TIMEOUT, -1f);
		Disconnect(reason);
	}

	public static void RemoveOther(string otherPeerId, DisconnectReason reason) {
		// An unknown id gives a null peer, which the core overload ignores. After a removal the id
		// is no longer found, so a repeated call does nothing.
		RemoveOther(Peer.Get(otherPeerId), reason);
	}

	public static void RemoveOther(int playerNr, DisconnectReason reason) {
		Player player = Player.Get(playerNr);
		if (player == null) {
			return;
		}
		RemoveOther(player.peer, reason);
	}

	/// <summary>
	/// With two players or fewer in the match (the one leaving counted), sync inactive, the host
	/// leaving or no player, the whole match ends through MP_DISCONNECTED. Otherwise only that
	/// player is dropped from sync.
	/// </summary>
	static void RemoveOther(Peer otherPeer, DisconnectReason reason) {
		if (localPeer == null)
			return;
		if (otherPeer == null)
			return;
		// Number and id are copied first for the log line and for the lookups after unlinking.
		int otherPlayerNr = otherPeer.playerNr;
		string otherPeerId = otherPeer.peerId;
		Debug.Log(
			"P2P.RemoveOther(" + otherPeer.peerName + " (nr " + otherPlayerNr +
			"), " + reason + "); #inmatch: " + Player.nPlayersInMatch + "; Sync " + Sync.state
		);
		localPeer.OnOtherLeft(otherPeer);
		otherPeer.UnlinkFromPlayer();	// not before OnOtherLeft
		localPeer.GetNetworkImplementation().RemoveOther(otherPeerId);
		// Looked up after unlinking, so this player's peer is already null here.
		Player player = Player.Get(otherPlayerNr);
		// With 3 players in the match and sync active, player 2 leaving is only dropped from sync.
		// Player 0 (the host) leaving, or any leave with 2 players counted, ends the match.
		if (Player.nPlayersInMatch <= 2
				|| !Sync.isActive
				|| otherPlayerNr == HOST_PLAYER_NR
				|| player == null) {
			if (player != null)
				player.LeaveMatch();
			GameStates.Send(Msg.MP_DISCONNECTED, otherPlayerNr, (int)reason);
		} else {
			Sync.DropPlayer(player);
		}
	}

	/// <summary>
	/// Builds the debug HUD line, such as "Sync on - P1  Frame 120 (+2); P0 45", with each remote
	/// ping in milliseconds. It returns early until all four player slots exist.
	/// </summary>
	string GetPlayerDebugInfo() {
		// This local variable hides the static localPeer; it takes the first slot that reports a
		// local peer.
		Peer localPeer = null;
		for (int p = 0; p < 4; p++) {
			Player player = Player.Get(p);
			if (player == null)
				return "Players not yet initialized";
			if (player.localPeer != null && localPeer == null)
				localPeer = player.localPeer;
		}
		System.Text.StringBuilder text = new System.Text.StringBuilder(10);
		if (Sync.isAwaiting) {
			text.Append("Sync pause - ");
		} else if (Sync.isActive) {
			text.Append("Sync on - ");
		} else {
			text.Append("Sync off - ");
		}
		if (localPeer != null)
			text.Append("P").Append(localPeer.playerNr);
		if (Sync.isActive) {
			text.Append("  Frame ").Append(GameStatesGame.curFrame).Append(" (+").Append(Sync.GetFramesAhead()).Append(')');
		}
		for (int i = 0; i < 4; i++) {
			Player player = Player.Get(i);
			if (player.localPeer == null && player.peer != null) {
				text.Append("; P").Append(i);
				text.Append(" ").Append((player.peer.ping * 1000f).ToString("0"));
			}
		}
		return text.ToString();
	}


	// === SENDING ===

	public static void SendAll(Message message) {
		// The send helpers forward to localPeer and assume a session has been created.
		localPeer.SendAll(message);
	}

	public static void SendToPlayerNr(int receiverPlayerNr, Message message) {
		localPeer.SendToPlayerNr(receiverPlayerNr, message);
	}

	public static void SendOthers(Message message) {
		localPeer.SendOthers(message);
	}

	public static HostStatus SetHostOpen(bool open) {
		LocalHost localHost = P2P.localHost;
		// HostStatus.OFFLINE is returned whenever this machine is not hosting.
		if (localHost != null)
			return localHost.SetHostOpen(open);
		else
			return HostStatus.OFFLINE;
	}


	// === PING ===
	
	public static void Ping(Peer peer) {
		// The ping is registered before sending so that Peer.ResolvePing can match the reply's id.
		int pingId = peer.AddPing();
		localPeer.Send(peer.peerId, new Message(Msg.P2P_PING, -1, pingId));
	}


	// === SYNC CHECK OPTIMIZATION ===
	
	public static void GameReady() {
		if (localPeer == null) {
			Debug.LogError("P2P.GameReady: peer is null");
			return;
		}
		// Readiness is reported only to the host's player number.
		localPeer.SendToPlayerNr(HOST_PLAYER_NR, new Message(Msg.P2P_READY, -1));
		Debug.Log(Log.TimePrefix() + "SYNCREADY: i am ready");
	}


	// === DESYNC ===

	public static void OutOfSync() {
		instance.StartCoroutine(instance.COutOfSync());
	}

	IEnumerator COutOfSync() {
		// Other peers get the message at once; the local copy goes through GameStates one frame
		// later.
		Message msg = new Message(Msg.MP_OUT_OF_SYNC, -1);
		localPeer.SendOthers(msg);
		yield return null;
		GameStates.Send(msg);	// for desync message (synced)
	}

	// called through Message
	public static void Wait(float wait) {
		// Returns while paused, running slowed or awaiting sync, so a wait never stacks on an
		// existing pause.
		if (World.state == ActivityState.PAUSED || GameStatesGame.timeScale < 1f || Sync.isAwaiting)
			return;
		if (!Sync.isAwaiting) {
			GameStatesGame.SetTimePause(true);
			if (wait > 0.5f)	// prevent showing trouble if this is for the start of an animation
				ScreenGameHud.ShowTrouble(wait);
		}
		coroutineWait = instance.StartCoroutine(instance.CWait(wait));
	}

	IEnumerator CWait(float wait) {
		yield return new WaitForSeconds(wait);
		// If sync began awaiting during the wait, unpausing is left to sync.
		if (!Sync.isAwaiting)
			GameStatesGame.SetTimePause(false);
		coroutineWait = null;
	}

	public static void CancelWait() {
		if (coroutineWait != null) {
			instance.StopCoroutine(coroutineWait);
			coroutineWait = null;
		}
		// Unpauses even when no wait coroutine was running.
		GameStatesGame.SetTimePause(false);
	}
	
	public static void SendAgain(Envelope envelope) {
		instance.StartCoroutine(instance.CSendAgain(envelope));
	}
	
	IEnumerator CSendAgain(Envelope envelope) {
		// Delivery waits one frame, then sends the envelope to the local peer named as its
		// receiver.
		yield return null;
		LocalPeer localPeer = Peer.Get(envelope.receiver) as LocalPeer;
		if (localPeer == null)
			Debug.LogError("Envelope resend: remote peer?");
		localPeer.Send(localPeer.peerId, envelope);
	}


	// === IP ADDRESS ===

	public static string IpIntToString(int ip) {
		int ip0 = (ip) & 0xff;
		int ip1 = (ip >> 8) & 0xff;
		int ip2 = (ip >> 16) & 0xff;
		int ip3 = (ip >> 24) & 0xff;
		return ip0 + "." + ip1 + "." + ip2 + "." + ip3;
	}
	
	public static int IpStringToInt(string ip) {	// return -1 if parse error
		string[] parts = ip.Split('.');
		if (parts.Length != 4)
			return -1;
		int ip0;
		if (!int.TryParse(parts[0], out ip0))
			return -1;
		int ip1;
		if (!int.TryParse(parts[1], out ip1))
			return -1;
		int ip2;
		if (!int.TryParse(parts[2], out ip2))
			return -1;
		int ip3;
		if (!int.TryParse(parts[3], out ip3))
			return -1;
		return ip0 + (ip1 << 8) + (ip2 << 16) + (ip3 << 24);
	}


	// === FUNCTIONALITY ===
	
	public void RetryReceive(LocalPeer localPeer, Envelope envelope, int retries) {
		StartCoroutine(CRetryReceive(localPeer, envelope, retries));
	}
	
	IEnumerator CRetryReceive(LocalPeer localPeer, Envelope envelope, int retries) {
		// The message is retried once per frame until OnReceiveMessage accepts it. With retries 0
		// the warning is logged without any retry.
		for (int i = 0; i < retries; i++) {
			yield return null;
			if (localPeer.OnReceiveMessage(envelope))
				yield break;
		}
		Debug.LogWarning(
			"Got " + envelope.message.msg + " from P" + envelope.message.playerNr +
			" for frame " + envelope.message.index + " but sync is not active" +
			"; retried " + retries + " times"
		);
	}


	// === STATIC ===

	static System.Action<Player> td;


	// === DISCONNECT ===
	
	public static string GetDisconnectMessage(DisconnectReason reason, int playerNr=-1) {
		string reasonStr;
		// The code suffix is "[r" plus one digit plus the reason's int: digit 0 when no player is
		// given and 1 for the local player. For a local player with reason value 5, the suffix is
		// " [r15]".
		if (playerNr == -1 || localPeer != null && playerNr == localPeer.playerNr) {
			reasonStr = " [r" + (playerNr != -1 ? 1 : 0) + (int)reason + "]";
			switch (reason) {
				case DisconnectReason.TIMEOUT_JOIN:
					return TextHandler.Get("MSG_JOINTIMEOUT");
				case DisconnectReason.JOIN_DENIED_CLOSED:
				case DisconnectReason.JOIN_DENIED_VERSION:
					return TextHandler.Get("MSG_COULDNTJOIN") + reasonStr;
				case DisconnectReason.JOIN_DENIED_FULL:
					return TextHandler.Get("MSG_COULDNTJOIN") + "\n" + TextHandler.Get("MSG_GAMEFULL");
				case DisconnectReason.EJECTED_BY_HOST:
					return TextHandler.Get("MSG_EJECTEDBYHOST");
				case DisconnectReason.PLAYER_LEFT:
					Debug.LogWarning("P2P.GetMessage: shouldn't happen for PLAYER_LEFT");
					return TextHandler.Get("MSG_CONNECTIONLOST") + reasonStr;
				default:
					return TextHandler.Get("MSG_CONNECTIONLOST") + reasonStr;
			}
		}
		// In hosted mode the host's leaving gets digit 2 and its own host texts.
		if (GameSettings.onlineMode == OnlineMode.HOSTED && playerNr == HOST_PLAYER_NR) {
			reasonStr = " [r2" + (int)reason + "]";
			if (reason == DisconnectReason.STEAM_CONNECT_FAIL_NOTRUNNING || reason == DisconnectReason.STEAM_SESSION_LEFT || reason == DisconnectReason.PLAYER_LEFT)
				return TextHandler.Get("MSG_HOSTQUIT") + reasonStr;
			return TextHandler.Get("MSG_DISCONNECTED_HOST") + reasonStr;
		}
		// Other players get digit 4 and the host in other modes digit 3. For example, player 3
		// with reason value 7 gives " [r47]".
		reasonStr = " [r" + (playerNr != HOST_PLAYER_NR ? 4 : 3) + (int)reason + "]";
		string senderName = Player.Get(playerNr).name;
		if (reason == DisconnectReason.STEAM_CONNECT_FAIL_NOTRUNNING || reason == DisconnectReason.STEAM_SESSION_LEFT || reason == DisconnectReason.PLAYER_LEFT)
			return TextHandler.Get("MSG_PLAYERQUIT", senderName) + reasonStr;
		return TextHandler.Get("MSG_DISCONNECTED", senderName) + reasonStr;
	}
	

	// === OTHER ===

	void OnApplicationQuit() {
		// Quitting while online is announced to peers as PLAYER_LEFT.
		if (GameSettings.isOnline)
			Disconnect(DisconnectReason.PLAYER_LEFT);
	}
}
