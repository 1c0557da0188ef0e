/*
 * Handles messages for the local participant in a peer-to-peer match: joining a host, sending
 * messages, and reacting to whatever arrives. A caller first attaches a network implementation,
 * then calls DoUpdate each frame to pump it and check the join timeout. Messages addressed to this
 * peer's own id skip the network and go straight into OnReceiveMessage. OnReceiveMessage handles
 * join, sync, ping and frame-timing messages itself and forwards every other type to GameStates.
 * peerStatus moves from OFFLINE to TRYING_TO_JOIN in TryJoin and to JOINED once the host accepts.
 */
using System;
using UnityEngine;
using System.IO;

[System.Serializable]
public class LocalPeer : Peer
{
	[NonSerialized]
	protected PeerStatus peerStatus;

	[NonSerialized]
	protected PeerImplementation networkImplementation;
	/// <summary>
	/// Deadline in Time.time units, set by TryJoin and checked by DoUpdate only while
	/// TRYING_TO_JOIN.
	/// </summary>
	private float timeJoinTimeOut;

	public LocalPeer()
		: base("?", "?")
	{
		this.peerStatus = PeerStatus.OFFLINE;
	}

	public virtual void AddNetworkImplementation(bool isHost = false)
	{
		this.networkImplementation = PeerImplementation.Create(isHost);
	}

	/// <summary>
	/// Pumps the transport first, so a join accept received this frame can change peerStatus before
	/// the timeout is checked.
	/// </summary>
	public void DoUpdate()
	{
		if (this.networkImplementation != null)
		{
			this.networkImplementation.DoUpdate();
		}

		if (peerStatus == PeerStatus.TRYING_TO_JOIN && Time.time > timeJoinTimeOut)
		{
			// Took too long to join. Remove me from the game.
			P2P.RemoveSelf(DisconnectReason.TIMEOUT_JOIN);
		}
	}

	public void TryJoin(string hostPeerId) {
		Debug.Log("Send P2P_ASK_JOIN to " + hostPeerId);
		// The host replies with P2P_JOIN_ACCEPTED or P2P_JOIN_DENIED, which OnReceiveMessage
		// routes to OnJoinAccepted or OnJoinDenied.
		Send(hostPeerId, new Message(Msg.P2P_ASK_JOIN, Assets.versionMpHard, -1, PlayerUnlocks.GetLocal(), -1));
		this.peerStatus = PeerStatus.TRYING_TO_JOIN;

		// Twenty seconds of game time, so a paused or slowed Time.time stretches the wait.
		this.timeJoinTimeOut = Time.time + 20f;
	}

	public virtual void Send(string receiverPeerId, Message message)
	{
		// The envelope records this peer as sender, which the receiver uses for replies such as
		// PONG.
		Envelope envelope = new Envelope(this, receiverPeerId, message);
		// Self-addressed messages are handled at once, inside this call, before Send returns.
		if (this.peerId == receiverPeerId)
		{
			// Message to myself.
			this.OnReceiveMessage(envelope);
		}
		else
		{
			this.networkImplementation.Send(envelope);
		}
	}

	public virtual void Send(string receiverPeerId, Envelope envelope)
	{
		if (this.peerId == receiverPeerId)
		{
			// Message to myself.
			this.OnReceiveMessage(envelope);
		}
		else
		{
			this.networkImplementation.Send(envelope);
		}
	}

	public virtual void SendAll(Message message)
	{
		this.SendOthers(message);
		// Others are sent to before this peer handles its own copy.
		this.Send(peerId, message);
	}

	public virtual void SendOthers(Message message)
	{
		// Send to all including host.
		this.ForAllOthers(delegate(Peer other)
		{
			this.Send(other.peerId, message);
		});
	}

	public virtual void SendToPlayerNr(int receiverPlayerNr, Message message)
	{
		if (this.playerNr == receiverPlayerNr)
		{
			this.Send(this.peerId, message);
		}
		else
		{
			// If the player has no linked peer, the message is dropped without a log.
			Peer other = Player.Get(receiverPlayerNr).peer;
			if (other != null)
			{
				this.Send(other.peerId, message);
			}
		}
	}

	public virtual bool OnAskJoin(string joinerPeerId, int mpVersion, PlayerUnlocks playerUnlocks)
	{
		Debug.LogError("OnAskJoin: this peer (" + this.peerId + ") is not a host");
		// Returns true so OnReceiveMessage does not resend the request; only a host override can
		// return false.
		return true;
	}

	public virtual void OnJoinDenied(DisconnectReason reason)
	{
		Debug.Log("OnJoinDenied(" + reason + ")");
		// A denial that arrives after joining, or when no join was attempted, is only logged.
		if (this.peerStatus == PeerStatus.TRYING_TO_JOIN)
		{
			P2P.RemoveSelf(reason);
		}
	}
		
