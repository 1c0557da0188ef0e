/*
 * Runs the hosting side of a peer session: it opens the host, admits joining peers and coordinates
 * the ready check before a match starts. StartHost takes player slot 0, sets the player limit and
 * opens the host. OnAskJoin then handles one joiner at a time: joinBusy holds that joiner's id
 * until OnOtherJoined or OnOtherLeft clears it, or until its 10 s deadline passes. InitGame,
 * OnPlayerReady and AreAllReady share each peer's readyToSync flag, and SendStartSignal broadcasts
 * the timed start once they agree.
 */
using System;
using System.Net.Sockets;
using UnityEngine;
using System.Collections;

[Serializable]
public class LocalHost : LocalPeer
{
    private HostStatus hostStatus;
    private string joinBusy; // Don't let a second peer to start joining until the first is done
    /// <summary>
    /// Time.time deadline set 10 s after a join is accepted; once it passes, another peer may be
    /// admitted even though joinBusy still names the earlier joiner.
    /// </summary>
    private float joinBusyTimeOut;
    private int maxPlayers;

    public LocalHost()
        : base()
    {
        hostStatus = HostStatus.OFFLINE;
    }

    public virtual void AddNetworkImplementation()
    {
        base.AddNetworkImplementation(true);
    }

    public void StartHost()
    {
        SetHostStatus(HostStatus.ACCEPTING_PLAYERS);
        peerStatus = PeerStatus.HOSTING;
        // Ranked games allow two players and all other modes four; OnAskJoin only searches slots
        // below this limit and SetHostOpen compares against it.
        maxPlayers = 4;
        if (GameSettings.onlineMode == OnlineMode.RANKED) maxPlayers = 2;
        LinkToPlayer(0);

        GameStates.Send(Msg.MP_PLAYER_CREATED, playerNr, -1);

        // Starting empty means the first OnAskJoin is not held back by an earlier joiner.
        joinBusy = String.Empty;
    }

    public HostStatus SetHostOpen(bool open)
    {
        // Example: asking to open with 4 of 4 slots taken still sets NOT_ACCEPTING_PLAYERS, so the
        // returned status can differ from what was asked.
        if (open && GetNPlayers() < maxPlayers) SetHostStatus(HostStatus.ACCEPTING_PLAYERS);
        else SetHostStatus(HostStatus.NOT_ACCEPTING_PLAYERS);

        return hostStatus;
    }
    public void SetHostStatus(HostStatus status)
    {
        // Setting the same status again sends no platform notification.
        if (hostStatus != status)
        {
            hostStatus = status;
            Platform.current.Notify(PlatformNotification.CHANGE_HOST_STATUS, (int)status);
        }
    }


    // Peer

    private int GetNPlayers()
    {
        int nPlayers = 0;
        // Counts all four player slots with a peer attached, regardless of maxPlayers.
        for (int i = 0; i < 4; i++)
        {
            if (Player.Get(i).peer != null) nPlayers++;
        }
        return nPlayers;
    }

