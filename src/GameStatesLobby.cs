/*
 * Runs a character-selection lobby state. On entry it hides input behind a loading screen, runs
 * subclass hooks that can stop the entry, loads model bundles, fills the players screen with the
 * roster and shows every player's current selection. While the state is active, incoming messages
 * go to the stage-select, settings or players handler depending on which sub-screen is open, so
 * screenStage and screenSettings also act as routing flags. Subclasses supply the looks, the
 * roster filtering and the player-screen messages. The base class handles joining and leaving,
 * start conditions, option and stage screens, and an unlock dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class GameStatesLobby : GameStatesBase {

	protected ScreenPlayers screenPlayers;
	protected ScreenPlayersStage screenStage;
	protected ScreenPlayersSettings screenSettings;

	protected enum StartReason { NONE, JOIN_INVITE, PLAY_TOGETHER };

	/// <summary>
	/// Handle of the background secondary-model preload, kept so CExitState can stop it if it is
	/// still running.
	/// </summary>
	KoroutineBehaviour.KoroutineId kPreloading;

	/// <summary>
	/// Seconds accumulated by the debug quick-select timeline; it wraps to 0 after passing 0.3.
	/// </summary>
	float quickSelectProgress;

	/// <summary>
	/// Static, so every lobby subclass shares the settings object captured from
	/// GameSettings.current when a lobby state is entered.
	/// </summary>
	protected static GameSettings curGameSettings;

	/// <summary>
	/// toStartReason is the pending reason for the next entry; CNewState copies it into
	/// startingReason and clears it.
	/// </summary>
	protected StartReason toStartReason;
	protected StartReason startingReason;

	protected ScreenBase screenDialog;

	/// <summary>
	/// Focus saved before the unlock dialog opens and restored when it closes.
	/// </summary>
	protected LLClickable prevFocus;

	protected abstract void SetLooks(GameState oldState, GameState newState);

	protected virtual void AllowCharacters(GameState newState, ref List<Character> characters)
	{
	}

	/// <summary>
	/// The hooks below report through resultSuccess; CNewState reads the result after each
	/// koroutine ends and abandons entry on false.
	/// </summary>
	protected virtual IEnumerator KCheckMayEnterLobby(GameState oldState, GameState newState, System.Action<bool> resultSuccess)
	{
		// By default there are no requirements for entering the lobby. 
		StopKoroutine(SetFinalizer(() => resultSuccess(true)), true);
		yield break;
	}

    protected virtual IEnumerator KSetup(GameState oldState, GameState newState, System.Action<bool> resultSuccess)
    {
		StopKoroutine(SetFinalizer(() => resultSuccess(true)), true);
		yield break;
	}

    protected virtual IEnumerator KAfterOpen(GameState oldState, GameState newState, System.Action<bool> resultSuccess)
    {
		StopKoroutine(SetFinalizer(() => resultSuccess(true)), true);
		yield break;
	}

	/// <summary>
	/// Order matters: hooks, bundle and model loading, the screen, the roster, KSetup, then the
	/// selection display and KAfterOpen. The screen must be open before UpdatePlayer and SetLooks
	/// touch it.
	/// </summary>
	public override IEnumerator CNewState(GameState oldState, GameState newState)
	{
		curGameSettings = GameSettings.current;

		startingReason = toStartReason;
		// Cleared so a later entry starts with NONE unless a reason is set again.
		toStartReason = StartReason.NONE;

		// Input stays off until ShowActiveCursors runs after the loading screen hides; because
		// control is NONE then, the cursor gets centered.
		UIInput.SetControl(UIControl.NONE);
		UIScreen.SetLoadingScreen(true, false);

		bool success = true;

		yield return StartKoroutine(KCheckMayEnterLobby(oldState, newState, (res) => success = res));
		// An abort here leaves the loading screen up and input disabled; the hook is then
		// responsible for what happens next.
		if (!success) yield break;

		// (Quick)init the stage handler (if needed).
		if (oldState == GameState.NONE || startingReason == StartReason.JOIN_INVITE) {
			yield return StartCoroutine(StageHandler.CQuickInit());
		}

		// Load the main bundle.
		yield return StartCoroutine(BundleHandler.CLoadBundle((Bundle)BundleType.MODELS, false, null));

		// Load all main models (this might take a while).
		yield return StartKoroutine(CharacterModel.KPreloadPrimaryModels(this));

		// Load the secondary models in the background.
		StartKoroutine(CharacterModel.KPreloadSecondaryModels(this), out kPreloading);

		// Load UI screen.
		screenPlayers = UIScreen.Open(ScreenType.PLAYERS, ScreenTransition.NONE) as ScreenPlayers;

        // Base roster in display order; AllowCharacters may change it before it is handed to the
        // screen.
        List<Character> characters = new List<Character>{
            Character.ELECTRO,
            Character.PONG,
            Character.CROC,
            Character.BOOM,
            Character.ROBOT,
            Character.RANDOM,
            Character.KID,
            Character.CANDY,
            Character.SKATE,
            Character.BOSS,
            Character.COP,
        };

        AllowCharacters(newState, ref characters);

		screenPlayers.AddCharacters(characters);
		
        yield return null;

		ControlledRandom.SetSeed((uint)UnityEngine.Random.Range(0, int.MaxValue));

		yield return StartKoroutine(KSetup(oldState, newState, (res) => success = res));
		if (!success) yield break;

		// Display selection state.
		screenPlayers.SetGameMode(GameSettings.current.gameMode);

		// This covers all players, not only those in the match, so empty slots are drawn with
		// Character.NONE.
		Player.ForAll((player) =>
		{
			UpdatePlayer(player);
			screenPlayers.SetTeam(player.nr, player.team);
		});

		SetLooks(oldState, newState);

		UpdateSettingTexts();

		UIScreen.SetLoadingScreen(false, false);

		ShowActiveCursors();

		yield return StartKoroutine(KAfterOpen(oldState, newState, (res) => success = res));
		if (!success) yield break;

		AudioHandler.PlayMusicPlayerSelection();
	}

	public override IEnumerator CExitState(GameState oldState, GameState newState)
	{
		// Join state.
		if (newState == GameState.MENU)
		{
			// Remove players.
			Player.ResetAll();
		}

		// Stop preloading models.
		if (kPreloading.IsRunning())
		{
			StopKoroutine(kPreloading, true);
		}
		
		yield break;
	}

	public override IEnumerator CAbortState(GameState state)
	{
		yield break;
	}

	/// <summary>
	/// Called every frame: refreshes the start button, drops stale CPU selectors and drives the
	/// debug quick-select timeline.
	/// </summary>
	public override void UpdateState(GameState state)
	{
		screenPlayers.ShowStartButton(IsStartEnabled());

		// Mark players with a cpu selector (only for valid cpu selections)
		Player.ForAllJoinedMatch((p) =>
		{
			// A cpuSelecting index pointing at a player who has left the match is reset to -1.
			if (p.cpuSelecting >= 0 && !Player.Get(p.cpuSelecting).joinedMatch) p.cpuSelecting = -1;
		});


		// Auto progress player selection.
		// -----------------------------------
		if (DebugSettings.instance.quickSelectCharacterAndStage)
		{
			// Local and online lobbies need two players in the match before stage selection; other
			// lobbies need one.
			int minReadyPlayers = GameStates.GetCurrent() == GameState.LOBBY_LOCAL || GameStates.GetCurrent() == GameState.LOBBY_ONLINE ? 2 : 1;

			float lastProgress = quickSelectProgress;
			// Each threshold fires once per 0.3 s cycle, when progress crosses it. Because of the
			// else-if, a frame that crosses two thresholds fires only the earlier one. For
			// example, 0.05 to 0.25 sends SEL_CHAR and skips the ready step for that cycle.
			float curProgress = quickSelectProgress + Time.deltaTime;
			if (lastProgress < 0.1f && curProgress > 0.1f)
			{
				Player.ForAllInMatch(p =>
				{
					if (p.isLocal && p.selected) GameStates.Send(Msg.SEL_CHAR, p.nr, (int)PressAction.CLICK);
				});
			}
			else if (lastProgress < 0.2f && curProgress > 0.2f)
			{
				Player.ForAllInMatch(p =>
				{
					if (p.isLocal && !p.ready) GameStates.Send(Msg.SEL_READY, p.nr);
				});

				if (Player.nPlayersInMatch >= minReadyPlayers) GameStates.Send(Msg.SEL_STAGES);
			}
			else if (lastProgress < 0.3f && curProgress > 0.3f)
			{
				if (Player.nPlayersInMatch >= minReadyPlayers) Player.ForAllInMatch(p =>
				{
					if (p.isLocal && screenStage != null) 
						GameStates.Send(Msg.SEL_STAGE, p.nr);
				});
			}

			if (curProgress > 0.3f) curProgress = 0f;
			quickSelectProgress = curProgress;
		}
	}

	protected void UpdateSettingTexts()
	{
		screenPlayers.UpdateSettingTexts();

		if (screenSettings != null) screenSettings.UpdateSettingTexts();
	}

	protected virtual void UpdateAllPlayers()
	{
		Player.ForAll((p) => {UpdatePlayer(p);});
	}

	/// <summary>
	/// Pushes a player's character, name and CPU state to the screen; players not in the match show
	/// Character.NONE.
	/// </summary>
	protected virtual void UpdatePlayer(Player p, bool play_selection_anim = false)
	{
		screenPlayers.SetPlayerCharacter(p.nr, p.inMatch ? p.characterSelected : Character.NONE, p.variant, p.selected, play_selection_anim);

		if (p.inMatch)
		{
			screenPlayers.SetPlayerName(p.nr, p.name);

			if (p.isAI)
			{
				screenPlayers.ShowCpuSelect(p.nr, true);
				screenPlayers.SetCpuLevel(p.nr, p.aiLevel);
			}
			else
			{
				screenPlayers.ShowCpuSelect(p.nr, false);
			}
		}
		
		// Skipped while loading, so CNewState decides when control is handed back.
		if (!UIScreen.loadingScreenActive) ShowActiveCursors();
	}


	protected virtual void AddPlayer(Player p)
	{
		// Ignores players already in the match, so repeated adds do not replay the sound or reset
		// the choice.
		if (p.inMatch) return;

		AudioHandler.PlaySfx(Sfx.LOBBY_PLAYER_IN);

		// A new player starts on RANDOM with a team reset for the current mode; the team is shown
		// before joining.
		p.characterSelected = Character.RANDOM;
		p.ResetTeam(curGameSettings.gameMode);
		screenPlayers.SetTeam(p.nr, p.team);

		p.JoinMatch(true, "addplayer");

		UpdatePlayer(p);
	}

	protected virtual void RemovePlayer(Player p)
	{
		if (!p.joinedMatch) return;

		AudioHandler.PlaySfx(Sfx.LOBBY_PLAYER_OUT);

		// Remove cpu select.
		if (p.cpuSelecting >= 0)
		{
			Player cpu = Player.Get(p.cpuSelecting);
			cpu.Reset();
			UpdatePlayer(cpu);
		}

		// Update Player
		p.Reset();
		UpdatePlayer(p);
	}
	

	protected virtual void ShowActiveCursors()
	{
		// Centers the cursor only when control was NONE, so returning from a sub-screen keeps the
		// cursor where it was.
		bool isNull = UIInput.GetControl() == UIControl.NONE;
		UIInput.SetControl(UIControl.MAIN_POINTER);

		if (isNull) UIInput.mainCursor.SetRelPos(0.5f, 0.5f); // start near the middle
	}

	protected void CheckNewPlayerInput()
	{
		// Add new players if there's any laying around.
		int nActiveNonAiPlayers = GetNActiveNonAiPlayers();

		// 1v1 allows two slots; every other mode allows four.
		int maxPlayers = curGameSettings.gameMode != GameMode._1v1 ? 4 : 2;

		if (nActiveNonAiPlayers < maxPlayers)
		{
			Controller controller = Controller.none;
			if (InputHandler.UnassignedControllerPressed(ref controller))
			{
				Player newPlayer = null;

				// Pass 0 takes the first slot not in the match. Pass 1 also accepts a CPU slot, so
				// a human replaces a CPU only when no slot is free. For example, in 1v1 with slot
				// 0 human and slot 1 CPU, pass 0 finds nothing and pass 1 picks slot 1.
				for (int prio = 0; prio < 2 && newPlayer == null; ++prio)
				{
					for (int nr = 0; nr < maxPlayers && newPlayer == null; ++nr)
					{
						Player p = Player.Get(nr);
						if (p.inMatch == false || prio == 1 && p.isAI) newPlayer = p;
					}
				}

				if (newPlayer != null) StartCoroutine(CActivatePlayer(newPlayer, controller));
			}
		}
	}

	/// <summary>
	/// Resets the slot, then assigns the controller and adds the player one frame later.
	/// </summary>
	IEnumerator CActivatePlayer(Player player, Controller pController)
	{
		player.Reset();
		yield return null;
		player.controller = pController;
		AddPlayer(player);
	}
	
	/// <summary>
	/// Start needs at least two selected players including a human, every in-match player selected,
	/// and at least two distinct teams. In TEAM mode, all four teams may not be used.
	/// </summary>
	protected virtual bool IsStartEnabled()
	{
		int nReady = 0;
		int teamBits = 0;

		bool atLeastOneHuman = false;

		Player.ForAllInMatch(player =>
		{
			// int.MinValue makes nReady stay negative whatever increments follow, so one
			// unselected player blocks start in either order.
			if (player.selected == false) nReady = int.MinValue;
			else
			{
				++nReady;
				// One bit per team 0 to 3; for example, teams 0, 0 and 1 give 0b11, a count of 2,
				// which is enough.
				teamBits |= (1 << (int)player.team);
				atLeastOneHuman |= !player.isAI;
			}
		});

		int bitCount = 0;
		if ((teamBits & 1) > 0) ++bitCount;
		if ((teamBits & 2) > 0) ++bitCount;
		if ((teamBits & 4) > 0) ++bitCount;
		if ((teamBits & 8) > 0) ++bitCount;

		bool enoughSelected = nReady >= 2 && atLeastOneHuman;
		bool enoughTeams = bitCount > 1 && (curGameSettings.gameMode != GameMode.TEAM || bitCount < 4);
		
		return enoughSelected && enoughTeams;
	}

	protected void OpenOptions()
	{
		// Only one settings screen at a time; while it is set, ProcessMsg routes messages to
		// ProcessMsgSettings.
		if (screenSettings != null) return;

		screenPlayers.SetActive(false);
		UIInput.SetControl(UIControl.ALL_CONTROL);
		screenSettings = UIScreen.Open(ScreenType.PLAYERS_SETTINGS, 1, ScreenTransition.MOVE_UP, true) as ScreenPlayersSettings;
	}

	protected void CloseOptions()
	{
		if (screenSettings == null) return;

		UIScreen.Close(screenSettings, ScreenTransition.MOVE_DOWN);
		screenSettings = null;
		screenPlayers.SetActive(true);

		ShowActiveCursors();
	}

	protected void OpenStageSelect(bool canGoBack, ScreenType screenType = ScreenType.PLAYERS_STAGE)
	{
		// Only one stage screen at a time; while it is set, ProcessMsg routes messages to
		// ProcessMsgStageSelect.
		if (screenStage != null) return;

		screenPlayers.ShowBackButton(false);
		screenPlayers.SetActive(false);
		UIInput.SetControl(UIControl.ALL_CONTROL);
		screenStage = UIScreen.Open(screenType, 1, ScreenTransition.MOVE_LEFT, true) as ScreenPlayersStage;
		screenStage.SetBackEnabled(canGoBack);
	}

	protected void CloseStageSelect()
	{
		if (screenStage == null) return;

		UIScreen.Close(screenStage, ScreenTransition.MOVE_RIGHT);
		screenStage = null;
		screenPlayers.ShowBackButton(true);
		screenPlayers.SetActive(true);

		ShowActiveCursors();
	}

	protected int GetNActiveNonAiPlayers()
	{
		int nActive = 0;
		Player.ForAll(p => { if (p.inMatch && p.isAI == false) nActive++; });
		return nActive;
	}

	/// <summary>
	/// Waits until no dialog is open and no transition is running before hiding screen 0 and
	/// opening the unlock screen.
	/// </summary>
	protected IEnumerator OpenUnlockDialog(string title, string text, int playerNr)
	{
		while(screenDialog != null || UIScreen.IsInTransition())
		{
			yield return null;
		}

		UIScreen.GetScreen(0).SetActive(false);

		prevFocus = UIInput.mainCursor.focusedControl;

		Sfx sfx = Sfx.REWARD;
		ScreenType scrType = ScreenType.UNLOCK;
		ScreenTransition transition = ScreenTransition.MOVE_DOWN;

		AudioHandler.PlaySfx(sfx);

		screenDialog = UIScreen.Open(scrType, 1, transition, true);

		ScreenUnlock screenUnlock = screenDialog as ScreenUnlock;
		// OK sends BACK for the requesting player; HandleDiceSecretSkinUnlockMessage then closes
		// the dialog and restores focus.
		screenUnlock.btOk.onClick = pNr=> {
			GameStates.Send(Msg.BACK, playerNr);
		};

		screenUnlock.SetGeneric(title, text);
	}

	protected bool HandleDiceSecretSkinUnlockMessage(Message message)
	{
		// Online, only the local peer's messages are handled here; other messages fall through to
		// normal routing.
		if(GameSettings.isOnline)
		{
			if(P2P.localPeer == null || message.playerNr != P2P.localPeer.playerNr) return false;
		}

		if(message.msg == Msg.SEL_UNLOCKS)
		{
			Progress.SetAvailableforUnlocking(Character.PONG, CharacterVariant.MODEL_ALT);
			Progress.Unlock(Character.PONG, CharacterVariant.MODEL_ALT);

			string name = Progress.SkinName(Character.PONG, 9);

			StartCoroutine(OpenUnlockDialog(TextHandler.Get("UNLOCKED_SKIN"), name, message.playerNr));

			return true;
		}

		// BACK is taken only while a dialog is open; otherwise it reaches the sub-screen handlers.
		if(message.msg == Msg.BACK && screenDialog != null)
		{
			UIScreen.Close(screenDialog, ScreenTransition.NONE);
			screenDialog = null;
			UIScreen.GetScreen(0).SetActive(true);

			UIScreen.SetFocus(prevFocus);
			UIInput.mainCursor.curHover = prevFocus;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns true for every message. Stage select takes priority over settings, which takes
	/// priority over the players screen.
	/// </summary>
	public override bool ProcessMsg(GameState state, Message message)
	{
		if(HandleDiceSecretSkinUnlockMessage(message))
		{
			return true;
		}


		if (screenStage != null)
		{
			ProcessMsgStageSelect(message);
		}
		else if (screenSettings != null)
		{
			ProcessMsgSettings(message);
		}
		else
		{
			ProcessMsgPlayers(message);
		}

		return true;
	}

	protected virtual void ProcessMsgPlayers(Message message)
	{
	}

	protected virtual void ProcessMsgSettings(Message message)
	{
		switch (message.msg)
		{
			case (Msg.QUIT):
			case (Msg.BACK):
				CloseOptions();
				break;
			case (Msg.SEL_SETTING):
				// For SEL_SETTING, the playerNr field carries the setting id and index carries its
				// value.
				GameSetting setting = (GameSetting)message.playerNr;
				int index = message.index;
				curGameSettings.Set(setting, index);
				UpdateSettingTexts();
				break;
			case (Msg.SEL_RESET):
				curGameSettings.ResetGameModeSettings();
				UpdateSettingTexts();
				break;
		}
	}

	protected virtual void ProcessMsgStageSelect(Message message)
	{
		switch (message.msg)
		{
			case (Msg.BACK):
				if (screenStage != null && screenStage.mayGoBack == true)
				{
					CloseStageSelect();
				}
				break;
			case (Msg.SEL_STAGE):
				curGameSettings.useStageBlocks = false;

				// An index of -1 requests a random stage.
				curGameSettings.stageRandom = message.index == -1;
				curGameSettings.stage = curGameSettings.stageRandom ? StageHandler.GetRandomStage(true) : (Stage)message.index;

				// Every player's character is resolved before switching to GAME_INTRO.
				Player.ForAll(p =>
				{
					DetermineCharacter(p);
				});
				
				GameStates.Set(GameState.GAME_INTRO, false);
				break;
		}
	}

	protected virtual void DetermineCharacter(Player p)
	{
		p.DetermineCharacter(null);
	}
}
