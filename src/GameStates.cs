using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

/**
* Stores the bare minimum to save/resume state. Used for challenge mode.
**/
public struct ResumeState {
	// Progress in challenge mode
	public int challengeNr;
	public int challengeContinues;
	public bool challengeResultLost;
	
	// Game Settings
	// Defined this way to circumvent limitatons of GameSettings.
	public TutorialType tutorialType;
	public OnlineMode onlineMode;
	public GameMode gameMode;
	// Points is stocks when usePoints is false.
	public int stocksOrPoints;
	public bool usePoints;
	public int time;
	public bool ballTagging;
	public int minSpeed;
	public BallType ballType;
	public int energy;
	
	// Player settings
	public ResumeStatePlayerData[] playerData;
	
	
	
	/* Game Settings */
	public void FillFromGameSettings() {
		onlineMode = GameSettings.onlineMode;
		
		GameSettings gs = GameSettings.current;
		
		gameMode = gs.gameMode;
		usePoints = gs.usePoints;
		
		if (usePoints) {
			// -1 stands for infinite points; ApplyToGameSettings reads any negative value back as
			// pointsInfinite.
			stocksOrPoints = (gs.pointsInfinite) ? -1 : gs.points;
		}
		else {
			stocksOrPoints = gs.stocks;
		}
		
		// -1 marks an infinite timer, so a real time of 0 or more round-trips unchanged.
		time = (gs.timeInfinite) ? -1 : gs.time;
		ballTagging = gs.ballTagging;
		minSpeed = gs.minSpeed;
		ballType = gs.ballType;
		energy = gs.energy;
	}
	
	/// <summary>
	/// A negative points or time value only sets the infinite flag and leaves the stored number as
	/// it was, so the value behind an infinite setting is not restored.
	/// </summary>
	public void ApplyToGameSettings() {
		GameSettings.onlineMode = onlineMode;
		
		GameSettings gs = GameSettings.current;
		
		gs.gameMode = gameMode;
		gs.usePoints = usePoints;
		
		if (usePoints) {
			if (stocksOrPoints < 0) {
				gs.pointsInfinite = true;
			}
			else {
				gs.pointsInfinite = false;
				gs.points = stocksOrPoints;
			}
		}
		else {
			gs.stocks = stocksOrPoints;
		}
		
		if (time < 0) {
			gs.timeInfinite = true;
		}
		else {
			gs.timeInfinite = false;
			gs.time = time;
		}
		
		gs.ballTagging = ballTagging;
		gs.ballType = ballType;
		gs.minSpeed = minSpeed;
		gs.energy = energy;
	}
	
	/* Players */
	public void FillFromPlayers() {
		// Always exactly four slots, matching the loops in ApplyToPlayers, which expects
		// playerData to be filled first.
		playerData = new ResumeStatePlayerData[4];
		for (int p=0; p<4; p++) {
			playerData[p].FillFromPlayer(Player.Get(p));
		}
	}
	
	public void ApplyToPlayers() {
		for (int p=0; p<4; p++) {
			playerData[p].ApplyToPlayer(Player.Get(p));
		}
		// Lights are refreshed from current controllers, which is why controller input is not
		// stored per slot.
		Player.UpdateLights();
	}
}

public struct ResumeStatePlayerData {
	public Character character;
	public CharacterVariant variant;
	public Team team;
	public string name;
	public int aiLevel;
	// We don't even save input, since we do Player.UpdateLights() anyway.
	
	public void FillFromPlayer(Player player) {
		// Slots not in the match are saved as Character.NONE, which ApplyToPlayer reads as "leave
		// the match".
		character = (player.inMatch)? player.characterSelected : Character.NONE;
		variant = player.variant;
		team = player.team;
		name = player.name ?? "";
		// -1 marks a human player; any value above -1 restores the slot as AI.
		aiLevel = (player.isAI)? player.aiLevel : -1;
	}
	
