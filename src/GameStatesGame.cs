/*
 * Runs a match from loading to results as one of the GameStates handlers. CNewState fills
 * curGameSettings and the players: random values for the attract sequence that follows INTRO, or
 * the inspector defaults when coming from MENU. CGameIntro then loads the stage, bundles and
 * World, and KGameStart sets up the stage, brings online peers into step, plays the first burst
 * and schedules the ball and player spawns. Messages reach ProcessMsg, which routes them to the
 * game, HUD and pause handlers. Some messages are queued for a frame through SendMessageOnFrame,
 * and FrameUpdate fires them when curFrame reaches that frame. StopGame and KGameDone tear the
 * match down, and GoToResults moves on to GAME_RESULT.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GameStatesGame : GameStatesBase
{
	/// <summary>
	/// Set in Awake through GameStates.CheckSingleton.
	/// </summary>
	public static GameStatesGame instance;
	
	/// <summary>
	/// The default fields are read only when CNewState is entered from MENU. There they overwrite
	/// the player setup and curGameSettings.
	/// </summary>
	public bool defaultUsePoints;
	public bool defaultUseHP = true;
	public bool defaultUseTagging = true;
	public int defaultStocks = 6;
	public int defaultPoints = 3;
	public int defaultTime = 600;
	public int defaultMinSpeed = 8;
	public int defaultEnergy = 4;
	public Stage defaultLevel = Stage.POOL_2D;
	public GameMode defaultGameMode;
	public bool defaultAIOpponents;
	public int defaultAILevel = 1;
	/// <summary>
	/// Indexed by player number. A NONE entry gets a random character, and players whose number is
	/// at or past the array length are passed false to JoinMatch.
	/// </summary>
	public Character[] defaultCharacters = new Character[4];
	public CharacterVariant defaultSkin;
	/// <summary>
	/// _SELECTION_MAX means "not set". Any other value overrides curGameSettings.ballType in the
	/// MENU path.
	/// </summary>
	public BallType ballType = BallType._SELECTION_MAX;
	
	public static ChallengeSpecial challengeSpecial = ChallengeSpecial.NONE;
	/// <summary>
	/// Added to only during GAME while World.state is ACTIVE. It is reset to 0 when GAME starts
	/// fresh rather than resuming from pause.
	/// </summary>
	public static float timePlaying;
	/// <summary>
	/// Holds the last value passed to SetTimeScale.
	/// </summary>
	public static float timeScale;
	
	/// <summary>
	/// A message waiting for a given frame. Repeatable entries stay queued after they fire and are
	/// dropped only once they are more than 1000 frames old.
	/// </summary>
	class FrameMessage {
		public int frame;
		public Message message;
		public bool repeatable;
		
		public FrameMessage(int _frame, Message _message, bool _repeatable) {
			frame = _frame;
			message = _message;
			repeatable = _repeatable;
		}
	}
	
	/// <summary>
	/// Written only by SetCurFrame, which moves ControlledRandom to the same frame as well.
	/// </summary>
	static int mCurFrame;
	/// <summary>
	/// Recomputed on every CNewState. It is true only when the previous state was INTRO.
	/// </summary>
	public static bool attractSequence;
	public static int highestBallSpeed;
	public static int timesTaunted;
	
	/// <summary>
	/// Captured from GameSettings.current at the start of every CNewState. All reads and writes of
	/// match settings in this class go through it.
	/// </summary>
	static GameSettings curGameSettings;
	/// <summary>
	/// Static and shared by every caller of SendMessageOnFrame. StopGame empties it.
	/// </summary>
	static List<FrameMessage> frameMessages = new List<FrameMessage>();
	ScreenGameHud screenHud;
	ScreenGamePause screenPause;
	ScreenPlayersSettings screenSettings;
	/// <summary>
	/// Only NextBurst increments it. The value is passed to the HUD intro and burst displays.
	/// </summary>
	int burstNr;
	/// <summary>
	/// UpdateState and the GAME_PAUSE message both require this flag. KGameDone clears it, so a
	/// match that is ending cannot be paused.
	/// </summary>
	public bool pauseAllowed;
	bool pauseRequested;
	/// <summary>
	/// Set by MP_ALL_READY. KGameStart waits on it, and StopGame clears it.
	/// </summary>
	bool gotAllReady;
	// The host numbers its matches; MP_ALL_READY hands the number to every peer.
	static int matchNr;
	
	KoroutineBehaviour.KoroutineId kUpdatePlayerInfos;
	/// <summary>
	/// GameDone and GameTimeOut also store their KGameDone id here. That is why CExitState and
	/// CAbortState, which stop kGameStart, also stop an end-of-match sequence that is running.
	/// </summary>
	KoroutineBehaviour.KoroutineId kGameStart;
	KoroutineBehaviour.KoroutineId kFirstBurst;
	KoroutineBehaviour.KoroutineId kNextBurst;
	
	
	/// <summary>
	/// True in a challenge marked BOSS, or in story mode when the story comic reports a boss event.
	/// </summary>
	public static bool isBossFight
	{ get {return (GameSettings.isChallenge && challengeSpecial == ChallengeSpecial.BOSS) ||
				  (GameSettings.isStory && GameStatesStoryComic.IsBossEvent()); }}
	
	public static bool isShadowFight
	{ get {return GameSettings.isChallenge && challengeSpecial == ChallengeSpecial.SHADOW; }}
	 
	public static int curFrame {
		get {return mCurFrame;}
	}
	
	/// <summary>
	/// Hides the intro, burst and end-of-game HUD animations. It does not change the frames at
	/// which spawns are scheduled.
	/// </summary>
	bool skipTitleAnimations
	{ get {return DebugSettings.instance.skipMatchIntro || attractSequence; }}
	
	
	void Awake() {
		GameStates.CheckSingleton(this, ref instance);
	}
	

	/// <summary>
	/// Configures players and settings for the entry source first, then acts on the target state.
	/// GAME_INTRO and GAME may wait on loading coroutines before returning.
	/// </summary>
	public override IEnumerator CNewState(GameState oldState, GameState newState) {

		curGameSettings = GameSettings.current;
		attractSequence = oldState == GameState.INTRO;
		
		if (attractSequence) {
			var players0To3 = false;
			
			GameSettings.Reset();
			// The roll gives 1v1 with chance 0.5, TEAM with chance 0.5 × 0.4 = 0.2, and STRIKERS
			// with chance 0.3. FREE_FOR_ALL and VOLLEYBALL are never picked here.
			curGameSettings.gameMode = UnityEngine.Random.value < 0.5f ? GameMode._1v1 : UnityEngine.Random.value < 0.4f ? GameMode.TEAM : GameMode.STRIKERS;
			curGameSettings.usePoints = true;
			// A chained assignment that sets both pointsInfinite and timeInfinite to true.
			curGameSettings.pointsInfinite = curGameSettings.timeInfinite = true;
			curGameSettings.stocks = 20;
			curGameSettings.stage = StageHandler.GetRandomStage(false);
			// 2 or 4 players with even odds, except that TEAM always uses 4.
			var nPlayers = UnityEngine.Random.value < 0.5f ? 4 : 2;
			if (curGameSettings.gameMode == GameMode.TEAM) {
				nPlayers = 4;
			}
			curGameSettings.ballType = BallType.REGULAR;
			// STRIKERS rolls beach or gravity 50/50. Every other mode keeps the regular ball.
			if (curGameSettings.gameMode == GameMode.STRIKERS) curGameSettings.ballType = UnityEngine.Random.value < 0.5f ? BallType.BEACH : BallType.GRAVITY;
			// HP is on in about 70% of attract matches.
			curGameSettings.useHP = UnityEngine.Random.value < 0.7f;
			
			Player.ResetAll();
			Player.ForAll(player=>{
				// Players numbered below nPlayers join the match. The others are passed false.
				player.JoinMatch(player.nr < nPlayers, "---");
				player.characterSelected = player.GetRandomCharacter(true);
				if (players0To3) player.characterSelected = (Character)player.nr;
				player.variant = player.GetVariantRandom(true);
				player.isAI = true;
				player.aiLevel = 5;
				
				// With 4 players, nr/2 gives teams 0,0,1,1. With 2 players, nr%2 gives 0,1. In 1v1
				// and FREE_FOR_ALL each player is alone on the team matching its number.
				switch (curGameSettings.gameMode) {
					case GameMode.FREE_FOR_ALL:
					case GameMode._1v1: {
						player.team = (Team)player.nr;
						break;
					}
					case GameMode.TEAM:
					case GameMode.STRIKERS: {
						if (nPlayers>2) {
							player.team = (Team)(player.nr/2);
						}
						else {
							player.team = (Team)(player.nr%2);
						}
						break;
					}
					case GameMode.VOLLEYBALL: {
						if (nPlayers>2) {
							player.team = (Team)(player.nr/2);
						}
						else {
							player.team = (Team)(player.nr%2);
						}
						break;
					}
				}
			});
		}
		if (oldState == GameState.MENU) {
			Player.ForAll(player=>{
				int i = player.nr;
				if (defaultCharacters.Length>i && defaultCharacters[i]!=Character.NONE) {
					player.characterSelected = defaultCharacters[i];
				}
				else {
					player.characterSelected = player.GetRandomCharacter(null);
				}
				if (defaultAIOpponents) {
					// With AI opponents, player 0 takes every controller and the others get none.
					player.controller = i==0 ? Controller.all : Controller.none;
				}
				else {
					// The second argument is true on platforms without mouse and keyboard.
					player.controller = Controller.FromNr(i, !Platform.current.hasMouseKeyboard);
				}
				player.variant = defaultSkin;
				// A _MAX skin means each player gets a random variant.
				if (player.variant == CharacterVariant._MAX) {
					player.variant = player.GetVariantRandom(false);
				}
				player.JoinMatch(i<defaultCharacters.Length, "---");
				// Player 0 keeps its own isAI and aiLevel. Only players 1 and up take the AI
				// defaults.
				if (i>0) {
					player.isAI = defaultAIOpponents;
					player.aiLevel = defaultAILevel;
				}
				// In team modes, players 0 and 1 form team 0 and players 2 and 3 form team 1.
				if (defaultGameMode==GameMode.VOLLEYBALL || defaultGameMode==GameMode.STRIKERS ||
					defaultGameMode==GameMode.TEAM) {
					player.team = (Team)(i<2 ? 0 : 1);
				}
			});

			// The settings below are written after Reset, so they replace whatever Reset left in
			// place.
			GameSettings.Reset();
			
			curGameSettings.gameMode = defaultGameMode;

			curGameSettings.usePoints = defaultUsePoints;
			curGameSettings.useHP = defaultUseHP;
			curGameSettings.ballTagging = defaultUseTagging;
			curGameSettings.stocks = defaultStocks;
			curGameSettings.points = defaultPoints;
			curGameSettings.time = defaultTime;
			curGameSettings.stage = defaultLevel;
			if (ballType != BallType._SELECTION_MAX) curGameSettings.ballType = ballType;
			curGameSettings.minSpeed = defaultMinSpeed;
			curGameSettings.energy = defaultEnergy;
		}
		
		
		
		switch (newState) {
			case GameState.GAME_INTRO: {
				
				UIInput.SetControl(UIControl.NONE);

				// A move from GAME_PAUSE to GAME_INTRO is the restart path (Msg.START while
				// paused). It forces the stage to reload even when that stage is already loaded.
				var reload_scene = oldState == GameState.GAME_PAUSE;
				yield return StartCoroutine(CGameIntro(reload_scene));
				break;
			}
			case GameState.GAME: {
				
				UIInput.SetControl(UIControl.NONE);
				
				// Resuming only sends a notification. The match koroutines started earlier keep
				// running.
				if (oldState == GameState.GAME_PAUSE) {
					Platform.current.Notify(PlatformNotification.MATCH_RESUMED);
				}
				else {
					highestBallSpeed = 0;
					timesTaunted = 0;
					timePlaying = 0;
					if (!attractSequence) {
						Platform.current.Notify(PlatformNotification.MATCH_STARTED);
						if (GameSettings.isOnline)
							Platform.current.Notify(PlatformNotification.MP_ROUND_STARTED);
					}
					// Entering GAME without passing through GAME_INTRO runs the loading sequence
					// inline before the match starts.
					if (oldState != GameState.GAME_INTRO) {
						yield return StartCoroutine(CGameIntro(false, true));
					}
					StartKoroutine(KGameStart(), out kGameStart);
				}
				break;
			}
			case GameState.GAME_PAUSE: {
				AudioHandler.DuckMusic(true);
				
				// The HUD is hidden while the pause screen is open. CExitState shows it again when
				// leaving GAME_PAUSE.
				screenHud.SetActive(false);
				screenHud.enabled = true;
				
				screenPause = UIScreen.Open(ScreenType.GAME_PAUSE, 1) as ScreenGamePause;
	
				UIInput.SetControl(UIControl.ALL_CONTROL);
	
				// Restart is hidden for tutorial, challenge and online matches.
				if (curGameSettings.gameMode == GameMode.TUTORIAL || GameSettings.isChallenge || GameSettings.isOnline) {
					screenPause.SetRestartHidden();
				}
				
				// Online, the world is not paused, so it keeps stepping with the other peers.
				// Offline, the world and background freeze.
				if (!GameSettings.isOnline) SetTimePause(true);
				
				Platform.current.Notify(PlatformNotification.MATCH_PAUSED);

				break;
			}
		}
		
		yield return null;
	}

	
	public override IEnumerator CExitState(GameState oldState, GameState newState) {
		if (oldState == GameState.GAME_PAUSE) {
			AudioHandler.DuckMusic(false);
			
			if (screenPause != null) UIScreen.Close(screenPause);
			screenPause = null;
			if (!GameSettings.isOnline) SetTimePause(false);
			screenHud.SetActive(true);
			
			UIInput.SetControl(UIControl.NONE);
		}
		
		// Leaving GAME for anything other than pause or results (and outside attract) reports the
		// match ended with argument 3. GoToResults sends its own 0 or 1 instead.
		if (oldState == GameState.GAME && newState!=GameState.GAME_PAUSE && newState!=GameState.GAME_RESULT &&
			!attractSequence) {
			Platform.current.Notify(PlatformNotification.MATCH_ENDED, 3);
			Platform.current.Notify(PlatformNotification.MP_ROUND_ENDED, 3);
		}
		// Only GAME↔GAME_PAUSE moves keep the match alive. Any other target stops the start or end
		// koroutine and tears the match down.
		if (newState!=GameState.GAME && newState!=GameState.GAME_PAUSE) {
			if (kGameStart.IsRunning()) StopKoroutine(kGameStart, true);
			
			StopGame();
			
			// Removes a Tutorial component from the GameStates object if one is attached.
			if (GameStates.instance.gameObject.GetComponent<Tutorial>()!=null) Destroy(GameStates.instance.gameObject.GetComponent<Tutorial>());
		}
		yield break;
	}
	
	/// <summary>
	/// Tears down the match, restores the menu stage, and then drops the online session if there is
	/// one.
	/// </summary>
	public override IEnumerator CAbortState(GameState state) {
		if (kGameStart.IsRunning()) StopKoroutine(kGameStart, true);

		StopGame();
		
		yield return StartCoroutine(CClearWorld());
		
		if (GameSettings.isOnline) P2P.Disconnect(DisconnectReason.STATE_ABORTED);
	}
	
	protected override void OnDestroy () {
		base.OnDestroy();
	}

	/// <summary>
	/// Called from exit, abort, restart, quit and disconnect paths. It empties the frame queue,
	/// stops bursts, tutorial and sync, resets peer readiness, deactivates the rules and ends any
	/// World.
	/// </summary>
	void StopGame() {
		if (frameMessages!=null) frameMessages.Clear();
		if (kNextBurst.IsRunning()) StopKoroutine(kNextBurst, true);

		Tutorial.Abort();
		
		if (GameSettings.isOnline) Sync.StopNow();
		// The next match starts with every peer telling again that it is in and ready.
		gotAllReady = false;
		Player.ForAll(player=>{ if (player.peer != null) player.peer.inMatch = player.peer.ready = false; });

		// Once the rules are INACTIVE, queued GAME_SPAWN_BALL and GAME_RESPAWN_DEAD_PLAYERS
		// messages, and a waiting CAddTrainingPlayer, do nothing.
		Rules.isActive = ActivityState.INACTIVE;
		
		if (World.instance != null) EndWorld();
	}

	/// <summary>
	/// Switches back to the menu stage only when a game stage is loaded. It then marks no game
	/// stage loaded, so the next CGameIntro loads its stage again.
	/// </summary>
	public IEnumerator CClearWorld() {
		Player.ForAll(player=>{
		});

		if (StageHandler.gameStageLoaded != Stage.NONE) {
			yield return StartCoroutine(GameStatesMenu.CLoadMenuStage(this, true));
			StageHandler.gameStageLoaded = Stage.NONE;
		}
	}
	

	public override void UpdateState(GameState state) {
		if (state==GameState.GAME) {
			if (World.state==ActivityState.ACTIVE)
				timePlaying += Time.deltaTime;
			
			// The polled pause request works only offline and outside the attract sequence. The
			// GAME_PAUSE message path checks only pauseAllowed.
			if (GameStates.pauseRequested && !GameSettings.isOnline && pauseAllowed && !attractSequence) {
				GameStates.Set(GameState.GAME_PAUSE);
			}
		}
	}
	
	/// <summary>
	/// Adds a copy of another player's character and team. It advances one variant past the source
	/// player's variant so the two can be told apart. The copy spawns at a random point and joins
	/// the match.
	/// </summary>
	IEnumerator CAddTrainingPlayer(Player player, Controller controller, Player copyFromPlayer) {
		player.Reset();
		player.character = copyFromPlayer.character;
		player.controller = controller;
		player.variant = copyFromPlayer.variant;
		player.variant = player.GetVariantNext(1);
		player.team = copyFromPlayer.team;
		
		yield return BundleHandler.CLoadBundle(player.character, true);
		
		PlayerHandler.instance.AddPlayer(player);
		player.playerEntity.Spawn();
		player.playerEntity.SetPosition(World.instance.GetRandomSpawnPoint());
		World.instance.AddEntity(player.playerEntity);
		
		player.JoinMatch(true, "---");
		
		while (kFirstBurst.IsRunning()) yield return null;
		if (Rules.isActive==ActivityState.INACTIVE) yield break;
		// Restarts the HUD player-info koroutine with the new count of joined players.
		StopKoroutine(kUpdatePlayerInfos, true);
		int nPlayers = Player.nPlayersJoinedMatch;
		StartKoroutine(screenHud.KUpdatePlayerInfos(nPlayers), out kUpdatePlayerInfos);
	}

	/// <summary>
	/// Frame number and random stream move together, so random draws depend only on the frame.
	/// </summary>
	public static void SetCurFrame(int frame) {
		mCurFrame = frame;
		ControlledRandom.SetFrame(frame);
	}
	
	/// <summary>
	/// Disconnect messages are handled in every state while online. Match-stop messages are handled
	/// only during GAME and GAME_PAUSE. Everything else is routed by state.
	/// </summary>
	public override bool ProcessMsg(GameState state, Message message) {
		if (message.msg == Msg.MP_DISCONNECTED && GameSettings.isOnline) {
			var reason = (DisconnectReason)message.index;
			
			// A PLAYER_LEFT disconnect with playerNr -1 shows nothing. The world is still stopped
			// below.
			if (message.playerNr==-1 && reason==DisconnectReason.PLAYER_LEFT) {
				//ignore
			}
			else {
				if (screenPause != null) {
					UIScreen.Close(screenPause, ScreenTransition.NONE);
					screenPause = null;
				}
				UIScreen.SetLoadingScreen(false, false);
				var message1 = TextHandler.Get("MSG_HEADER_ONLINE");
				var message2 = P2P.GetDisconnectMessage((DisconnectReason)message.index, message.playerNr);
				GoToResults(true, message1, message2, true);
			}
			SetTimeWorldStop();
			return true;
		}
		
		// Losing the platform connection skips the results screen and jumps straight to the main
		// menu.
		if (message.msg == Msg.MP_PLATFORM_DISCONNECTED && GameSettings.isOnline && message.index == (int)DisconnectReason.PLATFORM_DISCONNECTED) {
			var message2 = P2P.GetDisconnectMessage(DisconnectReason.PLATFORM_DISCONNECTED, -1);
			GameStatesMenu.JumpTo(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, false, TextHandler.Get("MSG_HEADER_ONLINE"), message2);
			return true;
		}
		
		if (state==GameState.GAME || state==GameState.GAME_PAUSE) {
			if (message.msg == Msg.PEER_GAME_STOP) {
				// Index 100 is the restart code the host sends from ProcessMsgPause. Any other
				// index is the number of the player who quit, as sent on QUIT.
				if (message.index == 100) {
					StopGame();
					GameStates.Set(GameState.GAME_INTRO);
				}
				else StartCoroutine(CQuitGame(message.index));
				return true;
			}
		}
		
		switch (state) {
			case GameState.GAME_INTRO: {
				switch (message.msg) {
				case Msg.START:
					GameStates.Set(GameState.GAME);
					break;
				}
				break;
			}
			
			case GameState.GAME: {
				ProcessMsgGame(state, message);
				return ProcessMsgGameUI(state, message);
			}
			
			// Online, game messages are still processed while paused, because the simulation does
			// not stop.
			case GameState.GAME_PAUSE: {
				if (GameSettings.isOnline) ProcessMsgGame(state, message);
				return ProcessMsgPause(state, message);
			}
		}
		
		return true;
	}
	
	bool ProcessMsgGame(GameState state, Message message) {
		switch (message.msg) {
		// Marks the sending peer ready. KGameStart resends MP_START_GAME until ReadyInMatch
		// reports every player in the match.
		case Msg.MP_START_GAME: {
			Player player = Player.Get(message.playerNr);
			if (player != null && player.peer != null) {
				player.peer.inMatch = player.peer.ready = true;
			}
			break;
		}
		// The index carries the host's matchNr, which gives every peer the same number for Sync.
		case Msg.MP_ALL_READY:
			gotAllReady = true;
			Debug.Log("MP_ALL_READY   matchnr "+message.index+"   ishost "+P2P.isHost);
			Sync.SetMatchNr(message.index);
			break;
			
		case Msg.MP_START_SYNC:
			Debug.Log(Log.TimePrefix()+"Sync... START!!");
			Sync.Start();
			SpawnPlayers();
			// The index is the number of frames ahead at which the ball spawns.
			var frame_delta = message.index;
			SendMessageOnFrame(curFrame + frame_delta, Msg.GAME_SPAWN_BALL, true);
			break;
		
		case Msg.GAME_SPAWN_BALL:
			// Ignored once the rules are inactive, so a spawn queued before the match ended does
			// nothing.
			if (Rules.isActive==ActivityState.INACTIVE) break;
			GameCamera.instance.ActivateMovement(true);
			if (Rules.current.ShouldSpawnBall()) BallHandler.instance.SpawnBall(0);
			World.SetTimeRunning(true);
			
			Rules.current.GameStarted();

			World.instance.NoRollbacks();
			break;
			
		case Msg.GAME_TIMER_OFF:
			SetTimeRunning(false, true);
			break;
		
		case Msg.GAME_ACTIVATE_KO_CAMERA:
			World.instance.ActivateKOCamMode(message.playerNr);
			break;
			
		case Msg.GAME_RESPAWN_DEAD_PLAYERS:
			if (Rules.isActive==ActivityState.INACTIVE) break;
			SpawnPlayers();
			break;
			
		case Msg.PEER_NEXT_BURST:
			NextBurst();
			break;
			
		case Msg.PEER_GAME_DONE:
			GameDone(false);
			break;
			
		case Msg.PEER_GAME_ABORT:
			GameDone(true);
			break;
		
		case Msg.GAME_TIMEOUT:
			GameTimeOut();
			break;

		// Stops sync, closes any pause screen, freezes time, hands the UI full control, and shows
		// the out-of-sync error on the results screen.
		case Msg.MP_OUT_OF_SYNC:
			Sync.Stop();
			if (screenPause != null) {
				UIScreen.Close(screenPause, ScreenTransition.NONE);
				screenPause = null;
			}
			SetTimePause(true);
			UIInput.SetControl(UIControl.ALL_CONTROL);
			GoToResults(true, TextHandler.Get("MSG_HEADER_ONLINE"), TextHandler.Get("MSG_OOS"), true);
			break;
		
		case Msg.MP_SYNC_CONTINUE:
			Sync.ReceivedContinue(message);
			break;
		}

		return true;
	}
	
	bool ProcessMsgGameUI(GameState state, Message message) {
		switch (message.msg) {
		case Msg.GAME_PAUSE:
			if (pauseAllowed) GameStates.Set(GameState.GAME_PAUSE);
			break;
		}
		
		return true;
	}
	
	bool ProcessMsgPause(GameState state, Message message) {
		switch (message.msg) {
		
		// Closes the settings screen if one is open. Otherwise it resumes the game.
		case Msg.BACK:
			if (screenSettings != null) UIScreen.Close(screenSettings);
			else GameStates.Set(GameState.GAME);
			break;
		
		case Msg.START:
			if (GameSettings.isOnline) {
				// Online, only the host can restart. It broadcasts PEER_GAME_STOP with index 100,
				// and ProcessMsg turns that into the restart.
				if (P2P.isHost) P2P.localPeer.SendAllTimed(Msg.PEER_GAME_STOP, -1, 100);
			}
			else {
				StopGame();
				GameStates.Set(GameState.GAME_INTRO);
			}
			break;

		case Msg.QUIT: 
			if (GameSettings.isOnline) {
				// The local player number goes in the index. The message is sent to the other
				// peers and posted locally, so every peer runs CQuitGame for the same player.
				var msg = new Message(Msg.PEER_GAME_STOP, -1, P2P.localPeer.playerNr);
				P2P.localPeer.SendOthers(msg);
				GameStates.Send(msg);
			}
			else {
				StopGame();
				GoToResults(true);
			}
			break;
			
		case Msg.SEL_SETTING:
			// The setting id travels in playerNr and its new value in index.
			var setting = (GameSetting)message.playerNr;
			var value = message.index;
			curGameSettings.Set(setting, value);
			// The new value is scaled by the fixed-point pixel size and written directly to ball
			// 0. That ball must exist while paused.
			if (setting == GameSetting.MIN_SPEED) {
				// The new value is scaled by the fixed-point pixel size and written directly
				// to ball 0. That ball must exist while paused.
				BallHandler.instance.balls[0].minFlySpeed =  value * World.FPIXEL60_SIZE;
			}
			if (screenSettings != null) screenSettings.UpdateSettingTexts();
			break;
			
		case Msg.SEL_RESET:
			curGameSettings.ResetGameModeSettings();
			if (screenSettings != null) screenSettings.UpdateSettingTexts();
			break;
			
		case Msg.SEL_OPTIONS:
			// The screen reference stays set after the screen closes, so later SEL_SETTING and
			// SEL_RESET calls still refresh it.
			screenSettings = UIScreen.Open(ScreenType.PLAYERS_SETTINGS) as ScreenPlayersSettings;
			break;
		
		}
		return true;
	}
	
	/// <summary>
	/// Example: in a 4-player online match with sync active, player 2 quits. matchStops is false,
	/// so player 2's peer leaves to the online menu after 0.2 s while the others remove player 2
	/// and play on. If player 0 quits, or only two players remain, everyone goes to results.
	/// </summary>
	IEnumerator CQuitGame(int playerNr) {
		GameStatesGameResult.PlayerAbortedNr = playerNr;
		
		Debug.Log(string.Format("Player {0} quit the match.", playerNr));
		
		var matchStops = Player.nPlayersInMatch <= 2 || !Sync.isActive || playerNr==0;
		
		if (playerNr == P2P.localPeer.playerNr) {
			StopGame();
			
			if (matchStops) {
				GoToResults(true);
			}
			else {
				yield return new WaitForSeconds(0.2f);
				
				P2P.RemoveSelf(DisconnectReason.PLAYER_LEFT);
				GameStatesMenu.JumpTo(ScreenType.MENU_ONLINE, ScreenTransition.NONE, false, string.Empty, string.Empty);
			}
		}
		else {
			if (matchStops) {
				StopGame();
				
				var message1 = TextHandler.Get("MSG_HEADER_ONLINE");
				var message2 = P2P.GetDisconnectMessage(DisconnectReason.PLAYER_LEFT, playerNr);
				GoToResults(true, message1, message2, true);
			}
			else {
				P2P.RemoveOther(playerNr, DisconnectReason.PLAYER_LEFT);
			}
		}
	}
	
	/// <summary>
	/// Hands the abort flag and any error text to GameStatesGameResult before switching state. The
	/// end notifications get 1 when aborted and 0 otherwise.
	/// </summary>
	void GoToResults(bool aborted, string errTitle = "", string errMessage = "", bool autoClose = false) {
		GameStatesGameResult.aborted = aborted;
		GameStatesGameResult.errTitle = errTitle;
		GameStatesGameResult.errMessage = errMessage;
		GameStatesGameResult.errAutoClose = autoClose;
		GameStates.Set(GameState.GAME_RESULT);
		Platform.current.Notify(PlatformNotification.MATCH_ENDED, aborted ? 1 : 0);
		Platform.current.Notify(PlatformNotification.MP_ROUND_ENDED, aborted ? 1 : 0);
	}
	
	/// <summary>
	/// An INACTIVE world stays inactive. Only an active or paused world is toggled, while the
	/// background time scale always switches between 0 and 1.
	/// </summary>
	public static void SetTimePause(bool pause) {
		if (World.state!=ActivityState.INACTIVE)
			World.state = pause ? ActivityState.PAUSED : ActivityState.ACTIVE;
		BG.timeScale = pause ? 0 : 1;
	}
	
	public static void SetTimeScale(float ts) {
		timeScale = ts;
		// The physics step follows the scale. For example, ts 0.5 makes each fixed step half of
		// World.DELTA_TIME.
		Time.fixedDeltaTime = ts * World.DELTA_TIME;
		BG.timeScale = ts;
	}
	
	/// <summary>
	/// Pauses the world, restores the normal fixed step through SetTimeScale, and then freezes the
	/// background even though SetTimeScale set it to 1.
	/// </summary>
	public static void SetTimeWorldStop() {
		if (World.state != ActivityState.INACTIVE)
			World.state = ActivityState.PAUSED;
		SetTimeScale(1.0f);
		BG.timeScale = 0.0f;
	}
	
	/// <summary>
	/// Shows the loading screen with the UI canvas hidden while the stage, shared bundles and the
	/// joined players' character bundles load. It then creates the World and sends START, which
	/// moves GAME_INTRO on to GAME.
	/// </summary>
	IEnumerator CGameIntro(bool scene_reload, bool skipScreen = false) {

		Rules.Set(curGameSettings.gameMode);

		UIInput.SetControl(UIControl.NONE);
		UIScreen.SetLoadingScreen(true, false, curGameSettings.stage);
		World.state = ActivityState.INACTIVE;
		UIScreen.Close(ScreenTransition.NONE);
		UIScreen.tfUIRoot.GetComponent<Canvas>().enabled = false;

		var stage = curGameSettings.stage;
		// Loading is skipped when this stage is already loaded, unless a reload is asked for.
		if (!(StageHandler.gameStageLoaded == stage) || scene_reload) {
			yield return StartCoroutine(StageHandler.CLoadStage(stage));
			StageHandler.gameStageLoaded = stage;
		}
		yield return StartCoroutine(BundleHandler.CLoadBundle(BundleType.GAME, true));
		yield return StartCoroutine(BundleHandler.CLoadBundle(BundleType.MODELS));
		
		// Checks all four player slots and loads bundles only for players in the match.
		for (int pNr=0; pNr<4; pNr++) {
			var player = Player.Get(pNr);
			if (player.inMatch) yield return BundleHandler.CLoadBundle(player.character, true);
		}
		
		var world = new GameObject("World");
		world.AddComponent<World>();
		// Init1 runs here. Init2 runs later in CSetupStage, once the background is up.
		World.instance.Init1();
		
		UIScreen.tfUIRoot.GetComponent<Canvas>().enabled = true;
		
		GameStates.Send(Msg.START);
		
	}
	
	IEnumerator KGameStart() {
		if (GameSettings.isOnline) {
			// The match clock starts at frame 0 before the world draws its first random numbers.
			Sync.Init();

			//setup stage
			yield return StartCoroutine(CSetupStage());
			

			//sync on mp
			var localPeer = P2P.localPeer;
			localPeer.inMatch = true;
			localPeer.ready = true;
			// Keeps resending MP_START_GAME every frame until every player counted by
			// Player.nPlayersInMatch is ready in the match.
			while (!localPeer.ReadyInMatch(Player.nPlayersInMatch)) {
				localPeer.SendAllTimed(Msg.MP_START_GAME, localPeer.playerNr, -1);
				yield return null;
			}
			
			if (P2P.isHost) {
				// Cleared before sending, so a flag left from earlier cannot end the wait early.
				// Host and peers alike wait until an MP_ALL_READY message has set it.
				gotAllReady = false;
				localPeer.SendAllTimed(Msg.MP_ALL_READY, P2P.localPeer.playerNr, ++matchNr);
				while (!gotAllReady) yield return null;
			}
			else {
				while (!gotAllReady) {
					yield return null;
				}
			}
			// Online players spawn here, once all peers are ready. Offline, spawning waits for the
			// scheduled GAME_RESPAWN_DEAD_PLAYERS.
			SpawnPlayers();
		}
		else {
			yield return StartCoroutine(CSetupStage());
		}
		
		//first burst
		yield return StartKoroutine(KFirstBurst(), out kFirstBurst);
		
		// Unlocks the next challenge only when the current one is unlocked and is the highest
		// unlocked so far.
		if (GameSettings.isChallenge && !GameStatesChallenge.Challenge.isLocked && GameStatesChallenge.highestUnlockedId == GameStatesChallenge.Challenge.id) {
			GameStatesChallenge.UnlockNext(GameStatesChallenge.Challenge);
		}
		
		// Online, the peers' frames run from here, after the intro, so the frames scheduled below
		// are the same on every peer.
		if (GameSettings.isOnline) Sync.Start();
		
		// A boss fight uses the scripted KBossFightStart instead of the frame-scheduled spawns.
		if (isBossFight) {
			yield return StartKoroutine(KBossFightStart());
		}
		else {
			
			// The wait is converted to frames. It is two fixed steps scaled by World.FPS, then
			// rounded to a whole frame. The players in STANDBY spawn on the same frame as the ball,
			// as after every burst.
			var framesWait = Mathf.RoundToInt(Time.fixedDeltaTime * 2 * World.FPS);
			// If fixedDeltaTime were 1/60 and World.FPS 60, framesWait would be round(1/60 × 2 ×
			// 60) = 2 frames ahead of curFrame.
			SendMessageOnFrame(curFrame + framesWait, Msg.GAME_SPAWN_BALL, true);
			SendMessageOnFrame(curFrame + framesWait, Msg.GAME_RESPAWN_DEAD_PLAYERS, true);
			
			GameCamera.instance.ActivateMovement(true);
		}
		
		// Called again here, after spawning and the intro, as in SpawnPlayers and on
		// GAME_SPAWN_BALL.
		World.instance.NoRollbacks();
		World.SetTimeRunning(true);
		pauseAllowed = true;
		
		Rules.current.GameStarted();
	}
	
	IEnumerator CSetupStage() {
		
		// The background steps through ECLIPSE and then NORMAL, one frame apart.
		BG.StartUp();
		
		yield return null;
		BG.SetState(BGState.ECLIPSE);
		yield return null;
		BG.SetState(BGState.NORMAL);

		if (isBossFight) {
			AudioHandler.StopMusic();
		}
		else {
			AudioHandler.PlayMusicStage();
		}
		
		// Only STRIKERS and VOLLEYBALL add goals.
		if (curGameSettings.gameMode == GameMode.STRIKERS || curGameSettings.gameMode == GameMode.VOLLEYBALL) {
			BG.instance.AddGoals(curGameSettings.gameMode);
		}

		World.instance.Init2();
		World.instance.enabled = true;
		World.state = ActivityState.ACTIVE;

		screenHud = UIScreen.Open(ScreenType.GAME_HUD, ScreenTransition.NONE) as ScreenGameHud;
		
		screenHud.ShowPlayerNames(!GameSettings.isChallenge && !GameSettings.isStory);
		// Tutorial and boss fights show only player 0. KBossFightStart later shows the rest.
		screenHud.ShowOnlyPlayer0(curGameSettings.gameMode == GameMode.TUTORIAL || isBossFight);
	}
	
	/// <summary>
	/// Turning time on also re-allows pausing. With midGame true and active false, neither step
	/// runs, so world time is left as it is.
	/// </summary>
	void SetTimeRunning(bool active, bool midGame = false) {
		if (active) pauseAllowed = true;
		if (!midGame || active) World.SetTimeRunning(active);
	}

	public void NextBurst() {
		// Ignored unless the rules are ACTIVE, so a second burst request cannot start during a
		// paused burst or after the match ends.
		if (Rules.isActive != ActivityState.ACTIVE) return;
		World.instance.SetKOCamState(KOCamState.STANDBY);
		Achievements.ResetRallyCount();
		burstNr++;
		StartKoroutine(KNextBurst(), out kNextBurst);
	}
	
	/// <summary>
	/// Uses the kGameStart slot, so leaving the state stops the end sequence too.
	/// </summary>
	public void GameDone(bool disconnect) {
		StartKoroutine(KGameDone(false, disconnect), out kGameStart);
	}
	
	public void GameTimeOut() {
		StartKoroutine(KGameDone(true, false), out kGameStart);
	}
	
	/// <summary>
	/// The attract sequence returns after one frame without any HUD. Otherwise it shows the intro
	/// (unless skipped), re-allows pausing, and shows the HUD.
	/// </summary>
	IEnumerator KFirstBurst() {
		// The HUD koroutines are started under this id, and the finally block stops the id with
		// its children, so they end with this koroutine.
		var kId = SetFinalizer();
		
		try {
			if (attractSequence) {
				yield return null;
				yield break;
			}
			
			var showBurst = !attractSequence && Rules.current.ShouldShowBurst();
			
			if (!skipTitleAnimations) {
				yield return StartKoroutine(kId, screenHud.KShowIntro(burstNr, showBurst));
			}
			
			pauseAllowed = true;
			yield return StartKoroutine(kId, screenHud.KShowHud(true));
		}
		finally {
			StopKoroutine(kId, true);
		}
	}
	
	IEnumerator KNextBurst() {
		var kId = SetFinalizer();
		
		try {
			// Pausing the rules makes a second NextBurst return early until the match becomes
			// active again.
			Rules.isActive = ActivityState.PAUSED;

			if (!GameSettings.isOnline) {
				SetTimeRunning(false, true);
			}
			else {
				// Online, the timer message is queued one frame ahead so every peer handles it on
				// the same frame.
				SendMessageOnFrame(curFrame + 1, Msg.GAME_TIMER_OFF, true);
			}
			
			
			var durDelay = (floatf)0.1M;
			var durBurst = (floatf)1.3M;
			var spawnDelay = (floatf)0.0M;
			
			var showBurst = !attractSequence && Rules.current.ShouldShowBurst();
			if (!showBurst) durBurst = (floatf)0.5M;

			// Example: with the burst shown, 0.1 + 1.3 + 0 = 1.4 s. At a hypothetical World.FPS of
			// 60 that is 84 frames. Without the burst it is 0.6 × 60 = 36 frames. The result is
			// never fewer than 2.
			var framesWait = floatf.FloorToInt((durDelay + durBurst + spawnDelay) * (floatf)World.FPS);
			if (framesWait < 2) framesWait = 2;
			
			// The spawns are fixed to a frame before the burst display runs, so HUD timing cannot
			// shift them.
			SendMessageOnFrame(curFrame + framesWait, Msg.GAME_SPAWN_BALL, true);
			SendMessageOnFrame(curFrame + framesWait, Msg.GAME_RESPAWN_DEAD_PLAYERS, true);

			if (showBurst) {
				yield return new WaitForFrames(durDelay);
	
				if (!skipTitleAnimations) {
					yield return StartKoroutine(kId, screenHud.KShowBurst(burstNr, (float)durBurst));
				}
			}
		}
		finally {
			StopKoroutine(kId, true);
		}
	}
	
	/// <summary>
	/// onlyPNr -1 means every player in the match. A dead or standby player spawns only if the
	/// rules allow it for that player's remaining stocks. forceRespawn spawns the selected players
	/// regardless of state.
	/// </summary>
	public void SpawnPlayers(bool forceRespawn = false, int onlyPNr = -1) {
		Player.ForAllInMatch(playerEntity=>{
			if (onlyPNr < 0 || playerEntity.player.nr == onlyPNr) {
				var state = playerEntity.playerData.playerState;
				var respawn = (state==PlayerState.DEAD || state==PlayerState.STANDBY) && Rules.current.ShouldSpawnPlayer(playerEntity.playerData.stocks);
				if (forceRespawn || respawn) playerEntity.Spawn();
			}
		});
		World.instance.NoRollbacks();
	}

	public static void SendMessageOnFrame(int frame, Msg msg, bool repeatable) {
		SendMessageOnFrame(frame, new Message(msg), repeatable);
	}
	
	/// <summary>
	/// Entries for the same frame fire in reverse order of adding, since FrameUpdate iterates from
	/// the end.
	/// </summary>
	public static void SendMessageOnFrame(int frame, Message message, bool repeatable) {
		frameMessages.Add(new FrameMessage(frame, message, repeatable));
	}
	
	/// <summary>
	/// True if any queued message of this kind is due now or later, repeatable or not.
	/// </summary>
	public static bool AlreadyWaitingFor(Msg msg) {
		foreach (var frameMessage in frameMessages) {
			if (frameMessage.message.msg==msg && frameMessage.frame>=curFrame) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Walks from the end so RemoveAt(i) does not shift entries still to be visited. A message that
	/// DirectProcess turns down is moved one frame later and tried again next frame. Repeatable
	/// entries stay queued and fire again whenever SetCurFrame brings curFrame back to their frame.
	/// </summary>
	public static void FrameUpdate() {
		for (var i = frameMessages.Count-1; i>=0; i--) {
			var frameMessage = frameMessages[i];
			
			if (frameMessage.frame == curFrame) {
				if (GameStates.DirectProcess(frameMessage.message)) {
					if (!frameMessage.repeatable) frameMessages.RemoveAt(i);
				}
				else {
					frameMessage.frame+= 1;
					if (GameSettings.isOnline) Debug.LogWarning("Delaying waiting message");
				}
			}
			
			// Entries more than 1000 frames behind are dropped. At frame 1500, everything
			// scheduled before frame 500 goes.
			if (frameMessage.frame < curFrame-1000) frameMessages.RemoveAt(i);	//olds
		}
	}


	/// <summary>
	/// A player who was already dead is left with 0 stocks. A live player is left with 1 stock and
	/// marked as disconnecting.
	/// </summary>
	public void SetPlayerDisconnected(Player player) {
		screenHud.SetDisconnected(player.nr);
		player.playerEntity.playerData.stocks = player.playerEntity.playerData.playerState==PlayerState.DEAD ? 0 : 1;
		player.playerEntity.disconnecting = true;
	}
	
	/// <summary>
	/// Stops world time, disables the World component, and marks it INACTIVE. SetTimePause leaves
	/// an INACTIVE world inactive.
	/// </summary>
	void EndWorld() {
		SetTimeRunning(false);
		World.instance.enabled = false;
		World.state = ActivityState.INACTIVE;
	}

	public void DespawnBall() {
		// Puts away ball 0 only.
		BallHandler.instance.GetBall(0).SafelyPutAway();
	}
	
	/// <summary>
	/// A normal end waits 2.5 s, and in a boss fight where player 0 still has stocks, another 2.5
	/// s. Timeouts and disconnects skip these waits. The world then stops, the HUD shows the game
	/// or timeout title, the world ends, and GoToResults is called with the disconnect flag as its
	/// aborted argument.
	/// </summary>
	IEnumerator KGameDone(bool isTimeOut, bool isDisconnect) {
		
		var kId = SetFinalizer();
		
		try {
			pauseAllowed = false;
			Rules.isActive = ActivityState.INACTIVE;
			SetTimeRunning(false);
			// Set before the waits, while sync may still be running online.
			Sync.ignoreDesyncs = true;
			
			if (!isTimeOut && !isDisconnect) {
				yield return new WaitForSeconds(2.5f);
				
				if (isBossFight) {
					var player0 = Player.Get(0).playerEntity;
					
					if (player0.playerData.stocks > 0) yield return new WaitForSeconds(2.5f);
				}
			}
			
			if (GameSettings.isOnline) {
				Sync.StopNow();
			}
			
			SetTimeWorldStop();
	
			if (!skipTitleAnimations) {
				yield return StartKoroutine(kId, 
					!isTimeOut ? screenHud.KShowGame() : screenHud.KShowTimeOut() );
			}
			
			
			EndWorld();
			
			GoToResults(isDisconnect);
		}
		finally {
			StopKoroutine(kId, true);
		}
	}
	
	/// <summary>
	/// Spawns player 0 and moves it to its spawn x at height 0, facing right. It then hides the
	/// HUD, spawns the boss as player 1 with a drop-in, and shows the HUD again. Finally it sends
	/// GAME_SPAWN_BALL at once rather than on a scheduled frame, and waits for its child
	/// koroutines.
	/// </summary>
	IEnumerator KBossFightStart() {
		var kId = SetFinalizer(() => {});
		
		try {
			SpawnPlayers(false, 0);

			GameCamera.instance.ActivateMovement(true);
			
			if (GameSettings.isStory) {
				// Story bosses wait 2.5 frame-time units before the boss appears. Challenge bosses
				// wait 6.5.
				yield return new WaitForFrames((floatf)2.5M);
			}
			else {
				yield return new WaitForFrames((floatf)6.5M);
			}
			
			var player = Player.Get(0).playerEntity;
			player.InterruptAbilities();
			player.SetPositionX(player.GetSpawnPoint().x);
			player.SetPositionY((floatf)0);
			player.ClampWithinStage();
			player.playerData.heading = Side.RIGHT;
			
			StartKoroutine(screenHud.KShowHud(false));
			
			SpawnPlayers(false, 1);
			
			// The cast requires player 1's entity to be a BossPlayer in every boss fight.
			var player1 = (BossPlayer)Player.Get(1).playerEntity;
			AudioHandler.PlayMusicStage();
			screenHud.SetTrack(AudioHandler.GetCurrentMusic());
			player1.StartAbility("dropIn");
			player1.UpdateEntity();
			
			yield return new WaitForFrames((floatf)9M);
			
			StartKoroutine(screenHud.KShowHud(true));
			screenHud.ShowOnlyPlayer0(false);
			
			yield return new WaitForFrames((floatf)0.8M);
			
			GameStates.Send(Msg.GAME_SPAWN_BALL);
			
			while (AreKoroutineChildrenRunning(kId)) yield return null;
		}
		finally {
			StopKoroutine(kId, true);
		}
	}
}
