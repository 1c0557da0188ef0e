/*
 * Runs the four options pages (game, audio, video and input) as one game-state handler. CNewState
 * opens the options screen in slot 1 and fills it with bars for the page being entered. Each bar's
 * onChange callback pushes the new value to audio, game settings or the Apply button. ProcessMsg
 * handles BACK by closing an open dialog, or by saving and jumping back to the options menu; it
 * also handles the use-defaults and reset-progress buttons, with reset guarded by two confirmation
 * dialogs in slot 2. On the input page, each frame polls every controller that is waiting for a
 * binding, filters the pressed element, stores it and recomputes conflict marks. The static
 * controller list and the singleton instance are shared with the static UpdateLooksInputConfig.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class GameStatesOptions : GameStatesBase
{
	/// <summary>
	/// Rebuilt with capacity 4 each time the input page opens, then grown and shrunk by the
	/// controller added and removed events. UpdateState leaves the page as soon as this list is
	/// empty.
	/// </summary>
	public static List<InputConfigController> inputConfigControllers;

	private ScreenOptions screenOptions;

	/// <summary>
	/// Confirmation dialog opened in screen slot 2. While it is non-null, BACK closes it instead of
	/// leaving the page.
	/// </summary>
	private ScreenBase screenDialog;

	/// <summary>
	/// Control that had focus before a dialog opened, so that BACK can restore focus and the cursor
	/// hover to it.
	/// </summary>
	private LLClickable prevFocus;

	/// <summary>
	/// Set by the OK of the first reset dialog. It makes COpenConfirmationDialog open the second
	/// dialog, and it stops BACK from reactivating screens 0 and 1 between the two dialogs.
	/// </summary>
	private bool waitForSecondAreYouSure;

	/// <summary>
	/// Created in SetupBarsAudio. Slider preview sounds play through this source.
	/// </summary>
	private AudioSource audioSliders;

	/// <summary>
	/// Time.time after which the next slider preview sound may play.
	/// </summary>
	private float timeSliderSoundNext;

	/// <summary>
	/// Used by the static UpdateLooksInputConfig and by InputConfigAddController to reach this
	/// component.
	/// </summary>
	private static GameStatesOptions instance;

	private new void Awake()
	{
		// The field is passed by ref so that the singleton check can set it.
		GameStates.CheckSingleton<GameStatesOptions>(this, ref instance);
	}

	public override IEnumerator CNewState(GameState oldState, GameState newState)
	{
		// An options page cannot be the first state; entering from NONE only logs an error and
		// ends the coroutine.
		if (oldState == GameState.NONE)
		{
			Debug.LogError("Can't start in " + newState);
			yield break;
		}
		if (newState == GameState.OPTIONS_INPUT)
		{
			// A fresh list on each entry means controllers from an earlier visit are not kept;
			// InitInputConfig below fills it.
			inputConfigControllers = new List<InputConfigController>(4);
			UIInput.SetControl(UIControl.INPUT_CONFIG);
		}
		else
		{
			UIInput.SetControl(UIControl.ALL_CONTROL);
		}
		// Slot 1 holds the options screen; slot 0 is the menu (cast to ScreenMenu on BACK) and
		// slot 2 is used for dialogs.
		screenOptions = UIScreen.Open(ScreenType.OPTIONS, 1, ScreenTransition.MOVE_LEFT, true) as ScreenOptions;
		// This bar position is the default for the game, audio and video pages. The input page
		// replaces it with (-110, 232, 0); the two-argument Vector3 leaves z at 0.
		Vector3 offsetBars = new Vector3(213f, 192f, 0f);
		switch (newState)
		{
		case GameState.OPTIONS_GAME:
			SetupBarsGame();
			break;
		case GameState.OPTIONS_AUDIO:
			SetupBarsAudio();
			break;
		case GameState.OPTIONS_VIDEO:
			SetupBarsVideo();
			break;
		case GameState.OPTIONS_INPUT:
			offsetBars = new Vector3(-110f, 232f);
			SetupBarsInput();
			// Runs after SetupBarsInput, so the input-config bars already exist when controllers
			// are added and ShowConflicts scans them.
			InitInputConfig();
			break;
		}
		// Applied after the switch, so every page, including one with no case, gets a bar
		// position.
		screenOptions.tfBars.localPosition = offsetBars;
	}

	public override IEnumerator CExitState(GameState oldState, GameState newState)
	{
		// Unsubscribes on every exit, even from non-input pages; removing a handler that was never
		// added leaves a C# event unchanged.
		InputHandler.onControllerAdded -= InputConfigAddController;
		InputHandler.onControllerRemoved -= InputConfigRemoveController;
		// Clears any global-input block that UpdateLooksInputConfig set while a binding was being
		// edited.
		UIScreen.blockGlobalInput = false;
		yield break;
	}

	public override IEnumerator CAbortState(GameState state)
	{
		yield break;
	}

	public override void UpdateState(GameState state)
	{
		if (state == GameState.OPTIONS_INPUT)
		{
			UpdateInputConfig();
			// If there is no mouse/keyboard and no joystick on entry, or the last controller is
			// removed, the page sends BACK and returns to the menu.
			if (inputConfigControllers.Count == 0)
			{
				GameStates.Send(Msg.BACK, -1, -1);
			}
		}
	}

	public override bool ProcessMsg(GameState state, Message message)
	{
		switch (message.msg)
		{
		// BACK is handled the same way in all four states, before the per-state switch below.
		case Msg.BACK:
		{
			if (screenDialog != null)
			{
				UIScreen.Close(screenDialog, ScreenTransition.NONE);
				// Between the two reset dialogs the flag is still true, so screens 0 and 1 stay
				// hidden and focus is not restored yet.
				if (!waitForSecondAreYouSure)
				{
					UIScreen.GetScreen(0).SetActive(true);
					UIScreen.GetScreen(1).SetActive(true);
					UIScreen.SetFocus(prevFocus);
					UIInput.mainCursor.curHover = prevFocus;
				}
				return true;
			}
			// The input page saves only the INPUT part. The other pages save config through
			// CSaveConfig, which runs as a coroutine.
			if (state == GameState.OPTIONS_INPUT)
			{
				SaveData.Save(SaveDataPart.INPUT, SaveDataTarget.SKIP_WHEN_OFFLINE);
			}
			else
			{
				StartCoroutine(CSaveConfig());
			}
			ScreenMenu screenMenu = UIScreen.GetScreen(0) as ScreenMenu;
			screenMenu.SetActive(true);
			screenMenu.btBack.OnHoverOut(-1);
			// Names the options-menu button that matches the page being left, and passes it to
			// JumpTo. Example: leaving OPTIONS_AUDIO passes "btAudio".
			string text = string.Empty;
			switch (state)
			{
			case GameState.OPTIONS_GAME:
				text = "btGame";
				break;
			case GameState.OPTIONS_INPUT:
				text = "btInput";
				break;
			case GameState.OPTIONS_AUDIO:
				text = "btAudio";
				break;
			case GameState.OPTIONS_VIDEO:
				text = "btVideo";
				break;
			}
			GameStatesMenu.JumpTo(ScreenType.MENU_OPTIONS, ScreenTransition.MOVE_RIGHT, true, string.Empty, string.Empty, -1, text, false);
			return true;
		}
		}
		// The other messages matter only on the game, audio and video pages; the input page
		// ignores them. Every path in this method returns true.
		switch (state)
		{
		case GameState.OPTIONS_GAME:
		case GameState.OPTIONS_AUDIO:
		case GameState.OPTIONS_VIDEO:
			switch (message.msg)
			{
			case Msg.SEL_DEFAULT:
				screenOptions.ResetAllToDefault();
				break;
			case Msg.SEL_RESET:
			{
				// Second-step warning text, in which underscores mark the part to be colored red.
				string confirmText = TextHandler.Get("OPTIONS_RESET_PROGRESS_CONFIRM2_TEXT");
				int firstUnderscore = confirmText.IndexOf("_");
				// The coloring runs only when an underscore exists at an index above 1; the text
				// between the first and last underscore is colored and both underscores are
				// dropped. Example: "Erase _all_ data" becomes "Erase <color=#ff8080>all</color>
				// data". With a single underscore firstUnderscore equals lastUnderscore, so the
				// colored part is empty and only that underscore is dropped.
				int lastUnderscore = confirmText.LastIndexOf("_");
				if (firstUnderscore > -1 && lastUnderscore > 1)
				{
					string coloredText = string.Empty;
					if (firstUnderscore > 0)
					{
						coloredText += confirmText.Substring(0, firstUnderscore);
					}
					// When first and last underscore coincide, the length works out to -1;
					// Mathf.Max turns it into 0 so Substring gets a valid length.
					coloredText = coloredText + "<color=#ff8080>" + confirmText.Substring(firstUnderscore + 1, Mathf.Max(0, lastUnderscore - firstUnderscore - 1)) + "</color>";
					if (lastUnderscore < confirmText.Length - 1)
					{
						coloredText += confirmText.Substring(lastUnderscore + 1);
					}
					confirmText = coloredText;
				}
				// The reset delegate runs only from the OK of the second dialog. The first
				// dialog's OK only arms it.
				StartCoroutine(COpenConfirmationDialog(TextHandler.Get("NOTIFICATION_TITLE"), TextHandler.Get("OPTIONS_RESET_PROGRESS_CONFIRM_TEXT"), confirmText, delegate
				{
					// Language survives the full reset: it is read before SetDefault and written
					// back after it.
					int config = SaveData.GetConfig(ConfigVar.LANGUAGE);
					SaveData.instance.SetDefault(SaveDataPart.ALL);
					SaveData.SetConfig(ConfigVar.LANGUAGE, config);
					// These handlers ignore their argument, so -1 only fills the parameter. The
					// video handler just reveals the Apply button.
					OnAudioSettingChange(-1);
					OnVideoSettingChange(-1);
					OnGameSettingsChange(-1);
					ResetInputConfig();
					GameStatesMenu.UpdatePlayerInfo();
					GameStatesStoryGrid.ResetEvents();
					SaveData.Save(SaveDataPart.ALL, SaveDataTarget.SKIP_WHEN_OFFLINE);
					SaveData.Save(SaveDataPart.SLOWFLUSH, SaveDataTarget.SKIP_WHEN_OFFLINE);
					AudioHandler.PlaySfx(Sfx.LOBBY_PLAYER_OUT);
					GameStatesMenu.JumpTo(ScreenType.MENU_MAIN, ScreenTransition.MOVE_DOWN, false, "Reset All", "All settings, progress and achievements were reset!", -1, null, false);
				}));
				break;
			}
			}
			break;
		case GameState.OPTIONS_INPUT:
			break;
		}
		return true;
	}

	private IEnumerator CSaveConfig()
	{
		// Waits for the CONFIG save with SKIP_WHEN_OFFLINE to finish, then saves the same part to
		// MACHINE.
		yield return StartCoroutine(SaveData.instance.CSave(SaveDataPart.CONFIG, SaveDataTarget.SKIP_WHEN_OFFLINE));
		SaveData.Save(SaveDataPart.CONFIG, SaveDataTarget.MACHINE);
	}

	private void SetupBarsGame()
	{
		screenOptions.offsetBars = new Vector3(-7.4f, -42f, 0f);
		// The rumble bar exists only when the platform reports rumble capabilities.
		// SetBarsGameText makes the same test so that its bar indices line up.
		if (Platform.current.settingRumbleCapabilities != 0)
		{
			// The "..." labels are placeholders, replaced by SetBarsGameText at the end of setup.
			screenOptions.AddBar(OptionsBarType.TOGGLE, "...", ConfigVar.RUMBLE).onChange = OnRumbleChange;
		}
		screenOptions.AddBar(OptionsBarType.ENUM_LANGUAGE, "...", ConfigVar.LANGUAGE).onChange = OnLanguageChange;
		OptionsBar optionsBar = screenOptions.AddBar(OptionsBarType.BUTTON, TextHandler.Get("OPTIONS_RESET_PROGRESS"), Msg.SEL_RESET);
		// The localized font size becomes the maximum when auto-sizing is on, and a fixed size
		// otherwise.
		if (optionsBar.lbText.enableAutoSizing)
		{
			optionsBar.lbText.fontSizeMax = TextHandler.GetFontSize("OPTIONS_RESET_PROGRESS");
		}
		else
		{
			optionsBar.lbText.fontSize = TextHandler.GetFontSize("OPTIONS_RESET_PROGRESS");
		}
		screenOptions.AddBar(OptionsBarType.BUTTON, "...", Msg.SEL_DEFAULT);
		SetBarsGameText();
	}

	/// <summary>
	/// Relabels the game bars in the order they were added, at setup and after a language change.
	/// With rumble: 0 rumble, 1 language, 2 reset, 3 defaults; without rumble, language is 0.
	/// </summary>
	private void SetBarsGameText()
	{
		int barIndex = 0;
		if (Platform.current.settingRumbleCapabilities != 0)
		{
			screenOptions.SetBarText(barIndex++, TextHandler.Get("OPTIONS_BT_RUMBLE"));
		}
		screenOptions.SetBarText(barIndex++, TextHandler.Get("OPTIONS_BT_LANGUAGE"));
		screenOptions.SetBarText(barIndex++, TextHandler.Get("OPTIONS_RESET_PROGRESS"));
		// barIndex was already incremented, so barIndex - 1 is the reset-progress bar just labelled.
		OptionsBar optionsBar = screenOptions.optionBars[barIndex - 1];
		if (optionsBar.lbText.enableAutoSizing)
		{
			optionsBar.lbText.fontSizeMax = TextHandler.GetFontSize("OPTIONS_RESET_PROGRESS");
		}
		else
		{
			optionsBar.lbText.fontSize = TextHandler.GetFontSize("OPTIONS_RESET_PROGRESS");
		}
		screenOptions.SetBarText(barIndex++, TextHandler.Get("BT_USE_DEFAULTS"));
	}

	private void SetupBarsAudio()
	{
		screenOptions.offsetBars = new Vector3(-7.4f, -42f, 0f);
		OptionsBar optionsBar = screenOptions.AddBar(OptionsBarType.SLIDER, TextHandler.Get("OPTIONS_VOL_GLOBAL"), ConfigVar.VOLUME_GLOBAL);
		// Global, SFX and voice sliders play a throttled preview sound; music and mute only
		// reapply audio config.
		optionsBar.onChange = OnAudioSettingChangeGlobal;
		if (optionsBar.lbText.enableAutoSizing)
		{
			optionsBar.lbText.fontSizeMax = TextHandler.GetFontSize("OPTIONS_VOL_GLOBAL");
		}
		else
		{
			optionsBar.lbText.fontSize = TextHandler.GetFontSize("OPTIONS_VOL_GLOBAL");
		}
		screenOptions.AddBar(OptionsBarType.SLIDER, TextHandler.Get("OPTIONS_VOL_SFX"), ConfigVar.VOLUME_SFX).onChange = OnAudioSettingChangeSfx;
		screenOptions.AddBar(OptionsBarType.SLIDER, TextHandler.Get("OPTIONS_VOL_MUSIC"), ConfigVar.VOLUME_MUSIC).onChange = OnAudioSettingChange;
		screenOptions.AddBar(OptionsBarType.SLIDER, TextHandler.Get("OPTIONS_VOL_VOICE"), ConfigVar.VOLUME_VOICE).onChange = OnAudioSettingChangeVoice;
		OptionsBar muteBar = screenOptions.AddBar(OptionsBarType.IMAGE_TOGGLE, TextHandler.Get("OPTIONS_BT_MUTE"), ConfigVar.VOLUME_MUTE);
		muteBar.onChange = OnAudioSettingChange;
		// The unmute sprite is passed first, the mute sprite second.
		muteBar.SetImages(Assets.GetMenuSprite("_spriteOptionsUnmute"), Assets.GetMenuSprite("_spriteOptionsMute"));
		screenOptions.AddBar(OptionsBarType.BUTTON, TextHandler.Get("BT_USE_DEFAULTS"), Msg.SEL_DEFAULT);
		// A child object named after this one holds the preview AudioSource; playOnAwake is off so
		// it plays only through PlaySliderSound.
		GameObject sliderAudioObject = new GameObject(base.name);
		sliderAudioObject.transform.SetParent(base.transform);
		audioSliders = sliderAudioObject.AddComponent<AudioSource>();
		audioSliders.playOnAwake = false;
	}

	private void SetupBarsVideo()
	{
		screenOptions.offsetBars = new Vector3(-7.4f, -42f, 0f);
		OptionsBar optionsBar = null;
		screenOptions.AddBar(OptionsBarType.TOGGLE, TextHandler.Get("OPTIONS_FULL_SCREEN"), ConfigVar.FULLSCREEN).onChange = OnVideoSettingChange;
		List<string> resolutionNames = new List<string>();
		Resolution[] availableResolutions = Utility.GetAvailableResolutions();
		foreach (Resolution resolution in availableResolutions)
		{
			// Example: width 1920, height 1080, refreshRate 60 gives "1920x1080 60.00Hz"; ".00" is
			// literal text.
			resolutionNames.Add(string.Format("{0}x{1} {2}.00Hz", resolution.width, resolution.height, resolution.refreshRate));
		}
		optionsBar = screenOptions.AddBar(OptionsBarType.ENUM, TextHandler.Get("OPTIONS_RESOLUTION"), ConfigVar.RESOLUTION_WIDTH, resolutionNames);
		optionsBar.onChange = OnVideoSettingChange;
		// enumSize is set to the list length so the choice range matches the available
		// resolutions.
		optionsBar.enumSize = resolutionNames.Count;
		// The vsync toggle is left out where the platform enforces vsync.
		if (!Platform.current.enforceVsync)
		{
			screenOptions.AddBar(OptionsBarType.TOGGLE, TextHandler.Get("OPTIONS_BT_VSYNC"), ConfigVar.VSYNC).onChange = OnVideoSettingChange;
		}
		optionsBar = screenOptions.AddBar(OptionsBarType.ENUM, "MSAA", ConfigVar.MSAA, new List<string> { "Off", "x2", "x4", "x8" });
		optionsBar.onChange = OnVideoSettingChange;
		// Four entries, matching the four labels Off, x2, x4 and x8.
		optionsBar.enumSize = 4;
		List<string> enumValues = new List<string>();
		enumValues.Add(TextHandler.Get("OPTIONS_LOW"));
		enumValues.Add(TextHandler.Get("OPTIONS_MEDIUM"));
		enumValues.Add(TextHandler.Get("OPTIONS_HIGH"));
		enumValues.Add(TextHandler.Get("OPTIONS_VERY_HIGH"));
		optionsBar = screenOptions.AddBar(OptionsBarType.ENUM, TextHandler.Get("OPTIONS_SHADOW_RESOLUTION"), ConfigVar.SHADOWRES, enumValues);
		optionsBar.onChange = OnVideoSettingChange;
		optionsBar.enumSize = 4;
		// Shake and flicker appear on the video page but use OnGameSettingsChange, so they apply
		// at once rather than through Apply.
		screenOptions.AddBar(OptionsBarType.TOGGLE, TextHandler.Get("OPTIONS_BT_SHAKE"), ConfigVar.SCREEN_SHAKE).onChange = OnGameSettingsChange;
		screenOptions.AddBar(OptionsBarType.TOGGLE, TextHandler.Get("OPTIONS_BT_FLICKER"), ConfigVar.SCREEN_FLICKER).onChange = OnGameSettingsChange;
		screenOptions.AddBar(OptionsBarType.BUTTON, TextHandler.Get("BT_USE_DEFAULTS"), Msg.SEL_DEFAULT);
	}

	private void SetupBarsInput()
	{
		// Rows in order: a TITLES header, one row per configurable action, then MOVEMENT, BUTTON1
		// and BUTTON2 rows.
		screenOptions.offsetBars = new Vector3(-6.4f, -36f, 0f);
		(screenOptions.AddBar(OptionsBarType.INPUT_CONFIG, string.Empty, ConfigVar.NONE) as OptionsBarInputConfig).inputConfigBarType = InputConfigBarType.TITLES;
		int[] configurableActions = InputAction.EConfigurables();
		foreach (int inputAction in configurableActions)
		{
			string inputActionName = TextHandler.GetInputActionName(inputAction);
			(screenOptions.AddBar(OptionsBarType.INPUT_CONFIG, inputActionName, ConfigVar.INPUT) as OptionsBarInputConfig).inputAction = inputAction;
			// Swing, bunt, jump and grab get a second, unlabeled row for the same action with
			// altInput set.
			if (inputAction == InputAction.SWING || inputAction == InputAction.BUNT || inputAction == InputAction.JUMP || inputAction == InputAction.GRAB)
			{
				OptionsBarInputConfig optionsBarInputConfig = screenOptions.AddBar(OptionsBarType.INPUT_CONFIG, string.Empty, ConfigVar.INPUT) as OptionsBarInputConfig;
				optionsBarInputConfig.inputAction = inputAction;
				optionsBarInputConfig.altInput = true;
			}
		}
		(screenOptions.AddBar(OptionsBarType.INPUT_CONFIG, TextHandler.Get("OPTIONS_MOVEMENT"), ConfigVar.NONE) as OptionsBarInputConfig).inputConfigBarType = InputConfigBarType.MOVEMENT;
		(screenOptions.AddBar(OptionsBarType.INPUT_CONFIG, string.Empty, ConfigVar.NONE) as OptionsBarInputConfig).inputConfigBarType = InputConfigBarType.BUTTON1;
		(screenOptions.AddBar(OptionsBarType.INPUT_CONFIG, string.Empty, ConfigVar.NONE) as OptionsBarInputConfig).inputConfigBarType = InputConfigBarType.BUTTON2;
	}

	/// <summary>
	/// The argument is unused; all audio is reapplied from config.
	/// </summary>
	private void OnAudioSettingChange(int val)
	{
		AudioHandler.UpdateToConfig();
	}

	private void OnAudioSettingChangeGlobal(int val)
	{
		OnAudioSettingChange(val);
		// With Character.NONE the default Sfx.DEFLECT plays.
		PlaySliderSound(Character.NONE);
	}

	private void OnAudioSettingChangeSfx(int val)
	{
		OnAudioSettingChange(val);
		// Character.NONE takes the sfx path, so WALL_BOUNCE plays and Voice.JUMP is ignored.
		PlaySliderSound(Character.NONE, Voice.JUMP, Sfx.WALL_BOUNCE);
	}

	private void OnAudioSettingChangeVoice(int val)
	{
		OnAudioSettingChange(val);
		// A character other than NONE takes the voice path, so KID's SWING_NORMAL plays and
		// Sfx.JUMP is ignored.
		PlaySliderSound(Character.KID, Voice.SWING_NORMAL, Sfx.JUMP);
	}

	private void PlaySliderSound(Character character, Voice voice = Voice.JUMP, Sfx sfx = Sfx.DEFLECT)
	{
		// At most one preview per 0.35 s. Changes at t=1.00, 1.10 and 1.40 play at 1.00 and 1.40,
		// because 1.40 > 1.35 while 1.10 is not.
		if (Time.time > timeSliderSoundNext)
		{
			if (character == Character.NONE)
			{
				AudioHandler.PlaySfxExternalSource(sfx, audioSliders);
			}
			else
			{
				AudioHandler.PlayVoiceExternalSource(character, voice, audioSliders);
			}
			timeSliderSoundNext = Time.time + 0.35f;
		}
	}

	private void OnVideoSettingChange(int val)
	{
		// Video changes are not applied here; they only reveal the Apply button.
		screenOptions.btApply.gameObject.SetActive(true);
	}

	private void OnGameSettingsChange(int val)
	{
		GameSettings.UpdateToConfig();
	}

	private void OnLanguageChange(int val)
	{
		GameSettings.UpdateToConfig();
		// Bar labels depend on language, so they are rewritten after the setting is applied.
		SetBarsGameText();
	}

	private void OnRumbleChange(int val)
	{
		OnGameSettingsChange(val);
		// A value of 1 means the toggle was turned on; every controller gets a short HIT rumble as
		// feedback.
		if (val == 1)
		{
			foreach (Controller controller in InputHandler.GetControllers(true))
			{
				ControllerHandler.Rumble(controller, RumbleEffect.HIT, (floatf)0.15f);
			}
		}
	}

	/// <summary>
	/// Refreshes every input-config bar for one controller. While that controller is editing, and
	/// at least one such bar exists, it blocks global input and hides the back button. It then
	/// recomputes conflicts.
	/// </summary>
	public static void UpdateLooksInputConfig(InputConfigController inputConfigController)
	{
		bool isEditing = false;
		foreach (OptionsBar optionBar in instance.screenOptions.optionBars)
		{
			OptionsBarInputConfig optionsBarInputConfig = optionBar as OptionsBarInputConfig;
			if (!(optionsBarInputConfig == null))
			{
				optionsBarInputConfig.UpdateButton(inputConfigController);
				if (inputConfigController.isEditing)
				{
					isEditing = true;
				}
			}
		}
		UIScreen.blockGlobalInput = isEditing;
		GameStatesMenu.SetBackButtonVisible(!isEditing);
		instance.ShowConflicts(inputConfigController);
	}

	/// <summary>
	/// Compares each ACTION bar with every other ACTION bar for this controller. A bar is flagged
	/// when its control text is not "-" and another bar shows the same text; for example, two
	/// actions both shown as "Space" are both flagged.
	/// </summary>
	public void ShowConflicts(InputConfigController inputConfigController)
	{
		for (int i = 0; i < screenOptions.optionBars.Count; i++)
		{
			OptionsBarInputConfig optionsBarInputConfig = screenOptions.optionBars[i] as OptionsBarInputConfig;
			if (optionsBarInputConfig == null || optionsBarInputConfig.inputConfigBarType != InputConfigBarType.ACTION)
			{
				continue;
			}
			bool conflict = false;
			string curControlText = optionsBarInputConfig.GetCurControlText(inputConfigController);
			if (curControlText != "-")
			{
				for (int j = 0; j < screenOptions.optionBars.Count; j++)
				{
					OptionsBarInputConfig otherBar = screenOptions.optionBars[j] as OptionsBarInputConfig;
					if (i != j && !(otherBar == null) && otherBar.inputConfigBarType == InputConfigBarType.ACTION)
					{
						string otherControlText = otherBar.GetCurControlText(inputConfigController);
						if (otherControlText == curControlText)
						{
							conflict = true;
							break;
						}
					}
				}
			}
			optionsBarInputConfig.SetConflict(inputConfigController, conflict);
		}
	}

	/// <summary>
	/// Two-step confirmation. It returns if a dialog is set, waits out screen transitions and hides
	/// screens 0 and 1. It saves focus, then opens a first dialog whose OK only sets the flag. It
	/// waits until slot 2 is empty, and if the flag was set, waits 0.6 s and opens the second
	/// dialog with the real action.
	/// </summary>
	private IEnumerator COpenConfirmationDialog(string title, string text1, string text2, Action onClickOK)
	{
		if (screenDialog != null)
		{
			yield break;
		}
		while (UIScreen.IsInTransition())
		{
			yield return null;
		}
		UIScreen.GetScreen(0).SetActive(false);
		UIScreen.GetScreen(1).SetActive(false);
		prevFocus = UIInput.mainCursor.focusedControl;
		OpenConfirmationDialog(title, text1, delegate
		{
			waitForSecondAreYouSure = true;
		});
		while (UIScreen.GetScreen(2) != null)
		{
			yield return null;
		}
		if (waitForSecondAreYouSure)
		{
			yield return new WaitForSeconds(0.6f);
			// The flag is cleared before the second dialog opens, so BACK on that dialog restores
			// the menu screens and focus.
			waitForSecondAreYouSure = false;
			OpenConfirmationDialog(title, text2, onClickOK);
		}
	}

	private void OpenConfirmationDialog(string title, string text, Action onClickOK)
	{
		screenDialog = UIScreen.Open(ScreenType.DIALOG_CONFIRMATION, 2, ScreenTransition.NONE, true);
		ScreenDialogConfirmation screenDialogConfirmation = screenDialog as ScreenDialogConfirmation;
		screenDialogConfirmation.SetText(title, text, -1);
		// OK only invokes the given action; closing the dialog is not done here.
		screenDialogConfirmation.btOk.onClick += delegate
		{
			onClickOK();
		};
	}

	/// <summary>
	/// Subscribes to controller events, adds mouse/keyboard when the platform has one, then adds a
	/// controller for each of players 0–3 that has a joystick.
	/// </summary>
	private void InitInputConfig()
	{
		InputHandler.onControllerAdded += InputConfigAddController;
		InputHandler.onControllerRemoved += InputConfigRemoveController;
		if (Platform.current.hasMouseKeyboard)
		{
			InputConfigAddController(Controller.mouseKeyboard, null);
		}
		for (int i = 0; i < 4; i++)
		{
			Rewired.Player player = ReInput.players.GetPlayer(i);
			Joystick joystick = InputHandler.GetJoystick(player);
			if ((object)joystick != null)
			{
				InputConfigAddController(new Controller(player), joystick);
			}
		}
	}

	private void UpdateInputConfig()
	{
		foreach (InputConfigController inputConfigController in inputConfigControllers)
		{
			// Only controllers with an element waiting for a new binding are polled.
			if (inputConfigController.waitingElement == null)
			{
				continue;
			}
			ControllerPollingInfo controllerPollingInfo = inputConfigController.controller.Poll();
			if (!controllerPollingInfo.success)
			{
				continue;
			}
			if (inputConfigController.reControllerType == ControllerType.Keyboard)
			{
				KeyCode keyboardKey = controllerPollingInfo.keyboardKey;
				bool keyAllowed = false;
				// Keyboard whitelist: letters, some editing and control keys, the
				// Space..Underscore range, keypad keys and the Numlock..Menu range. Both minus
				// keys are then removed, and any key returned by GetMovementKeys is rejected.
				keyAllowed |= keyboardKey >= KeyCode.A && keyboardKey <= KeyCode.Z;
				keyAllowed |= keyboardKey == KeyCode.Backspace || keyboardKey == KeyCode.Tab || keyboardKey == KeyCode.Return || keyboardKey == KeyCode.Pause || keyboardKey == KeyCode.Escape;
				keyAllowed |= keyboardKey == KeyCode.Delete || keyboardKey == KeyCode.Insert || keyboardKey == KeyCode.Home || keyboardKey == KeyCode.End || keyboardKey == KeyCode.PageUp || keyboardKey == KeyCode.PageDown;
				keyAllowed |= keyboardKey >= KeyCode.Space && keyboardKey <= KeyCode.Underscore;
				keyAllowed |= keyboardKey >= KeyCode.Keypad0 && keyboardKey <= KeyCode.KeypadEquals;
				keyAllowed |= keyboardKey >= KeyCode.Numlock && keyboardKey <= KeyCode.Menu;
				keyAllowed &= keyboardKey != KeyCode.Minus && keyboardKey != KeyCode.KeypadMinus;
				if (keyAllowed)
				{
					KeyCode[] movementKeys = InputHandler.GetMovementKeys();
					if (movementKeys != null)
					{
						for (int i = 0; i < movementKeys.Length; i++)
						{
							if (keyboardKey == movementKeys[i])
							{
								keyAllowed = false;
							}
						}
					}
				}
				if (!keyAllowed)
				{
					continue;
				}
			}
			else
			{
				string text = controllerPollingInfo.elementIdentifierName.ToLower();
				// D-pad elements, compound elements and plain axes are skipped. An axis is
				// accepted only if its name contains "trigger" or is exactly "l2" or "r2"; buttons
				// pass.
				if (text.Contains("d-pad") || controllerPollingInfo.elementType == ControllerElementType.CompoundElement || (controllerPollingInfo.elementType == ControllerElementType.Axis && !text.Contains("trigger") && text != "l2" && text != "r2"))
				{
					continue;
				}
			}
			InputConfigElement waitingElement = inputConfigController.waitingElement;
			bool altInput = inputConfigController.waitingElement.altInput;
			InputConfigAssignment newAssignment;
			// Keyboard assignments carry the key code with element id 0 and type Axis. Joystick
			// assignments carry the element id and type with KeyCode.None.
			if (inputConfigController.reControllerType == ControllerType.Keyboard)
			{
				newAssignment.keyCode = controllerPollingInfo.keyboardKey;
				newAssignment.elementId = 0;
				newAssignment.elementType = ControllerElementType.Axis;
			}
			else
			{
				newAssignment.keyCode = KeyCode.None;
				newAssignment.elementId = controllerPollingInfo.elementIdentifierId;
				newAssignment.elementType = controllerPollingInfo.elementType;
			}
			newAssignment.inputAction = waitingElement.inputAction;
			newAssignment.altInput = altInput;
			// Pressing the input that is already bound changes nothing and skips this controller.
			if (waitingElement.curAssignment.SameAs(newAssignment))
			{
				continue;
			}
			// An alternate binding equal to the same action's primary binding is stored as none,
			// so one action cannot take the same input twice.
			if (altInput)
			{
				InputConfigAssignment assignment = InputConfig.GetAssignment(inputConfigController.map, waitingElement.inputAction, false);
				if (newAssignment.SameInputAs(assignment))
				{
					newAssignment.SetNone();
				}
			}
			// The new assignment goes into the map first, then into the waiting element and its
			// looks, and conflicts are recomputed last.
			InputConfig.SetAssignment(inputConfigController.map, inputConfigController.reControllerType, newAssignment);
			waitingElement.curAssignment = newAssignment;
			waitingElement.UpdateLooks();
			ShowConflicts(inputConfigController);
		}
	}

	private void InputConfigAddController(Controller controller, Joystick joystick)
	{
		// Ignores empty controllers and events that arrive before the options screen exists.
		if (controller.IsNone() || screenOptions == null)
		{
			return;
		}
		string controllerName;
		if (controller.GetReControllerType() == ControllerType.Keyboard)
		{
			controllerName = TextHandler.Get("OPTIONS_TXT_KEYS");
		}
		else
		{
			// Joystick labels count from 1: controller number 0 is shown as "1".
			controllerName = TextHandler.Get("OPTIONS_TXT_JOY", new string[1] { (controller.GetNr(true) + 1).ToString() });
		}
		InputConfigController inputConfigController = new InputConfigController(controller, controllerName);
		inputConfigControllers.Add(inputConfigController);
		screenOptions.AddController(inputConfigController);
		instance.ShowConflicts(inputConfigController);
	}

	private void InputConfigRemoveController(Controller controller, Joystick joystick)
	{
		// Found by the linear search in GetInputConfigController.
		InputConfigController inputConfigController = GetInputConfigController(controller);
		inputConfigControllers.Remove(inputConfigController);
		screenOptions.RemoveController(inputConfigController);
	}

	private InputConfigController GetInputConfigController(Controller controller)
	{
		// Returns the first entry whose controller equals the argument, or null if none matches.
		for (int i = 0; i < inputConfigControllers.Count; i++)
		{
			InputConfigController inputConfigController = inputConfigControllers[i];
			if (inputConfigController.controller == controller)
			{
				return inputConfigController;
			}
		}
		return null;
	}

	private void ResetInputConfig()
	{
		// For every Rewired player that has a map, applies the default config for its hardware
		// name and saves it under controller number GetNr(false).
		InputHandler.ForAllRePlayers(delegate(Rewired.Player rePlayer)
		{
			Controller controller = new Controller(rePlayer);
			ControllerMap map = controller.GetMap();
			if ((object)map != null)
			{
				string hardwareName = controller.GetHardwareName();
				InputConfig.SetInputConfig(map, controller.GetReControllerType(), InputHandler.GetDefaultConfig(hardwareName));
				InputConfig.SaveInputConfig(controller.GetNr(false), hardwareName, InputConfig.GetInputConfig(map));
			}
		});
	}
}
