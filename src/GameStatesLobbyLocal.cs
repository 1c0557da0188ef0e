/*
 * Runs the local multiplayer lobby. Setup either keeps the seated players after a match result, or
 * resets settings to startGameMode and seats player 0 on a controller. Each frame it watches for
 * new controller input and for a back press. ProcessMsgPlayers handles lobby messages (character,
 * CPU, team, skin, mode, eject, quit) using curGameSettings, lastSelectedCpuLevel and each
 * player's cpuSelecting slot.
 */
using System;
using System.Collections;

public class GameStatesLobbyLocal : GameStatesLobby
{
	public static GameMode startGameMode;

	/// <summary>
	/// Level given to the next CPU that is added. It is set to 1 on a fresh setup and updated
	/// whenever a CPU's level is cycled, so new CPUs start at the last level chosen.
	/// </summary>
	private int lastSelectedCpuLevel;

	protected override IEnumerator KSetup(GameState oldState, GameState newState, Action<bool> resultSuccess)
	{
		Action<bool> action = resultSuccess;
		bool success = false;

		// Register finalizer
		KoroutineBehaviour.KoroutineId kid = this.SetFinalizer(delegate
		{
			action(success);
		});

		try
		{
			// Coming back from results keeps seated players. Only players not in the match are
			// reset, and every player's determine state is cleared.
			if (oldState == GameState.GAME_RESULT)
			{
				Player.ForAll(delegate(Player p)
				{
					if (!p.inMatch)
					{
						p.Reset();
					}
					p.ClearDetermine();
				});
			}
			else
			{
				GameSettings.Reset();
				curGameSettings.Set(GameSetting.GAME_MODE, (int)startGameMode);
				GameSettings.current.ResetGameModeSettings();
				this.lastSelectedCpuLevel = 1;
				Player.ResetAll();
				Player.ForAll(delegate(Player player)
				{
					player.ResetTeam(curGameSettings.gameMode, changeAnyway: false);
				});
				Player firstPlayer = Player.Get(0);
				Controller controller = Platform.current.GetPrimaryController();
				// If the platform reports no primary controller, the last active controller is
				// used instead.
				if (controller.IsNone())
				{
					controller = InputHandler.GetLastActiveController();
				}
				firstPlayer.controller = controller;
				this.AddPlayer(firstPlayer);
			}
			success = true;
		}
		finally
		{
			base.StopKoroutine(kid);
		}
		yield break;
	}

	protected override void SetLooks(GameState oldState, GameState newState)
	{
		// Only 1v1 uses the two-slot layout; every other mode uses four slots.
		this.screenPlayers.SetPlayerLayout((!(GameSettings.current.gameMode != GameMode._1v1)) ? LobbyPlayerLayout.TWO : LobbyPlayerLayout.FOUR);
		this.screenPlayers.ShowOptionsButton(enabled: true);
		this.screenPlayers.ShowInviteFriends(visible: false);
		this.screenPlayers.ShowSettings(visible: true);
		this.screenPlayers.SetGameModeButtonActive(active: false);
		this.screenPlayers.ShowBackButton(visible: true);
		this.screenPlayers.ShowEjectButtons(visible: true);
		this.screenPlayers.ShowCpuButtons(visible: true);
		this.screenPlayers.SetTextUnselected(TextHandler.Get("PLAYER_UNSEL_LOCAL"));
	}

	protected override void ShowActiveCursors()
	{
		UIInput.SetControl(UIControl.PLAYER_POINTERS);
		Player.ForAll(delegate(Player player)
		{
			bool active = player.cursor.GetActive();
			// Only seated human players get a pointer, and a pointer that has just been shown
			// starts at the centre of the screen.
			bool shouldBeActive = player.inMatch && !player.isAI;
			if (shouldBeActive != active)
			{
				player.SetCursorActive(shouldBeActive);
				if (shouldBeActive)
				{
					player.cursor.SetRelPos(0.5f, 0.5f);
				}
			}
		});
	}

