/*
 * Runs the intro, main-menu and quit game states. CNewState builds the screens and starts the
 * music for each state, ProcessMsg sends UI messages to the right handler, and UpdateState retries
 * the online connection and shows a restart notice. Screens are stacked in layers: layer 0 holds
 * the menu frame (screenMenu), layer 1 the current sub-menu, and layer 2 a modal dialog. JumpTo
 * stores a target sub-menu, a transition, an optional error dialog and a focus button in static
 * jumpData. The next entry into MENU uses that data once and then clears it.
 */
using System.Collections;
using UnityEngine;

public class GameStatesMenu : GameStatesBase
{
	/// <summary>
	/// Settings for a pending jump. JumpTo fills them, CNewState(MENU) reads them, and ProcessMsg
	/// reads toIntro when BACK closes a dialog.
	/// </summary>
	private struct JumpData
	{
		public ScreenType subMenu;

		public ScreenTransition transition;

		public string errorTitle;

		public string errorMessage;

		public int errorTitleSize;

		public string focusButton;

		public bool backSound;

		public bool toIntro;
	}

	private ScreenIntroTitle screenIntroTitle;

	private ScreenBase screenDialog;

	/// <summary>
	/// Control that had focus before a dialog opened. BACK gives focus back to it when the dialog
	/// closes.
	/// </summary>
	private LLClickable prevFocus;

	/// <summary>
	/// When set, UpdateState opens the reconnected/restart dialog once layer 2 is free, then clears
	/// the flag.
	/// </summary>
	public static bool doShowRestartDialog;

	/// <summary>
	/// Static so that UpdatePlayerInfo and SetBackButtonVisible can reach the frame. It is reused
	/// across MENU entries for as long as it is still the layer-0 screen.
	/// </summary>
	private static ScreenMenu screenMenu;

	/// <summary>
	/// Stage.NONE means no menu stage has been picked yet. Once a random stage is picked, its
	/// background is reused by the intro and menu screens.
	/// </summary>
	public static Stage stageMenu;

	private static JumpData jumpData;

	private static bool useJumpData;

	/// <summary>
	/// Time.time of the last reconnect attempt. UpdateState uses it to space out retries.
	/// </summary>
	private static float lastReconnectTime;

	public override IEnumerator CNewState(GameState oldState, GameState newState)
	{
		switch (newState)
		{
		case GameState.INTRO:
			UIInput.SetControl(UIControl.NONE);
			AudioHandler.PlayMusic();
			// Debug flags can skip loading the title stage. The intro screen opens either way.
			if (!DebugSettings.instance.skipStartSceneLoad && !DebugSettings.instance.quickStartOnline)
			{
				yield return StartCoroutine(StageHandler.CLoadStage(Stage.TITLE, addNewCamera: true));
			}
			screenIntroTitle = UIScreen.Open(ScreenType.INTRO, ScreenTransition.NONE) as ScreenIntroTitle;
			// Setting stageMenu here means the later MENU entry neither reloads the title stage
			// nor picks a new background.
			stageMenu = StageHandler.GetRandomStage();
			screenIntroTitle.imBackground.sprite = Assets.GetStageBackground(stageMenu);
			break;
		case GameState.MENU:
			// The title stage is loaded only when no menu stage has been chosen yet, for example
			// when MENU is entered without passing through INTRO.
			if (stageMenu == Stage.NONE && !DebugSettings.instance.skipMenuSceneLoad)
			{
				yield return StartCoroutine(StageHandler.CLoadStage(Stage.TITLE, addNewCamera: true));
			}
			Player.ResetAll();
			UIScreen.StopShake();
			GameStatesGame.attractSequence = false;
			UIInput.SetControl(UIControl.ALL_CONTROL);
			// The frame is reopened only if it is missing or another screen has replaced it in
			// layer 0. Otherwise the existing frame and its state are kept.
			if (screenMenu == null || screenMenu != UIScreen.GetScreen(0))
			{
				screenMenu = (UIScreen.Open(ScreenType.MENU, 0, useJumpData ? jumpData.transition : ScreenTransition.NONE, withSound: true) as ScreenMenu);
			}
			if (stageMenu == Stage.NONE)
			{
				stageMenu = StageHandler.GetRandomStage();
			}
			screenMenu.imBackground.sprite = Assets.GetStageBackground(stageMenu);
			UpdatePlayerInfo();
			// A pending jump selects the sub-menu, transition and back sound. Otherwise the main
			// menu opens with no transition.
			if (useJumpData)
			{
				SetMenu(jumpData.subMenu, jumpData.transition, jumpData.backSound);
			}
			else
			{
				SetMenu(ScreenType.MENU_MAIN, ScreenTransition.NONE);
			}
			StageHandler.UnloadBundles();
			AudioHandler.PlayMusicMenu();
			if (useJumpData)
			{
				if (!string.IsNullOrEmpty(jumpData.errorTitle))
				{
					// The error dialog is opened after the sub-menu, so the dialog sits in layer 2
					// above it. The focus button is applied only after this finishes.
					yield return COpenDialog(jumpData.errorTitle, jumpData.errorMessage, jumpData.errorTitleSize);
				}
				if (!string.IsNullOrEmpty(jumpData.focusButton))
				{
					UIScreen.SetFocus(1, jumpData.focusButton);
				}
				// Cleared so that later MENU entries fall back to the main menu.
				useJumpData = false;
			}
			break;
		case GameState.QUIT:
			UIInput.SetControl(UIControl.NONE);
			Application.Quit();
			break;
		}
	}

