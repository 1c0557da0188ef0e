/*
 * Carries peer messages over Steam peer-to-peer networking and addresses peers by converting peer
 * ids to Steam ids. Each DoUpdate reads every pending packet into one shared buffer, handles
 * rejoin requests itself and passes everything else to the local peer. Send serialises an envelope
 * and picks reliable or unreliable delivery by message type.
 */
using System.Collections;
using Steamworks;
using UnityEngine;

public class NetSteam : PeerImplementation
{
	/// <summary>
	/// Sized to P2P.messageBufferSize in Init and reused for every packet, so Init must run before
	/// DoUpdate.
	/// </summary>
	private static byte[] messageBuffer;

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

		messageBuffer = new byte[P2P.messageBufferSize];
	}

	public override void DoUpdate()
	{
		uint sizeMessage;
		CSteamID remote;
		// Keeps reading until no packet is pending, so one update empties the incoming queue.
		while (SteamNetworking.ReadP2PPacket(messageBuffer, (uint)messageBuffer.Length, out sizeMessage, out remote))
		{
			Envelope envelope = Envelope.FromBytes(messageBuffer, false);
			if (envelope.message.msg == Msg.P2P_REJOIN)
			{
				// A rejoin message carries the Steam id as a ulong in message.ob and is handled
				// here instead of by the local peer.
				CSteamID steamId = new CSteamID((ulong)envelope.message.ob);
				PlatformSteam.Rejoin(GameSettings.onlineMode, steamId);
			}
			else
				P2P.localPeer.OnReceiveMessage(envelope);
		}
	}

	public override void ConnectHost(string _hostPeerId)
	{
		P2P.localPeer.TryJoin(_hostPeerId);
	}

	public override void Send(Envelope envelope)
	{
		byte[] buffer = envelope.ToBytes();
		// Oversized envelopes are refused before any Steam call is made.
		if (buffer.Length > P2P.messageBufferSize)
		{
			Debug.LogError("Message " + envelope.message.msg + ": buffer overflow (" + buffer.Length + ")");
			return;
		}
		CSteamID receiver = PlatformSteam.PeerToSteam(envelope.receiver);

		// Only a valid Steam id for an individual user is accepted as a receiver.
		if (!receiver.IsValid() || !receiver.BIndividualAccount())
		{
			Debug.LogError("Receiver '" + envelope.receiver + "' invalid (" + receiver.GetEAccountType() + ")");
			return;
		}
		EP2PSend format;
		switch (envelope.message.msg)
		{
			case Msg.P2P_TIME_ALIGN:
			case Msg.P2P_TIMED:
			{
				format = EP2PSend.k_EP2PSendReliable;
				break;
			}
			case Msg.P2P_SYNC:
			{
				// Sync packets are reliable only when syncPacketSendReliable is set; ping is
				// always unreliable, and every other message is reliable.
				format = syncPacketSendReliable ? EP2PSend.k_EP2PSendReliable : EP2PSend.k_EP2PSendUnreliable;
				break;
			}
			case Msg.P2P_PING:
			{
				format = EP2PSend.k_EP2PSendUnreliable;
				break;
			}
			default:
			{
				format = EP2PSend.k_EP2PSendReliable;
				break;
			}
		}
		if (!SteamNetworking.SendP2PPacket(receiver, buffer, (uint)buffer.Length, format,0))
		{
			Debug.LogError("SendP2PPacket(" + envelope.message.msg + " to " + envelope.receiver + ") failed!");
			// A refused send ends the whole multiplayer session, not just the link to this
			// receiver.
			P2P.Disconnect(DisconnectReason.UNKNOWN_SEND_FAILED);
		}

	}

	public override void RemoveOther(string peerId)
	{
		CSteamID other = PlatformSteam.PeerToSteam(peerId);
		if (other.IsValid())
			CloseConnection(other);
	}

	public override void Destroy()
	{
		foreach (CSteamID other in EOthers())
			CloseConnection(other);
	}

	private void CloseConnection(CSteamID other)
	{
		SteamNetworking.CloseP2PSessionWithUser(other);
	}

	/// <summary>
	/// Yields the Steam id of each non-local player among player numbers 0 to 3 that has a peer
	/// with a valid Steam id.
	/// </summary>
	public static IEnumerable EOthers()
	{
		for (int pNr = 0; pNr < 4; pNr++)
		{
			Player p = Player.Get(pNr);
			if (p.peer != null && !p.isLocal)
			{
				CSteamID other = PlatformSteam.PeerToSteam(p.peer.peerId);
				if(other.IsValid())
					yield return other;
			}
		}
	}
}