	public void ApplyToPlayer(Player player) {
		// Joining or leaving must happen first because the branch below checks inMatch.
		player.JoinMatch( character != Character.NONE, "applytoplayer" );
		if (player.inMatch) {
			player.characterSelected = character;
			player.variant = variant;
			player.team = team;
			// Runs after characterSelected and variant are set so it resolves from the restored
			// values.
			player.DetermineCharacter();
			
			player.name = name;
			player.isAI = aiLevel > -1;
			if (player.isAI) {
				player.aiLevel = aiLevel;
			}
		}
		else {
			player.Reset();
		}
	}
}

/// <summary>
/// The game's root object and state machine. Spawn creates it with the singletons the game
/// expects and the handlers of the states; Set leaves the current state (CExitState of its
/// handler) and enters the next (CNewState), one request after the other; the messages sent go
/// to the current state's handler, one a frame, once no state change is running. A Set to the
/// state that is already current is ignored unless continuous is false, which enters it again.
/// </summary>
public class GameStates : MonoBehaviour
{
	public static GameStates instance;

	/// <summary>Set while the platform's overlay is open: a running match pauses.</summary>
	public static bool pauseRequested;

	public Stats Stats;
	public Leaderboards Leaderboards;
	public Ranking Ranking;
	public MenuAssetLinks assetLinks;
	public MusicAssetLinks musicAssetLinks;
	public Story story;

	private static GameState current = GameState.NONE;
	private static GameState startState = GameState.INTRO;
	private static bool transitioning;
	private static bool aborted;

	private Dictionary<GameState, GameStatesBase> handlers;
	private readonly List<KeyValuePair<GameState, bool>> requests = new List<KeyValuePair<GameState, bool>>();
	private readonly List<Message> messages = new List<Message>();
	private readonly List<KeyValuePair<float, Message>> timedMessages = new List<KeyValuePair<float, Message>>();
	private Coroutine coTransition;

	public static void CheckSingleton<T>(T obj, ref T inst) where T : MonoBehaviour
	{
		if (inst != null && inst != obj) {
			Debug.LogWarning("A second " + typeof(T).Name + " was removed");
			Destroy(obj);
			return;
		}
		inst = obj;
	}

	/// <summary>Creates the game's root object; the state machine then starts in startState.</summary>
	public static GameStates Spawn(GameState startState)
	{
		GameStates.startState = startState;
		GameObject go = new GameObject("GameStates");
		DontDestroyOnLoad(go);
		go.AddComponent<GameStates>();
		go.AddComponent<DebugSettings>();
		go.AddComponent<SaveData>();
		go.AddComponent<TextHandler>();
		go.AddComponent<AudioHandler>();
		go.AddComponent<UIScreen>();
		go.AddComponent<UIInput>();
		go.AddComponent<ControllerHandler>();
		go.AddComponent<P2P>();
		instance.handlers = new Dictionary<GameState, GameStatesBase>();
		instance.AddHandler(go.AddComponent<GameStatesMenu>(), GameState.INTRO, GameState.TITLE, GameState.MENU, GameState.QUIT);
		instance.AddHandler(go.AddComponent<GameStatesLobbyLocal>(), GameState.LOBBY_LOCAL);
		instance.AddHandler(go.AddComponent<GameStatesLobbyOnline>(), GameState.LOBBY_ONLINE);
		instance.AddHandler(go.AddComponent<GameStatesLobbySingle>(), GameState.LOBBY_CHALLENGE, GameState.LOBBY_STORY, GameState.LOBBY_TRAINING, GameState.LOBBY_TUTORIAL);
		instance.AddHandler(go.AddComponent<GameStatesGame>(), GameState.GAME_INTRO, GameState.GAME, GameState.GAME_PAUSE);
		instance.AddHandler(go.AddComponent<GameStatesGameResult>(), GameState.GAME_RESULT);
		instance.AddHandler(go.AddComponent<GameStatesChallenge>(), GameState.CHALLENGE_LADDER, GameState.CHALLENGE_LOST);
		instance.AddHandler(go.AddComponent<GameStatesStoryGrid>(), GameState.STORY_GRID);
		instance.AddHandler(go.AddComponent<GameStatesStoryComic>(), GameState.STORY_COMIC);
		instance.AddHandler(go.AddComponent<GameStatesOptions>(), GameState.OPTIONS_GAME, GameState.OPTIONS_INPUT, GameState.OPTIONS_AUDIO, GameState.OPTIONS_VIDEO);
		instance.AddHandler(go.AddComponent<GameStatesUnlocks>(), GameState.UNLOCKS);
		instance.AddHandler(go.AddComponent<GameStatesCredits>(), GameState.CREDITS);
		return instance;
	}