	private IEnumerator OpenConfirmationDialog(string title, string text, System.Action onClickOK)
	{
		// Only one dialog can be open at a time. A request made while another is open is dropped.
		if (screenDialog != null)
		{
			yield break;
		}
		// Waits for screen transitions to finish before hiding layers 0 and 1, so the dialog does
		// not interrupt an animation.
		while (UIScreen.IsInTransition())
		{
			yield return null;
		}
		UIScreen.GetScreen(0).SetActive(active: false);
		UIScreen.GetScreen(1).SetActive(active: false);
		prevFocus = UIInput.mainCursor.focusedControl;
		screenDialog = UIScreen.Open(ScreenType.DIALOG_CONFIRMATION, 2, ScreenTransition.NONE, withSound: true);
		ScreenDialogConfirmation screenDialogConfirmation = screenDialog as ScreenDialogConfirmation;
		screenDialogConfirmation.SetText(title, text);
		// The OK button runs the caller's action. Cancel and BACK go through ProcessMsg instead.
		screenDialogConfirmation.btOk.onClick += delegate
		{
			onClickOK();
		};
	}

	/// <summary>
	/// Picks a menu stage if none is chosen. It then loads Stage.START when forceLoad is true or
	/// stageMenu is the stage currently loaded, and sets BG.timeScale to 0. Debug flags skip all of
	/// this.
	/// </summary>
	public static IEnumerator CLoadMenuStage(MonoBehaviour caller, bool forceLoad = true)
	{
		if (!DebugSettings.instance.skipMenuSceneLoad && !DebugSettings.instance.quickStartOnline)
		{
			if (stageMenu == Stage.NONE)
			{
				stageMenu = StageHandler.GetRandomStage();
			}
			if (forceLoad || StageHandler.IsCurrentlyLoaded(stageMenu))
			{
				yield return caller.StartCoroutine(StageHandler.CLoadStage(Stage.START));
				BG.timeScale = 0f;
			}
		}
	}

	/// <summary>
	/// Opens a plain message dialog with the same guard and the same steps as the confirmation
	/// dialogs. titleSize -1 is passed on to SetText unchanged.
	/// </summary>
	private IEnumerator COpenDialog(string title, string message, int titleSize = -1)
	{
		if (screenDialog != null)
		{
			yield break;
		}
		while (UIScreen.IsInTransition())
		{
			yield return null;
		}
		UIScreen.GetScreen(0).SetActive(active: false);
		UIScreen.GetScreen(1).SetActive(active: false);
		prevFocus = UIInput.mainCursor.focusedControl;
		screenDialog = UIScreen.Open(ScreenType.DIALOG, 2) as ScreenDialog;
		ScreenDialog dialog = screenDialog as ScreenDialog;
		dialog.SetText(title, message, titleSize);
		dialog.ShowButton(string.Empty);
	}

