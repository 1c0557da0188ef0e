/*
 * Runs the player lobby screen. OnOpen builds four player panels and wires its buttons so that
 * each click sends a GameStates message tagged with the clicking player's number; AddCharacters
 * builds the row of character buttons. The many per-player setters only index the panel array that
 * OnOpen fills, so OnOpen must run before any of them. SetPlayerLayout stores nPlayersShown, which
 * is later passed into each SetCharacter call. A koroutine runs the countdown and shares
 * curCountDown and countDownState with the start, stop, pause and unpause methods, which read and
 * reset those two fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System;

public class ScreenPlayers : ScreenBase {

  public LLButton btBack				= null;
  public LLButton btStart				= null;

  /// <summary>
  /// Filled by AddCharacters; GetAnyCharacterButton reads its Length, so AddCharacters must have
  /// run first.
  /// </summary>
  private PlayersCharacterButton[] characterButtons			= null;
  public PlayersSelection[] playerSelections				= null;
  public TMPro.TextMeshProUGUI lbCharInfo = null;
  public TMPro.TextMeshProUGUI lbCountdown = null;
  public TMPro.TextMeshProUGUI lbGameModeHeader = null;
  public TMPro.TextMeshProUGUI lbGameMode = null;
  public LLButton btGameMode				= null;
  public LLButton btOptions				= null;
  public LLButton btInviteFriends				= null;

  // Game settings stuff
  public TMPro.TextMeshProUGUI lbStocksHeader = null;
  public TMPro.TextMeshProUGUI lbTimeHeader = null;
  public TMPro.TextMeshProUGUI lbSpeedHeader = null;
  public TMPro.TextMeshProUGUI lbBallTypeHeader = null;
  public TMPro.TextMeshProUGUI lbEnergyHeader = null;
  public TMPro.TextMeshProUGUI lbUseHpHeader = null;
  public TMPro.TextMeshProUGUI lbUsePowerupsHeader = null;

  public TMPro.TextMeshProUGUI lbStocks = null;
  public TMPro.TextMeshProUGUI lbTime = null;
  public TMPro.TextMeshProUGUI lbSpeed = null;
  public TMPro.TextMeshProUGUI lbBallType = null;
  public TMPro.TextMeshProUGUI lbEnergy = null;
  public TMPro.TextMeshProUGUI lbUseHp = null;
  public TMPro.TextMeshProUGUI lbUsePowerups = null;

  public GameObject obSettings = null;
  // END Game settings stuff

    public GameObject pfPlayerSelection		= null;
    public GameObject pfCharacterButton		= null;

    public Transform pnCharacterButtons		= null;
    public Transform pnPlayers		= null;

  /// <summary>
  /// Id of the running KCountDown koroutine, used to stop it before a restart or on stop and pause.
  /// </summary>
  private KoroutineBehaviour.KoroutineId kCountDown;
  /// <summary>
  /// Whole seconds left on the countdown as last shown, or -1 when no countdown has run or it was
  /// reset.
  /// </summary>
  private int curCountDown = -1;
  private ActivityState countDownState;

	/// <summary>
	/// Stays 0 until SetPlayerLayout sets it to 4, 2 or 1; SetPlayerCharacter passes it on to each
	/// panel's SetCharacter.
	/// </summary>
	private int nPlayersShown = 0;

  	public ScreenPlayers() {}

  	override public void OnOpen(ScreenType screenTypePrev) {
		base.OnOpen(screenTypePrev);
		btBack.onClick		= (pNr) => { GameStates.Send(Msg.BACK, pNr); };
		btStart.onClick		= (pNr) => { GameStates.Send(Msg.SEL_STAGES, pNr); };
		btGameMode.onClick		= (pNr) => { GameStates.Send(Msg.SEL_MODE, pNr); };
		btOptions.onClick		= (pNr) => { GameStates.Send(Msg.SEL_OPTIONS, pNr); };
		btInviteFriends.onClick		= (pNr) => { GameStates.Send(Msg.SEL_INVITE, pNr); };
		// Each open instantiates a new set of four panels; Init(i) gives panel i the player number
		// that all setters use as their index.
		playerSelections = new PlayersSelection[4];
		for(int i = 0; i < 4; i++) {
		  GameObject plSel = (GameObject)UnityEngine.Object.Instantiate(pfPlayerSelection);
		  Transform plSelTr = plSel.transform;
		  plSelTr.SetParent(pnPlayers);
		  plSelTr.localScale = Vector3.one;
		  plSelTr.localRotation = Quaternion.identity;
		  PlayersSelection ps = plSel.GetComponent<PlayersSelection>();
		  playerSelections[i] = ps;
		  ps.Init(i);
		  ps.SetCharacterNone();
		}

		// Only works now, because UpdateTeamButtons returns early until the array holds four
		// panels.
		UpdateTeamButtons();

		TextHandler.SetText(lbCharInfo, string.Empty);
		lbCountdown.enabled = false;
		// Clears countdown values from any earlier visit so GetCurCountDown and
		// GetCurCountDownState start from -1 and INACTIVE.
		curCountDown = -1;
		countDownState = ActivityState.INACTIVE;

		// Activate posterize
		PostFXPosterize pfp = UIScreen.activeCamera.GetComponentInChildren<PostFXPosterize>();
		BG.SetState(BGState.NORMAL);
		if(pfp == null) {
		  Debug.LogWarning("Couldn't find posterize effect in active camera", UIScreen.activeCamera.gameObject);
		} else {
		  pfp.SetForScene(StageHandler.curStage);
		  pfp.enabled = true;
		}

		// Esc and cancel both go back; DontQuitWithB can later clear the cancel message alone.
		msgEsc = msgCancel = Msg.BACK;
  	}

  public void AddCharacters(List<Character> characters) {

    int nChars = characters.Count;
    characterButtons = new PlayersCharacterButton[nChars];
    // Buttons sit 64 units apart and are centred on x = 0; for example, with 5 characters xStart
    // is -160, and after adding the half-step of 32 the buttons land at -128, -64, 0, 64 and 128.
    float dX = 64;
    float xStart = -0.5f * dX * nChars;
    for(int i = 0; i < nChars; i++) {
      GameObject go = (GameObject)UnityEngine.Object.Instantiate(pfCharacterButton);
      Transform tr = go.transform;
      tr.SetParent(pnCharacterButtons);
      // The y offset works out to -512/4 - 80 = -208 for every button.
      tr.localPosition = new Vector3(xStart + i * dX, -512.0f/4 - 80) + Vector3.right * dX * 0.5f;
      tr.localScale = Vector3.one * 0.836f;
      tr.localRotation = Quaternion.identity;
      PlayersCharacterButton pb = go.GetComponent<PlayersCharacterButton>();
      characterButtons[i] = pb;
	  Character c = characters[i];
      // The RANDOM button is always enabled; every other character is enabled only if Progress
      // reports it unlocked.
      pb.Init(c, c == Character.RANDOM ? true : Progress.IsUnlocked(c));
    }
  }

  override public void OnClose(ScreenType screenTypeNext) {

	// Deactivate posterize if non-ingame screen
	if(screenTypeNext != ScreenType.MENU) {
	  PostFXPosterize pfp = UIScreen.activeCamera.GetComponentInChildren<PostFXPosterize>();
	  if(pfp != null) pfp.enabled = false;
	}

	CharacterModel.ClearInstancePool();

	base.OnClose(screenTypeNext);
  }

  override public void SetActive(bool _active) {
	base.SetActive(_active);
  }

  override public void UpdateText() {
	base.UpdateText();
	btInviteFriends.SetFontSize(TextHandler.GetFontSize("PLAYERS_BTS_CENTER"));
	lbCharInfo.fontSize = TextHandler.GetFontSize("PLAYERS_CHAR_INFO");
	btStart.SetTextCode("PLAYER_BT_START");
	btBack.SetTextCode("BT_BACK");
	TextHandler.SetTextCode(lbTimeHeader, "PLAYER_TXT_TIME");
	TextHandler.SetTextCode(lbSpeedHeader, "PLAYER_TXT_SPEED");
	TextHandler.SetTextCode(lbBallTypeHeader, "PLAYER_TXT_BALL");
	TextHandler.SetTextCode(lbEnergyHeader, "PLAYER_TXT_ENERGY");
	TextHandler.SetTextCode(lbUseHpHeader, "PLAYER_TXT_USEHP");
	TextHandler.SetTextCode(lbUsePowerupsHeader, "PLAYER_TXT_HAVE_POWERUPS");
	btOptions.SetTextCode("PLAYER_BT_OPTIONS");
	btInviteFriends.SetTextCode("PLAYER_BT_INVITE");

	TextHandler.SetTextCode(lbGameModeHeader, "PLAYER_GAME_MODE");

	// Re-applies the current mode name, which also refreshes the team buttons through SetGameMode.
	SetGameMode(GameSettings.current.gameMode);
  }

  override public void DoUpdate() {
	base.DoUpdate();
	// For each player, the left shoulder sends SEL_SKIN with pNr + 100 as its extra argument and
	// the right shoulder sends pNr; for player 2, left sends 102 and right sends 2.
	Player.ForAll(p => {
	  int pNr = p.nr;
	  if(p.controller.GetButtonDown(InputAction.SHLEFT))
		GameStates.Send(Msg.SEL_SKIN, pNr, pNr + 100);
	  if(p.controller.GetButtonDown(InputAction.SHRIGHT))
		GameStates.Send(Msg.SEL_SKIN, pNr, pNr);
	});
  }

  public void SetPlayerCharacter(int playerNr, Character character) {
	SetPlayerCharacter(playerNr, character, CharacterVariant.DEFAULT);
  }

  public void SetPlayerCharacter(int playerNr, Character character, CharacterVariant variant, bool selected = true, bool pPlaySelectAnim = false) {
    PlayersSelection selection = playerSelections[playerNr];
    // Character.NONE empties the panel; any other character activates it with the given variant
    // and selection flag.
    bool show = character != Character.NONE;
    if(show) {
      selection.SetState(PlayerSelectionState.ACTIVE);

      selection.SetCharacter(character, variant, selected, nPlayersShown);

    } else {
      selection.SetStateNoPlayer();
      selection.SetCharacterNone();
    }
    if (pPlaySelectAnim) {
      // Only when asked; this uses the panel's characterModel, which the branch above has just set
      // up.
      selection.characterModel.PlayCamAnim();
    }
  }

  public void SetPlayerName(int playerNr, string name) {
    playerSelections[playerNr].SetPlayerName(name);
  }

  public void SetPlayerNameClickable(int playerNr, bool enabled) {
    playerSelections[playerNr].SetPlayerNameClickable(enabled);
  }

  public void SetPlayerReady(int playerNr, bool ready) {
    playerSelections[playerNr].SetReady(ready);
  }

  public void ShowReadyButton(int playerNr, bool visible, string txt) {
    playerSelections[playerNr].ShowReadyButton(visible, txt);
  }

  public void ShowEjectButton(int playerNr, bool visible) {
    playerSelections[playerNr].ShowEjectButton(visible);
  }

  public void ShowEjectButtons(bool visible) {
    for (int i = 0; i < 4; i++) {
      ShowEjectButton(i, visible);
    }
  }

  public void ShowCpuSelect(int playerNr, bool visible) {
    playerSelections[playerNr].ShowCpuSelect(visible);
  }

  public void SetPing(int playerNr, float ping) {
    playerSelections[playerNr].SetPing(ping);
  }

  public void SetPlayerSelectionVisible(int playerNr, bool vis) {
    playerSelections[playerNr].SetVisible(vis);
  }

  public void SetCharInfo(Character character){
    string key = string.Empty;
    string cType = string.Empty, cAge = string.Empty, cBio = string.Empty;
    // Only the listed characters get an info block; any other value, NONE included, empties the
    // label and returns.
    switch(character){
      case Character.KID:    key = Assets.GetCharacterName(character); break;
      case Character.ROBOT:  key = Assets.GetCharacterName(character); break;
      case Character.CANDY:  key = Assets.GetCharacterName(character); break;
      case Character.BOOM:   key = Assets.GetCharacterName(character); break;
      case Character.CROC:   key = Assets.GetCharacterName(character); break;
      case Character.PONG:   key = Assets.GetCharacterName(character); break;
      case Character.BOSS:   key = Assets.GetCharacterName(character); break;
      case Character.COP:   key = Assets.GetCharacterName(character); break;
      case Character.ELECTRO:   key = Assets.GetCharacterName(character); break;
	  case Character.SKATE:   key = Assets.GetCharacterName(character); break;
      default: TextHandler.SetText(lbCharInfo, string.Empty); return;
    }
    // The character name serves both as the heading and as the text-key prefix: a name N is looked
    // up as N_TYPE, N_AGE and N_BIO.
    cType = TextHandler.Get(key + "_TYPE");
    cAge = TextHandler.Get(key + "_AGE");
    cBio = TextHandler.Get(key + "_BIO");

    string typeKey	= TextHandler.Get("CHARINFO_TYPE");
    string ageKey	= TextHandler.Get("CHARINFO_AGE");
    string bioKey	= TextHandler.Get("CHARINFO_BIO");
		// The name is shown at size 50 in yellow, followed by three label-and-value lines with
		// yellow labels and white values.
		TextHandler.SetText(lbCharInfo,
			"<size=50><color=yellow>" + key + "</color></size>\n"
			+ "<color=yellow>" + typeKey + ":  </color>" + "<color=white>" + cType + "</color>\n"
			+ "<color=yellow>" + ageKey + ":  </color>" + "<color=white>" + cAge + "</color>\n"
			+ "<color=yellow>" + bioKey + ":  </color>" + "<color=white>" + cBio + "</color>"
    );
  }

  public void SetCpuLevel(int playerNr, int level){
	playerSelections[playerNr].SetCpuLevel(level);
  }

  public void ShowStartButton(bool enabled) {
	btStart.visible = enabled;
	// Whether the start button is shown decides which message msgMenu sends: the start button's
	// when it is visible, the options button's when it is hidden.
	msgMenu = enabled ? Msg.SEL_STAGES : Msg.SEL_OPTIONS;
  }
  /// <summary>
  /// Turns off only the cancel (B) path back; Esc still sends BACK.
  /// </summary>
  public void DontQuitWithB() {
    msgCancel = Msg.NONE;
  }

  public void ShowOptionsButton(bool enabled) {
	btOptions.visible = enabled;
  }

  public void ShowSettings(bool visible) {
	obSettings.SetActive(visible);
  }

  public void ShowBackButton(bool visible) {
	btBack.visible = visible;
  }

  public void ShowCpuButton(int playerNr, bool visible) {
	playerSelections[playerNr].btCpu.visible = visible;
  }

  public void ShowCpuButtons(bool visible) {
	for (int i = 0; i < 4; i++) {
	  ShowCpuButton(i, visible);
	}
  }

  public void ShowInviteFriends(bool visible) {
	btInviteFriends.visible = visible;
  }

  public void SetGameModeButtonActive(bool active) {
	// The mode is shown either as a clickable button with a header or as a plain label, never
	// both; SetGameMode writes the same text to both.
	lbGameMode.enabled = !active;
	lbGameModeHeader.enabled = active;
	btGameMode.visible = active;
  }

  public void SetTeam(int playerNr, Team team) {
    playerSelections[playerNr].SetTeam(team);
  }

  public void SetTextUnselected(string str) {
    for (int i = 0; i < 4; i++) {
	  // The font size is set again on each call, so it follows the current text settings along
	  // with the new string.
	  playerSelections[i].lbUnselected.fontSize = TextHandler.GetFontSize("PLAYERS_JOIN");
      TextHandler.SetText(playerSelections[i].lbUnselected, str);
    }
  }

  public void SetPlayerLayout (LobbyPlayerLayout layout) {
	switch (layout) {
	// TWO and TWO_RANKED both show two panels; an unknown layout logs an error and returns before
	// any panel changes.
	case LobbyPlayerLayout.FOUR: nPlayersShown = 4; break;
	case LobbyPlayerLayout.TWO: nPlayersShown = 2; break;
	case LobbyPlayerLayout.TWO_RANKED: nPlayersShown = 2; break;
	case LobbyPlayerLayout.ONE_WITH_DESC_SPACE: nPlayersShown = 1; break;
	default: Debug.LogError("ScreenPlayers.SetPlayerLayout: Don't know " + layout); return;
	}

	for (int i = 0; i < 4; i++) {
	  // Lines are shown only in the four-player layout; panels at or past nPlayersShown are
	  // hidden.
	  playerSelections[i].SetLinesActive(nPlayersShown == 4);
	  playerSelections[i].SetVisible(i < nPlayersShown);
	}

	PlayersSelection ps0 = playerSelections[0];
	PlayersSelection ps1 = playerSelections[1];
	switch (nPlayersShown) {
	case 1:
	  ps0.transform.localPosition = new Vector3(-320, 0);
	  // The uvRect starting at 0.07 with height 0.93 drops the bottom 7% of the model preview
	  // texture, and the preview is enlarged to 1013 by 570 for the one- and two-panel layouts.
	  ps0.modelPreview.image.uvRect = new Rect(0, 0.07f, 1, 0.93f);
	  ps0.modelPreview.GetComponent<RectTransform>().sizeDelta = new Vector2(1013, 570);
	  break;
	case 2:
	  if (layout == LobbyPlayerLayout.TWO_RANKED) {
		ps0.transform.localPosition = new Vector3(-350, 0, 0);
		ps1.transform.localPosition = new Vector3(350, 0, 0);
	  } else {
		ps0.transform.localPosition = new Vector3(-350, 0, 0);
		ps1.transform.localPosition = new Vector3(350, 0, 0);
	  }
	  ps0.modelPreview.image.uvRect = new Rect(0, 0.07f, 1, 0.93f);
	  ps0.modelPreview.GetComponent<RectTransform>().sizeDelta = new Vector2(1013, 570);
	  ps1.modelPreview.image.uvRect = new Rect(0, 0.07f, 1, 0.93f);
	  ps1.modelPreview.GetComponent<RectTransform>().sizeDelta = new Vector2(1013, 570);
	  break;
	case 4:
	  for (int i = 0; i < 4; i++) {
		// Panels are spaced 320 apart: x = -480, -160, 160 and 480 for panels 0 to 3.
		playerSelections[i].GetComponent<Transform>().localPosition = new Vector3(-480 + (i * 320), 0);
	  }
	  break;
	}
}

  public void SetGameMode(GameMode mode) {
    SetGameMode(Assets.GetGameModeName(mode));
  }
  public void SetGameMode(string text) {
    TextHandler.SetText(lbGameMode, text);
    btGameMode.SetText(text);
    UpdateTeamButtons();
  }

  private void UpdateTeamButtons () {
	// Guards calls made before OnOpen, such as SetGameMode, when the array is still null.
	if (playerSelections == null || playerSelections.Length < 4) { return; }
	for (int i = 0; i < 4; i++) {
	  // Every panel's team button is shown exactly when the current game mode is a team mode.
	  playerSelections[i].btTeam.SetActive(Rules.IsTeamMode(GameSettings.current.gameMode));
	}
  }

  public void UpdateSettingTexts() {
    string stocksEachText, stocksAllText, timeText, otherText, energyText, speedText, ballTypeText, useHpText, usePowerUpsText;
    ScreenPlayersSettings.GetSettingTexts(
      out stocksEachText,
      out stocksAllText,
      out timeText,
      out otherText,
      out speedText,
      out ballTypeText,
      out energyText,
      out useHpText,
      out usePowerUpsText
    );
    // The value returned as stocksEachText goes into the stocks header label, and stocksAllText
    // into the stocks value label.
    TextHandler.SetText(lbStocksHeader, stocksEachText);
    TextHandler.SetText(lbStocks, stocksAllText);
    TextHandler.SetText(lbTime, timeText);
    TextHandler.SetText(lbSpeed, speedText);
    TextHandler.SetText(lbBallType, ballTypeText);
    TextHandler.SetText(lbUseHp, useHpText);
    TextHandler.SetText(lbUsePowerups, usePowerUpsText);
    TextHandler.SetText(lbEnergy, energyText);
  }

  public LLClickable GetAnyCharacterButton() {
	var arr = new List<PlayersCharacterButton>();
	for (int i = 0; i < characterButtons.Length; i++) {
	  PlayersCharacterButton cb = characterButtons[i];
	  // Skips NONE and RANDOM, so the pick is always a concrete character.
	  if (cb.character == Character.NONE || cb.character == Character.RANDOM) { continue; }
	  arr.Add(cb);
	}
	if (arr.Count == 0) { return null; }
	// Range with int arguments excludes the upper bound, so the index lies in 0 to Count - 1; with
	// no eligible buttons the method returns null.
	return arr[UnityEngine.Random.Range(0, arr.Count)].btCharacter;
  }

  /// <summary>
  /// These are fixed normalized cursor positions: -1 gives 0.25, players 0 to 3 give 0.12 to 0.87
  /// in steps of 0.25, and any other value gives 0.5.
  /// </summary>
  public static float GetCursorX(int p = -1) {
	switch (p) {
	case -1: return 8.00f / 32.0f;
	case 0: return 0.12f;
	case 1: return 0.37f;
	case 2: return 0.62f;
	case 3: return 0.87f;
	}
	return 0.5f;
  }

  public static float GetCursorY(int p = -1) {
	// Returns 0.5 for every player; p is not used.
	return 8.0f / 16.0f;
  }

  public void StartCountDown(int dur) {
	// Stops any countdown already running first, so at most one KCountDown is active at a time.
	StopKoroutine(kCountDown);
	StartKoroutine(KCountDown(dur), out kCountDown);
	countDownState = ActivityState.ACTIVE;
  }

  public void StopCountDown() {
	StopKoroutine(kCountDown);
	countDownState = ActivityState.INACTIVE;
  }

  public void PauseCountDown() {
	// Saves the remaining seconds before stopping and writes them back after, so a reset during
	// the stop does not lose them for UnpauseCountDown.
	int cd = curCountDown;
	StopCountDown();
	countDownState = ActivityState.PAUSED;
	curCountDown = cd;
  }

  public void UnpauseCountDown(int minDur) {
	// Restarts from at least minDur; for example, paused at 2 with minDur 5 the countdown resumes
	// at 5 seconds.
	if (curCountDown < minDur) { curCountDown = minDur; }
	StartCountDown(curCountDown);
  }

  public int GetCurCountDown() {
	return curCountDown;
  }

  public ActivityState GetCurCountDownState() {
	return countDownState;
  }

  private IEnumerator KCountDown(int dur) {
	// The finalizer hides the label and sets the countdown values back to -1 and INACTIVE.
	var kId = SetFinalizer(() => {
	  lbCountdown.enabled = false;
	  curCountDown = -1;
	  countDownState = ActivityState.INACTIVE;
	});
	try {
	  // Uses real time since startup, so the countdown is not affected by Time.timeScale.
	  float timeUp = Time.realtimeSinceStartup + dur;
	  lbCountdown.enabled = true;
	  int prev = -1;
	  while (Time.realtimeSinceStartup < timeUp) {
		// Rounds up so the display never shows 0 while time remains; with 74.3 s left, t is 75 and
		// the label reads "1:15".
		int t = Mathf.CeilToInt(timeUp - Time.realtimeSinceStartup);
		// The label, the final-seconds display and the network message change only when the whole
		// second changes, not on every frame.
		if (t != prev) {
		  curCountDown = t;
		  lbCountdown.text = (t / 60) + ":" + ((t % 60).ToString("00"));
		  // The big countdown display runs only for the last five seconds, 5 down to 1.
		  if (t < 6) {
			ShowCountDown(t);
		  }
		  // Because of the change check above, COUNTDOWN_13 is sent to the other peers only once
		  // per run, and only in online games.
		  if (t == 13 && GameSettings.isOnline) {
			P2P.SendOthers(new Message(Msg.COUNTDOWN_13));
		  }
		  prev = t;
		}
		yield return null;
	  }
	  GameStates.Send(Msg.COUNTDOWN_DONE);

	  // Keeps the koroutine alive for 10 seconds after COUNTDOWN_DONE before the finally block
	  // runs.
	  yield return new WaitForSeconds(10.0f);
	} finally {
	  // Stops the finalizer koroutine registered above, whether the loop ran to the end or this
	  // koroutine was stopped early.
	  StopKoroutine(kId);
	}
  }

}