	private void AddHandler(GameStatesBase handler, params GameState[] states)
	{
		foreach (GameState state in states) {
			handlers[state] = handler;
		}
	}

	private void Awake()
	{
		CheckSingleton(this, ref instance);
	}

	private IEnumerator Start()
	{
		string error;
		if (!Platform.Init(gameObject, out error)) {
			Debug.LogError("Platform init failed: " + error);
		}
		// The online services are there before the platform's first sign-in starts them.
		Stats = Stats.Create();
		Leaderboards = Leaderboards.Create();
		Ranking = new Ranking();
		while (Platform.current.platformInited == BusyState.BUSY) {
			yield return null;
		}
		BundleHandler.Init();
		assetLinks = BundleHandler.LoadFromBundle<MenuAssetLinks>(BundleType.SCRIPTABLE_OBJECTS, "MenuAssetLinks");
		musicAssetLinks = BundleHandler.LoadFromBundle<MusicAssetLinks>(BundleType.SCRIPTABLE_OBJECTS, "MusicAssetLinks");
		Assets.SpawnInputManager();
		StageHandler.Init();
		Player.Init();
		SaveData.Init();
		yield return StartCoroutine(SaveData.instance.CLoad(SaveDataPart.ALL));
		TextHandler.Init();
		GameSettings.UpdateToConfig();
		AudioHandler.Init();
		AudioHandler.UpdateToConfig();
		UIScreen.Init();
		UIScreen.UpdateToConfig();
		UIInput.Init();
		// A platform that answers RESUME starts the game again in the state saved last, with the
		// progress saved there applied.
		ResumeResult resume = ResumeResult.DONT_RESUME;
		yield return StartCoroutine(Platform.current.CLoadResumeState((result) => resume = result));
		if (resume == ResumeResult.RESUME) {
			yield return StartCoroutine(SaveData.instance.CLoad(SaveDataPart.RESUMESTATE_USERID));
			yield return StartCoroutine(SaveData.instance.CLoad(SaveDataPart.RESUMESTATE));
			startState = SaveData.resumeStateGameState;
			GetComponent<GameStatesChallenge>().ApplyResumeState(startState, SaveData.resumeState);
			GetComponent<GameStatesLobbySingle>().ApplyResumeState(startState, SaveData.resumeState);
		}
		Set(startState);
		if (resume == ResumeResult.RESUME && startState == GameState.LOBBY_LOCAL) {
			// The local lobby applies the saved settings and players to its open screen.
			while (transitioning) {
				yield return null;
			}
			GetComponent<GameStatesLobbyLocal>().ApplyResumeState(SaveData.resumeState);
		}
	}

	/// <summary>Saves where the game is and the progress, players and settings a resume needs.</summary>
	private static void SaveResumeState()
	{
		SaveData.resumeState.challengeNr = GameStatesChallenge.challengeNr;
		SaveData.resumeState.challengeContinues = GameStatesChallenge.nContinues;
		SaveData.resumeState.FillFromGameSettings();
		SaveData.resumeState.FillFromPlayers();
		SaveData.Save(SaveDataPart.RESUMESTATE);
		SaveData.Save(SaveDataPart.RESUMESTATE_USERID);
	}