	public virtual void OnJoinAccepted(int newPlayerNr, int maxPlayersHost, object obPeers)
	{
		// The status guard ignores a second accept, because the status becomes JOINED below.
		if (this.peerStatus == PeerStatus.TRYING_TO_JOIN)
		{
			if (!(obPeers is PeersInfo))
			{
				Debug.LogWarning("LocalPeer: Received P2P_JOIN_ACCEPTED without peer info");
				return;
			}
			PeersInfo peersInfo = (PeersInfo)obPeers;
			int n = peersInfo.GetCount();
			Debug.Log(this.peerId + ": OnJoinAccepted, register host and " + (n - 1) + " others");
			// This peer is linked first, under the player number the host assigned; the host and
			// the other peers follow from the host's list.
			P2P.LinkNewOrExistingPeer(this.peerId, this.peerName, newPlayerNr);
			for (int i = 0; i < n; i++)
			{
				PeerInfo peerInfo = peersInfo.Get(i);
				P2P.LinkNewOrExistingPeer(peerInfo.peerId, peersInfo.Get(i).peerName, peersInfo.Get(i).playerNr);
			}

			// Tell everyone to register me and fetch info about me.
			this.ForAllOthers(delegate(Peer other)
			{
				this.Send(other.peerId, new Message(Msg.P2P_PLAYER_JOINED, newPlayerNr, -1, this.peerName));
			});
			// Create my player and indicate that I am ready.
			GameStates.Send(Msg.MP_PLAYER_CREATED, this.playerNr, -1);

			this.peerStatus = PeerStatus.JOINED;

			// Give NotificationBar message.
			Platform.current.Notify(PlatformNotification.JOINED_HOST);
		}
	}

	/// <summary>
	/// Runs on peers that are already in the match when a newcomer announces itself via
	/// P2P_PLAYER_JOINED.
	/// </summary>
	protected virtual void OnOtherJoined(string otherPeerId, string otherPeerName, int otherPlayerNr)
	{
		P2P.LinkNewOrExistingPeer(otherPeerId, otherPeerName, otherPlayerNr);

		Platform.current.Notify(PlatformNotification.OTHER_JOINED);

		// In case the game has already started.
		GameStates.Send(Msg.MP_PLAYER_CREATED, otherPlayerNr, -1);
		// Asks the game states to bring the newcomer up to date, from this player to the other
		// player.
		GameStates.Send(Msg.MP_PLAYER_CATCH_UP, this.playerNr, otherPlayerNr);
	}

	public virtual void OnOtherLeft(Peer otherPeer)
	{
	}

	public virtual void OnPlayerReady(string peerId)
	{
		Debug.LogError("OnPlayerReady: this peer (" + peerId + ") is not a host");
	}

	/// <summary>Whether this peer and the others, nPlayers of them in all, are in the match and ready.</summary>
	public bool ReadyInMatch(int nPlayers)
	{
		// This peer counts first; for example, with nPlayers 4, if this peer and two others are
		// ready, n is 3 and the result is false.
		int n = (inMatch && ready) ? 1 : 0;
		ForAllOthers(delegate(Peer other)
		{
			if (other.inMatch && other.ready)
			{
				n++;
			}
		});
		return n >= nPlayers;
	}

	public PeerStatus GetPeerStatus()
	{
		return this.peerStatus;
	}

	public string LogStr(string str)
	{
		return Log.TimePrefix() + "peer " + this.peerId + ": " + str;
	}