    public override bool OnAskJoin(string remotePeerId, int mpVersion, PlayerUnlocks playerUnlocks)
    {
        int freePlayerNr = -1;
        // Picks the lowest empty slot below maxPlayers; a peer that already holds a slot gets true
        // straight away and no second acceptance message.
        for (int i = 0; i < maxPlayers; i++)
        {
            Peer peer = Player.Get(i).peer;
            if (peer == null)
            {
                if (freePlayerNr == -1) freePlayerNr = i; // Possibly join in here
            }
            else if (peer.peerId == remotePeerId) // New joiner already in players array
            {
                return true;
            }
        }

        Debug.Log(peerId + ": OnAskJoin by " + remotePeerId + " with mpVersion " + mpVersion + ", free player nr: " + freePlayerNr + ", my mpVersion " + Assets.versionMpHard + ", my Status: " + hostStatus + (joinBusy != String.Empty ? (joinBusy == remotePeerId ? ", which is odd cause I was already busy with this player" : ", but I'm busy with " + joinBusy + " so will try again later") : String.Empty));
        // Returning false tells the asker to retry later. Example: B asks 3 s after A was accepted
        // and is refused; if B asks 11 s after, it is allowed through with only a log line.
        if (joinBusy != String.Empty && joinBusy != remotePeerId)
        {
            if (Time.time > joinBusyTimeOut) Debug.Log(peerId + ": OnAskJoin -> allowing anyway because " + joinBusy + " hasn't replied for too long");
            else return false; // Try again later
        }

        DisconnectReason reason = DisconnectReason.NONE;
        // Checks run in order, so a closed host reports JOIN_DENIED_CLOSED even if it is also full
        // or the version differs.
        if (hostStatus != HostStatus.ACCEPTING_PLAYERS)
        {
            reason = DisconnectReason.JOIN_DENIED_CLOSED;
        }
        else if (freePlayerNr == -1)
        {
            reason = DisconnectReason.JOIN_DENIED_FULL;
        }
        else if (mpVersion != Assets.versionMpHard)
        {
            reason = DisconnectReason.JOIN_DENIED_VERSION;
        }

        // Accepting claims the joiner for 10 s. The chosen slot and unlocks are sent now, but the
        // player is only counted as joined when OnOtherJoined arrives.
        if (reason == DisconnectReason.NONE)
        {
            // Join accepted:
            joinBusyTimeOut = Time.time + 10f;
            joinBusy = remotePeerId;
            Debug.Log("Busy joining: " + joinBusy);

            Progress.playerUnlocks[freePlayerNr] = playerUnlocks;

            // Entry 0 describes this host; entries 1 onward describe each other peer with its
            // platform info, so the array holds GetNOthers() + 1 entries.
            PeersInfo peersInfo = new PeersInfo(GetNOthers() + 1);
            peersInfo.Set(0, playerNr, peerId, peerName, String.Empty);
            int i = 1;
            ForAllOthers(delegate (Peer otherPeer) {
                peersInfo.Set(i, otherPeer.playerNr, otherPeer.peerId, otherPeer.peerName, Platform.current.GetPlatformPeerInfo(otherPeer));
                i++;
            });

            Send(remotePeerId, new Message(Msg.P2P_JOIN_ACCEPTED, freePlayerNr, -1, peersInfo));
        }
        else
        {
            // Join denied:
            Debug.Log("Join denied; " + reason);

            Send(remotePeerId, new Message(Msg.P2P_JOIN_DENIED, -1, (int)reason));
            // The 0.2 s wait lets the denial be sent before RemoveOther drops the connection.
            GameStates.instance.StartCoroutine(CDisconnectSoon(remotePeerId));
        }

        // True means the request was handled, whether it was accepted or denied.
        return true;
    }
    private IEnumerator CDisconnectSoon(string peerId)
    {
        yield return new WaitForSeconds(0.2f);
        this.GetNetworkImplementation().RemoveOther(peerId);
    }

    public int GetNOthers()
    {
        int n = 0;
        ForAllOthers(delegate (Peer otherPeer) {
            n++;
        });
        return n;
    }

    protected override void OnOtherJoined(string otherPeerId, string otherPeerName, int otherPlayerNr)
    {
        // Only the peer being admitted releases the lock; other peers joining leave it set.
        if (joinBusy == otherPeerId)
        {
            Debug.Log("Busy done joining: " + joinBusy);
            joinBusy = String.Empty; // Other is joined now
        }
        base.OnOtherJoined(otherPeerId, otherPeerName, otherPlayerNr);
    }

    public override void OnOtherLeft(Peer otherPeer)
    {
        // A joiner that leaves before finishing frees the lock, so the next asker need not wait
        // for the timeout.
        if (joinBusy == otherPeer.peerId)
        {
            Debug.Log("Busy stopped joining: " + joinBusy);
            joinBusy = String.Empty; // Other gave up/ is gone
        }
        base.OnOtherLeft(otherPeer);
    }

    public void InitGame()
    {
        // Every other peer must report again through OnPlayerReady; the host counts itself ready.
        ForAllOthers(delegate (Peer otherPeer) {
            otherPeer.readyToSync = false;
        });

        readyToSync = true;
    }

    public override void OnPlayerReady(string remotePeerId)
    {
        Debug.Log(peerId + ": OnPlayerReady by " + remotePeerId);
        Peer.Get(remotePeerId).readyToSync = true;
    }
    public int AreAllReady()
    {
        // Returns the player number of a peer that is not ready (the last one visited), or -1 when
        // all are ready or there are no others.
        int notReady = -1;
        ForAllOthers(delegate (Peer otherPeer) {
            if (!otherPeer.readyToSync) notReady = otherPeer.playerNr;
        });

        return notReady;
    }

    public void SendStartSignal(int framesBetweenPlayersAndBall)
    {
        Debug.Log(Log.TimePrefix() + "Send start signal MP_START_SYNC");
        SendAllTimed(Msg.MP_START_SYNC, -1, framesBetweenPlayersAndBall);
    }
}
