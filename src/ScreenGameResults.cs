/*
 * Drives the post-match results screen. SetResult builds the ranked player bars and the winner
 * caption. Show then starts a coroutine that slides the bars and caption in, animates the XP and
 * currency counters, and runs a chain of unlock checks. Each check may open an unlock screen and
 * wait for it to close, and the coroutine ends by revealing the buttons chosen through
 * ShowButtons. OnOpen resets handlers and per-match state, so it has to run before SetResult fills
 * the playerBars list that CShowResult and GetControls read. Abort stops the coroutine and closes
 * any unlock screen still open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class ScreenGameResults : ScreenBase {
	public TMP_Text lbWinner;
	public TMP_Text lbWinnerPlayer;
	public CharacterModel winnerModel;

	public LLButton btRematch;
	public LLButton btQuit;
	public LLButton btContinue;

	public GameObject pfBarWinner;
	public GameObject pfBarLoser;

	public RawImage rawProgressPrev;
	public RawImage rawProgressCur;
	public TMP_Text lbLevel;
	public TMP_Text lbGain;
	public TMP_Text lbXp;

	public TMP_Text lbCurrency;
	public TMP_Text lbCurrencyGain;
	public TMP_Text lbTitle;
	public TMP_Text lbLvlUpBonus;

	public Transform tfProgress;
	public Transform tfPlayerBars;

	public ModelPreviewUI characterRenderer;
	/// <summary>
	/// CUnlockScreenWait sets this true and then waits each frame until other code sets it back to
	/// false; nothing in this class clears it.
	/// </summary>
	[NonSerialized]
	public bool unlockActive;

	/// <summary>
	/// Bar transforms in rank order, as SetResult creates them; CShowResult animates them and
	/// GetControls reads them.
	/// </summary>
	List<Transform>				playerBars;
	bool						showWinner;
	CachedPlayer				winner;
	Character					winnerCharacter;
	CharacterVariant			winnerCharacterVariant;
	bool						silentWinner;
	Coroutine					coroutine;
	ScreenUnlock				screenUnlock;

	/// <summary>
	/// Indexed by player number (0-3), not by rank; slots with no player in the result stay null.
	/// </summary>
	GameResultsPlayerBar[]		playerBarsByPlayer;
	ResultButtons				resultButtons;
	/// <summary>
	/// Stays false until ShowButtonsNow first runs at the end of CShowResult, so earlier
	/// ShowButtons calls only record the choice.
	/// </summary>
	bool						shownButtons;

	/// <summary>
	/// Last choice seen for each player number, so SetChoice can ignore repeated messages.
	/// </summary>
	RematchChoice[]				rematchChoices = new RematchChoice[4]{
		RematchChoice.NONE,
		RematchChoice.NONE,
		RematchChoice.NONE,
		RematchChoice.NONE,
	};

	#region overrides

	public override void OnOpen(ScreenType screenTypePrev) {
		base.OnOpen(screenTypePrev);

		// Rematch and Quit send the same message and differ only in the last value: 1 for rematch,
		// 0 for quit.
		btRematch.onClick		= delegate(int playerNr) { GameStates.Send(new Message(Msg.SEL_REMATCH, -1, 1)); };
		btRematch.onHover		= delegate(int playerNr) { AnimateBtn(btRematch, true); };
		btRematch.onHoverOut	= delegate(int playerNr) { AnimateBtn(btRematch, false); };

		btQuit.onClick			= delegate(int playerNr) { GameStates.Send(new Message(Msg.SEL_REMATCH, -1, 0)); };
		btQuit.onHover			= delegate(int playerNr) { AnimateBtn(btQuit, true); };
		btQuit.onHoverOut		= delegate(int playerNr) { AnimateBtn(btQuit, false); };

		btContinue.onClick		= delegate(int playerNr) { GameStates.Send(Msg.START, -1, -1); };
		btContinue.onHover		= delegate(int playerNr) { AnimateBtn(btContinue, true); };
		btContinue.onHoverOut	= delegate(int playerNr) { AnimateBtn(btContinue, false); };

		// Reset per opening, because the same screen instance is reused between matches.
		shownButtons	= false;
		showWinner		= false;
		TextHandler.SetText(lbWinnerPlayer, string.Empty);

		for (int p=0; p<4; p++) {
			rematchChoices[p] = RematchChoice.NONE;
		}

		playerBars = new List<Transform>(4);
	}

	/// <summary>
	/// On hover out the animation is stopped and the scale is put back to one, so the button does
	/// not stay frozen at a scaled frame.
	/// </summary>
	private void AnimateBtn(LLButton btn, bool animate) {
		var anim = btn.GetComponent<Animation>();
		if (anim == null) {
			return;
		}
		if (animate) {
			anim.Play();
		}
		else {
			anim.Stop();
			btn.transform.localScale = Vector3.one;
		}
	}

	public override void UpdateText()										{
		base.UpdateText();

		lbWinner.fontSize = TextHandler.GetFontSize("RESULTS_WIN_CHAR");
		lbWinnerPlayer.fontSize = TextHandler.GetFontSize("RESULTS_WIN_PLAYER");
		btRematch.SetFontSize(TextHandler.GetFontSize("RESULTS_BT_REMATCH_QUIT"));
		btQuit.SetFontSize(TextHandler.GetFontSize("RESULTS_BT_REMATCH_QUIT"));
		btContinue.SetFontSize(TextHandler.GetFontSize("RESULTS_BT_CONTINUE"));

		// The constant 80 is the level-up bonus amount that CShowResult subtracts from the shown
		// gain and CAddCurrency counts down from.
		lbLvlUpBonus.text = TextHandler.Get("RESULT_LEVELUP_BONUS") + 80;

		TextHandler.SetTextCode(lbTitle, "RESULT_TITLE");
		btRematch.SetTextCode("RESULT_BT_REMATCH");
		btQuit.SetTextCode("RESULT_BT_QUIT");
		btContinue.SetTextCode("RESULT_BT_CONTINUE");
	}

	/// <summary>
	/// Clickable player-name buttons come first, and only on platforms that can open user profiles.
	/// The three action buttons are always appended in a fixed order.
	/// </summary>
	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor) {
		if (Platform.current.canOpenUserInfo) {
			for (int p=0; p<playerBars.Count; p++) {
				var bar = playerBars[p].GetComponent<GameResultsPlayerBar>();
				if (bar != null && bar.playerNameClickable) {
					list.Add(bar.btPlayerName);
				}
			}
		}

		list.Add(btRematch);
		list.Add(btQuit);
		list.Add(btContinue);
	}

	/// <summary>
	/// Focus goes to the button that matches resultButtons, but only if it is visible; NONE or a
	/// hidden button gives null.
	/// </summary>
	public override LLClickable GetDefaultFocus(LLCursor cursor) {
		LLClickable b = null;
		switch (resultButtons) {
			case ResultButtons.CONTINUE:		b = btContinue;		break;
			case ResultButtons.QUIT:			b = btQuit;			break;
			case ResultButtons.REMATCH_QUIT:	b = btRematch;		break;
		}

		if (b != null && b.visible) {
			return b;
		}
		return null;
	}
	
	public override void OnClose(ScreenType screenTypeNext)					{
		playerBars.Clear();
		base.OnClose(screenTypeNext);
	}

	#endregion overrides

	/// <summary>
	/// Before the results animation has finished, this only stores the choice; ShowButtonsNow
	/// applies it at the end of CShowResult.
	/// </summary>
	public void ShowButtons(ResultButtons _resultButtons) {
		resultButtons = _resultButtons;
		if (shownButtons) {
			ShowButtonsNow();
		}
	}
	
	/// <summary>
	/// Escape, menu and cancel all send the same message that matches the visible buttons: START
	/// for CONTINUE, BACK for either quit layout, and NONE when all buttons are hidden.
	/// </summary>
	private void ShowButtonsNow() {
		switch (resultButtons) {
			case ResultButtons.NONE:
				btRematch.visible = btQuit.visible = btContinue.visible = false;
				msgEsc = msgMenu = msgCancel = Msg.NONE;
				break;
			case ResultButtons.CONTINUE:
				btContinue.visible = true;
				btRematch.visible = btQuit.visible = false;
				msgEsc = msgMenu = msgCancel = Msg.START;
				break;
			case ResultButtons.QUIT:
			case ResultButtons.REMATCH_QUIT:
				btContinue.visible = false;
				btQuit.visible = true;
				btRematch.visible = resultButtons == ResultButtons.REMATCH_QUIT;
				msgEsc = msgMenu = msgCancel = Msg.BACK;
				break;
		}

		shownButtons = true;
	}
	
	/// <summary>
	/// resultPlayers is in rank order, and the first nWinners entries get the winner bar prefab.
	/// With nWinners 0 the caption reads as aborted; with a tie it reads as a tie; otherwise entry
	/// 0 is taken as the single winner and the winner model is shown later.
	/// </summary>
	public void SetResult(List<CachedPlayer> resultPlayers, int nWinners, bool tied, bool showPlayerNames = true) {
		if (nWinners == 0) {
			TextHandler.SetTextCode(lbWinner, "RESULT_TXT_ABORT");
		}
		else if (tied) {
			TextHandler.SetTextCode(lbWinner, "RESULT_TXT_TIE");
		}
		else {
			winner = resultPlayers[0];
			var txt = TextHandler.Get("RESULT_TXT_WINS", winner.winnerName);
			TextHandler.SetText(lbWinner, txt);
			// Long captions are shrunk to 80%, e.g. a font size of 50 becomes 40.
			if (txt.Length >= 15) {
				lbWinner.fontSize = Mathf.RoundToInt(lbWinner.fontSize * 0.8f);
			}
			TextHandler.SetText(lbWinnerPlayer, string.Empty);
			winnerCharacter = winner.character;
			winnerCharacterVariant = winner.variant;
			// An AI winner in a SHADOW challenge is still shown, but CShowResult plays no victory
			// voice for it.
			silentWinner = GameSettings.isChallenge && GameStatesGame.challengeSpecial == ChallengeSpecial.SHADOW && winner.isAi;
			showWinner = true;
		}

		// Holds four slots indexed by resultPlayer.nr, so player numbers must lie in 0-3.
		playerBarsByPlayer = new GameResultsPlayerBar[4];

		for (int p = 0; p < resultPlayers.Count; p++) {
			var resultPlayer = resultPlayers[p];
			
			GameObject pfBar;
			if (p < nWinners) {
				pfBar = Instantiate(pfBarWinner);
			}
			else {
				pfBar = Instantiate(pfBarLoser);
			}
			var bar = pfBar.transform;
			bar.SetParent(tfPlayerBars);

			// Bars step down and to the right: p=0 at (220, 86), p=1 at (237, -9), p=2 at (254,
			// -104).
			bar.localPosition = new Vector2(220 + p * 17, 86 - p * 95);
			bar.localScale = Vector3.one;
			bar.localRotation = Quaternion.identity;

			var comp = pfBar.GetComponent<GameResultsPlayerBar>();
			// A profile can only be opened for remote players, and only when names are shown at
			// all.
			bool canOpenPlayerProfile = showPlayerNames && !resultPlayer.isLocal && Platform.current.canOpenUserInfo;
			string name = resultPlayer.name;
			// Offline games have no account names, so the character's name is shown instead.
			if (!GameSettings.isOnline) {
				name = Assets.GetCharacterName(resultPlayer.character);
			}
			comp.SetPlayer(resultPlayer.nr, showPlayerNames ? name : string.Empty, canOpenPlayerProfile);
			comp.SetHitsOuts(resultPlayer.hits, resultPlayer.outs);
			// Disconnected players are drawn with the static-noise variant instead of their chosen
			// skin.
			comp.SetCharacter(resultPlayer.character, !resultPlayer.disconnected ? resultPlayer.variant : CharacterVariant.STATIC_ALT);
			playerBars.Add(bar);
			playerBarsByPlayer[resultPlayer.nr] = comp;
		}
	}

	public void ShowOnlineChoices(bool show) {
		for (int p=0; p<4; p++) {
			var b = playerBarsByPlayer[p];
			if (b != null) {
				b.ShowOnlineChoices(show);
			}
		}
	}

	/// <summary>
	/// playerNr must be 0-3. A repeated choice returns early without touching the bar.
	/// </summary>
	public void SetChoice(int playerNr, RematchChoice choice) {
		if (rematchChoices[playerNr] == choice) return;

		rematchChoices[playerNr] = choice;
		var b = playerBarsByPlayer[playerNr];
		if (b != null) {
			b.SetChoice(choice);
		}
	}

	public void Show(int xpPrev, int xpGain, int currencyPrev, int currencyGain, bool skipWin = false) {
		// The handle is kept so that Abort can stop the sequence and CShowResult can clear it when
		// done.
		coroutine = StartCoroutine(CShowResult(xpPrev, xpGain, currencyPrev, currencyGain, skipWin));
	}

	public void Abort() {
		if (coroutine != null) {
			StopCoroutine(coroutine);
			coroutine = null;
		}
		if (screenUnlock != null) {
			UIScreen.Close(screenUnlock, ScreenTransition.NONE);
		}
	}

	IEnumerator CShowResult(int xpPrev, int xpGain, int currencyPrev, int currencyGain, bool skipWin) {
		// Unless skipWin is set, everything starts hidden so it can slide in below.
		if (!skipWin) {
			for (int p=0; p<playerBars.Count; p++) {
				playerBars[p].gameObject.SetActive(false);	
			}
			lbWinner.enabled = false;
			tfProgress.gameObject.SetActive(false);
			lbCurrency.gameObject.SetActive(false);

			btRematch.visible = btQuit.visible = btContinue.visible = false;
		}

		//Animate bars, from the last one to the first
		if (!skipWin) {
			// The last-ranked bar slides in first from x=-1100 to its layout x, so the winner's
			// bar arrives last.
			for (int p=playerBars.Count-1; p>=0; p--) {
				playerBars[p].gameObject.SetActive(true);	
				yield return StartKoroutine(KAnimHor(0.1f, playerBars[p], -1100, playerBars[p].localPosition.x));
			}
			lbWinner.enabled = true;
			yield return StartKoroutine(KAnimHor(0.1f, lbWinner.transform, -1400, lbWinner.transform.localPosition.x));
			if (showWinner) {
				winnerModel.SetVisible(true);
				winnerModel.characterRenderer = characterRenderer;
				winnerModel.SetCharacterResultScreen(winner.nr, winnerCharacter, winnerCharacterVariant);
				UIScreen.StartShake(0.3f, 0.15f);
				if (!silentWinner) {
					AudioHandler.PlayVoice(winnerCharacter, Voice.GAMEWIN);
				}
			}
		}

		//Calculate level up
		bool levelUp		= Progress.XpToLevel(xpPrev) < Progress.GetLevel();
		// Currency is treated as capped when nothing was gained and the previous amount is at
		// least 9999.
		bool maxCurrency	= currencyGain <= 0 && currencyPrev >= 9999;

		//Show currency gain text
		if (currencyGain > 0) {
			// The 80-point level-up bonus is left out of the shown gain; e.g. a gain of 130 with a
			// level-up shows +50, and the bonus has its own label.
			lbCurrencyGain.text = "+" + (levelUp ? (currencyGain - 80) : currencyGain);
			lbCurrencyGain.gameObject.SetActive(true);
		}
		else if (maxCurrency) {
			TextHandler.SetTextCode(lbCurrencyGain, "RESULTS_CURRENCY_MAXED");
			lbCurrencyGain.gameObject.SetActive(true);
		}

		//Show currency
		lbCurrency.text = currencyPrev.ToString();
		lbCurrency.gameObject.SetActive(true);

		//Show xp gain
		if (xpGain > 0) {
			//Show previous xp for level
			ShowXpBar(xpPrev, xpPrev, 0, true);

			tfProgress.gameObject.SetActive(true);
			if (!skipWin) {
				yield return StartKoroutine(KAnimHor(0.1f, tfProgress, -1100, tfProgress.localPosition.x));
			}

			yield return new WaitForSeconds(0.6f);

			yield return StartCoroutine(CFillXpBar(skipWin, xpPrev, xpGain));
		}

		//If player leveld up, show "Level up!" text
		if (levelUp) {
			// The bonus label appears only when the gain is large enough to contain the 80 bonus.
			if (currencyGain >= 80) {
				lbLvlUpBonus.gameObject.SetActive(true);
			}
			lbLevel.GetComponent<FlashingLevelUp>().enabled = true;
		}

		if (currencyGain > 0) {
			yield return StartCoroutine(CAddCurrency(skipWin, currencyPrev, currencyGain, levelUp));
		}

		// Aborted matches grant nothing. Each CUnlock returns at once for items already unlocked
		// or available, so these checks can run after every match.
		if (!GameStatesGameResult.aborted) {
			//Check if static skins should be unlocked
			var skinUnlockedChar = CheckStaticSkinUnlocked();
			
			if (skinUnlockedChar != Character.NONE) {
				yield return StartCoroutine(CUnlock(Stage.NONE, skinUnlockedChar, CharacterVariant.STATIC_ALT));
			}
			
			//Check 2d stages
			if (SaveData.matchesPlayed >= 500) {
				yield return StartCoroutine(CUnlock(Stage.STREETS_2D));
			}
			if (SaveData.matchesPlayed >= 1000) {
				yield return StartCoroutine(CUnlock(Stage.FACTORY_2D));
			}
			if (SaveData.matchesPlayed >= 2000) {
				yield return StartCoroutine(CUnlock(Stage.SEWERS_2D));
			}
			if (SaveData.matchesPlayed >= 3000) {
				yield return StartCoroutine(CUnlock(Stage.ROOM21_2D));
			}
			if (SaveData.matchesPlayed >= 4000) {
				yield return StartCoroutine(CUnlock(Stage.SUBWAY_2D));
			}
			if (SaveData.matchesPlayed >= 5000) {
				yield return StartCoroutine(CUnlock(Stage.POOL_2D));
			}
			if (SaveData.matchesPlayed >= 6000) {
				yield return StartCoroutine(CUnlock(Stage.OUTSKIRTS_2D));
			}

			if (maxCurrency) {
				yield return StartCoroutine(CUnlock(Stage.NONE, Character.BOOM, CharacterVariant.MODEL_ALT2));
			}

			//Check boss alterantive suit
			if (Platform.current.GetAchievement(Achievement.COMPLETE_STORY) && Platform.current.GetAchievement(Achievement.SPEED_1M)) {
				yield return StartCoroutine(CUnlock(Stage.NONE, Character.BOSS, CharacterVariant.MODEL_ALT2));
			}

			if (GameStatesGameResult.controlledPlayerWon) {
				if (GameSettings.isStory) {
					//unlock boss alternative skin
					if (GameStatesStoryComic.storyEvent.eventCode == EventCode.BOSS) {
						yield return StartCoroutine(CUnlock(Stage.NONE, Character.BOSS, CharacterVariant.MODEL_ALT));
					}
					
					//Beat all events and get golden kid
					if (GameStatesStoryGrid.AreAllEventsFullyCompleted()) {
						yield return StartCoroutine(CUnlock(Stage.NONE, Character.KID, CharacterVariant.MODEL_ALT));
					}

					//story character reward
					var rewardChar = GameStatesStoryComic.storyEvent.rewardCharacter;
					if (rewardChar != Character.NONE) {
						// The story reward is only given when the winner played the reward
						// character.
						if (rewardChar == winnerCharacter) {	
							yield return StartCoroutine(CUnlock(Stage.NONE, rewardChar, GameStatesStoryComic.storyEvent.rewardCharacterVariant));
						}
					}
				}
				else if (GameSettings.isChallenge) {
					//Challenge character reward
					if (GameStatesChallenge.challengeMatches[GameStatesChallenge.challengeNr].special == ChallengeSpecial.BOSS) {
						print("complete");
						GameStatesChallenge.ChallengeCompleted();

						//unlock alternative suits if arcade is complete
						if (Progress.DidCharacterCompleteArcade(Character.CROC) &&  Platform.current.GetAchievement(Achievement.COMPLETE_NO_LOSE)) {
							yield return StartCoroutine(CUnlock(Stage.NONE, Character.CROC, CharacterVariant.MODEL_ALT2));
						}

						if (Progress.DidCharacterCompleteArcade(Character.ROBOT)) {
							yield return StartCoroutine(CUnlock(Stage.NONE, Character.ROBOT, CharacterVariant.MODEL_ALT2));
						}
						if (Progress.DidCharacterCompleteArcade(Character.CANDY)) {
							yield return StartCoroutine(CUnlock(Stage.NONE, Character.CANDY, CharacterVariant.MODEL_ALT));
						}

						//unlock alternative kid suit if all arcades are complete
						if (Progress.DidAllCharactersCompleteArcade()) {
							yield return StartCoroutine(CUnlock(Stage.NONE, Character.KID, CharacterVariant.MODEL_ALT2));
						}

						// Progress is saved here, after the challenge completion and any suit
						// unlocks.
						yield return StartCoroutine(SaveData.instance.CSave(SaveDataPart.PROGRESS, SaveDataTarget.SKIP_WHEN_OFFLINE));
					}
				}
			}
		}

		// Buttons and full input control are given only after every animation and unlock has
		// finished.
		ShowButtonsNow();

		UIInput.SetControl(UIControl.ALL_CONTROL);
		coroutine = null;
	}

	/// <summary>
	/// Returns at once if the stage is already unlocked or, for skins (stage NONE), the skin is
	/// already available. Otherwise it shows Continue, waits for a click, hides this screen and
	/// opens the unlock screen. It records the unlock and then waits in CUnlockScreenWait until the
	/// unlock screen is dismissed.
	/// </summary>
	IEnumerator CUnlock(Stage stage, Character character = Character.NONE, CharacterVariant variant = CharacterVariant.DEFAULT) {
		if (stage != Stage.NONE && Progress.IsUnlocked(stage)) {
			yield break;
		}

		if (stage == Stage.NONE && Progress.IsAvaliableForUnlocking(character, variant)) {
			yield break;
		}

		btContinue.visible = true;

		// Any controller's click moves on to the unlock screen.
		while (!UIInput.HasClicked(Controller.all)) {
			yield return null;
		}

		SetActive(false);

		//Show unlock screen
		screenUnlock = UIScreen.Open(ScreenType.UNLOCK, 1, ScreenTransition.MOVE_DOWN) as ScreenUnlock;
		AudioHandler.PlaySfx(Sfx.REWARD);

		if (stage == Stage.NONE) {
			// Skins are only marked as available for unlocking here; stages are unlocked outright
			// below.
			Progress.SetAvailableforUnlocking(character, variant);
			screenUnlock.SetGeneric(
				TextHandler.Get("RESULT_NEW_SKIN_FOR_UNLOCK", Assets.GetCharacterName(character)),
				Progress.SkinName(character, (int) variant)
			);
		}
		else {
			Progress.Unlock(stage);
			screenUnlock.SetGeneric(TextHandler.Get("UNLOCKED_STAGE"), Progress.GetStageName(stage));
		}
		
		yield return StartCoroutine(CUnlockScreenWait());
	}

	/// <summary>
	/// Checks characters from the highest threshold down and returns the first one whose static
	/// skin is not yet available and whose level or match count is high enough. E.g. at level 32
	/// with 500 matches and none available, BOSS through PONG fail their thresholds and CANDY is
	/// returned; CROC and lower follow on later results.
	/// </summary>
	Character CheckStaticSkinUnlocked() {
		int level = Progress.GetLevel();
		int matches = SaveData.matchesPlayed;

		if (!Progress.IsAvaliableForUnlocking(Character.BOSS, CharacterVariant.STATIC_ALT)) {
			if (level >= 55 || matches >= 3000) {
				return Character.BOSS;
			}
		}
		if (!Progress.IsAvaliableForUnlocking(Character.ELECTRO, CharacterVariant.STATIC_ALT)) {
			if (level >= 50 || matches >= 2800) {
				return Character.ELECTRO;
			}
		}
		if (!Progress.IsAvaliableForUnlocking(Character.COP, CharacterVariant.STATIC_ALT)) {
			if (level >= 45 || matches >= 2600) {
				return Character.COP;
			}
		}
		if (!Progress.IsAvaliableForUnlocking(Character.SKATE, CharacterVariant.STATIC_ALT)) {
			if (level >= 40 || matches >= 2400) {
				return Character.SKATE;
			}
		}
		if (!Progress.IsAvaliableForUnlocking(Character.PONG, CharacterVariant.STATIC_ALT)) {
			if (level >= 35 || matches >= 2200) {
				return Character.PONG;
			}
		}
		if (!Progress.IsAvaliableForUnlocking(Character.CANDY, CharacterVariant.STATIC_ALT)) {
			if (level >= 30 || matches >= 2000) {
				return Character.CANDY;
			}
		}
		if (!Progress.IsAvaliableForUnlocking(Character.CROC, CharacterVariant.STATIC_ALT)) {
			if (level >= 25 || matches >= 1800) {
				return Character.CROC;
			}
		}
		if (!Progress.IsAvaliableForUnlocking(Character.BOOM, CharacterVariant.STATIC_ALT)) {
			if (level >= 20 || matches >= 1600) {
				return Character.BOOM;
			}
		}
		if (!Progress.IsAvaliableForUnlocking(Character.ROBOT, CharacterVariant.STATIC_ALT)) {
			if (level >= 15 || matches >= 1400) {
				return Character.ROBOT;
			}
		}
		if (!Progress.IsAvaliableForUnlocking(Character.KID, CharacterVariant.STATIC_ALT)) {
			if (level >= 10 || matches >= 1200) {
				return Character.KID;
			}
		}

		return Character.NONE;
	}

	/// <summary>
	/// step = floor(2.5 / duration): 3 normally (0.7) and 100 when skipping (0.025). The bar is
	/// redrawn on XP values that are multiples of step and on the final value, with a wait of
	/// step*duration/500 after each redraw. Normally that is 3*0.7/500 = 0.0042 s per 3 XP, about
	/// 0.7 s per 500 XP.
	/// </summary>
	IEnumerator CFillXpBar(bool skipWin, int xpPrev, int gain) {
		// A click already pending on entry counts as a skip, so the bar jumps to the end in one
		// frame.
		bool skipped = UIInput.HasClicked(Controller.all);

		float durFor500Xp = 0.7f;
		if (skipWin) {
			durFor500Xp = 0.025f;
		}

		int step = Mathf.FloorToInt((2.5f / durFor500Xp));
		if (step == 0) step = 1;

		AudioHandler.PlaySfxLooping(Sfx.RESULT_XP_GAIN);
		bool playedLevelupSFX = false;

		// The upper bound is inclusive, so the final XP value is always drawn.
		for (int g = 0, xp = xpPrev; xp <= xpPrev + gain; g++, xp++) {
			if (xp % step == 0 || xp == (xpPrev + gain)) {
				ShowXpBar(xpPrev, xp, gain);
				
				// The level-up sound plays once, on the first redraw whose level is above the
				// starting level.
				if (!playedLevelupSFX && Progress.XpToLevel(xp) > Progress.XpToLevel(xpPrev)) {
					AudioHandler.PlaySfx(Sfx.RESULT_LEVELUP);
					playedLevelupSFX = true;
				}

				// Once a click is seen, the remaining redraws run without waiting.
				skipped = skipped || UIInput.HasClicked(Controller.all);
				if (!skipped) {
					yield return new WaitForSeconds((step * durFor500Xp) / 500.0f);
				}
			}
		}

		AudioHandler.StopSfxLooping();
	}

	/// <summary>
	/// Counts the displayed currency up from currencyPrev to currencyPrev + gainPrev.
	/// lbCurrencyGain shows the amount still to add, and with pLevelUp the first 80 are counted out
	/// of the level-up bonus label first.
	/// </summary>
	IEnumerator CAddCurrency(bool skipWin, int currencyPrev, int gainPrev, bool pLevelUp) {
		//Wait a bit to show xp first
		yield return new WaitForSeconds(0.2f);

		bool skipped = UIInput.HasClicked(Controller.all);

		yield return new WaitForSeconds(1.0f);
		
		float durFor250Currency = 0.7f;
		if (skipWin) {
			durFor250Currency = 0.1f;
		}

		// step is 3 normally (0.7) and 25 when skipping (0.1).
		int step = Mathf.FloorToInt((2.5f / durFor250Currency));
		if (step == 0) step = 1;
		int gain = gainPrev;
		
		for (int g = 0, currency = currencyPrev; currency <= currencyPrev + gainPrev; g++, currency++) {
			// The tick sound plays on every value, not only on redraws, until skipped.
			if (!skipped) {
				AudioHandler.PlaySfx(Sfx.RESULT_CURRENCY_GAIN);
			}
			// With a level-up, the first 81 values (currencyPrev to currencyPrev+80) each redraw
			// while the bonus label counts 80 down to 0. At 0 the label hides and the count pauses
			// 0.5 s.
			if (pLevelUp && (currency <= (currencyPrev + 80))) {
				lbLvlUpBonus.text = TextHandler.Get("RESULT_LEVELUP_BONUS") + ((currencyPrev + 80) - currency);
				lbCurrency.text = currency.ToString();

				skipped = skipped || UIInput.HasClicked(Controller.all);
				if ((currencyPrev + 80) - currency <= 0) {
					lbLvlUpBonus.gameObject.SetActive(false);
					if (!skipped) {
						yield return new WaitForSeconds(0.5f);
					}
				}
				
				if (!skipped) {
					yield return new WaitForSeconds((step * durFor250Currency) / 250.0f);
				}
			}
			else if (currency % step == 0 || currency == (currencyPrev + gainPrev)) {
				if (gain > 0) {
					lbCurrencyGain.text = "+" + gain.ToString();
				}
				else {
					lbCurrencyGain.gameObject.SetActive(false);
				}
				lbCurrency.text = currency.ToString();

				skipped = skipped || UIInput.HasClicked(Controller.all);
				if (!skipped) {
					yield return new WaitForSeconds((step * durFor250Currency) / 250.0f);
				}
			}
			// gain decreases each iteration, so the +N label shows what is still left to add.
			--gain;
		}

		AudioHandler.PlaySfx(Sfx.RESULT_CURRENCY_TOTAL);
		lbLvlUpBonus.gameObject.SetActive(false);
		lbCurrencyGain.gameObject.SetActive(false);
	}

	/// <summary>
	/// Gives input control so the unlock screen can be dismissed, then waits for unlockActive to
	/// turn false before closing it and restoring this screen.
	/// </summary>
	IEnumerator CUnlockScreenWait() {
		unlockActive = true;
		UIInput.SetControl(UIControl.ALL_CONTROL);
		while (unlockActive) {
			yield return null;
		}

		UIScreen.Close(screenUnlock, ScreenTransition.MOVE_LEFT);
		screenUnlock = null;
		SetActive(true);

		//Disable control again since we don't want to click past the results
		UIInput.SetControl(UIControl.NONE);
	}

	/// <summary>
	/// Level and progress within the level come from xpCur. The previous-progress bar shows the old
	/// fill only while the level has not changed; once xpCur crosses into a higher level it is
	/// hidden. Levels are shown one-based. With prevOnly, the labels describe xpPrev, while the
	/// current bar is still drawn from xpCur; the call in CShowResult passes xpPrev for both.
	/// </summary>
	public void ShowXpBar(int xpPrev, int xpCur, int gain, bool prevOnly = false) {
		int level = Progress.XpToLevel(xpCur);
		int xpWithinLevel = xpCur - Progress.LevelToXp(level);
		int xpWithinLevelTotal = Progress.GetXpToNext(level);
		
		int xpWithinLevelPrev;
		int xpWithinLevelTotalPrev;

		var prevLevel = Progress.XpToLevel(xpPrev);
		if (prevLevel < level) {
			//Skip animating prev progress bar
			xpWithinLevelPrev = xpWithinLevelTotalPrev = 0;
			rawProgressPrev.enabled = false;
		}
		else {
			xpWithinLevelPrev = xpPrev - Progress.LevelToXp(prevLevel);
			xpWithinLevelTotalPrev = Progress.GetXpToNext(prevLevel);
			ShowXpBar(xpWithinLevelPrev, xpWithinLevelTotalPrev, rawProgressPrev);
			rawProgressPrev.enabled = true;
		}

		if (!prevOnly) {
			ShowXpBar(xpWithinLevel, xpWithinLevelTotal, rawProgressCur);
			TextHandler.SetText(lbLevel, TextHandler.Get("RESULT_TXT_LEVEL", (level + 1).ToString()));
			TextHandler.SetText(lbGain, TextHandler.Get("RESULT_TXT_XP_GAIN", gain.ToString()));
			TextHandler.SetText(lbXp, xpWithinLevel + "/" + xpWithinLevelTotal);
		}
		else {
			TextHandler.SetText(lbLevel, "LVL " + (prevLevel + 1));
			TextHandler.SetText(lbGain, string.Empty);
			TextHandler.SetText(lbXp, xpWithinLevelPrev + "/" + xpWithinLevelTotalPrev);
			ShowXpBar(xpWithinLevel, xpWithinLevelTotal, rawProgressCur);
		}
	}

	/// <summary>
	/// Width is the fraction times 996, and x moves by half of that growth, so a centred bar keeps
	/// its left edge at -498. E.g. a fraction of 0.25 gives width 249 and x -373.5. Setting the
	/// uvRect width to the fraction crops the texture instead of stretching it.
	/// </summary>
	void ShowXpBar(int xpWithinLevel, int xpWithinLevelTotal, RawImage raw) {
		var rect = raw.rectTransform;
		float xP = xpWithinLevel / (float) xpWithinLevelTotal;
		rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xP * (498 * 2));
		rect.localPosition = new Vector2(-498 + xP * 498, rect.localPosition.y);
		//Set scaling for the fill image inside
		var rs = raw.uvRect;
		rs.width = xP;
		raw.uvRect = rs;
	}

}