	private IEnumerator COpenConfirmationDialog(string title, string text, System.Action onClickOK)
	{
		if (screenDialog != null)
		{
			yield break;
		}
		while (UIScreen.IsInTransition())
		{
			yield return null;
		}
		UIScreen.GetScreen(0).SetActive(active: false);
		UIScreen.GetScreen(1).SetActive(active: false);
		prevFocus = UIInput.mainCursor.focusedControl;
		screenDialog = UIScreen.Open(ScreenType.DIALOG_CONFIRMATION, 2, ScreenTransition.NONE, withSound: true);
		ScreenDialogConfirmation screenDialogConfirmation = screenDialog as ScreenDialogConfirmation;
		screenDialogConfirmation.SetText(title, text);
		screenDialogConfirmation.btOk.onClick += delegate
		{
			onClickOK();
		};
	}

	/// <summary>
	/// Does nothing until the menu frame exists.
	/// </summary>
	public static void UpdatePlayerInfo()
	{
		if (screenMenu != null)
		{
			screenMenu.SetPlayer(Platform.current.GetUserName(), Progress.GetLevel());
		}
	}

	public override IEnumerator CExitState(GameState oldState, GameState newState)
	{
		yield break;
	}

	/// <summary>
	/// Aborting lets an open intro screen stop its own sequence.
	/// </summary>
	public override IEnumerator CAbortState(GameState state)
	{
		if (screenIntroTitle != null)
		{
			screenIntroTitle.Abort();
		}
		yield break;
	}

	public override void UpdateState(GameState state)
	{
		// Retries only while online is AVAILABLE and at most once every retryConnectEach seconds.
		// For example, with retryConnectEach 10 and the last try at 100, a retry happens once
		// Time.time passes 110.
		if (Platform.current.OnlineAvailable() == OnlineAvailability.AVAILABLE && lastReconnectTime < Time.time - Platform.current.retryConnectEach)
		{
			Platform.current.TryReconnect();
			lastReconnectTime = Time.time;
		}
		// Waits until no dialog occupies layer 2, so the notice is never stacked on another
		// dialog. The flag is cleared first so the dialog opens only once.
		if (doShowRestartDialog && UIScreen.GetScreen(2) == null)
		{
			doShowRestartDialog = false;
			StartCoroutine(COpenDialog(TextHandler.Get("MSG_HEADER_ONLINE"), TextHandler.Get("MSG_RECONNECTED") + " -\n" + TextHandler.Get("MSG_SHOULDRESTART")));
		}
	}

	public override bool ProcessMsg(GameState state, Message message)
	{
		Msg msg = message.msg;
		// While a dialog is open, every message is consumed and only BACK has an effect: it closes
		// the dialog, shows layers 0 and 1 again, and restores the earlier focus.
		if (screenDialog != null)
		{
			if (msg == Msg.BACK)
			{
				if (screenDialog != null)
				{
					UIScreen.Close(screenDialog);
					UIScreen.GetScreen(0).SetActive(active: true);
					UIScreen.GetScreen(1).SetActive(active: true);
					if (prevFocus != null)
					{
						UIScreen.SetFocus(prevFocus);
						UIInput.mainCursor.curHover = prevFocus;
					}
				}
				// A jump made with toIntro returns to INTRO, skipping the logos, once its dialog
				// is dismissed.
				if (jumpData.toIntro)
				{
					jumpData.toIntro = false;
					ScreenIntroTitle.skipLogos = true;
					GameStates.Set(GameState.INTRO);
				}
			}
			return true;
		}
		switch (state)
		{
		case GameState.INTRO:
			break;
		case GameState.MENU:
			MenuProcessMsg(message);
			break;
		case GameState.QUIT:
			if (msg == Msg.BACK)
			{
				GameStates.Set(GameState.MENU);
			}
			break;
		}
		// Always reports the message as handled.
		return true;
	}

