/*
 * Runs rollback-based network sync for up to four players. DoFrame is the per-frame entry point:
 * it records local input inputDelay frames ahead, sends one peer per call a sync message with its
 * unconfirmed inputs, state crcs and progress counters, and merges received inputs into per-player
 * timelines. It then rolls back and resimulates from the earliest incorrect frame, advances the
 * world and saves its state. Two FrameStatus objects track per peer which input and crc frames
 * were received, confirmed and handled; their minima drive crc comparison, history trimming and
 * host-announced match events. When the slowest peer lags too far or a player drops, the game
 * enters an await state that peers join on receiving its await messages, and all resume from one
 * frame once the host sends a continue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Rewired;
using UnityEngine;
using Debug = UnityEngine.Debug;

//---------------------------------------------------------------------------------------------------------------------

public class Sync
{
	/// <summary>
	/// True in RUNNING, ROLLING_BACK and AWAITING alike, so code gated on it also runs while the
	/// game is frozen in an await.
	/// </summary>
	public static bool isActive { get {return state!=SyncState.OFF;} }
	public static bool isAwaiting { get {return state==SyncState.AWAITING;} }

	public enum SyncState {OFF, RUNNING, ROLLING_BACK, AWAITING}
	/// <summary>
	/// Set only from inside this class; Start and Stop merely raise flags that DoFrame turns into
	/// state changes, while StopNow sets OFF at once.
	/// </summary>
	public static SyncState state { get; private set; }

	//---------------------------------------------------------------------------------------------------------------------

	public static int inputDelay = 0;
	/// <summary>
	/// When true, received crcs are discarded in SyncMaintenance instead of compared.
	/// </summary>
	public static bool ignoreDesyncs = false;

	/// <summary>
	/// AlignTimes acts only on frames divisible by this, i.e. 0, 60, 120 and so on.
	/// </summary>
	public const int TIMEALIGN_EACH_FRAMES = 60;

	//---------------------------------------------------------------------------------------------------------------------

	private static StateHistory stateHistory;
	/// <summary>
	/// Indexed by player number, one per slot up to nPlayers, including the local player.
	/// </summary>
	private static InputTimeline[] inputTimelines;
	/// <summary>
	/// Per-remote-peer bookkeeping; inputs and crcs are buffered here as they arrive and consumed
	/// later during the frame update.
	/// </summary>
	private class OtherInfo
	{
		public Peer peer;
		public FramesInts receivedInput;
		public FramesInts crcsToCheck;
		public int index;
		public bool isAwaiting;
		/// <summary>
		/// Set from the peer's await messages; the host sends a continue only once every remaining
		/// peer reports this as true.
		/// </summary>
		public bool readyToContinue = false;
		/// <summary>
		/// Bitmask of players the peer believes are in the match, in the GetPlayersInMatch layout,
		/// compared against our own mask while awaiting.
		/// </summary>
		public byte playersInMatch;

		public OtherInfo(int _index, Peer _peer)
		{
			index = _index;
			peer = _peer;
			receivedInput = new FramesInts();
			crcsToCheck = new FramesInts();
		}
	}
	/// <summary>
	/// Indexed by player number; the local player's slot and slots of absent or removed peers stay
	/// null, which is how DoesntPlay and IsValidOther tell them apart.
	/// </summary>
	private static OtherInfo[] othersInfo;
	/// <summary>
	/// Progress counters in frame numbers, -1 meaning none yet. receivedFromAll, confirmedByAll and
	/// handledByAll are minima over all live peers, capped at curFrame (or handled for
	/// handledByAll).
	/// </summary>
	private class FrameStatus
	{
		public int receivedFromAll;
		public int confirmedByAll;
		public int handled;
		public int handledByAll;
		/// <summary>
		/// otherReceived is the newest frame we got from a peer; otherConfirmed is the newest of
		/// our frames that peer says it received; otherHandled is the newest frame that peer says
		/// it handled.
		/// </summary>
		public int[] otherReceived;
		public int[] otherConfirmed;
		public int[] otherHandled;

		/// <summary>
		/// Must match the number of ints WriteData writes and ReadData reads.
		/// </summary>
		public const int SYNC_DATA_SIZE = 2;

		/// <summary>
		/// Sizes its arrays from the static nPlayers, so it has to be created after Init has set
		/// nPlayers.
		/// </summary>
		public FrameStatus()
		{
			receivedFromAll = confirmedByAll = handled = handledByAll = -1;
			otherReceived = new int[nPlayers];
			otherConfirmed = new int[nPlayers];
			otherHandled = new int[nPlayers];
			for (int p=0; p<nPlayers; p++)
				otherReceived[p] = otherConfirmed[p] = otherHandled[p] =  -1;
		}

		/// <summary>
		/// Recomputes the minima over live peers. Example: curFrame 100, handled 95, peers with
		/// otherReceived 98 and 90 and otherHandled 93 and 96 gives receivedFromAll 90 and
		/// handledByAll 93.
		/// </summary>
		public void Update()
		{
			receivedFromAll = confirmedByAll = curFrame;
			handledByAll = handled;
			for (int p=0; p<nPlayers; p++)
			{
				if (othersInfo[p]==null)
					continue;
				if (otherReceived[p]<receivedFromAll)
					receivedFromAll = otherReceived[p];
				if (otherConfirmed[p]<confirmedByAll)
					confirmedByAll = otherConfirmed[p];
				if (otherHandled[p]<handledByAll)
					handledByAll = otherHandled[p];
			}
		}

		/// <summary>
		/// Only moves forward, so an older frame passed later leaves handled unchanged.
		/// </summary>
		public void Handled(int frame)
		{
			if (frame>handled)
				handled = frame;
		}

		/// <summary>
		/// The false return lets ReceivedSync drop await messages that are not newer than the last
		/// one from that peer.
		/// </summary>
		public bool Received(int other, int frame)
		{
			if (frame>otherReceived[other])
			{
				otherReceived[other] = frame;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Resets every counter to frame-1 so the next SendSync starts at frame (otherConfirmed+1)
		/// on both sides after an await.
		/// </summary>
		public void Continued(int frame)
		{
			receivedFromAll = confirmedByAll = handled = handledByAll = frame - 1;
			for (int p=0; p<nPlayers; p++)
				otherReceived[p] = otherConfirmed[p] = otherHandled[p] = frame - 1;
		}

		/// <summary>
		/// Sends what we received from that peer, which it stores as its otherConfirmed for us,
		/// followed by our own handled frame.
		/// </summary>
		public void WriteData(int[] data, ref int d, int other)
		{
			data[d++] = otherReceived[other];
			data[d++] = handled;
		}

		public void ReadData(int[] data, ref int d, int other, string tmp)
		{
			if (d>=data.Length-1)
				Debug.LogError("ReadData "+tmp+": "+d+" "+data.Length);
			if (other>=otherConfirmed.Length)
				Debug.LogError("ReadData "+tmp+": "+other+" "+otherConfirmed.Length);
			if (other>=otherHandled.Length)
				Debug.LogError("ReadData "+tmp+": "+other+" "+otherHandled.Length);

			// Values are only taken if larger, so reordered or repeated messages cannot move
			// confirmation backwards.
			int rcfm = data[d++];
			if (rcfm>otherConfirmed[other])
				otherConfirmed[other] = rcfm;
			int rhnd = data[d++];
			if (rhnd>otherHandled[other])
				otherHandled[other] = rhnd;
		}

		public override string ToString()
		{
			return "RChH "+receivedFromAll+" "+confirmedByAll+" "+handled+" "+handledByAll;
		}

		public string ToString(int other)
		{
			return ToString()+" rch"+other+" "+otherReceived[other]+" "+otherConfirmed[other]+" "+otherHandled[other];
		}
	}

	/// <summary>
	/// -1 means no rewind requested; a request is carried out at the next UpdateInput.
	/// </summary>
	private static int shouldRewind = -1;
	private static string shouldRewindContext = string.Empty;

	private const int MAX_BUFFER = 1000;
	/// <summary>
	/// Reused for every outgoing sync message; SendSync refuses to build one larger than MAX_BUFFER
	/// ints.
	/// </summary>
	private static int[] sendData = new int[MAX_BUFFER];
	private static int sendToPlayerNr = 0;

	/// <summary>
	/// Frames at which a burst, a finished game or an aborted game was flagged, -1 when none is
	/// pending; they are announced only once every peer has handled input up to them.
	/// </summary>
	private static int nextBurstFrame;
	private static int gameDoneFrame;
	private static int gameAbortFrame;

	private static int awaitFrame;
	/// <summary>
	/// Requests applied by DoFrame, so state only changes between frame updates.
	/// </summary>
	private static bool doStart, doStop, doAwait, doContinue;

	private static int nPlayers;
	private static int curFrame { get {return GameStatesGame.curFrame;} }

	private static FrameInput curInput;
	/// <summary>
	/// 0 means no rollback is in progress; otherwise the frame the rollback must resimulate up to.
	/// </summary>
	private static int rollingBackFrom;
	public static int nRollbacks;

	/// <summary>
	/// Lag thresholds in frames, measured between curFrame and the handled frames of peers.
	/// </summary>
	private const int AWAIT_WHEN_LATE       = 120; // 2s at 60fps
	private const int DISCONNECT_WHEN_LATE  = 540; // 9s at 60fps

	/// <summary>
	/// Continuing needs handledByAll within 30 frames of curFrame on 5 await updates; the await
	/// gives up after 12 seconds and lasts at least 1 second, both measured with Time.time.
	/// </summary>
	private const int OK_WHEN_LATE          =   30;
	private const int CONTINUE_WHEN_OK      =    5;
	private const float AWAITING_TIMEOUT = 12f;
	private const float AWAITING_MIN      =    1f;
	private static float awaitStartedTime;
	private static bool readyToContinue;
	private static bool sentContinue;
	private static bool isContinuing;
	private static float timeDoContinue;
	/// <summary>
	/// Normal sync messages that arrive during an await once we are ready to continue, replayed
	/// after the continue.
	/// </summary>
	private static List<Message> queuedSyncs;
	private static int nNetworkOkAgain;
	private static bool playerDropped;

	/// <summary>
	/// Messages whose match number differs are dropped by CheckMatchNr; it is incremented on every
	/// continue.
	/// </summary>
	private static int matchNr;

	//---------------------------------------------------------------------------------------------------------------------

	private const int ASSUME_TIMEOUT = 1200;
	/// <summary>
	/// statusInput tracks input frames and statusCrc tracks crc frames, with the same counters and
	/// message fields.
	/// </summary>
	private static FrameStatus statusInput;
	private static FrameStatus statusCrc;

	//---------------------------------------------------------------------------------------------------------------------

	public static void Init()
	{
		Debug.Log(Log.TimePrefix()+"Sync.Init");
		state = SyncState.OFF;

		// how many active players are there?
		for (int p=3; p>=0; p--)
		{
			if (Player.Get(p).inMatch)
			{
				nPlayers = p+1;
				break;
			}
		}
		ignoreDesyncs = false;

		othersInfo = new OtherInfo[nPlayers];
		stateHistory = new StateHistory();
		inputTimelines = new InputTimeline[nPlayers];
		for (int p=0; p<nPlayers; p++)
			inputTimelines[p] = new InputTimeline(p);

		GameStatesGame.SetCurFrame(0);
		statusInput = new FrameStatus();
		statusCrc = new FrameStatus();

		shouldRewind = -1;

		playerDropped = false;

		nextBurstFrame = gameAbortFrame = gameDoneFrame = -1;

		P2P.SetPinging(true, 1, 1);

		doStart = doStop = doAwait = doContinue = false;

		// Only remote peers get an OtherInfo; the copy into p keeps each lambda bound to its own
		// slot number.
		for (int i=0; i<nPlayers; i++)
		{
			int p = i;
			P2P.localPeer.ForAllOthers((Peer other) =>
			{
				if (other.playerNr==p)
					othersInfo[p] = new OtherInfo(p, other);
			});
		}

		nRollbacks = 0;
	}

	/// <summary>
	/// With ConditionalAttribute, calls to these are left out of builds that do not define LL_LOG;
	/// the bodies are empty here anyway.
	/// </summary>
	[Conditional("LL_LOG")]
	public static void FrameLog(string log)
	{
	}

	[Conditional("LL_LOG")]
	public static void FrameLogFlush()
	{
	}

	//---------------------------------------------------------------------------------------------------------------------

	public static void UpdateLinkedPeers()
	{
		for (int i=0; i<nPlayers; i++)
		{
			if (othersInfo[i]!=null)
			{
				if (Player.Get(i).peer==null)
					othersInfo[i] = null;
			}
		}
	}

	public static void Start()
	{
		doStart = true;
	}

	public static void Stop()
	{
		doStop = true;
	}

	public static void StopNow()
	{
		state = SyncState.OFF;
	}

	private static bool DoesntPlay(int i)
	{
		return i!=P2P.localPeer.playerNr && othersInfo[i]==null;
	}

	private static bool IsValidOther(int i)
	{
		return i != P2P.localPeer.playerNr && othersInfo[i] != null;
	}

	public static bool RollingBack()
	{
		return state==SyncState.ROLLING_BACK;
	}

	public static void Rewind(int frame, string context)
	{
		shouldRewind = frame;
		shouldRewindContext = context;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public static void DoFrame()
	{
		// Handled first so a Start takes effect in the same call, while doStop is handled after
		// the update so the current frame still runs.
		if (doStart)
		{
			state = SyncState.RUNNING;
			doStart = false;
		}

		if (isActive)
		{
			Platform.current.OnlineUpdate();
			if (!isAwaiting)
			{
				// An await requested since the last call skips the frame update entirely; the
				// await is entered further down in this call.
				if (!doAwait)
				{
					UpdateInput();
					World.instance.FrameUpdate();
					SaveFrameState();
				}
			}
			else
				UpdateAwait();
		}

		if (doStop) // means game is generally over and things have to be stopped
		{
			state = SyncState.OFF;
			doStop = false;
		}

		if (doAwait)
		{
			Debug.Log("doAwait");
			P2P.CancelWait();

			state = SyncState.AWAITING;
			queuedSyncs = new List<Message>();

			if (awaitFrame<0)
			{
				Debug.LogWarning("starting await with frame "+awaitFrame);
				awaitFrame = 0;
			}
			// Reloads the saved state of the await frame so all peers freeze on a state they have
			// in common.
			stateHistory.LoadFrame(awaitFrame);

			int latestSyncFrame = -1;
			for (int p=0; p<nPlayers; p++)
			{
				OtherInfo info = othersInfo[p];
				if (info==null)
					continue;
				if (latestSyncFrame<statusInput.otherReceived[p])
					latestSyncFrame = statusInput.otherReceived[p];
			}
			// Moves the frame counter forward to the newest frame received from any peer if that
			// is beyond both curFrame and awaitFrame.
			if (latestSyncFrame>curFrame && latestSyncFrame>awaitFrame)
				GameStatesGame.SetCurFrame(latestSyncFrame);

			doAwait = false;
		}

		if (doContinue)
		{
			Debug.Log("doContinue");
			state = SyncState.RUNNING;
			doContinue = false;
			isContinuing = false;

			// Passing continuing=true keeps the await frame's saved state and adds empty local
			// frames for the input delay before play resumes.
			DoRewind(awaitFrame, "continue after await", true);
			for (int i=0; i<nPlayers; i++)
			{
				OtherInfo info = othersInfo[i];
				if (info==null)
					continue;
				// Buffered inputs and crcs refer to the pre-await timeline, so they are discarded;
				// statuses are then reset to awaitFrame-1 before queued syncs are replayed.
				info.receivedInput.Clear();
				info.isAwaiting = false;
				info.crcsToCheck.Clear();
			}
			statusInput.Continued(awaitFrame);
			statusCrc.Continued(awaitFrame);

			ReceiveQueuedSyncs();
			playerDropped = false;
		}
	}

	/// <summary>
	/// The order matters: new inputs must be in the timelines before the rollback check, and the
	/// game's input cache is filled last so it reflects any rollback.
	/// </summary>
	private static void UpdateInput()
	{
		// Saves frame 0 before any input, so a rollback or rewind to the first frame has a state
		// to load.
		if (curFrame==0)
			stateHistory.SaveFrame(curFrame);

		GetAndSendInput();
		RollbackOrRewindIfNeeded();
		SyncMaintenance();
		AlignTimes();
		CacheInputForGame();
	}

	private static void GetAndSendInput()
	{
		int local = P2P.localPeer.playerNr;
		int val = FrameInput.GetFromInputHandler(Player.Get(local));
		// Frames 0 and 1 always record no input.
		if (curFrame<2) // just to avoid problems at start of match when inputs are still happening from previous menu
			val = 0;

		inputTimelines[local].AddInput(curFrame+inputDelay, val);
		SendSync();

		foreach (var otherInfo in othersInfo)
		{
			if (otherInfo==null)
				continue;
			if (otherInfo.receivedInput.Count==0)
				continue;

			ProcessInput(otherInfo);
		}
	}

	/// <summary>
	/// Moves buffered inputs from the peer into its timeline; lastAddedFrame is one past the newest
	/// stored frame, so input for frames before it is ignored.
	/// </summary>
	private static void ProcessInput(OtherInfo otherInfo)
	{
		var inputTimelineOther = inputTimelines[otherInfo.peer.playerNr];

		otherInfo.receivedInput.Handle((int frame, int value) =>
		{
			if (frame<inputTimelineOther.lastAddedFrame)
				return true; // ignore data from the past (shouldn't happen normally)

			inputTimelineOther.AddInput(frame, value);
			inputTimelineOther.lastAddedFrame = frame + 1;
			
			return true;
		});
	}

	/// <summary>
	/// An explicit rewind request wins over rollback for this frame. Otherwise rolls back to the
	/// earliest incorrect frame over all peers, e.g. peers reporting 105 and 110 give a rollback to
	/// 105; -1 from a timeline means nothing is incorrect.
	/// </summary>
	private static void RollbackOrRewindIfNeeded()
	{
		if (shouldRewind!=-1)
		{
			DoRewind(shouldRewind, shouldRewindContext);
			shouldRewind = -1;
		}
		else
		{
			int frame = Int32.MaxValue;
			for (int p=0; p<nPlayers; p++)
			{
				if (othersInfo[p]==null)
					continue;

				int first = inputTimelines[p].GetFirstIncorrectFrame();
				if (first!=-1 && first<frame)
					frame = first;
			}

			if (frame<Int32.MaxValue)
				Rollback(frame, "incorrect frame");
		}
	}

	private static void CacheInputForGame()
	{
		for (int p=0; p<nPlayers; p++)
		{
			if (DoesntPlay(p))
				continue;

			inputTimelines[p].SaveToCache(curFrame);
		}
	}

	private static void SaveFrameState()
	{
		stateHistory.SaveFrame(curFrame);
	}

	/// <summary>
	/// Loads the saved state at frame and resimulates every frame up to the one we were on.
	/// Example: at curFrame 120, Rollback(115) replays frames 115 to 119, saving each state again.
	/// </summary>
	private static void Rollback(int frame, string context)
	{
		state = SyncState.ROLLING_BACK;

		if (rollingBackFrom!=0)
			Debug.LogError("Rollback("+frame+"): rollingBackFrom = "+rollingBackFrom);

		rollingBackFrom = curFrame;

		AudioHandler.RollbackStart();

		stateHistory.LoadFrame(frame);
		GameStatesGame.SetCurFrame(frame);
		
		CheckResetGlobals(frame);

		// clear predicted inputs because we'll be recalculating them
		for (int p=0; p<nPlayers; p++)
		{
			if (othersInfo[p]==null)
				continue;
			inputTimelines[p].ClearPrediction();
		}

		for (int f = curFrame; f<rollingBackFrom; f++)
		{
			CacheInputForGame();
			World.instance.FrameUpdate();
			SaveFrameState();
		}

		rollingBackFrom = 0;
		nRollbacks++;

		state = SyncState.RUNNING;
		AudioHandler.RollbackDone();
	}

	/// <summary>
	/// Sets curFrame to frame before calling Rollback, so rollingBackFrom equals frame and no
	/// frames are replayed: the call only loads the saved state, clears predictions and resets
	/// pending globals. Then all history past the target is removed.
	/// </summary>
	private static void DoRewind(int frame, string context, bool continuing=false)
	{
		Debug.Log("Rewind from "+curFrame+" to frame "+frame+"; continuing: "+continuing);
		GameStatesGame.SetCurFrame(frame);
		Rollback(frame, "rewind " + context);

		if (continuing)
		{
			// When continuing, the saved state of frame itself is kept and input from frame on is
			// dropped; otherwise the state of frame is dropped as well.
			stateHistory.DeleteFramesAfter(frame);
			for (int p=0; p<nPlayers; p++)
			{
				if (DoesntPlay(p))
					continue;

				inputTimelines[p].DeleteFramesAfter(frame-1);
				if (Player.Get(p).isLocal)
					inputTimelines[p].AddEmptyFramesForInputDelay(frame);
				inputTimelines[p].lastAddedFrame = frame;
			}
		}
		else
		{
			stateHistory.DeleteFramesAfter(frame-1);
			for (int p=0; p<nPlayers; p++)
			{
				if (DoesntPlay(p))
					continue;

				inputTimelines[p].DeleteFramesAfter(frame-1);
				inputTimelines[p].lastAddedFrame = frame;
			}
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

	public static bool GetInput(int playerNr, int action, bool newDown)
	{
		// Reads the input cached for the current frame by CacheInputForGame, not the live device.
		if (action==InputAction.NONE) return false;
		return FrameInput.GetAction(inputTimelines[playerNr].GetCachedInput(), action, newDown);
	}

	public static string GetInputDesc(int playerNr)
	{
		return FrameInput.InputToDesc(inputTimelines[playerNr].GetCachedInput());
	}

	//---------------------------------------------------------------------------------------------------------------------

	private static void CheckResetGlobals(int frame)
	{
		if (frame<=nextBurstFrame)
			nextBurstFrame = -1;
		if (frame<=gameDoneFrame)
			gameDoneFrame = -1;
	}

	/// <summary>
	/// Called with handledByAll, so an event is announced only once every peer has handled input up
	/// to its frame and it can no longer be rolled back; only the host sends the announcement.
	/// </summary>
	private static void CheckConfirmGlobals(int frame)
	{
		if (nextBurstFrame>-1 && frame>=nextBurstFrame)
		{
			nextBurstFrame = -1;
			if (P2P.isHost)
				P2P.localPeer.SendAllSoonFrame(Msg.PEER_NEXT_BURST);
		}
		if (gameDoneFrame>-1 && frame>=gameDoneFrame)
		{
			gameDoneFrame = -1;
			if (P2P.isHost)
				P2P.localPeer.SendAllSoonFrame(Msg.PEER_GAME_DONE);
		}
		if (gameAbortFrame>-1 && frame>=gameAbortFrame)
		{
			gameAbortFrame = -1;
			if (P2P.isHost)
				P2P.localPeer.SendAllSoonFrame(Msg.PEER_GAME_ABORT);
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

	public static void NextBurst()
	{
		int curFrame = GameStatesGame.curFrame;
		if (nextBurstFrame==-1 || nextBurstFrame>curFrame)
			nextBurstFrame = curFrame;
	}

	/// <summary>
	/// A done game and an aborted game exclude each other: whichever is flagged first blocks the
	/// other, and repeated calls keep the earliest frame.
	/// </summary>
	public static void GameDone(bool disconnect)
	{
		int curFrame = GameStatesGame.curFrame;
		if (disconnect)
		{
			if (gameDoneFrame>-1)
				return;
			if (gameAbortFrame==-1 || gameAbortFrame>curFrame)
				gameAbortFrame = curFrame;
		}
		else
		{
			if (gameAbortFrame>-1)
				return;
			if (gameDoneFrame==-1 || gameDoneFrame>curFrame)
				gameDoneFrame = curFrame;
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

	private static void CheckAwaitNeeded()
	{
		if (statusInput.handledByAll<(curFrame-AWAIT_WHEN_LATE) || playerDropped)
		{
			if (playerDropped)
				Debug.LogWarning("Starting awaiting because a player dropped");
			StartAwait(statusInput.handledByAll);
		}
	}

	/// <summary>
	/// Frames below 1 are refused. If an await is already requested, only an earlier frame replaces
	/// awaitFrame and nothing else is reset.
	/// </summary>
	private static void StartAwait(int frame)
	{
		if (frame<1)
		{
			Debug.Log("StartAwait: not for frame "+frame);
			return;
		}

		if (doAwait)
		{
			if (frame<awaitFrame)
				awaitFrame = frame;
			return;
		}
		awaitFrame = frame;

		for (int p=0; p<nPlayers; p++)
		{
			OtherInfo info = othersInfo[p];
			if (info==null)
				continue;
			info.readyToContinue = false;
		}

		awaitStartedTime = Time.time;
		readyToContinue = sentContinue = false;
		nNetworkOkAgain = 0;
		doAwait = true;
	}

	/// <summary>
	/// Runs once per DoFrame while awaiting. Checks the overall timeout, drops peers that are far
	/// behind, decides whether we are ready, and lets the host send the continue once every peer is
	/// ready.
	/// </summary>
	private static void UpdateAwait()
	{
		// After a continue is received, only waits for the delay set in ReceivedContinue before
		// doContinue is raised.
		if (isContinuing)
		{
			if (Time.time>timeDoContinue)
				doContinue = true;
			return;
		}

		ScreenGameHud.ShowTrouble(-1f);
		if (Time.time>awaitStartedTime+AWAITING_TIMEOUT)
		{
			P2P.Disconnect(DisconnectReason.TIMEOUT_AWAIT_WINDOW);
			// Pushes the start time out of reach so the timeout disconnects only once.
			awaitStartedTime = Single.MaxValue;
			return;
		}

		for (int p=0; p<nPlayers; p++)
		{
			OtherInfo info = othersInfo[p];
			if (info==null)
				continue;

			// curFrame advances on every await update, so a peer whose handled frame stays still
			// reaches the 540-frame limit and is removed.
			if (statusInput.otherHandled[p]<(curFrame-DISCONNECT_WHEN_LATE))
			{
				Debug.Log("Peer "+info.peer.peerName+" timeout!");
				P2P.RemoveOther(info.index, DisconnectReason.TIMEOUT_AWAIT);
			}
		}

		bool allInAwait = true;
		bool allAgree = true;
		var playersInMatch = GetPlayersInMatch();
		for (int p=0; p<nPlayers; p++)
		{
			OtherInfo info = othersInfo[p];
			if (info==null)
				continue;

			if (info.isAwaiting)
			{
				if (info.playersInMatch != playersInMatch)
					allAgree = false;
			}
			else
				allInAwait = false;
		}

		if (allInAwait)
		{
			if (allAgree && !readyToContinue)
			{
				if (statusInput.handledByAll>(curFrame-OK_WHEN_LATE))
					readyToContinue = (++nNetworkOkAgain >= CONTINUE_WHEN_OK) && Time.time > awaitStartedTime + AWAITING_MIN;
			}
		}

		bool allReadyToContinue = false;
		if (readyToContinue && P2P.isHost)
		{
			allReadyToContinue = true;
			for (int p=0; p<nPlayers; p++)
			{
				OtherInfo info = othersInfo[p];
				if (info==null)
					continue;
				if (!info.readyToContinue)
					allReadyToContinue = false;
			}
		}

		if (allReadyToContinue)
		{
			if (!sentContinue)
			{
				P2P.localPeer.SendAllTimed(Msg.MP_SYNC_CONTINUE, awaitFrame, matchNr);
				sentContinue = true;
			}
		}
		else
		{
			// Until the continue is sent, keeps sending await messages so peers learn our await
			// frame, player mask and readiness.
			SendSync();
			SyncMaintenance();
			AlignTimes();
		}

		// Advancing the frame counter raises the frame range carried by each await message, so
		// receivers see it as newer and accept it.
		GameStatesGame.SetCurFrame(GameStatesGame.curFrame+1);
	}

	/// <summary>
	/// Bit p is set when player p is in the match, e.g. players 0, 1 and 3 give 1+2+8 = 11.
	/// </summary>
	private static byte GetPlayersInMatch()
	{
		return (byte)(
			(Player.Get(0).inMatch ? 1 : 0) +
			(Player.Get(1).inMatch ? 2 : 0) +
			(Player.Get(2).inMatch ? 4 : 0) +
			(Player.Get(3).inMatch ? 8 : 0) );
	}

	/// <summary>
	/// Joins the await if we are not already in or entering one, starting at the earlier of our
	/// frame and the peer's.
	/// </summary>
	private static void HandleAwait(OtherInfo otherInfo, int otherAwaitFrame)
	{
		if (!readyToContinue && !isAwaiting && !doAwait)
			StartAwait(Mathf.Min(curFrame, otherAwaitFrame));

		int pall = GetPlayersInMatch();
		int pi   = otherInfo.playersInMatch;
		if (pall != pi)
		{
			// something is wrong! Check who we're missing and drop that player
			int bit = 1;
			for (int p=0; p<nPlayers; p++)
			{
				// Drops every player we count in but the peer does not, e.g. our mask 11 against
				// the peer's 3 drops player 3.
				if ((pall & bit) > 0  &&  (pi & bit) == 0)
					P2P.RemoveOther(p, DisconnectReason.UNKNOWN_REMOTEDROP);
				bit <<= 1;
			}
		}

		if (otherAwaitFrame<awaitFrame)
		{
			// as there might be a problem where another client has rolled back to an earlier frame than the one we
			// thought we were going to continue with, go back to that one...
			awaitFrame = otherAwaitFrame;
			stateHistory.LoadFrame(awaitFrame);
		}
	}

	/// <summary>
	/// The continue frame travels in the message's playerNr field and the match number in its index
	/// field.
	/// </summary>
	public static void ReceivedContinue(Message message)
	{
		if (!CheckMatchNr(message.index, "cnt"))
			return;
		int frame = message.playerNr;

		if (!isAwaiting)
			return;

		// Incremented before play resumes, so messages still carrying the previous match number
		// are rejected from here on.
		SetMatchNr(matchNr + 1);

		if (awaitFrame != frame)
			Debug.LogError("AwaitFrame changed (incompatible with early rewind)");
		awaitFrame = frame;
		isContinuing = true;
		// Play resumes after the delay that HideTrouble returns, added to the current time.
		timeDoContinue = Time.time + ScreenGameHud.HideTrouble();
	}

	public static void EnqueueSyncDuringAwait(Message message)
	{
		queuedSyncs.Add(message);
	}

	/// <summary>
	/// Messages whose match number no longer matches, such as those stamped before the continue,
	/// are skipped.
	/// </summary>
	public static void ReceiveQueuedSyncs()
	{
		for (int i = 0; i < queuedSyncs.Count; i++)
		{
			Message mess = queuedSyncs[i];
			if (!CheckMatchNr(mess.index, "dq"))
				continue;
			ReceivedSync(mess);
		}
		queuedSyncs.Clear();
	}

	public static void DropPlayer(Player player)
	{
		Debug.Log("DropPlayer: "+player);
		GameStatesGame.instance.SetPlayerDisconnected(player);
		playerDropped = true;
	}

	//---------------------------------------------------------------------------------------------------------------------

	private static void SyncMaintenance()
	{
		statusInput.Handled(statusInput.receivedFromAll);

		if (!isAwaiting)
		{
			CheckAwaitNeeded();
			bool someonesHere = false;
			for (int p=0; p<nPlayers; p++)
			{
				if (othersInfo[p]!=null)
				{
					someonesHere = true;
					break;
				}
			}

			if (someonesHere)
			{
				for (int other=0; other<nPlayers; other++)
				{
					OtherInfo otherInfo = othersInfo[other];
					if (otherInfo==null)
						continue;

					otherInfo.crcsToCheck.Handle((int frame, int value) =>
					{
						if (ignoreDesyncs) // to see what happens after a SYNC but only after it
							return true;

						// Frames at or before statusCrc.handled were already dealt with; a crc is
						// compared only once every peer has handled the input for its frame, and
						// the false return leaves later frames uncompared.
						if (frame<=statusCrc.handled)
							return true;

						if (frame<=statusInput.handledByAll)
						{
							CompareCrc(other, frame, value);
							return true;
						}
						return false;
					});
				}

				statusCrc.handled = statusCrc.receivedFromAll; // sometimes someone wants to compare a frame today, sometimes later... depending on delay; so always indicate "we've handled all frames"

				if (statusCrc.handledByAll>0)
				{
					int deleteTo = statusCrc.handledByAll;
					// If crc confirmation lags more than AWAIT_WHEN_LATE+720 frames (840, 14s at
					// 60fps), history is trimmed up to the frame whose input all have handled
					// anyway, so memory stays bounded; the crcs of the dropped frames go unsent.
					int across = AWAIT_WHEN_LATE + Mathf.CeilToInt(720f);
					if (deleteTo<(curFrame-across))
						deleteTo = statusInput.handledByAll;

					DeleteFramesBefore(deleteTo);
				}
			}
			else
				DeleteFramesBefore(curFrame);

			CheckConfirmGlobals(statusInput.handledByAll);
		}
	}

	/// <summary>
	/// Keeps a margin of 10 frames, e.g. DeleteFramesBefore(300) removes data before frame 290.
	/// </summary>
	private static void DeleteFramesBefore(int frame)
	{
		for (int p = 0; p < nPlayers; p++)
		{
			if (DoesntPlay(p))
				continue;

			inputTimelines[p].DeleteFramesBefore(frame-10);
		}
		stateHistory.DeleteFramesBefore(frame-10);
	}

	//---------------------------------------------------------------------------------------------------------------------

	private static void AlignTimes()
	{
		if (!P2P.isHost || curFrame%TIMEALIGN_EACH_FRAMES!=0)
			return;
     
		float fixedDeltaTime = Time.fixedDeltaTime;
		float[] times = new float[nPlayers];
		for (int p=0; p<nPlayers; p++)
			times[p] = Single.MinValue;
		// Slot 0 starts from curFrame's time; a connected peer in slot 0 replaces it in the loop
		// below.
		times[0] = curFrame*fixedDeltaTime;

		float lowestTime = times[0];
		for (int p=0; p<nPlayers; p++)
		{
			OtherInfo info = othersInfo[p];
			if (info==null)
				continue;

			float otime = statusInput.otherReceived[p] * fixedDeltaTime;
			otime += info.peer.ping*0.5f; // as we'll receive the time at 1x ping...
			times[p] = otime;

			if (otime<lowestTime)
				lowestTime = otime;
		}

		for (int p=0; p<nPlayers; p++)
		{
			if (times[p]==Single.MinValue)
				continue;

			// the idea with the timealign is that it difference is usually due to freezes or spikes in the game, rather than clocks being off.
			// as freezes / spikes usually have durations in the range of seconds, they should be "fixed" in time, rather than running in faster or slower motion

			float align = times[p]-lowestTime;
			align *= 0.75f; // &damping, as measurements tend to vary a lot (especially with spikes)
			if (align<0.02f)
				continue;
			align = Mathf.Min(align, 0.5f); // at most align half a second
			P2P.SendToPlayerNr(p, new Message(Msg.P2P_TIME_ALIGN, matchNr, Mathf.RoundToInt(align*1000), null, -1));
		}
	}

	/// <summary>
	/// Example: curFrame 200 with receivedFromAll 195 gives 5 frames ahead.
	/// </summary>
	public static int GetFramesAhead()
	{
		return curFrame - statusInput.receivedFromAll;
	}

	/// <summary>
	/// A frame already trimmed from history is skipped. On a mismatch, extra desync info sends our
	/// full state to that peer and pauses; otherwise the desync is reported directly.
	/// </summary>
	private static void CompareCrc(int playerNr, int frame, int otherCrc)
	{
		FrameState state = stateHistory.GetFrameState(frame);
		if (state==null)
		{
			Debug.Log("Comparing crc frame "+frame+": don't have FrameState anymore");
			return;
		}

		int crc = state.GetCrc();
		if (crc!=otherCrc)
		{
			Debug.LogWarning("Out of sync with P"+playerNr+" for frame "+frame);
			if (P2P.extraDesyncInfo)
			{
				DebugAskStateCompare(playerNr, frame);
				GameStatesGame.SetTimePause(true);
			}
			else
				P2P.OutOfSync();
		}
	}

	private static void DebugAskStateCompare(int playerNr, int frame)
	{
		FrameState fstate = stateHistory.GetFrameState(frame);
		P2P.localPeer.SendToPlayerNr(playerNr, new Message(Msg.P2P_STATE_COMPARE, matchNr, frame, fstate.GetSendableStateExtensive().GetObject(), -1));
	}

	/// <summary>
	/// Runs on the peer that received a state from DebugAskStateCompare. Logs the state differences
	/// and both players' inputs for frame-1 and frame, then reports the desync whether or not a
	/// difference was found.
	/// </summary>
	public static void CompareState(int frame, System.Object ob)
	{
		FrameState state = stateHistory.GetFrameState(frame);
		if (state==null)
			Debug.Log("Comparing states frame "+frame+": don't have FrameState anymore");
		else
		{
			SendableStateExtensive send = state.GetSendableStateExtensive();
			StateComparison comparison = send.Compare((byte[])ob);
			comparison.ShowResult("Comparing states frame "+frame);

			string log = string.Empty;
			for (int f = frame-1; f<=frame; f++)
			{
				log += "Input frame "+f+":\n";
				for (int i=0; i<nPlayers; i++)
				{
					if (DoesntPlay(i))
						continue;
					log += " - P"+i+": ";

					FrameInput fi = inputTimelines[i].GetInputUnchecked(f);
					if (fi==null)
						log += "data already dropped\n";
					else
						log += FrameInput.InputToDesc(fi.input)+";\n";
				}
				log += "\n";
			}
			Debug.Log(log);
		}

		P2P.OutOfSync();
	}

	//---------------------------------------------------------------------------------------------------------------------

	public static void SetMatchNr(int mnr)
	{
		matchNr = mnr;
	}

	public static bool CheckMatchNr(int mnr, string tmp)
	{
		if (mnr != matchNr)
		{
			return false;
		}
		return true;
	}

	//---------------------------------------------------------------------------------------------------------------------

	private static void SendSync()
	{
		int loc = P2P.localPeer.playerNr;

		int p;
		// Tries up to nPlayers+1 slots starting after the last one used and returns when none is a
		// live remote peer.
		for (p=0; p<=nPlayers; p++) // sending round-robin to others; if always sending to same one, and that one isn't responding, the send buffer will silently fail without notification, resulting in a singled-out P2P break where another peer doesn't receive any messages (so doesn't follow our part)
		{
			sendToPlayerNr = (sendToPlayerNr+1)%nPlayers;
			if (IsValidOther(sendToPlayerNr))
				break;
			if (p==nPlayers)
				return; // no other people in match
		}

		var info = othersInfo[sendToPlayerNr];

		// Resends every frame the peer has not confirmed. Example: otherConfirmed 97, curFrame
		// 100, inputDelay 2 sends frames 98 to 102, so nI is 5.
		int iFrom = statusInput.otherConfirmed[sendToPlayerNr]+1;
		int iTo = curFrame + inputDelay; // don't send to themselves, they said to wait inputDelay frames
		int nI = iTo-iFrom+1;
		if (nI<0)
			Debug.LogError("SendSync: input frames negative; otherConfirmed = "+statusInput.otherConfirmed[sendToPlayerNr]+"  curframe = "+curFrame+"  inputdelay = "+inputDelay);

		// Not earlier than the oldest saved state, since older crcs can no longer be computed.
		int cFrom = Mathf.Max(statusCrc.otherConfirmed[sendToPlayerNr]+1, stateHistory.GetFirstFrame());
		int cTo = statusInput.handledByAll; // don't send crcs to people that haven't confirmed all inputs
		int nC = cTo-cFrom+1;

		int nData;
		if (!isAwaiting)
		{
			nData =
				1 + (nI<=0 ? 0 : 1+nI) +
				1 + (nC<=0 ? 0 : 1+nC) +
				1 + 4 +
				P2P.localPeer.GetNetworkImplementation().GetSyncDataSize();
		}
		else
			nData = 9 + P2P.localPeer.GetNetworkImplementation().GetSyncDataSize();

		if (nData>MAX_BUFFER)
		{
			Debug.LogError("Send data buffer overflow "+nI+" "+nC);
			return;
		}

		int d = 0;
		// Normal layout: nI, then iFrom and nI inputs if nI > 0, nC, then cFrom and nC crcs if nC
		// > 0, then two ints each from statusInput and statusCrc, then the network
		// implementation's data.
		if (!isAwaiting)
		{
			if (nI<0)
				nI = 0;
			sendData[d++] = nI;
			if (nI>0)
			{
				sendData[d++] = iFrom;
				InputTimeline timeline = inputTimelines[loc];
				for (int f=iFrom; f<=iTo; f++)
					sendData[d++] = timeline.GetInputUnchecked(f).input;
			}

			sendData[d++] = nC;
			if (nC>0)
			{
				sendData[d++] = cFrom;
				for (int f=cFrom; f<=cTo; f++)
				{
					if (f<2 && DebugSettings.instance.createFrameLogs)
					{
						string positions = string.Empty;
						Player.ForAllInMatch((pe) =>
						{
							positions += "P"+pe.player.nr+": "+pe.GetPosition().ToString("0.0")+"; ";
						});
					}
					// GetFrameState returns a state here, since cFrom is not below the oldest
					// frame the history keeps.
					sendData[d++] = stateHistory.GetFrameState(f).GetCrc();
				}
			}

			statusInput.WriteData(sendData, ref d, sendToPlayerNr);
			statusCrc.WriteData(sendData, ref d, sendToPlayerNr);
		}
		else
		{
			int pall = GetPlayersInMatch();
			// Await layout: -1 marks an await message, then nI, iFrom, awaitFrame, the player
			// mask, the ready flag, two statusInput ints, then the network data.
			sendData[d++] = -1;
			sendData[d++] = nI;
			sendData[d++] = iFrom;
			sendData[d++] = awaitFrame;
			sendData[d++] = pall;
			sendData[d++] = readyToContinue ? 1 : 0;
			statusInput.WriteData(sendData, ref d, sendToPlayerNr);
		}
		P2P.localPeer.GetNetworkImplementation().WriteSyncData(sendData, ref d, info.peer.peerId);

		P2P.localPeer.Send(info.peer.peerId, new Message(Msg.P2P_SYNC, loc, matchNr, sendData, nData));
	}

	/// <summary>
	/// Reads fields in the order SendSync writes them and finishes by updating both FrameStatus
	/// minima and handing the tail to the network implementation.
	/// </summary>
	public static void ReceivedSync(Message message)
	{
		var pn = message.playerNr;

		// An out-of-range sender is logged only once and ignored; messages from removed peers are
		// ignored silently.
		if (pn<0 || pn>=nPlayers)
		{
			if (!bloepMessageOnce)
				Debug.LogError("Received sync message from player "+pn+" while "+nPlayers+" in match");
			bloepMessageOnce = true;
			return;
		}

		OtherInfo info = othersInfo[pn];
		if (info==null)
			return;

		int[] data = message.ob as int[];
		if (!IsSyncDataComplete(data))
			return;

		int d = 0;
		int nI = data[d++];

		if (nI>=0)
		{
			// A normal sync during an await is kept for replay only if we are already ready to
			// continue; otherwise it is dropped.
			if (isAwaiting)
			{
				if (readyToContinue)
					EnqueueSyncDuringAwait(message);
				return;
			}
			else
			{
				// inputs from peer
				int iSize = nI;
				int iFrom = -1, iTo = -1;
				if (iSize>0)
				{
					iFrom = data[d++];
					iTo = iFrom+iSize-1;
					for (int f=iFrom; f<=iTo; f++)
					{
						int inp = data[d++];
						info.receivedInput.Add(f, inp);
					}
					// Records the newest input frame received from this peer, which is echoed back
					// as its confirmation in our next message.
					statusInput.Received(pn, iTo);
				}

				// crcs from peer
				int cSize = data[d++];
				int cFrom = -1, cTo = -1;
				if (cSize>0)
				{
					cFrom = data[d++];
					cTo = cFrom+cSize-1;
					for (int f=cFrom; f<=cTo; f++)
					{
						int crc = data[d++];
						info.crcsToCheck.Add(f, crc);
					}
					statusCrc.Received(pn, cTo);
				}

				statusInput.ReadData(data, ref d, pn, "statusInput");
				statusCrc.ReadData(data, ref d, pn, "statusCrc");
			}
		}
		else
		{
			int aSize = data[d++];
			int aFrom = data[d++];
			int aTo = aFrom+aSize-1;

			// The await range ends at the sender's curFrame plus delay, so a message that is not
			// newer than the last one is dropped here.
			if (!statusInput.Received(pn, aTo))
				return;

			int awaitFrame = data[d++];
			info.isAwaiting = true;
			info.playersInMatch = (byte)data[d++];
			info.readyToContinue = data[d++]!=0;

			// If the peer is already ready and we are not awaiting, its counters and await frame
			// are ignored, but the status ints are skipped so the network data is read from the
			// right offset.
			if (!info.readyToContinue || isAwaiting)
			{
				statusInput.ReadData(data, ref d, pn, "statusInput(awaiting)");
				HandleAwait(info, awaitFrame);
			}
			else
				d += FrameStatus.SYNC_DATA_SIZE;
		}

		statusInput.Update();
		statusCrc.Update();
		P2P.localPeer.GetNetworkImplementation().ReadSyncData(data, ref d);
	}

	/// <summary>
	/// Checks bounds before ReceivedSync reads anything. Await messages need at least 7 ints after
	/// the marker and a non-negative await frame. Normal messages need room for each announced
	/// input and crc block, a start frame that cannot overflow when the count is added, and 4
	/// trailing status ints. During an await, normal messages pass unchecked because they are only
	/// queued or dropped.
	/// </summary>
	private static bool IsSyncDataComplete(int[] data)
	{
		if (data==null || data.Length<1)
			return false;
		int d = 0;
		int nI = data[d++];
		if (nI<0)
			return data.Length-d >= 5+FrameStatus.SYNC_DATA_SIZE && data[d+2]>=0;
		if (isAwaiting)
			return true;
		if (nI>0)
		{
			if (nI>data.Length-d-1)
				return false;
			int iFrom = data[d];
			if (iFrom<0 || iFrom>Int32.MaxValue-nI)
				return false;
			d += 1+nI;
		}
		if (d>=data.Length)
			return false;
		int nC = data[d++];
		if (nC>0)
		{
			if (nC>data.Length-d-1)
				return false;
			int cFrom = data[d];
			if (cFrom<0 || cFrom>Int32.MaxValue-nC)
				return false;
			d += 1+nC;
		}
		return data.Length-d >= 2*FrameStatus.SYNC_DATA_SIZE;
	}

	/// <summary>
	/// Set once the out-of-range sender error has been logged, so it is not repeated.
	/// </summary>
	private static bool bloepMessageOnce;
}