	public static GameState GetCurrent()
	{
		return current;
	}

	/// <summary>Input is not read while the state changes.</summary>
	public static bool IgnoreInput()
	{
		return transitioning;
	}

	public static void Set(GameState newState, bool continuous = true)
	{
		instance.requests.Add(new KeyValuePair<GameState, bool>(newState, continuous));
		if (!transitioning) {
			instance.coTransition = instance.StartCoroutine(instance.CTransitions());
		}
	}

	private IEnumerator CTransitions()
	{
		transitioning = true;
		while (requests.Count > 0) {
			GameState newState = requests[0].Key;
			bool continuous = requests[0].Value;
			requests.RemoveAt(0);
			GameState oldState = current;
			if (continuous && newState == oldState) {
				continue;
			}
			GameStatesBase handler;
			if (!aborted && handlers.TryGetValue(oldState, out handler)) {
				yield return StartCoroutine(handler.CExitState(oldState, newState));
			}
			aborted = false;
			current = newState;
			Debug.Log("GameStates: " + newState);
			if (handlers.TryGetValue(newState, out handler)) {
				yield return StartCoroutine(handler.CNewState(oldState, newState));
			}
			SaveResumeState();
		}
		transitioning = false;
		coTransition = null;
	}

	/// <summary>
	/// Breaks off the current state: a running state change stops, the requests waiting are
	/// dropped, and the state's handler aborts; the next state change skips its exit. As the exits
	/// that unload a stage do, the abort ends by hiding the loading screen, which gives the UI a
	/// camera again when the stage's went with it.
	/// </summary>
	public IEnumerator CAbort()
	{
		if (coTransition != null) {
			StopCoroutine(coTransition);
			coTransition = null;
		}
		requests.Clear();
		transitioning = false;
		aborted = true;
		GameStatesBase handler;
		if (handlers.TryGetValue(current, out handler)) {
			yield return StartCoroutine(handler.CAbortState(current));
		}
		UIScreen.SetLoadingScreen(false);
	}

	public static void Send(Msg msg, int playerNr = -1, int index = -1)
	{
		Send(new Message(msg, playerNr, index));
	}

	public static void Send(Message message)
	{
		instance.messages.Add(message);
	}

	/// <summary>Sends the message after the given seconds.</summary>
	public static void SendAfter(float time, Message message)
	{
		instance.timedMessages.Add(new KeyValuePair<float, Message>(Time.time + time, message));
	}

	/// <summary>
	/// Hands the message to the current state's handler now; returns whether it was taken. An
	/// invite accepted through the platform leaves whatever state is current for the online lobby.
	/// </summary>
	public static bool DirectProcess(Message message)
	{
		if (message.msg == Msg.IR_JOIN_INVITE) {
			GameStatesLobbyOnline.instance.JoinInvite();
			return true;
		}
		GameStatesBase handler;
		if (!instance.handlers.TryGetValue(current, out handler)) {
			return false;
		}
		return handler.ProcessMsg(current, message);
	}

	public static void ClearMessages()
	{
		instance.messages.Clear();
		instance.timedMessages.Clear();
	}

	private void Update()
	{
		for (int i = 0; i < timedMessages.Count; i++) {
			if (timedMessages[i].Key <= Time.time) {
				messages.Add(timedMessages[i].Value);
				timedMessages.RemoveAt(i--);
			}
		}
		if (transitioning || handlers == null) {
			return;
		}
		if (messages.Count > 0) {
			Message message = messages[0];
			messages.RemoveAt(0);
			DirectProcess(message);
		}
		GameStatesBase handler;
		if (!transitioning && handlers.TryGetValue(current, out handler)) {
			handler.UpdateState(current);
		}
	}
}