	public override void UpdateState(GameState state)
	{
		base.UpdateState(state);
		// Input is handled only while neither the stage screen nor the settings screen is open.
		// Back leaves the lobby only once no human player is seated.
		if (!(this.screenStage != null) && !(this.screenSettings != null))
		{
			this.CheckNewPlayerInput();
			if (Controller.all.GetButtonDown(InputAction.BACK) && this.GetNActiveNonAiPlayers() == 0)
			{
				GameStates.Send(Msg.BACK);
			}
		}
	}

	protected override void ProcessMsgPlayers(Message message)
	{
		Msg msg = message.msg;
		// A sender number outside 0..3 becomes -1, which leaves player null.
		int senderNr = ((message.playerNr >= 4 || message.playerNr <= -1) ? (-1) : message.playerNr);
		int msgIndex = message.index;
		// An index of 100 or more encodes a slot plus a direction. For example, 102 targets slot 2
		// and steps backward (-1) for team and skin messages, while 2 targets slot 2 and steps
		// forward.
		int targetNr = ((msgIndex >= 100) ? (msgIndex - 100) : msgIndex);
		Player player = ((senderNr >= 4 || senderNr <= -1) ? null : Player.Get(senderNr));
		Player targetPlayer = ((targetNr >= 4 || targetNr <= -1) ? null : Player.Get(targetNr));
		switch (msg)
		{
		case Msg.SEL_CHAR:
		{
			// While a human is picking for a CPU, cpuSelecting holds that CPU's slot and the pick
			// goes to the CPU. The cheat check runs even when the character turns out to be
			// locked.
			Player pickTarget = ((player.cpuSelecting <= -1) ? player : Player.Get(player.cpuSelecting));
			Character character = (Character)msgIndex;
			if (!pickTarget.isAI)
			{
				pickTarget.CheckCheats(character);
			}
			if (!Progress.IsUnlocked(character))
			{
				break;
			}
			player.cpuSelecting = -1;
			// Picking the same character again cycles its variant instead of selecting it anew.
			if (pickTarget.characterSelected != character || !pickTarget.selected)
			{
				pickTarget.characterSelected = character;
				pickTarget.selected = true;
				pickTarget.variant = pickTarget.GetVariantFirst();
				AudioHandler.PlayAnnounce(character);
				this.UpdatePlayer(pickTarget);
			}
			else
			{
				pickTarget.variant = pickTarget.GetVariantNext(1);
				AudioHandler.PlaySfx(Sfx.MENU_SCROLL);
				this.UpdatePlayer(pickTarget);
			}
			break;
		}
		case Msg.SEL_EJECT:
			if (player == targetPlayer || targetPlayer.isAI)
			{
				this.RemovePlayer(targetPlayer);
			}
			break;
		case Msg.SEL_CPU:
			// A player can pick for only one CPU at a time. The new CPU gets lastSelectedCpuLevel
			// and stays unselected until a character is picked for it.
			if (player.cpuSelecting < 0)
			{
				player.cpuSelecting = targetNr;
				targetPlayer.isAI = true;
				targetPlayer.aiLevel = this.lastSelectedCpuLevel;
				targetPlayer.selected = false;
				this.AddPlayer(targetPlayer);
				this.UpdatePlayer(targetPlayer, play_selection_anim: false);
			}
			break;
		case Msg.SEL_CPU_LEVEL:
		{
			// Levels cycle from 1 to 7, so level 7 plus one wraps to 1.
			int newLevel = targetPlayer.aiLevel + 1;
			if (newLevel > 7)
			{
				newLevel = 1;
			}
			targetPlayer.aiLevel = newLevel;
			this.lastSelectedCpuLevel = newLevel;
			this.screenPlayers.SetCpuLevel(targetNr, newLevel);
			break;
		}
		case Msg.SEL_USER:
			break;
		case Msg.SEL_TEAM:
		{
			// Team and skin changes need a selected target, and only the target itself or anyone
			// acting on a CPU may make them.
			if (!targetPlayer.selected || (player != targetPlayer && !targetPlayer.isAI))
			{
				break;
			}
			int add = ((msgIndex >= 100) ? (-1) : 1);
			if (Rules.IsTeamMode(curGameSettings.gameMode))
			{
				targetPlayer.team = targetPlayer.GetNextTeam(curGameSettings.gameMode, add);
				int nSameTeam = 0;
				Player.ForAllInMatch(delegate(Player p)
				{
					if (p.team == targetPlayer.team)
					{
						nSameTeam++;
					}
				});
				// If four in-match players now share the team, the target moves one team further
				// in the same direction.
				if (nSameTeam >= 4)
				{
					targetPlayer.team = targetPlayer.GetNextTeam(curGameSettings.gameMode, add);
				}
				this.screenPlayers.SetTeam(targetNr, targetPlayer.team);
				this.UpdatePlayer(targetPlayer);
			}
			break;
		}
		case Msg.SEL_SKIN:
		{
			if (!targetPlayer.selected || (player != targetPlayer && !targetPlayer.isAI))
			{
				break;
			}
			int dir = ((msgIndex >= 100) ? (-1) : 1);
			Character characterSelected = targetPlayer.characterSelected;
			if (characterSelected != Character.RANDOM)
			{
				targetPlayer.variant = targetPlayer.GetVariantNext(dir);
				this.UpdatePlayer(targetPlayer);
			}
			break;
		}
		case Msg.SEL_MODE:
			// Steps the mode forward, wrapping from _SELECTION_MAX to FREE_FOR_ALL, and repeats
			// until an unlocked mode is reached.
			do
			{
				GameSettings gameSettings = curGameSettings;
				gameSettings.gameMode++;
				if (curGameSettings.gameMode == GameMode._SELECTION_MAX)
				{
					curGameSettings.gameMode = GameMode.FREE_FOR_ALL;
				}
			}
			while (!Progress.IsUnlocked(curGameSettings.gameMode));
			this.screenPlayers.SetGameMode(curGameSettings.gameMode);
			// Teams are reset to fit the new mode, and each slot's team display is refreshed.
			Player.ForAll(delegate(Player p)
			{
				p.ResetTeam(curGameSettings.gameMode, changeAnyway: false);
				this.screenPlayers.SetTeam(p.nr, p.team);
			});
			this.UpdateAllPlayers();
			this.UpdateSettingTexts();
			break;
		case Msg.SEL_STAGES:
			AudioHandler.PlaySfx(Sfx.LOBBY_START_GAME);
			this.OpenStageSelect(canGoBack: true);
			break;
		case Msg.BACK:
			GameStatesMenu.JumpTo(ScreenType.MENU_VERSUS, ScreenTransition.MOVE_RIGHT);
			break;
		case Msg.HOVER_CHAR:
			// Hovering previews the default variant, without animation, for a player who is
			// unselected or is picking for a CPU.
			if (player.cpuSelecting > -1 || !player.selected)
			{
				Player previewPlayer = ((player.cpuSelecting <= -1) ? player : Player.Get(player.cpuSelecting));
				previewPlayer.characterSelected = (Character)msgIndex;
				previewPlayer.variant = CharacterVariant.DEFAULT;
				this.UpdatePlayer(previewPlayer, play_selection_anim: false);
			}
			break;
		case Msg.QUIT:
			if (this.GetNActiveNonAiPlayers() == 0)
			{
				GameStates.Send(Msg.BACK);
			}
			else
			{
				// If the sender is unknown, slot 0 is used. Either the sender or the CPU they are
				// picking for is removed.
				if (player == null)
				{
					player = Player.Get(0);
				}
				this.RemovePlayer((player.cpuSelecting <= -1) ? player : Player.Get(player.cpuSelecting));
			}
			break;
		case Msg.HOVER_SKIN:
			break;
		case Msg.SEL_OPTIONS:
			this.OpenOptions();
			break;
		}
	}

	public void ApplyResumeState(ResumeState resumeState)
	{
		// Settings and players are applied before the screen is refreshed. With no screen, the
		// data stays applied but the display is not updated.
		resumeState.ApplyToGameSettings();
		resumeState.ApplyToPlayers();
		if (screenPlayers == null)
		{
			UnityEngine.Debug.Log("Screen players null");
			return;
		}
		screenPlayers.SetGameMode(resumeState.gameMode);
		UpdateSettingTexts();
		UpdateAllPlayers();
	}
}
