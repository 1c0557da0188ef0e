/*
 * Runs peer messaging over UNET connections, keeping a map from peer id to connection id and
 * leaving socket creation and connecting to subclasses. StartSocket defines the channels and hands
 * them to AddSocket together with OnReceive and OnTimeOut, which handle data, connect, disconnect
 * and timeout events. A joining peer connects to the host and sends its join request once that
 * connection is up. On acceptance it connects to every other peer and waits up to 20 seconds
 * before telling the local peer. Send picks a channel by message type and turns some send errors
 * into disconnects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


public abstract class NetUnet : PeerImplementation
{
	/// <summary>
	/// Channel ids are returned by AddChannel in StartSocket and stay -1 until then; the fragmented
	/// channel stays -1 unless P2P.extraDesyncInfo is set.
	/// </summary>
	private int channelIdReliable = -1;
	private int channelIdReliableSync = -1;
	private int channelIdUnreliable = -1;
	private int channelIdFragmented = -1;
	protected UnetSocket unetSocket; 
	private string hostPeerId;
	/// <summary>
	/// The connection to the host while joining: a ConnectEvent on it triggers TryJoin, a timeout
	/// on it removes the local peer, and either resets it to -1.
	/// </summary>
	private int joiningConnectionId = -1;
	/// <summary>
	/// Connections to non-host peers started by CJoinAccepted that have not connected yet;
	/// ConnectEvent removes them.
	/// </summary>
	private List<int> waitingConnections;
	/// <summary>
	/// Maps peer id to connection id; UpdateConnection keeps the first id stored for a peer.
	/// </summary>
	private Dictionary<string, int> dictConnections;
	private Dictionary<int, List<int>> dictSendHistory = new Dictionary<int, List<int>>();

	protected NetUnet() {}

	public string LogStr(string str)
	{
		return "NetUNet " + (P2P.localPeer != null ? P2P.localPeer.LogStr(str) : "(No LocalPeer) - " + str);
	}

	protected override void Init()
	{
		string peerId = Platform.current.GetUserId();
		if (string.IsNullOrEmpty(peerId))
			peerId = "???";
		P2P.localPeer.peerId = peerId;

		string peerName = Platform.current.GetUserName();
		if (string.IsNullOrEmpty(peerName))
			peerName = "???";
		P2P.localPeer.peerName = peerName;

		// The maps are created here, so every method that uses them needs Init first.
		dictConnections = new Dictionary<string, int>(5);
		waitingConnections = new List<int>();
		joiningConnectionId = -1;
	}

	public override void StartSocket()
	{
		Debug.Log(LogStr("Starting UNET"));

		ConnectionConfig connConfig = new ConnectionConfig();

		// Channel order decides the ids; sync traffic gets its own reliable sequenced channel,
		// separate from other reliable messages.
		channelIdUnreliable = connConfig.AddChannel(QosType.Unreliable);
		channelIdReliable = connConfig.AddChannel(QosType.ReliableSequenced);
		channelIdReliableSync = connConfig.AddChannel(QosType.ReliableSequenced);
		if (P2P.extraDesyncInfo)
			channelIdFragmented = connConfig.AddChannel(QosType.ReliableFragmented);

		Machine.SetConnectionConfig(connConfig);

		Debug.Log(
		"Ack Delay: " + connConfig.AckDelay +
		", ConnectTimeout: " + connConfig.ConnectTimeout +
		", DisconnectTimeout: " + connConfig.DisconnectTimeout +
		", MaxCombinedReliableMessageCount: " + connConfig.MaxCombinedReliableMessageCount +
		", MaxCombinedReliableMessageSize: " + connConfig.MaxCombinedReliableMessageSize +
		", MaxConnectionAttempt: " + connConfig.MaxConnectionAttempt +
		", MaxSentMessageQueueSize: " + connConfig.MaxSentMessageQueueSize +
		", MinUpdateTimeout: " + connConfig.MinUpdateTimeout +
		", NetworkDropThreshold: " + connConfig.NetworkDropThreshold +
		", OverflowDropThreshold: " + connConfig.OverflowDropThreshold +
		", PingTimeout: " + connConfig.PingTimeout +
		", ReducedPingTimeout: " + connConfig.ReducedPingTimeout +
		", ResendTimeout: " + connConfig.ResendTimeout
	);

		// At most five connections on this socket.
		int nConnections = 5;
		AddSocket(connConfig, nConnections, OnReceive, OnTimeOut);
	}

	protected abstract void AddSocket(ConnectionConfig connConfig, int nConnections, UnetSocket.OnReceive onReceive, UnetSocket.OnTimeOut onTimeOut);

	public override bool SocketStarted()
	{
		return unetSocket != null && unetSocket.active;
	}

	public override void ConnectHost(string _hostPeerId)
	{
		hostPeerId = _hostPeerId;
		// The join request is not sent here; it waits for the ConnectEvent on this connection id.
		joiningConnectionId = Connect(hostPeerId);
	}

	private int Connect(string peerId)
	{
		Debug.Log(LogStr("Making connection to '" + peerId + "'"));
		NetworkError briefError;
		int connectionId = CreateConnection(peerId, out briefError);
		// An id of zero or below counts as failure even when no error is reported, and only a
		// reported error is logged; either way -1 is returned.
		if (connectionId <= 0 || briefError != NetworkError.Ok)
		{
			if (briefError != NetworkError.Ok)
				Debug.LogError("NetUnet.Connect: " + briefError);
			return -1;
		}
		Debug.Log(LogStr("Made connection id: " + connectionId));
		// The peer is mapped before the connection is confirmed, so Send can already find it.
		UpdateConnection(connectionId, peerId);
		return connectionId;
	}

	protected abstract int CreateConnection(string peerId, out NetworkError networkError);

	public override void DoUpdate()
	{
	}

	/// <summary>
	/// Returns true for data, connect and disconnect events, and false for any other event type.
	/// </summary>
	private bool OnReceive(int connectionId, NetworkEventType networkEvent, byte[] data, int dataSize)
	{
		switch (networkEvent)
		{
			case NetworkEventType.DataEvent:
			{
				Envelope envelope = Envelope.FromBytes(data, false);
				Msg msg = envelope.message.msg;
				if (msg == Msg.P2P_PLAYER_JOINED || msg == Msg.P2P_ASK_JOIN)
				{
					// Only the first connection seen for a sender is stored; the message is still
					// passed on to the local peer.
					if (!ConnectionExists(envelope.sender))
						UpdateConnection(connectionId, envelope.sender);
				}
				else if (msg == Msg.P2P_JOIN_ACCEPTED)
				{
					// The acceptance is held back until CJoinAccepted has connected to the other
					// peers.
					StartCoroutine(CJoinAccepted(envelope));
					return true;
				}
				P2P.localPeer.OnReceiveMessage(envelope);
				return true;
			}

			case NetworkEventType.ConnectEvent:
			{
				Debug.Log(LogStr("Connected (" + connectionId + ") (joiningConnectionId: " + joiningConnectionId + ")"));
				if (connectionId == joiningConnectionId)
				{
					P2P.localPeer.TryJoin(hostPeerId);
					joiningConnectionId = -1;
				}

				if (waitingConnections.Contains(connectionId))
					waitingConnections.Remove(connectionId);
				return true;
			}
			case NetworkEventType.DisconnectEvent:
			{
				Debug.Log(LogStr("Disconnected: " + connectionId));
				// Maps the connection back to its peer; an unknown connection gives an empty peer
				// id.
				P2P.RemoveOther(GetConnectionPeerId(connectionId), DisconnectReason.UNKNOWN_DISCONNECT_EVENT);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A timeout on the joining connection removes the local peer. Otherwise the peer behind the
	/// connection is removed, or the local peer itself if the id is its own.
	/// </summary>
	private void OnTimeOut(int connectionId)
	{
		if (connectionId == joiningConnectionId)
		{
			P2P.RemoveSelf(DisconnectReason.TIMEOUT_CONNECTION_JOIN);
			joiningConnectionId = -1;
		}
		else
		{
			string peerId = GetConnectionPeerId(connectionId);
			if (P2P.localPeer != null && P2P.localPeer.peerId == peerId)
				P2P.RemoveSelf(DisconnectReason.TIMEOUT_CONNECTION);
			else
				P2P.RemoveOther(peerId, DisconnectReason.TIMEOUT_CONNECTION);
		}
	}

	IEnumerator CJoinAccepted(Envelope envelope)
	{
		object obPeers = envelope.message.ob;
		PeersInfo peersInfo = (PeersInfo)obPeers;
		int nPeers = peersInfo.GetCount();
		for (int i = 0; i < nPeers; i++)
		{
			PeerInfo peerInfo = peersInfo.Get(i);
			string otherPeerId = peerInfo.peerId;
			
			if (otherPeerId == hostPeerId)
				continue;

			Platform.current.HandlePlatformPeerInfo(peerInfo.platformSpecific);

			bool success = false;
			yield return StartKoroutine(Platform.current.KInitConnection(otherPeerId, (res) => success = res));
			// A failed platform initialisation or connection only skips that peer, so only
			// connections that were started are waited for.
			int connectionId = !success ? -1 : Connect(otherPeerId);
			if (connectionId != -1)
			{
				waitingConnections.Add(connectionId);
			}
		}
		// Time.time is scaled game time, so this 20 second wait follows the game clock.
		float timeOut = Time.time + 20f; 
		while(Time.time < timeOut && waitingConnections.Count > 0)
			yield return null;
		// On timeout each pending id is logged and the list is cleared, and OnJoinAccepted is
		// never called.
		if(waitingConnections.Count > 0)
		{
			for (int i = 0; i < waitingConnections.Count; i++)
				Debug.Log(LogStr("Connection timed out (id " + waitingConnections[i] + ")"));
			waitingConnections.Clear();
			yield break;
		}
		P2P.localPeer.OnJoinAccepted(envelope.message.playerNr, envelope.message.index, obPeers);
	}

	public override void Send(Envelope envelope)
	{
		string receiver = envelope.receiver;
		int connectionId = GetConnectionId(receiver);
		if (connectionId < -1)
		{
			Debug.LogError("Don't have a connection to '" + receiver + "'");
			return;
		}
		byte[] buffer = envelope.ToBytes();
		if (buffer.Length > P2P.messageBufferSize)
		{
			Debug.LogError("Message " + envelope.message.msg + ": buffer overflow (" + buffer.Length + ")");
			return;
		}
		int channel;
		// Ping is unreliable; pong, ready, timing and out-of-sync messages are reliable; state
		// compares use the fragmented channel; sync is reliable only when syncPacketSendReliable
		// is set; anything else is reliable.
		switch (envelope.message.msg) {
			        case Msg.P2P_PING: {
				channel = channelIdUnreliable;
				break;
			}
			case Msg.P2P_PONG:
			case Msg.P2P_READY:
			case Msg.P2P_TIME_ALIGN:
			case Msg.P2P_TIMED:
			case Msg.MP_OUT_OF_SYNC: {
				channel = channelIdReliable;
				break;
			}
			case Msg.P2P_STATE_COMPARE: {
				channel = channelIdFragmented;
				break;
			}
			case Msg.P2P_SYNC: {
				channel = syncPacketSendReliable ? channelIdReliableSync : channelIdUnreliable;
				break;
			}
			default: {
				channel = channelIdReliable;
				break;
			}
		}
		NetworkError briefError = unetSocket.Send(connectionId, channel, buffer);
		// WrongConnection removes only this receiver, WrongHost ends the whole session, and any
		// other error is only logged.
		switch (briefError)
		{
			case NetworkError.Ok:
			{
				break;
			}
			case NetworkError.WrongConnection:
			{
				Debug.Log(LogStr("WrongConnection when sending; assume player disconnected"));
				P2P.RemoveOther(receiver, DisconnectReason.UNKNOWN_SEND_FAILED);
				return;
			}
			case NetworkError.WrongHost:
			{
				Debug.LogError(LogStr("WrongHost when sending; close down multiplayer"));
				P2P.Disconnect(DisconnectReason.UNKNOWN_SEND_FAILED_WRONGHOST);
				return;
			}
			default:
			{
				Debug.Log(LogStr("Error: " + briefError));
				return;
			}
		}
	}

	private string ShowSendHistory(List<int> list, string channel)
	{
		return "ShowSendHistory: LL_LOG needed";
	}

	//Disconnection is: Close connection to 1 client - so counterpart of Connect
	public override void RemoveOther(string peerId)
	{
		// An unknown peer is only logged. Otherwise the map entry is removed before disconnecting,
		// so the peer is forgotten even if the disconnect reports an error.
		int connectionId = GetConnectionId(peerId); 
		if (connectionId < 0)
		{
			Debug.Log(LogStr("Closing connection: no connection found for " + peerId));
			return;
		}
		dictConnections.Remove(peerId);
		NetworkError briefError = unetSocket.Disconnect(connectionId);
		if (briefError != NetworkError.Ok)
			Debug.Log(LogStr("Closing connection " + connectionId + " -> Error: " + briefError));
		else
			Debug.Log(LogStr("Closing connection " + connectionId + "..."));
	}

	//Shutting down: Stop listening to incoming connections and disconnect all existing clients
	public override void Destroy()
	{
		//Don't think disconnecting is necessary, but it doesn't hurt
		foreach (int connectionId in dictConnections.Values)
		{
			// A failed disconnect is logged as a warning and does not stop the loop or the socket
			// shutdown.
			NetworkError brief = unetSocket.Disconnect(connectionId);
			if (brief != NetworkError.Ok)
				Debug.LogWarning("Disconnect " + connectionId + ": " + brief);
		}
		dictConnections.Clear();
		unetSocket.Stop();
	}

	/// <summary>
	/// If the peer is already mapped, its existing connection id is kept.
	/// </summary>
	private void UpdateConnection(int connectionId, string peerId)
	{
		if (!dictConnections.ContainsKey(peerId))
			dictConnections.Add(peerId, connectionId);
	}

	private int GetConnectionId(string peerId)
	{
		if (dictConnections.TryGetValue(peerId, out int connectionId))
			return connectionId;
		return -1;
	}

	/// <summary>
	/// Searches the map by value and returns an empty string when no peer uses the id.
	/// </summary>
	private string GetConnectionPeerId(int connectionId)
	{
		foreach (var pair in dictConnections)
			if (pair.Value == connectionId)
				return pair.Key;
		return string.Empty;
	}

	private bool ConnectionExists(string peerId)
	{
		return dictConnections.ContainsKey(peerId);
	}
}
