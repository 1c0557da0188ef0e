using System;
using System.Collections;

public class GameStatesLobbyLocal : GameStatesLobby
{
	public static GameMode startGameMode;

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
			// After a match the lobby keeps who took part and clears only their confirmations; any
			// other entry starts a fresh lobby.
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
				Player player2 = Player.Get(0);
				Controller controller = Platform.current.GetPrimaryController();
				// Falls back to the last used controller when the platform has no primary one.
				if (controller.IsNone())
				{
					controller = InputHandler.GetLastActiveController();
				}
				player2.controller = controller;
				this.AddPlayer(player2);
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
			bool flag = player.inMatch && !player.isAI;
			// Cursors are only toggled on change, so an already shown cursor keeps its position.
			if (flag != active)
			{
				player.SetCursorActive(flag);
				if (flag)
				{
					player.cursor.SetRelPos(0.5f, 0.5f);
				}
			}
		});
	}

	public override void UpdateState(GameState state)
	{
		base.UpdateState(state);
		// Input for joining and leaving is ignored while stage select or settings are open.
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
		// Slot numbers outside 0..3 count as no sender, so player is null for them and any case
		// that dereferences it needs a valid slot.
		int num = ((message.playerNr >= 4 || message.playerNr <= -1) ? (-1) : message.playerNr);
		int num2 = message.index;
		// An index of 100 or more encodes a backward step; the slot is index minus 100, so 102
		// targets slot 2 and moves backward.
		int num3 = ((num2 >= 100) ? (num2 - 100) : num2);
		Player player = ((num >= 4 || num <= -1) ? null : Player.Get(num));
		Player targetPlayer = ((num3 >= 4 || num3 <= -1) ? null : Player.Get(num3));
		switch (msg)
		{
		case Msg.SEL_CHAR:
		{
			// While this player is picking for a CPU slot, the pick goes to that CPU player
			// instead of the sender.
			Player player4 = ((player.cpuSelecting <= -1) ? player : Player.Get(player.cpuSelecting));
			Character character = (Character)num2;
			if (!player4.isAI)
			{
				player4.CheckCheats(character);
			}
			// Cheat checks run before the unlock test, so a cheat input can count even for a
			// fighter that is still locked.
			if (!Progress.IsUnlocked(character))
			{
				break;
			}
			player.cpuSelecting = -1;
			// Picking the fighter already selected cycles its skin instead of choosing it again.
			if (player4.characterSelected != character || !player4.selected)
			{
				player4.characterSelected = character;
				player4.selected = true;
				player4.variant = player4.GetVariantFirst();
				AudioHandler.PlayAnnounce(character);
				this.UpdatePlayer(player4);
			}
			else
			{
				player4.variant = player4.GetVariantNext(1);
				AudioHandler.PlaySfx(Sfx.MENU_SCROLL);
				this.UpdatePlayer(player4);
			}
			break;
		}
		case Msg.SEL_EJECT:
			// Players may only eject themselves or a CPU player, never another human.
			if (player == targetPlayer || targetPlayer.isAI)
			{
				this.RemovePlayer(targetPlayer);
			}
			break;
		case Msg.SEL_CPU:
			// One CPU slot at a time per player; the choice ends once that slot picks a fighter.
			if (player.cpuSelecting < 0)
			{
				player.cpuSelecting = num3;
				targetPlayer.isAI = true;
				// New CPU players start at the strength last chosen, so several CPUs share one
				// setting.
				targetPlayer.aiLevel = this.lastSelectedCpuLevel;
				targetPlayer.selected = false;
				this.AddPlayer(targetPlayer);
				this.UpdatePlayer(targetPlayer, play_selection_anim: false);
			}
			break;
		case Msg.SEL_CPU_LEVEL:
		{
			// Strength runs 1 to 7 and wraps, so 7 steps to 1.
			int num5 = targetPlayer.aiLevel + 1;
			if (num5 > 7)
			{
				num5 = 1;
			}
			targetPlayer.aiLevel = num5;
			this.lastSelectedCpuLevel = num5;
			this.screenPlayers.SetCpuLevel(num3, num5);
			break;
		}
		case Msg.SEL_USER:
			break;
		case Msg.SEL_TEAM:
		{
			// Only a selected player can change team, and only its own team or that of a CPU
			// player.
			if (!targetPlayer.selected || (player != targetPlayer && !targetPlayer.isAI))
			{
				break;
			}
			int add = ((num2 >= 100) ? (-1) : 1);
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
				// If the new team would hold 4 players, it moves on one more team so that team
				// never fills every slot.
				if (nSameTeam >= 4)
				{
					targetPlayer.team = targetPlayer.GetNextTeam(curGameSettings.gameMode, add);
				}
				this.screenPlayers.SetTeam(num3, targetPlayer.team);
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
			int dir = ((num2 >= 100) ? (-1) : 1);
			Character characterSelected = targetPlayer.characterSelected;
			if (characterSelected != Character.RANDOM)
			{
				targetPlayer.variant = targetPlayer.GetVariantNext(dir);
				this.UpdatePlayer(targetPlayer);
			}
			break;
		}
		case Msg.SEL_MODE:
			// Steps forward through the modes, wrapping at _SELECTION_MAX to FREE_FOR_ALL, and
			// skips locked ones; at least one mode must be unlocked or this never ends.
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
			// Teams depend on the mode, so every player is reset and redrawn after a mode change.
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
			// Hovering previews a fighter only for an unselected player or for a CPU being picked
			// for.
			if (player.cpuSelecting > -1 || !player.selected)
			{
				Player player3 = ((player.cpuSelecting <= -1) ? player : Player.Get(player.cpuSelecting));
				player3.characterSelected = (Character)num2;
				player3.variant = CharacterVariant.DEFAULT;
				this.UpdatePlayer(player3, play_selection_anim: false);
			}
			break;
		case Msg.QUIT:
			if (this.GetNActiveNonAiPlayers() == 0)
			{
				GameStates.Send(Msg.BACK);
			}
			else
			{
				// A quit with no valid sender removes slot 0's player.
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
