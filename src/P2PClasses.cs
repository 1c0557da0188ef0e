/*
 * Holds the network data types for peer-to-peer play. PeerImplementation is the abstract transport
 * base that Create attaches to the P2P object as a NetSteam component. Envelope wraps a Message
 * with sender and receiver ids and converts it to and from bytes. Peer tracks one participant, its
 * player slot and a rolling ping average, with PingBusy records marking pings awaiting a reply.
 * PeersInfo and PeerInfo carry the peer list sent with P2P_JOIN_ACCEPTED, and Envelope.ToBytes and
 * FromBytes must keep the same field order for every message type.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public abstract class PeerImplementation : KoroutineBehaviour
{
	public enum NetImplType { UNET, SOCKETS, UUDP, MAX };
	public static NetImplType netImplType = NetImplType.UNET;

	public static bool syncPacketSendReliable = false;

	protected bool isHost;
	protected abstract void Init();
	public abstract void DoUpdate();

	/// <summary>
	/// The role is stored before the subclass Init runs, so that Init can already read isHost.
	/// </summary>
	void Init(bool _isHost) {
		isHost = _isHost;
		Init();
	}

	public virtual void ConnectHost(string peerId) {}
	public virtual void StartSocket() {}
	public virtual bool SocketStarted() { return false; }
 	public abstract void Send(Envelope envelope);
	/// <summary>
	/// d is a cursor into data that an implementation advances past what it writes or reads. The
	/// defaults move nothing and report size 0.
	/// </summary>
	public virtual void WriteSyncData(int[] data, ref int d, string receiver) {}
	public virtual void ReadSyncData(int[] data, ref int d) {}
	public virtual int GetSyncDataSize() { return 0; }
	public virtual void RemoveOther(string peerId) {}
	public virtual void Destroy() {}

	public static PeerImplementation Create(bool isHost) {
		PeerImplementation netImpl = null;
		// The component always goes onto the P2P singleton's object, so P2P.instance must exist
		// first.
		netImpl = P2P.instance.gameObject.AddComponent<NetSteam>();
		netImpl.Init(isHost);
		return netImpl;
	}
}


[Serializable]
public struct Envelope
{
	public string sender;
	public string receiver;
	public int packetNr;
	public Message message;
	
	public Envelope(Peer _sender, string _receiver, Message _message) {
		sender = _sender.peerId;
		receiver = _receiver;
		message = _message;
		// packetNr stays -1 until a transport sets it; it is only written when socketHeader is on.
		packetNr = -1;
	}

	public override string ToString() {
		return sender + ">>" + receiver + ": " + message;
	}

	/// <summary>
	/// Layout is: an optional header of byte0 and packetNr, then sender and receiver as
	/// length-prefixed strings, msg as one byte, playerNr, index, and finally a payload that
	/// depends on msg.
	/// </summary>
	public byte[] ToBytes(bool socketHeader=false, byte byte0=0) {
		using (MemoryStream memStream = new MemoryStream()) {
			using (BinaryWriter writer = new BinaryWriter(memStream)) {
				if (socketHeader) {
					writer.Write(byte0);
					writer.Write(packetNr);	// 5
				}
				writer.Write(sender);	// 20
				writer.Write(receiver);	// 20
				writer.Write((byte)message.msg);	// 1
				writer.Write(message.playerNr);	// 4
				writer.Write(message.index);	// 4
				
				// direct box casting is not allowed, only via Envelope
				switch (message.msg) {
					case Msg.P2P_SYNC:
					case Msg.PEER_SET_SETTINGS:
					case Msg.PEER_SEL_STAGE:
						// A null array is written as count 0, which FromBytes turns back into
						// null, so an empty array arrives as null.
						if (message.ob == null) {
							writer.Write(0);
						} else {
							int[] values = (int[])message.ob;
							// A negative obSize sends the whole array; otherwise only the first
							// obSize values go. For example, obSize 3 on a 10-value buffer writes
							// 4 + 12 bytes.
							int n = message.obSize;
							if (n < 0)
								n = values.Length;
							writer.Write(n);
							for (int i = 0; i < n; i++)
								writer.Write(values[i]);
						}
						break;
					case Msg.P2P_STATE_COMPARE:
						// Writer and reader both skip this payload when extraDesyncInfo is off, so
						// both ends need the same setting.
						if (P2P.extraDesyncInfo) {
							byte[] bytes = (byte[])message.ob;
							writer.Write(bytes.Length);
							for (int i = 0; i < bytes.Length; i++) {
								writer.Write(bytes[i]);
							}
						} else {
							Debug.LogWarning("Envelope: Asked to send P2P_STATE_COMPARE but extraDesyncInfo is false");
						}
						break;
					case Msg.P2P_TIMED:
						Vector2i vec = (Vector2i)message.ob;
						writer.Write(vec.x);
						writer.Write(vec.y);
						break;
					case Msg.P2P_PLAYER_JOINED:
						string nickname = (string)message.ob;
						writer.Write(nickname);
						break;
					case Msg.P2P_REJOIN:
						ulong lastSeed = (ulong)message.ob;
						writer.Write(lastSeed);
						break;
					case Msg.P2P_ASK_JOIN:
						PlayerUnlocks unlocks = (PlayerUnlocks)message.ob;
						unlocks.WriteBytes(writer);
						break;
					case Msg.P2P_JOIN_ACCEPTED:
						PeersInfo peersInfo = (PeersInfo)message.ob;
						peersInfo.WriteBytes(writer);
						break;
					case Msg.PEER_LOBBY_STATE:
						PlayerLobbyState playerLobbyState = (PlayerLobbyState)message.ob;
						playerLobbyState.WriteBytes(writer);
						break;
					default:
						// Message types without a payload write nothing; an object attached to one
						// is logged and not sent.
						if (message.ob != null)	// should not be occupied
							Debug.LogError("Can't turn object for " + message.msg + " into bytes");
						break;
				}
			}
			return memStream.ToArray();
		}
	}

	public static Envelope FromBytes(byte[] bytes, bool socketHeader=false) {
		Envelope envelope = new Envelope();
		using (MemoryStream memStream = new MemoryStream(bytes)) {
			using (BinaryReader reader = new BinaryReader(memStream)) {
				if (socketHeader) {
					// The header byte is consumed without being checked.
					reader.ReadByte();	// shouldn't be needed
					envelope.packetNr = reader.ReadInt32();
				}
				envelope.sender = reader.ReadString();
				envelope.receiver = reader.ReadString();
				envelope.message.msg = (Msg)reader.ReadByte();
				envelope.message.playerNr = reader.ReadInt32();
				envelope.message.index = reader.ReadInt32();
				
				switch (envelope.message.msg) {
					case Msg.P2P_SYNC:
					case Msg.PEER_SET_SETTINGS:
					case Msg.PEER_SEL_STAGE:
					 	int n = reader.ReadInt32();
						// The count is checked against the remaining bytes before allocating. For
						// example, 20 bytes left allow at most 5 values; a larger or negative
						// count throws EndOfStreamException.
						if (n < 0 || n > (memStream.Length - memStream.Position) / sizeof(int))
							throw new EndOfStreamException("Envelope: invalid value count " + n);
						if (n == 0) {
							envelope.message.ob = null;
						} else {
							int[] values = new int[n];
							for (int i = 0; i < n; i++)
								values[i] = reader.ReadInt32();
							envelope.message.ob = values;
						}
						break;
					case Msg.P2P_STATE_COMPARE:
						if (P2P.extraDesyncInfo) {	// received
							n = reader.ReadInt32();
							// The byte count is bounded by the bytes remaining, so a bad length
							// cannot force a large allocation.
							if (n < 0 || n > memStream.Length - memStream.Position)
								throw new EndOfStreamException("Envelope: invalid state size " + n);
							byte[] stateBytes = new byte[n];
							for (int i = 0; i < n; i++) {
								stateBytes[i] = reader.ReadByte();
							}
							envelope.message.ob = stateBytes;
						} else {
							Debug.LogWarning("Envelope: Received P2P_STATE_COMPARE but extraDesyncInfo is false");
						}
						break;
					case Msg.P2P_TIMED:
						Vector2i vec = new Vector2i();
						vec.x = reader.ReadInt32();
						vec.y = reader.ReadInt32();
						envelope.message.ob = vec;
						break;
					case Msg.P2P_PLAYER_JOINED:
						string nickname = reader.ReadString();
						envelope.message.ob = nickname;
						break;
					case Msg.P2P_REJOIN:
						// old rand seed
						ulong lastSeed = reader.ReadUInt64();
						envelope.message.ob = lastSeed;
						break;
					case Msg.P2P_ASK_JOIN:
						envelope.message.ob = PlayerUnlocks.ReadBytes(reader);
						break;
					case Msg.P2P_JOIN_ACCEPTED:
						envelope.message.ob = PeersInfo.ReadBytes(reader);
						break;
					case Msg.PEER_LOBBY_STATE:
						envelope.message.ob = PlayerLobbyState.ReadBytes(reader);
						break;
					default:
						// Types without a payload always get a null object.
						envelope.message.ob = null;
						break;
				}
			}
		}
		return envelope;
	}
}


[Serializable]
public class Peer
{
	public string peerId;
	public string peerName;
	public int playerNr;

	[NonSerialized]
	public float ping;
	/// <summary>
	/// A ring of the last four ping samples; -1 marks an empty slot.
	/// </summary>
	float[] pingsPrev = new float[4];
	int pingsPrevIndex;
	
	[NonSerialized]
	public bool readyToSync = false;

	/// <summary>Set when the peer tells (MP_START_GAME) that its match is set up and it is ready to start.</summary>
	[NonSerialized]
	public bool inMatch;
	[NonSerialized]
	public bool ready;

	[NonSerialized]
	List<PingBusy> pingsBusy;
	[NonSerialized]
	int nPingTimeouts;


	public Peer(string _peerId, string _peerName) {
		peerId = _peerId;
		peerName = _peerName;
		playerNr = -1;
		pingsBusy = new List<PingBusy>(4);
		nPingTimeouts = 0;
		ResetPing();
	}

	/// <summary>
	/// Clears the ring and seeds slot 0 with p (0.08 s by default), so ping starts at p before any
	/// reply.
	/// </summary>
	public void ResetPing(float p=0.08f) {
		for (int i = 0; i < pingsPrev.Length; i++)
			pingsPrev[i] = -1f;
		pingsPrevIndex = 0;
		ping = pingsPrev[0] = p;
	}

	/// <summary>
	/// True once all four slots hold a sample.
	/// </summary>
	public bool GetPingFull() {
		for (int i = 0; i < pingsPrev.Length; i++) {
			if (pingsPrev[i] < 0f)
				return false;
		}
		return true;
	}

	/// <summary>
	/// Player.Get must return a slot here; the player's name is overwritten with peerName.
	/// </summary>
	public virtual void LinkToPlayer(int _playerNr) {
		Debug.Log("LinkToPlayer: Player[" + _playerNr + "] = peer[" + peerId + "]");
		playerNr = _playerNr;
		Player player = Player.Get(playerNr);
		player.peer = this;
		player.name = peerName;
		player.isLocal = false;
	}
	
	public virtual void UnlinkFromPlayer() {
		Debug.Log("UnlinkFromPlayer P"+playerNr);
		Player player = Player.Get(playerNr);
		// The slot is only cleared if it still points to this peer, so a slot already relinked
		// elsewhere is kept. playerNr itself is left unchanged.
		if (player != null && player.peer == this)
			player.peer = null;
		Sync.UpdateLinkedPeers();
	}

	public void ForAllOthers(Action<Peer> funcPeer) {
		// Only the four fixed player slots are scanned, so peers not linked to a player are never
		// visited.
		for (int pNr = 0; pNr < 4; pNr++) {
			Player player = Player.Get(pNr);
			Peer otherPeer = player.peer;
			if (otherPeer != null && otherPeer != this)
				funcPeer(otherPeer);
		}
	}

	public static Peer Get(string peerId) {
		for (int pNr = 0; pNr < 4; pNr++) {
			Player player = Player.Get(pNr);
			if (player.peer != null && player.peer.peerId == peerId)
				return player.peer;
		}
		return null;
	}


	#region Ping/pong


	/// <summary>
	/// The reply is matched newest first and its round-trip time recorded. Outstanding pings
	/// started before the matched one are then discarded. An id that is no longer present, such as
	/// one already counted as timed out, changes nothing.
	/// </summary>
	public void ResolvePing(int pingId) {
		float foundTimeStart = 0f;
		for (int i = pingsBusy.Count - 1; i >= 0; i--) {
			if (pingsBusy[i].id == pingId) {
				PingBusy pb = pingsBusy[i];
				foundTimeStart = pb.timeStart;
				float newPing = Time.time - foundTimeStart;
				ResolvePing(newPing);
				pingsBusy.RemoveAt(i);
				break;
			}
		}
		if (foundTimeStart > 0f) {
			for (int i = pingsBusy.Count - 1; i >= 0; i--) {
				if (pingsBusy[i].timeStart < foundTimeStart)
					pingsBusy.RemoveAt(i);
			}
		}
	}


	/// <summary>
	/// After ResetPing the ring is [0.08, -1, -1, -1] at index 0. A reply of 0.12 goes to index 1,
	/// and only positive samples are averaged, giving ping 0.10. Any reply also clears the timeout
	/// count.
	/// </summary>
	public void ResolvePing(float newPing) {
		int n = pingsPrev.Length;

		pingsPrevIndex += 1;
		if (pingsPrevIndex >= n)
			pingsPrevIndex = 0;
		pingsPrev[pingsPrevIndex] = newPing;

		ping = 0f;
		int nPings = 0;
		for (int i = 0; i < pingsPrev.Length; i++) {
			if (pingsPrev[i] > 0f) {
				ping += pingsPrev[i];
				nPings++;
			}
		}
		if (nPings > 0)
			ping /= nPings;

		nPingTimeouts = 0;
	}
	

	public int AddPing() {
		PingBusy pb = new PingBusy();
		pb.Init();
		pingsBusy.Add(pb);
		return pb.id;
	}


	/// <summary>
	/// While sync is awaiting, the count resets and no timeout is reported. Each outstanding ping
	/// older than PING_TIMEOUT counts once and is removed. The count builds up across calls, so
	/// with PING_TIMEOUT_COUNT 3 the fourth timeout with no reply in between returns true.
	/// </summary>
	public bool IsPingTimeout() {
		if (Sync.isAwaiting) {
			nPingTimeouts = 0;
			return false;
		}
		for (int i = pingsBusy.Count - 1; i >= 0; i--) {
			float waitTime = Time.time - pingsBusy[i].timeStart;
			if (waitTime > P2P.PING_TIMEOUT) {
				nPingTimeouts += 1;
				pingsBusy.RemoveAt(i);
			}
		}
		return nPingTimeouts > P2P.PING_TIMEOUT_COUNT;
	}


	#endregion
}


public struct PingBusy
{
	public int id;
	public float timeStart;
	
	/// <summary>
	/// One static counter serves every peer, so ping ids are unique across all peers.
	/// </summary>
	static int idCount;
	
	public void Init() {
		id = idCount++;
		timeStart = Time.time;
	}
}


[Serializable]
public struct PeersInfo
{
	PeerInfo[] list;

	public PeersInfo(int count) {
		list = new PeerInfo[count];
	}

	public void Set(int index, int playerNr, string peerId, string peerName, string platformSpecific="") {
		list[index].playerNr = playerNr;
		// Every entry is stamped with this build's Assets.versionMpSoft, whichever peer it
		// describes.
		list[index].mpVersionSoft = Assets.versionMpSoft;
		list[index].peerId = peerId;
		list[index].peerName = peerName;
		list[index].platformSpecific = platformSpecific;
	}

	public int GetCount() {
		return list.Length;
	}

	public PeerInfo Get(int index) {
		return list[index];
	}

	public override string ToString() {
		if (list.Length == 0)
			return "{ }";
		string str = String.Empty;
		for (int i = 0; i < list.Length; i++)
			str += list[i].ToString() + ", ";
		// Entries are joined with ", " and the last separator cut, as in "{0 'a' / x [], 1 'b' / y
		// []}".
		return '{' + str.Substring(0, str.Length - 2) + '}';
	}
	
	public void WriteBytes(BinaryWriter writer) {
		int n = list.Length;
		// The count and each playerNr are written as single bytes, so values are limited to 0–255.
		// ReadBytes reads the fields in this same order.
		writer.Write((byte)n);	// 1
		for (int i = 0; i < n; i++) {
			PeerInfo peer = list[i];
			writer.Write((byte)peer.playerNr);
			writer.Write(peer.mpVersionSoft);
			writer.Write(peer.peerId);
			writer.Write(peer.peerName);
			writer.Write(peer.platformSpecific);
		}
	}
	
	public static PeersInfo ReadBytes(BinaryReader reader) {
		int n = reader.ReadByte();
		PeersInfo peers = new PeersInfo(n);
		for (int i = 0; i < n; i++) {
			peers.list[i].playerNr = reader.ReadByte();
			peers.list[i].mpVersionSoft = reader.ReadInt32();
			peers.list[i].peerId = reader.ReadString();
			peers.list[i].peerName = reader.ReadString();
			peers.list[i].platformSpecific = reader.ReadString();
		}
		return peers;
	}
}


[Serializable]
public struct PeerInfo {
	public int playerNr;
	public string peerId;
	public string peerName;
	public string platformSpecific;
	public int mpVersionSoft;

	public override string ToString() {
		return playerNr + " '" + peerName + "' / " + peerId + " [" + platformSpecific + "]";
	}
}