	public bool OnReceiveMessage(Envelope envelope)
	{
		Message message = envelope.message;
		switch (message.msg)
		{
			case Msg.P2P_ASK_JOIN:
				// A false result makes P2P send the same envelope again.
				if (!this.OnAskJoin(envelope.sender, message.playerNr, (PlayerUnlocks)message.ob))
				{
					P2P.SendAgain(envelope);
				}
				break;
			case Msg.P2P_JOIN_ACCEPTED:
				this.OnJoinAccepted(message.playerNr, message.index, message.ob);
				break;
			case Msg.P2P_JOIN_DENIED:
				this.OnJoinDenied((DisconnectReason)message.index);
				break;
			case Msg.P2P_SYNC:
				if (!Sync.isActive)
				{
					// Sync messages that arrive before sync is active are handed back to P2P to
					// retry, with the argument 5 passed along.
					P2P.instance.RetryReceive(this, envelope, 5);
					return true;
				}
				else if (!Sync.CheckMatchNr(message.index, "sync"))
				{
					break;
				}
				else
				{
					Sync.ReceivedSync(message);
				}
				break;
			case Msg.P2P_PLAYER_JOINED:
				this.OnOtherJoined(envelope.sender, (string)message.ob, message.playerNr);
				break;
			case Msg.P2P_PING:
				// The ping's index is echoed back so the sender can match it in ResolvePing.
				this.Send(envelope.sender, new Message(Msg.P2P_PONG, -1, message.index, null));
				break;
			case Msg.P2P_PONG:
				Peer other = Peer.Get(envelope.sender);
				if (other != null)
				{
					other.ResolvePing(message.index);
				}
				break;
			case Msg.P2P_READY:
				this.OnPlayerReady(envelope.sender);
				break;
			case Msg.P2P_STATE_COMPARE:
				if (Sync.isActive && !Sync.isAwaiting)
				{
					if (P2P.extraDesyncInfo)
					{
						if (!Sync.CheckMatchNr(message.playerNr, "sc"))
						{
							break;
						}
						else
						{
							Sync.CompareState(message.index, message.ob);
						}
					}
					else
					{
						Debug.LogWarning("LocalPeer: Received P2P_STATE_COMPARE but extraDesyncInfo is false");
					}
				}
				break;
			case Msg.P2P_SOON_FRAME:
				// This message carries the game message code in playerNr and the target frame in
				// index; the sender's player number is used when it is scheduled.
				Msg msg = (Msg)message.playerNr;
				Peer soonSender = Peer.Get(envelope.sender);
				if (soonSender == null)
				{
					Debug.LogWarning("LocalPeer: Received P2P_SOON_FRAME from unknown peer " + envelope.sender);
					break;
				}

				// SendAll also delivers to the sender, so this guard keeps the same message from
				// being scheduled twice.
				if (!GameStatesGame.AlreadyWaitingFor(msg))
				{
					Debug.Log(((Msg)message.playerNr) + " at frame " + message.index + "; now at " + GameStatesGame.curFrame);

					if (message.index <= GameStatesGame.curFrame)
					{
						Debug.Log("Should do " + msg + " at frame " + message.index + " but already at frame " + GameStatesGame.curFrame);
						// A target frame that is already past forces a rewind to the frame before
						// it; for example, target 100 while at 105 rewinds to 99, and the message
						// then runs at frame 100.
						Sync.Rewind(message.index - 1, "Should do " + msg + " at frame " + message.index + " but already at frame " + GameStatesGame.curFrame);
					}

					GameStatesGame.SendMessageOnFrame(message.index, new Message(msg, soonSender.playerNr), false);
				}
				break;
			case Msg.P2P_TIMED:
				HandleTimedMessage(message);
				break;
			case Msg.P2P_TIME_ALIGN:
				if (!Sync.CheckMatchNr(message.playerNr, "time"))
				{
					break;
				}
				else
				{
					// The delay travels as whole milliseconds; for example, 1500 becomes 1.5.
					float time = (float)message.index / 1000f;
					P2P.Wait(time);
				}
				break;
			default:
				GameStates.Send(envelope.message);
				break;
		}
		return true;
	}

	/// <summary>
	/// The payload packs the game message code in x and the delay in thousandths in y; the playerNr
	/// and index fields pass through unchanged into the delayed message.
	/// </summary>
	public static void HandleTimedMessage(Message message)
	{
		if (!(message.ob is Vector2i))
		{
			Debug.LogWarning("LocalPeer: Received P2P_TIMED without timing data");
			return;
		}
		Vector2i vector2i = (Vector2i)message.ob;
		Msg msg = (Msg)vector2i.x;
		float time = (float)vector2i.y / 1000f;
		GameStates.SendAfter(time, new Message(msg, message.playerNr, message.index));
	}

	public string GetOtherPeersString()
	{
		string str = string.Empty;
		ForAllOthers(delegate(Peer other)
		{
			str = str + other.playerNr + ", ";
		});
		// Trims the trailing ", "; for example, players 2 and 3 give "others: 2, 3", and no others
		// gives an empty string.
		if (str != string.Empty) {
			str = "others: " + str.Substring(0, str.Length - 2);
		}
		return str;
	}


	public override void LinkToPlayer(int linkPlayerNr)
	{
		base.LinkToPlayer(linkPlayerNr);
		// The base call sets playerNr first, so this marks the player just linked.
		Player.Get(this.playerNr).isLocal = true;
	}

	public PeerImplementation GetNetworkImplementation()
	{
		return this.networkImplementation;
	}

	/// <summary>
	/// Each player's delay is the largest remote ping minus that player's own ping, so players with
	/// faster links wait longer and everyone acts at about the same time.
	/// </summary>
	public void SendAllTimed(Msg msg, int msg_playernr, int msg_index)
	{
		float maxPing = 0f;
		Player.ForAllInMatch(delegate(Player player)
		{
			if (!player.isLocal && player.peer != null && player.peer.ping > maxPing) {
				maxPing = player.peer.ping;
			}
		});
		Player.ForAllInMatch(delegate(Player player)
		{
			// Example: remote pings 0.08 and 0.02 give maxPing 0.08, so the delays in y are 0, 60
			// and, for the local player, 80.
			float myPing = maxPing;
			if (!player.isLocal && player.peer != null)
			{
				myPing -= player.peer.ping;
			}
			Vector2i value;
			value.x = (int)msg;
			value.y = Mathf.FloorToInt(myPing * 1000f);
			this.SendToPlayerNr(player.nr, new Message(Msg.P2P_TIMED, msg_playernr, msg_index, value));
		});
	}

	public virtual void SendAllSoonFrame(Msg msg)
	{
		// Targets 60 frames ahead, which gives peers time to receive the message before the frame
		// arrives.
		int framesAway = 60;
		SendAll(new Message(Msg.P2P_SOON_FRAME, (int)msg, GameStatesGame.curFrame + framesAway));
	}
}
