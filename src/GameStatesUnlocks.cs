/*
 * Runs the unlocks menu state, which lets the player browse and buy characters, skins, modes,
 * stages and music tracks. CNewState puts the menu frame at screen index 0 and the unlocks screen
 * at index 1, loads the model bundle and preloads character models, and CExitState stops the
 * secondary preload and saves. ProcessMsg turns UI messages into actions: hover messages record
 * the current pick in the _selected* fields, select messages either switch the submenu at index 1
 * through SetMenu or start a purchase. A purchase opens a confirmation dialog at index 2; its OK
 * callback unlocks the item, subtracts the cost, refreshes the submenu and then queues an unlock
 * dialog. screenDialog and prevFocus hold the open dialog and the control that gets focus back
 * when BACK closes it.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameStatesUnlocks : GameStatesBase
{
	/// <summary>
	/// Stops the background model preload if it is still running, then saves progress and config
	/// one after the other, and finally calls the non-coroutine slow-flush save; all three pass
	/// SKIP_WHEN_OFFLINE.
	/// </summary>
	public override IEnumerator CExitState(GameState oldState, GameState newState)
	{
		// kPreloading was filled in by CNewState; stopping it keeps the secondary preload from
		// carrying on into the next state.
		if (this.kPreloading.IsRunning())
		{
			base.StopKoroutine(this.kPreloading, true);
		}
		yield return base.StartCoroutine(SaveData.instance.CSave(SaveDataPart.PROGRESS, SaveDataTarget.SKIP_WHEN_OFFLINE));
		yield return base.StartCoroutine(SaveData.instance.CSave(SaveDataPart.CONFIG, SaveDataTarget.SKIP_WHEN_OFFLINE));
		SaveData.Save(SaveDataPart.SLOWFLUSH, SaveDataTarget.SKIP_WHEN_OFFLINE);
		yield break;
	}

	public override IEnumerator CNewState(GameState oldState, GameState newState)
	{
		// When there was no previous state, the menu frame has not been opened yet, and the code
		// below reads screen 0 as a ScreenMenu, so the stage handler is initialised and the frame
		// opened first.
		if (oldState == GameState.NONE)
		{
			yield return base.StartCoroutine(StageHandler.CQuickInit());
			UIScreen.Open(ScreenType.MENU, 0, ScreenTransition.NONE, false);
		}
		// The loading screen stays up through the bundle load and the primary preload, and is
		// hidden at the end of this method.
		UIScreen.SetLoadingScreen(true, false, Stage.NONE);
		UIInput.SetControl(UIControl.ALL_CONTROL);
		ScreenType screen = ScreenType.MENU_UNLOCKS;
		this.screenUnlocks = (UIScreen.Open(screen, 1, ScreenTransition.NONE, false) as ScreenUnlocks);
		GameStatesUnlocks.screenMenu = (UIScreen.GetScreen(0) as ScreenMenu);
		// If the menu state has no stage chosen yet, a random one is picked and written back, so
		// the background has a sprite and the menu keeps the same stage later.
		if (GameStatesMenu.stageMenu == Stage.NONE)
		{
			GameStatesMenu.stageMenu = StageHandler.GetRandomStage(false);
		}
		GameStatesUnlocks.screenMenu.imBackground.sprite = Assets.GetStageBackground(GameStatesMenu.stageMenu);
		// The models bundle is loaded before either preload starts.
		yield return base.StartCoroutine(BundleHandler.CLoadBundle(BundleType.MODELS, false, null));
		// Only the primary preload is awaited; the secondary one runs on in the background, and
		// its id is stored for CExitState.
		yield return base.StartKoroutine(CharacterModel.KPreloadPrimaryModels(this));
		base.StartKoroutine(CharacterModel.KPreloadSecondaryModels(this), out this.kPreloading);
		UIScreen.SetLoadingScreen(false, false, Stage.NONE);
		yield break;
	}

	public override IEnumerator CAbortState(GameState state)
	{
		yield break;
	}

	public override void UpdateState(GameState state)
	{
	}

	/// <summary>
	/// Every path returns true, so every message counts as handled by this state.
	/// </summary>
	public override bool ProcessMsg(GameState state, Message message)
	{
		Msg msg = message.msg;
		// BACK first closes an open dialog; otherwise it goes up one level based on what sits at
		// index 1: skins goes to characters, each submenu goes to the unlocks root, and the root
		// goes back to the main menu.
		if (msg == Msg.BACK)
		{
			if (this.screenDialog != null)
			{
				UIScreen.Close(this.screenDialog, ScreenTransition.NONE);
				// Turning both screens back on undoes the SetActive(false) done when a dialog
				// opened, and focus returns to the control saved in prevFocus.
				UIScreen.GetScreen(0).SetActive(true);
				UIScreen.GetScreen(1).SetActive(true);
				UIScreen.SetFocus(this.prevFocus);
				UIInput.mainCursor.curHover = this.prevFocus;
				return true;
			}
			ScreenType screenType = UIScreen.GetScreen(1).screenType;
			switch (screenType)
			{
			case ScreenType.MENU_UNLOCKS:
				GameStatesUnlocks.screenMenu.SetActive(true);
				GameStatesUnlocks.screenMenu.btBack.OnHoverOut(-1);
				GameStatesMenu.JumpTo(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, true, string.Empty, string.Empty, -1, "btUnlocks", false);
				break;
			case ScreenType.UNLOCKS_SKINS:
				{
					// The previous character is shown again, so the info panel matches the
					// character whose skins were just being viewed.
					this.SetMenu(ScreenType.UNLOCKS_CHARACTERS, ScreenTransition.MOVE_RIGHT, true);
					ScreenUnlocksCharacters screenUnlocksCharacters = UIScreen.GetScreen(1) as ScreenUnlocksCharacters;
					if (screenUnlocksCharacters != null)
					{
						screenUnlocksCharacters.ShowCharacterInfo(this._selectedCharacter);
					}
					break;
				}
			case ScreenType.UNLOCKS_CHARACTERS:
			case ScreenType.UNLOCKS_MODES:
			case ScreenType.UNLOCKS_STAGES:
			case ScreenType.UNLOCKS_MUSIC:
				this.SetMenu(ScreenType.MENU_UNLOCKS, ScreenTransition.MOVE_RIGHT, true);
				break;
			}
			return true;
		}
		switch (msg)
		{
		case Msg.SEL_CHARACTERS:
			{
				this.SetMenu(ScreenType.UNLOCKS_CHARACTERS, ScreenTransition.MOVE_LEFT, false);
				// Entering the character list resets the selection to KID and shows its info
				// first.
				this._selectedCharacter = Character.KID;
				ScreenUnlocksCharacters screenUnlocksCharacters2 = UIScreen.GetScreen(1) as ScreenUnlocksCharacters;
				if (screenUnlocksCharacters2 != null)
				{
					screenUnlocksCharacters2.ShowCharacterInfo(this._selectedCharacter);
				}
				break;
			}
		case Msg.HOVER_CHAR:
			{
				// The hovered index is stored as a Character, so a later SEL_CHAR or SEL_SKINS
				// acts on the last hovered character.
				this._selectedCharacter = (Character)message.index;
				ScreenUnlocksCharacters screenUnlocksCharactersHover = UIScreen.GetScreen(1) as ScreenUnlocksCharacters;
				if (screenUnlocksCharactersHover != null)
				{
					screenUnlocksCharactersHover.ShowCharacterInfo((Character)message.index);
				}
				break;
			}
		case Msg.SEL_SKINS:
		case Msg.SEL_CHAR:
			{
				// A locked character goes into the purchase flow if it can be unlocked, otherwise
				// the not-enough-currency dialog is shown; an unlocked character opens its skins.
				if (!Progress.IsUnlocked(this._selectedCharacter, -1))
				{
					if (Progress.CanUnlock(this._selectedCharacter))
					{
						base.StartCoroutine(this.OpenConfirmationDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("WANT_UNLOCK_CHARACTER"), delegate()
						{
							Progress.Unlock(this._selectedCharacter);
							Progress.SubtractCurrency(Progress.GetCost(this._selectedCharacter));
							ScreenUnlocksCharacters screenUnlocksCharacters3 = UIScreen.GetScreen(1) as ScreenUnlocksCharacters;
							if (screenUnlocksCharacters3 != null)
							{
								screenUnlocksCharacters3.UnlockCharacter(this._selectedCharacter);
							}
							if (screenUnlocksCharacters3 != null)
							{
								screenUnlocksCharacters3.UpdateText();
							}
							base.StartCoroutine(this.OpenUnlockDialog(TextHandler.Get("UNLOCKED_CHARACTER"), Assets.GetCharacterName(this._selectedCharacter), false));
						}));
					}
					else
					{
						base.StartCoroutine(this.OpenUnlockDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("NOT_ENOUGH_CURRENCY"), true));
					}
				}
				else if (Progress.IsUnlocked(this._selectedCharacter, -1))
				{
					// Resetting to _MAX means the next SEL_SKIN with any index other than _MAX
					// takes the preview branch instead of the purchase branch.
					this._selectedSkin = CharacterVariant._MAX;
					this.SetMenu(ScreenType.UNLOCKS_SKINS, ScreenTransition.MOVE_LEFT, false);
					if (GameStatesUnlocks.screenMenu != null)
					{
						// The title is set after SetMenu, because SetMenu gives UNLOCKS_SKINS the
						// plain characters title and this call replaces it with one that includes
						// the character name.
						GameStatesUnlocks.screenMenu.SetTitle(TextHandler.Get("UNLOCKS_SKINS_TITLE", new string[]
						{
							Assets.GetCharacterName(this._selectedCharacter)
						}));
					}
					ScreenUnlocksSkins screenUnlocksSkins3 = UIScreen.GetScreen(1) as ScreenUnlocksSkins;
					screenUnlocksSkins3.InitSkinButtons(this._selectedCharacter);
					if (screenUnlocksSkins3 != null)
					{
						screenUnlocksSkins3.UpdateUnlockedSkins(this._selectedCharacter);
						screenUnlocksSkins3.ShowCharacter(this._selectedCharacter, CharacterVariant.DEFAULT, true);
					}
				}
				break;
			}
		case Msg.HOVER_SKIN:
			{
				// Skin hovers only change the selection while the cursor is in FOCUS state.
				if (UIInput.mainCursor.GetState() == CursorState.FOCUS)
				{
					this._selectedSkin = (CharacterVariant)message.index;
					ScreenUnlocksSkins screenUnlocksSkins = UIScreen.GetScreen(1) as ScreenUnlocksSkins;
					if (screenUnlocksSkins != null)
					{
						screenUnlocksSkins.ShowCharacter(this._selectedCharacter, (CharacterVariant)message.index, false);
					}
					if (screenUnlocksSkins != null)
					{
						screenUnlocksSkins.ShowBuyButton(UIInput.mainCursor.GetState() != CursorState.FOCUS && !Progress.IsUnlocked(this._selectedCharacter, this._selectedSkin, -1) && Progress.CanUnlock(this._selectedCharacter, this._selectedSkin));
					}
				}
				break;
			}
		case Msg.SEL_MODES:
			this.SetMenu(ScreenType.UNLOCKS_MODES, ScreenTransition.MOVE_LEFT, false);
			break;
		case Msg.SEL_MUSICS:
			this.SetMenu(ScreenType.UNLOCKS_MUSIC, ScreenTransition.MOVE_LEFT, false);
			break;
		case Msg.HOVER_MODE:
			if (UIInput.mainCursor.GetState() == CursorState.FOCUS)
			{
				this._selectedMode = (UnlockableMode)message.index;
			}
			break;
		case Msg.SEL_STAGES:
			this.SetMenu(ScreenType.UNLOCKS_STAGES, ScreenTransition.MOVE_LEFT, false);
			break;
		case Msg.HOVER_STAGE:
			if (UIInput.mainCursor.GetState() == CursorState.FOCUS)
			{
				this._selectedStage = (Stage)message.index;
			}
			break;
		case Msg.HOVER_MUSIC:
			if (UIInput.mainCursor.GetState() == CursorState.FOCUS)
			{
				this._selectedTrack = (AudioTrack)message.index;
			}
			break;
		case Msg.SEL_SKIN:
			{
				// Skins work in two steps. Example: after entering skins, _selectedSkin is _MAX;
				// SEL_SKIN with index 2 previews skin 2; a second SEL_SKIN with index 2 (or any
				// while in FOCUS, or with index -1) goes on to the purchase check.
				if (this._selectedSkin != (CharacterVariant)message.index && message.index != -1)
				{
					this._selectedSkin = (CharacterVariant)message.index;
					ScreenUnlocksSkins screenUnlocksSkins2 = UIScreen.GetScreen(1) as ScreenUnlocksSkins;
					if (screenUnlocksSkins2 != null)
					{
						screenUnlocksSkins2.ShowCharacter(this._selectedCharacter, this._selectedSkin, false);
						screenUnlocksSkins2.ShowBuyButton(UIInput.mainCursor.GetState() != CursorState.FOCUS && !Progress.IsUnlocked(this._selectedCharacter, this._selectedSkin, -1) && Progress.IsAvaliableForUnlocking(this._selectedCharacter, this._selectedSkin));
					}
				}
				else if (UIInput.mainCursor.GetState() == CursorState.FOCUS || message.index == -1)
				{
					// A purchase is offered only for a skin that is locked and available; if it is
					// available but cannot be afforded, the not-enough-currency dialog opens
					// instead.
					if (!Progress.IsUnlocked(this._selectedCharacter, this._selectedSkin, -1) && Progress.IsAvaliableForUnlocking(this._selectedCharacter, this._selectedSkin))
					{
						if (Progress.CanUnlock(this._selectedCharacter, this._selectedSkin))
						{
							// The callback reads _selectedCharacter and _selectedSkin when OK is
							// clicked, not when the dialog opens.
							base.StartCoroutine(this.OpenConfirmationDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("WANT_UNLOCK_SKIN"), delegate()
							{
								Progress.Unlock(this._selectedCharacter, this._selectedSkin);
								Progress.SubtractCurrency(Progress.GetCost(this._selectedCharacter, this._selectedSkin));
								ScreenUnlocksSkins screenUnlocksSkins3 = UIScreen.GetScreen(1) as ScreenUnlocksSkins;
								if (screenUnlocksSkins3 != null)
								{
									screenUnlocksSkins3.UpdateUnlockedSkins(this._selectedCharacter);
								}
								if (screenUnlocksSkins3 != null)
								{
									screenUnlocksSkins3.ShowBuyButton(false);
								}
								string skinName = Progress.SkinName(this._selectedCharacter, (int)this._selectedSkin);
								base.StartCoroutine(this.OpenUnlockDialog(TextHandler.Get("UNLOCKED_SKIN"), skinName, false));
							}));
						}
						else
						{
							base.StartCoroutine(this.OpenUnlockDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("NOT_ENOUGH_CURRENCY"), true));
						}
					}
				}
				break;
			}
		case Msg.SEL_MODE:
			{
				// Unlike skins, the preview branch for modes also needs the cursor to be outside
				// FOCUS state.
				if (UIInput.mainCursor.GetState() != CursorState.FOCUS && this._selectedMode != (UnlockableMode)message.index && message.index != -1)
				{
					this._selectedMode = (UnlockableMode)message.index;
					ScreenUnlocksModes screenUnlocksModes = UIScreen.GetScreen(1) as ScreenUnlocksModes;
					if (screenUnlocksModes != null)
					{
						// The buy button is shown only for a mode that is still locked.
						screenUnlocksModes.ShowBuyButton(UIInput.mainCursor.GetState() != CursorState.FOCUS && !Progress.IsUnlocked(this._selectedMode));
					}
				}
				else if (UIInput.mainCursor.GetState() == CursorState.FOCUS || message.index == -1)
				{
					if (!Progress.IsUnlocked(this._selectedMode))
					{
						if (Progress.CanUnlock(this._selectedMode))
						{
							base.StartCoroutine(this.OpenConfirmationDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("WANT_UNLOCK_MODE"), delegate()
							{
								Progress.Unlock(this._selectedMode);
								Progress.SubtractCurrency(Progress.GetCost(this._selectedMode));
								ScreenUnlocksModes screenUnlocksModes2 = UIScreen.GetScreen(1) as ScreenUnlocksModes;
								if (screenUnlocksModes2 != null)
								{
									screenUnlocksModes2.UpdatePriceButtons();
								}
								if (screenUnlocksModes2 != null)
								{
									screenUnlocksModes2.ShowBuyButton(false);
								}
								// The mode's display name is looked up by text key, built from
								// "UNLOCKMODE_" plus the enum name.
								base.StartCoroutine(this.OpenUnlockDialog(TextHandler.Get("UNLOCKED_MODE"), TextHandler.Get("UNLOCKMODE_" + this._selectedMode.ToString()), false));
							}));
						}
						else
						{
							base.StartCoroutine(this.OpenUnlockDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("NOT_ENOUGH_CURRENCY"), true));
						}
					}
				}
				break;
			}
		case Msg.SEL_MUSIC:
			{
				// For music, the first select only records the track; a second select either plays
				// it (if unlocked) or starts the purchase (if it is available for unlocking).
				if (UIInput.mainCursor.GetState() != CursorState.FOCUS && message.index != -1 && this._selectedTrack != (AudioTrack)message.index)
				{
					this._selectedTrack = (AudioTrack)message.index;
				}
				else if (UIInput.mainCursor.GetState() == CursorState.FOCUS || message.index == -1)
				{
					// The screen is fetched before the dialog opens and captured by the callback,
					// so OK refreshes this same screen object instead of fetching index 1 again as
					// the other cases do.
					ScreenUnlocksMusic screenUnlocksMusic = UIScreen.GetScreen(1) as ScreenUnlocksMusic;
					if (Progress.IsUnlocked(this._selectedTrack))
					{
						// Playing sets the saved menu music choice first, so PlayMusicMenu picks
						// up the new track.
						SaveData.musicSelected = this._selectedTrack;
						AudioHandler.PlayMusicMenu();
						if (screenUnlocksMusic != null)
						{
							screenUnlocksMusic.SetCurrentPlayingTrack(this._selectedTrack);
						}
					}
					else if (Progress.IsAvaliableForUnlocking(this._selectedTrack))
					{
						if (Progress.CanUnlock(this._selectedTrack))
						{
							base.StartCoroutine(this.OpenConfirmationDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("WANT_UNLOCK_MUSIC"), delegate()
							{
								Progress.Unlock(this._selectedTrack);
								Progress.SubtractCurrency(Progress.GetCost(this._selectedTrack));
								if (screenUnlocksMusic != null)
								{
									screenUnlocksMusic.UpdatePriceButtons();
									screenUnlocksMusic.ShowBuyButton(false);
									screenUnlocksMusic.ShowPlayButton(UIInput.mainCursor.GetState() != CursorState.FOCUS);
								}
								// The unlock dialog shows the track's audio clip name from the
								// music asset links.
								base.StartCoroutine(this.OpenUnlockDialog(TextHandler.Get("UNLOCKED_MUSIC"), GameStates.instance.musicAssetLinks.GetAudioTrackLinks(this._selectedTrack).audioClipName, false));
							}));
						}
						else
						{
							base.StartCoroutine(this.OpenUnlockDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("NOT_ENOUGH_CURRENCY"), true));
						}
					}
				}
				break;
			}
		case Msg.PLAY_MUSIC:
			{
				// Uses _selectedTrack as last set by HOVER_MUSIC or SEL_MUSIC.
				SaveData.musicSelected = this._selectedTrack;
				AudioHandler.PlayMusicMenu();
				ScreenUnlocksMusic screenUnlocksMusic2 = UIScreen.GetScreen(1) as ScreenUnlocksMusic;
				Debug.Log("Now playing " + this._selectedTrack);
				if (screenUnlocksMusic2 != null)
				{
					screenUnlocksMusic2.SetCurrentPlayingTrack(this._selectedTrack);
				}
				break;
			}
		case Msg.SEL_STAGE:
			{
				// Stages follow the same two-step select-then-buy pattern as music, with no play
				// action.
				if (UIInput.mainCursor.GetState() != CursorState.FOCUS && message.index != -1 && this._selectedStage != (Stage)message.index)
				{
					this._selectedStage = (Stage)message.index;
				}
				else if (UIInput.mainCursor.GetState() == CursorState.FOCUS || message.index == -1)
				{
					if (!Progress.IsUnlocked(this._selectedStage))
					{
						if (Progress.CanUnlock(this._selectedStage))
						{
							base.StartCoroutine(this.OpenConfirmationDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("WANT_UNLOCK_STAGE"), delegate()
							{
								Progress.Unlock(this._selectedStage);
								Progress.SubtractCurrency(Progress.GetCost(this._selectedStage));
								ScreenUnlocksStages screenUnlocksStages = UIScreen.GetScreen(1) as ScreenUnlocksStages;
								if (screenUnlocksStages != null)
								{
									screenUnlocksStages.UpdatePriceButtons();
								}
								if (screenUnlocksStages != null)
								{
									screenUnlocksStages.ShowBuyButton(false);
								}
								base.StartCoroutine(this.OpenUnlockDialog(TextHandler.Get("UNLOCKED_STAGE"), Progress.GetStageName(this._selectedStage), false));
							}));
						}
						else
						{
							base.StartCoroutine(this.OpenUnlockDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("NOT_ENOUGH_CURRENCY"), true));
						}
					}
				}
				break;
			}
		}
		return true;
	}

	/// <summary>
	/// Plays the back sound if asked, sets the frame's title code for the target submenu (skins
	/// share the characters title; any other type gets "???"), then opens the submenu at index 1.
	/// </summary>
	private void SetMenu(ScreenType screenType, ScreenTransition transition = ScreenTransition.NONE, bool backSound = false)
	{
		if (backSound)
		{
			AudioHandler.PlaySfx(Sfx.MENU_BACK);
		}
		string titleCode = "???";
		switch (screenType)
		{
		case ScreenType.MENU_UNLOCKS:
			titleCode = "UNLOCKS_TITLE";
			break;
		case ScreenType.UNLOCKS_CHARACTERS:
		case ScreenType.UNLOCKS_SKINS:
			titleCode = "UNLOCKS_CHARACTERS_TITLE";
			break;
		case ScreenType.UNLOCKS_MODES:
			titleCode = "UNLOCKS_MODES_TITLE";
			break;
		case ScreenType.UNLOCKS_STAGES:
			titleCode = "UNLOCKS_STAGES_TITLE";
			break;
		case ScreenType.UNLOCKS_MUSIC:
			titleCode = "UNLOCKS_MUSIC_TITLE";
			break;
		}
		(UIScreen.GetScreen(0) as ScreenMenu).SetTitleCode(titleCode);
		UIScreen.Open(screenType, 1, transition, true);
	}

	/// <summary>
	/// Returns at once if a dialog is already open, so only one confirmation exists at a time.
	/// Otherwise it waits for any screen transition to finish, hides screens 0 and 1, saves the
	/// focused control, opens the dialog at index 2 and hooks OK to onClickOK.
	/// </summary>
	private IEnumerator OpenConfirmationDialog(string title, string text, Action onClickOK)
	{
		if (this.screenDialog != null)
		{
			yield break;
		}
		while (UIScreen.IsInTransition())
		{
			yield return null;
		}
		UIScreen.GetScreen(0).SetActive(false);
		UIScreen.GetScreen(1).SetActive(false);
		this.prevFocus = UIInput.mainCursor.focusedControl;
		this.screenDialog = UIScreen.Open(ScreenType.DIALOG_CONFIRMATION, 2, ScreenTransition.NONE, true);
		ScreenDialogConfirmation screenDialogConfirmation = this.screenDialog as ScreenDialogConfirmation;
		screenDialogConfirmation.SetText(title, text, -1);
		// The player number passed by the button is ignored; only the callback runs.
		screenDialogConfirmation.btOk.onClick += delegate(int playerNr)
		{
			onClickOK();
		};
		yield break;
	}

	/// <summary>
	/// Waits, instead of giving up, while a dialog is open or a transition runs, so it can be
	/// started from inside a confirmation's OK callback and opens only once that condition has
	/// cleared.
	/// </summary>
	private IEnumerator OpenUnlockDialog(string title, string text, bool notEnoughMoney = false)
	{
		while (this.screenDialog != null || UIScreen.IsInTransition())
		{
			yield return null;
		}
		UIScreen.GetScreen(0).SetActive(false);
		UIScreen.GetScreen(1).SetActive(false);
		this.prevFocus = UIInput.mainCursor.focusedControl;
		Sfx sfx = Sfx.REWARD;
		ScreenType scrType = ScreenType.UNLOCK;
		ScreenTransition transition = ScreenTransition.MOVE_DOWN;
		// The not-enough-currency case uses a plain dialog with a different sound and no
		// transition; an unlock uses the reward sound and the unlock screen sliding down.
		if (notEnoughMoney)
		{
			sfx = Sfx.LOBBY_PLAYER_OUT;
			scrType = ScreenType.DIALOG;
			transition = ScreenTransition.NONE;
		}
		AudioHandler.PlaySfx(sfx);
		this.screenDialog = UIScreen.Open(scrType, 2, transition, true);
		if (notEnoughMoney)
		{
			ScreenDialog screenDialog = this.screenDialog as ScreenDialog;
			// The plain dialog gets its button with an empty label before its text is set.
			screenDialog.ShowButton(string.Empty);
			screenDialog.SetText(title, text, -1);
		}
		else
		{
			ScreenUnlock screenUnlock = this.screenDialog as ScreenUnlock;
			screenUnlock.SetGeneric(title, text);
		}
		yield break;
	}

	private void Awake()
	{
		// Registers this component as the GameStatesUnlocks singleton in the static instance
		// field.
		GameStates.CheckSingleton<GameStatesUnlocks>(this, ref GameStatesUnlocks.instance);
	}

	private ScreenUnlocks screenUnlocks;

	/// <summary>
	/// The menu frame at index 0, set in CNewState; BACK and the skins title use it.
	/// </summary>
	public static ScreenMenu screenMenu;

	/// <summary>
	/// The dialog open at index 2; while set, it blocks new confirmations and holds back unlock
	/// dialogs.
	/// </summary>
	private ScreenBase screenDialog;

	/// <summary>
	/// The control that had focus before a dialog opened; BACK gives it focus again.
	/// </summary>
	private LLClickable prevFocus;

	private static GameStatesUnlocks instance;

	/// <summary>
	/// Stays NONE until SEL_CHARACTERS sets KID or a character is hovered.
	/// </summary>
	private Character _selectedCharacter = Character.NONE;

	private CharacterVariant _selectedSkin;

	/// <summary>
	/// Starts at _MAX so that the first SEL_MODE with a real index takes the preview branch.
	/// </summary>
	private UnlockableMode _selectedMode = UnlockableMode._MAX;

	private AudioTrack _selectedTrack;

	/// <summary>
	/// Id of the background secondary-model preload, used by CExitState to stop it.
	/// </summary>
	private KoroutineBehaviour.KoroutineId kPreloading;

	private Stage _selectedStage;
}
