/*
 * Runs peer-to-peer messaging over two UDP sockets, one for listening and one for sending, and
 * leaves socket creation and the mapping from peer id to endpoint to subclasses. Incoming
 * datagrams arrive on a socket callback thread, are queued under a lock, and are drained on each
 * DoUpdate into a PacketHandler that decodes envelopes. Outgoing envelopes also go through that
 * PacketHandler, which hands raw packets back to SendPacket. The sockets and the receive queue are
 * static, so all instances share them. On a join acceptance, contact with each listed non-host
 * peer is confirmed before the local peer is told.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using UnityEngine;

public abstract class NetSockets : PeerImplementation
{
	//Lock is for received data
	private static readonly UnityEngine.Object threadLock = new UnityEngine.Object();

	/// <summary>
	/// Created in Init, so Clear and every send, receive and sync method need Init to have run
	/// first.
	/// </summary>
	private PacketHandler packetHandler;

	/// <summary>
	/// One datagram together with the address it came from, so that endpoint saving and replies can
	/// use the sender's address.
	/// </summary>
	private struct ReceivedData
	{
		public byte[] bytes;
		public IPEndPoint ipEndPoint;

		public ReceivedData(byte[] _bytes, IPEndPoint _ipEndPoint)
		{
			bytes = _bytes;
			ipEndPoint = _ipEndPoint;
		}
	}

	//Sockets
	private static int portListen;
	/// <summary>
	/// Both ports are filled through the out parameters of the Create methods; portListen also
	/// seeds the endpoint in OnData.
	/// </summary>
	private static int portSend;
	private static UdpClient socketListen;
	private static Socket socketSend;

	protected abstract void SaveEndPoint(IPEndPoint ipEndPoint, string peerId);
	protected abstract void RemoveEndPoint(string peerId);
	protected abstract EndPoint GetRemoteEndPoint(string peerId);
	/// <summary>
	/// Replaces a received sender address in place with the endpoint to use for that peer; it is
	/// applied to every queued datagram before it is handled.
	/// </summary>
	protected abstract void RemoteEndPointReceivedToTarget(ref IPEndPoint ipEndPoint);
	
	protected abstract UdpClient CreateListenSocket(out int port);
	protected abstract Socket CreateSendSocket(out int port);

	/// <summary>
	/// Filled by OnData on the receive thread and drained by HandleReceivedData during DoUpdate,
	/// both under threadLock.
	/// </summary>
	private static Queue<ReceivedData> receivedData = new Queue<ReceivedData>();

	/// <summary>
	/// Set by ConnectHost; CJoinAccepted skips this peer when it contacts the others.
	/// </summary>
	private string hostPeerId;
	/// <summary>
	/// Call numbers still awaiting a reply: KCall adds them and ReceivedCall removes them. Because
	/// they are bytes, only 256 distinct values exist.
	/// </summary>
	private List<byte> callsWaiting = new List<byte>();

	protected NetSockets() {}

	protected override void Init()
	{
		string peerId = Platform.current.GetUserId();
		// An empty or missing platform id or name is replaced by "???", so the local peer always
		// gets a non-empty value.
		if (string.IsNullOrEmpty(peerId))
			peerId = "???";
		P2P.localPeer.peerId = peerId;

		string peerName = Platform.current.GetUserName();
		if (string.IsNullOrEmpty(peerName))
			peerName = "???";
		P2P.localPeer.peerName = peerName;

		// SendPacket becomes the outgoing path for framed packets and ReceivedCall the handler for
		// call replies; this must come before Clear, which clears the handler.
		packetHandler = new PacketHandler(SendPacket, ReceivedCall);

		Clear();
	}

	protected void Clear()
	{
		receivedData.Clear();
		packetHandler.Clear();
	}

	public override void Destroy()
	{
		Debug.Log("NetSockets.Destroy()");
		// Closing and nulling both sockets makes DoUpdate return early and SendPacket skip sending
		// until StartSocket runs again.
		if (socketListen != null)
		{
			socketListen.Close();
			socketListen = null;
		}
		if (socketSend != null)
		{
			socketSend.Close();
			socketSend = null;
		}
		Clear();
	}

	public override int GetSyncDataSize()
	{
		return packetHandler.GetSyncDataSize();
	}

	public override void WriteSyncData(int[] data, ref int d, string receiver)
	{
		packetHandler.WriteSyncData(data, ref d, receiver);
	}

	public override void ReadSyncData(int[] data, ref int d)
	{
		packetHandler.ReadSyncData(data, ref d);
	}

	public override void ConnectHost(string _hostPeerId)
	{
		hostPeerId = _hostPeerId;
		P2P.localPeer.TryJoin(_hostPeerId);
	}

	public override void DoUpdate()
	{
		// Nothing is processed before StartSocket or after Destroy; datagrams already queued wait
		// until both sockets exist.
		if (P2P.localPeer == null || socketListen == null || socketSend == null)
			return;
		HandleReceivedData();
		packetHandler.DoUpdate();
		UIScreen.SetDebugHud("net", () => packetHandler.GetHud());
	}

	public override void RemoveOther(string peerId)
	{
		RemoveEndPoint(peerId);
	}

	public override void StartSocket()
	{
		// The listen socket is created and portListen is set before BeginReceive, because OnData
		// reads both.
		socketListen = CreateListenSocket(out portListen);
		socketSend = CreateSendSocket(out portSend);
		socketListen.BeginReceive(OnData, null);
		Debug.Log(Log.TimePrefix() + "Started sockets; listen port " + portListen + ", send port " + portSend);
	}

	public override bool SocketStarted()
	{
		// Only the send socket is checked.
		return socketSend != null;
	}

	public override void Send(Envelope envelope)
	{
		string receiver = envelope.receiver;
		var remoteEndPoint = GetRemoteEndPoint(receiver);
		if (remoteEndPoint == null)
		{
			// A ping or pong to a peer with no known endpoint is dropped silently; any other
			// message is dropped with an error.
			if (envelope.message.msg != Msg.P2P_PING && envelope.message.msg != Msg.P2P_PONG)
				Debug.LogError("NetSockets.Send(" + envelope.message.msg + "): Couldn't get endpoint for '" + receiver + "'");
		}
		else
		{
			packetHandler.Send(envelope, remoteEndPoint, -1);
		}
	}


	protected void SendPacket(byte[] bytes, EndPoint endpoint, int dummy)
	{
		// Packets larger than P2P.messageBufferSize are refused with an error instead of being
		// sent.
		if (bytes.Length > P2P.messageBufferSize)
		{
			Debug.LogError("Message: buffer overflow (" + bytes.Length + ")");
			return;
		}
		try
		{
			// Send errors are logged and swallowed, so a failed packet never throws to the caller.
			if(socketSend != null)
				socketSend.SendTo(bytes, bytes.Length, SocketFlags.None, endpoint);
		}
		catch (Exception ex)
		{
			Debug.LogError("Sending packet: " + ex.Message);
		}
	}

	private static void OnData(IAsyncResult ar)
	{
		// EndReceive overwrites this with the sender's address; the initial value only supplies a
		// starting object to pass by ref.
		IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, portListen);
		byte[] bytes;
		try
		{
			bytes = socketListen.EndReceive(ar, ref remoteEndPoint);
		}
		catch (SocketException ex)
		{
			Debug.LogWarning("Receiving packet: " + ex.Message);
			// A socket error yields an empty buffer, which is not queued, but receiving still
			// continues.
			bytes = new byte[0];
		}
		// Each callback starts the next receive, so one receive stays pending even after an error.
		socketListen.BeginReceive(OnData, null);
		if(bytes.Length > 0)
		{
			lock (threadLock)
			{
				receivedData.Enqueue(new ReceivedData(bytes, remoteEndPoint));
			}
		}
	}

	private void HandleReceivedData()
	{
		// The lock is held for the whole drain, handling included, so OnData blocks on enqueueing
		// until the batch is done.
		lock (threadLock)
		{
			while (receivedData.Count > 0)
			{
				ReceivedData rd = receivedData.Dequeue();
				// Mapping happens before handling, so both saved endpoints and replies use the
				// target address.
				RemoteEndPointReceivedToTarget(ref rd.ipEndPoint);
				HandleData(rd);
			}
		}
	}

	private void HandleData(ReceivedData receivedData)
	{
		// PacketHandler gets the raw bytes, a callback for each decoded envelope and a callback
		// that sends its own reply packets.
		packetHandler.GotData(
			receivedData.bytes,
			(envelope) =>
			{
				bool handled = false;
				Msg msg = envelope.message.msg;
				if (msg == Msg.P2P_PLAYER_JOINED || msg == Msg.P2P_ASK_JOIN)
				{
					// Only the first address seen for a peer is saved; later join messages from
					// the same peer do not replace it.
					if (GetRemoteEndPoint(envelope.sender) == null)
						SaveEndPoint(receivedData.ipEndPoint, envelope.sender);
				}
				else if (msg == Msg.P2P_JOIN_ACCEPTED)
				{
					// The acceptance is held back here; CJoinAccepted passes it on only after
					// every other peer has answered a call.
					StartCoroutine(CJoinAccepted(envelope));
					handled = true;
				}
				if (!handled)
					P2P.localPeer.OnReceiveMessage(envelope);
			},
			(bytes) =>
			{
				// Replies go straight back to the address the datagram came from, whether or not
				// that peer has a saved endpoint.
				EndPoint endpoint = receivedData.ipEndPoint;
				SendPacket(bytes, endpoint, -1);
			}
		);
	}

	/// <summary>
	/// Confirms two-way contact with a peer by resending a numbered call every 0.5 seconds until it
	/// is answered or durTimeOut real seconds pass. The finalizer reports the captured success
	/// flag, which becomes true only once ReceivedCall has removed the number.
	/// </summary>
	IEnumerator KCall(string peerId, float durTimeOut, Action<bool> funcResultSuccess)
	{
		bool success = false;
		KoroutineBehaviour.KoroutineId kId = SetFinalizer(() =>
		{
			funcResultSuccess(success);
		});

		try
		{
			EndPoint endpoint = GetRemoteEndPoint(peerId);
			if (callsWaiting.Count > 254)
			{
				Debug.LogError("CallsWaiting overflow");
			}
			// Takes the lowest free number; for example, with 0, 1 and 3 waiting it picks 2.
			byte callNr = 0;
			while (callNr < byte.MaxValue)
			{
				if (!callsWaiting.Contains(callNr))
					break;
				callNr++;
			}
			callsWaiting.Add(callNr);
			float timeout = Time.realtimeSinceStartup + durTimeOut;
			// With durTimeOut 20 this sends about 40 calls at most; the loop ends early once
			// ReceivedCall removes the number.
			while (callsWaiting.Contains(callNr) && Time.realtimeSinceStartup < timeout)
			{
				packetHandler.SendCall(callNr, endpoint, -1);
				yield return new WaitForSeconds(0.5f);
			}
			// After a timeout the number is freed for reuse, and success stays false.
			if (callsWaiting.Contains(callNr))
			{
				callsWaiting.Remove(callNr);
				yield break;
			}
			success = true;
		}
		finally
		{
			StopKoroutine(kId);
		}
	}


	/// <summary>
	/// PacketHandler calls this with the number of an answered call, which ends KCall's resend
	/// loop; unknown numbers are ignored.
	/// </summary>
	private void ReceivedCall(byte callNr)
	{
		if (callsWaiting.Contains(callNr))
			callsWaiting.Remove(callNr);
	}


	/// <summary>
	/// Message.ob must be a PeersInfo. For each listed peer except the host, the platform
	/// connection is initialised first and then a call is started. For example, with three peers
	/// including the host, two calls run in parallel and OnJoinAccepted follows once both succeed.
	/// </summary>
	IEnumerator CJoinAccepted(Envelope envelope)
	{
		object obPeers = envelope.message.ob;
		PeersInfo peersInfo = (PeersInfo)obPeers;
		int nPeers = peersInfo.GetCount();
		int nCallsWaiting = 0;
		bool callTimedOut = false;
		for (int i = 0; i < nPeers; i++)
		{
			PeerInfo peerInfo = peersInfo.Get(i);
			string otherPeerId = peerInfo.peerId;
			
			if (otherPeerId == hostPeerId)
				continue;

			Platform.current.HandlePlatformPeerInfo(peerInfo.platformSpecific);


			bool success = false;
			yield return StartKoroutine(Platform.current.KInitConnection(otherPeerId, (res) => success = res));
			// A failed platform initialisation ends the routine silently, so OnJoinAccepted is
			// never called for this acceptance.
			if (!success)
				yield break;

			//Don't wait for each call in turn; count the calls still waiting
			nCallsWaiting++;
			void CallResult(bool _success)
			{
				if (_success)
					nCallsWaiting--;
				else
					callTimedOut = true;
			}
			StartKoroutine(KCall(otherPeerId, 20f, CallResult));
		}
		// Waits one frame at a time until all calls have succeeded or any one of them has timed
		// out.
		while(nCallsWaiting > 0 && !callTimedOut)
			yield return null;
		if (callTimedOut)
		{
			Debug.LogError("Connection between non-host players timed out");
			yield break;
		}

		P2P.localPeer.OnJoinAccepted(envelope.message.playerNr, envelope.message.index, obPeers);
	}

}