	private void MenuProcessMsg(Message message)
	{
		Msg msg = message.msg;
		switch (msg)
		{
		// On OK, the handler switches to the single-player menu, marks the first-time tutorial and
		// sends SEL_BASIC, which this method then turns into the basic tutorial lobby.
		case Msg.SHOW_FIRST_TIME_PROMPT:
			StartCoroutine(OpenConfirmationDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("FIRST_TIME_TUTORIAL_CONFIRM_TEXT"), delegate
			{
				SetMenu(ScreenType.MENU_SINGLE);
				Tutorial.firstTimeTutorial = true;
				GameStates.Send(Msg.SEL_BASIC, -1, -1);
			}));
			break;
		case Msg.SEL_ONLINE:
		{
			OnlineAvailability availability = Platform.current.OnlineAvailable();
			// While the online check is still pending, the selection is ignored and the player has
			// to choose again.
			if (availability != OnlineAvailability.WAIT_FOR_RESULTS)
			{
				if (availability == OnlineAvailability.AVAILABLE)
				{
					// Platforms without quick match skip the online sub-menu and go straight to
					// hosting a lobby.
					if (Platform.current.canQuickMatch)
					{
						SetMenu(ScreenType.MENU_ONLINE, ScreenTransition.MOVE_LEFT);
					}
					else
					{
						P2P.isHost = true;
						GameSettings.onlineMode = OnlineMode.HOSTED;
						GameStates.Set(GameState.LOBBY_ONLINE);
					}
				}
				else
				{
					string resultMessage = string.Empty;
					string title = string.Empty;
					int titleSize = -1;
					// Asks the platform to fill in an error title, message and title size. The
					// player jumps back to the main menu with that dialog only if a message was
					// written.
					Platform.current.ShowPossibleError(false, false, false, ref title, ref resultMessage, ref titleSize);
					if (resultMessage != string.Empty)
					{
						JumpTo(ScreenType.MENU_MAIN, ScreenTransition.NONE, backSound: false, title, resultMessage, titleSize);
					}
				}
			}
			break;
		}
		case Msg.SEL_VERSUS:
			SetMenu(ScreenType.MENU_VERSUS, ScreenTransition.MOVE_LEFT);
			break;
		case Msg.SEL_SINGLE:
			SetMenu(ScreenType.MENU_SINGLE, ScreenTransition.MOVE_LEFT);
			break;
		case Msg.SEL_OPTIONS:
			SetMenu(ScreenType.MENU_OPTIONS, ScreenTransition.MOVE_LEFT);
			break;
		case Msg.SEL_UNLOCKS:
			screenMenu.SetTitleCode("UNLOCKS_TITLE");
			SetMenu(ScreenType.MENU_UNLOCKS, ScreenTransition.MOVE_LEFT);
			GameStates.Set(GameState.UNLOCKS);
			break;
		case Msg.SEL_QUICKMATCH:
			GameSettings.onlineMode = OnlineMode.QUICKMATCH;
			GameStates.Set(GameState.LOBBY_ONLINE);
			break;
		case Msg.SEL_HOSTGAME:
			P2P.isHost = true;
			GameSettings.onlineMode = OnlineMode.HOSTED;
			GameStates.Set(GameState.LOBBY_ONLINE);
			break;
		case Msg.SEL_RANKED:
			GameSettings.onlineMode = OnlineMode.RANKED;
			GameStates.Set(GameState.LOBBY_ONLINE);
			break;
		case Msg.SEL_ROYALE:
			GameStatesLobbyLocal.startGameMode = GameMode.FREE_FOR_ALL;
			GameStates.Set(GameState.LOBBY_LOCAL);
			break;
		case Msg.SEL_1V1:
			GameStatesLobbyLocal.startGameMode = GameMode._1v1;
			GameStates.Set(GameState.LOBBY_LOCAL);
			break;
		case Msg.SEL_TEAMS:
			GameStatesLobbyLocal.startGameMode = GameMode.TEAM;
			GameStates.Set(GameState.LOBBY_LOCAL);
			break;
		case Msg.SEL_VOLLEY:
			GameStatesLobbyLocal.startGameMode = GameMode.VOLLEYBALL;
			GameStates.Set(GameState.LOBBY_LOCAL);
			break;
		case Msg.SEL_STRIKERS:
			GameStatesLobbyLocal.startGameMode = GameMode.STRIKERS;
			GameStates.Set(GameState.LOBBY_LOCAL);
			break;
		case Msg.SEL_TRAINING:
			GameStates.Set(GameState.LOBBY_TRAINING);
			break;
		case Msg.SEL_TUTORIAL:
			GameStates.Set(GameState.LOBBY_TUTORIAL);
			break;
		case Msg.SEL_BASIC:
			Tutorial.tutorialType = TutorialType.BASIC;
			GameStates.Set(GameState.LOBBY_TUTORIAL);
			break;
		case Msg.SEL_ADVANCED:
			Tutorial.tutorialType = TutorialType.ADVANCED;
			GameStates.Set(GameState.LOBBY_TUTORIAL);
			break;
		case Msg.SEL_CHALLENGE:
			GameStates.Set(GameState.LOBBY_CHALLENGE);
			break;
		case Msg.SEL_STORY:
			GameStatesStoryGrid.SetEventResult(EventResult.NONE);
			GameStates.Set(GameState.STORY_GRID);
			break;
		case Msg.SEL_CREDITS:
			GameStates.Set(GameState.CREDITS);
			break;
		case Msg.SEL_GAME:
			screenMenu.SetTitleCode("OPTIONS_TITLE_GAME");
			GameStates.Set(GameState.OPTIONS_GAME);
			break;
		case Msg.SEL_INPUT:
			screenMenu.SetTitleCode("OPTIONS_TITLE_INPUT");
			GameStates.Set(GameState.OPTIONS_INPUT);
			break;
		case Msg.SEL_AUDIO:
			screenMenu.SetTitleCode("OPTIONS_TITLE_AUDIO");
			GameStates.Set(GameState.OPTIONS_AUDIO);
			break;
		case Msg.SEL_VIDEO:
			screenMenu.SetTitleCode("OPTIONS_TITLE_VIDEO");
			GameStates.Set(GameState.OPTIONS_VIDEO);
			break;
		case Msg.QUIT:
			StartCoroutine(OpenConfirmationDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("EXIT_GAME"), delegate
			{
				GameStates.Set(GameState.QUIT);
			}));
			break;
		case Msg.SEL_USER:
			StartCoroutine(Platform.current.CSwitchUser());
			break;
		case Msg.MP_PLATFORM_DISCONNECTED:
			// Reacts only to index 1, and only while the online sub-menu is on screen. The player
			// is sent to the main menu with a disconnect dialog.
			if (message.index == 1 && UIScreen.GetScreen(1) != null && UIScreen.GetScreen(1).screenType == ScreenType.MENU_ONLINE)
			{
				string disconnectMessage = P2P.GetDisconnectMessage(DisconnectReason.PLATFORM_DISCONNECTED);
				JumpTo(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, backSound: false, TextHandler.Get("MSG_HEADER_ONLINE"), disconnectMessage);
			}
			break;
		case Msg.BACK:
		{
			// BACK from a known sub-menu returns to the main menu and focuses the button that
			// opened that sub-menu. Leaving options also saves the settings. Other sub-menus
			// ignore BACK here.
			ScreenBase screen = UIScreen.GetScreen(1);
			switch (screen.screenType)
			{
			case ScreenType.MENU_ONLINE:
				SetMenu(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, backSound: true);
				if (UIScreen.GetScreen(1) is ScreenMenuMain onlineMenuMain)
				{
					UIScreen.SetFocus(onlineMenuMain.btOnline);
				}
				break;
			case ScreenType.MENU_VERSUS:
				SetMenu(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, backSound: true);
				if (UIScreen.GetScreen(1) is ScreenMenuMain versusMenuMain)
				{
					UIScreen.SetFocus(versusMenuMain.btVersus);
				}
				break;
			case ScreenType.MENU_SINGLE:
				SetMenu(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, backSound: true);
				if (UIScreen.GetScreen(1) is ScreenMenuMain singleMenuMain)
				{
					UIScreen.SetFocus(singleMenuMain.btSingle);
				}
				break;
			case ScreenType.MENU_OPTIONS:
				SetMenu(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, backSound: true);
				if (UIScreen.GetScreen(1) is ScreenMenuMain optionsMenuMain)
				{
					UIScreen.SetFocus(optionsMenuMain.btOptions);
				}
				SaveData.Save(SaveDataPart.SLOWFLUSH, SaveDataTarget.SKIP_WHEN_OFFLINE);
				break;
			}
			break;
		}
		}
	}

	/// <summary>
	/// Opens a sub-menu in layer 1 and updates the frame to match it: title, Quit button, and
	/// Switch User button (only on the main menu).
	/// </summary>
	private void SetMenu(ScreenType screenType, ScreenTransition transition = ScreenTransition.NONE, bool backSound = false)
	{
		if (backSound)
		{
			AudioHandler.PlaySfx(Sfx.MENU_BACK);
		}
		UIScreen.Open(screenType, 1, transition, withSound: true);
		// Any screen type not listed below keeps the "???" title code.
		string titleCode = "???";
		switch (screenType)
		{
		case ScreenType.MENU_MAIN:
			titleCode = "MAIN_TITLE";
			break;
		case ScreenType.MENU_ONLINE:
			titleCode = "ONLINE_TITLE";
			break;
		case ScreenType.MENU_VERSUS:
			titleCode = "VERSUS_TITLE";
			break;
		case ScreenType.MENU_SINGLE:
			titleCode = "SINGLE_TITLE";
			break;
		case ScreenType.MENU_OPTIONS:
			titleCode = "OPTIONS_TITLE";
			break;
		case ScreenType.MENU_UNLOCKS:
			titleCode = "UNLOCKS_TITLE";
			break;
		}
		screenMenu.SetTitleCode(titleCode);
		screenMenu.EnableQuit(screenType == ScreenType.MENU_MAIN);
		screenMenu.EnableSwitchUser(screenType == ScreenType.MENU_MAIN && Platform.current.canSwitchUser);
		// If quick match is unavailable or online is not AVAILABLE, the online sub-menu is
		// replaced at once by the main menu through a recursive call.
		if (screenType == ScreenType.MENU_ONLINE && (!Platform.current.canQuickMatch || Platform.current.OnlineAvailable() != OnlineAvailability.AVAILABLE))
		{
			SetMenu(ScreenType.MENU_MAIN);
		}
		// In debug quick-start mode, the main menu sends SEL_ONLINE, and the online menu that
		// follows sends SEL_QUICKMATCH. Together they drive straight into quick match.
		if (DebugSettings.instance.quickStartOnline)
		{
			if (screenType == ScreenType.MENU_MAIN)
			{
				GameStates.Send(Msg.SEL_ONLINE, -1, -1);
			}
			if (screenType == ScreenType.MENU_ONLINE)
			{
				GameStates.Send(Msg.SEL_QUICKMATCH, -1, -1);
			}
		}
	}

	public static void SetBackButtonVisible(bool visible)
	{
		// Requires the menu frame to exist. screenMenu is not checked here.
		screenMenu.btBack.visible = visible;
	}

	/// <summary>
	/// Stores the jump and enters MENU, where CNewState carries it out. For example,
	/// JumpTo(MENU_MAIN, MOVE_RIGHT, false, header, msg) opens the main menu with a rightward move
	/// and then shows the header/msg dialog.
	/// </summary>
	public static void JumpTo(ScreenType subMenu, ScreenTransition transition = ScreenTransition.NONE, bool backSound = false, string errorTitle = "", string errorMessage = "", int errorTitleSize = -1, string focusButton = null, bool toIntro = false)
	{
		jumpData.subMenu = subMenu;
		jumpData.transition = transition;
		jumpData.errorTitle = errorTitle;
		jumpData.errorMessage = errorMessage;
		jumpData.errorTitleSize = errorTitleSize;
		jumpData.focusButton = focusButton;
		jumpData.backSound = backSound;
		jumpData.toIntro = toIntro;
		useJumpData = true;
		GameStates.Set(GameState.MENU);
	}
}
