/*
 * Runs the post-match results state: on entry it takes winners and losers from the current rules
 * (or invents a fixed result when entered with no previous state), snapshots them as CachedPlayer
 * values, and either skips to a lobby or menu, shows an error dialog, or opens the results screen.
 * OpenResults picks the buttons, adjusts winners for ranked aborts, grants and clamps XP and
 * currency, sends platform notifications and, for ranked online play, updates rank and stats.
 * While the state is active, ProcessMsg and UpdateState track rematch or quit choices and
 * disconnect reasons, and CPlayerChoice turns the local choice into the next state. The static
 * fields carry error text, abort info and the win flag between this state and others.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class GameStatesGameResult : GameStatesBase
{
	ScreenGameResults screenResults;
	ScreenDialog screenError;

	bool fakeResults;
	/// <summary>
	/// First recorded reason for leaving the online results; reset to NONE on entry and read by
	/// CPlayerChoice to pick the message shown on rematch.
	/// </summary>
	DisconnectReason quitReason;
	/// <summary>
	/// Set in OpenResults only when a controlled player is among the winners and the match was not
	/// aborted; Msg.START and the story result branch on it.
	/// </summary>
	public static bool controlledPlayerWon;
	public static bool aborted;
	/// <summary>
	/// A non-empty errMessage makes CNewState show an error dialog first; Back on that dialog then
	/// opens the normal results.
	/// </summary>
	public static string errTitle;
	public static string errMessage;
	public static bool errAutoClose;
	public static bool unlockAdvancedTutorial;

	static bool platformWasDisconnected;

	static GameSettings curGameSettings;

	List<CachedPlayer> winners;
	List<CachedPlayer> losers;
	bool matchTied;

	/// <summary>
	/// -1 means no aborting player is known; CExitState restores -1 so every match starts without
	/// one.
	/// </summary>
	static int playerAbortedNr = -1;


	public static int PlayerAbortedNr
	{
		get
		{
			return playerAbortedNr;
		}
		set
		{
			playerAbortedNr = value;
		}
	}


	public override IEnumerator CNewState(GameState oldState, GameState newState)
	{
		// The coroutine does nothing unless the state being entered is GAME_RESULT.
		if(newState != GameState.GAME_RESULT) yield break;
		curGameSettings = GameSettings.current;

		// Entering with no previous state has no real match to read, so the stage is quickly
		// initialised and every player is made a robot that has joined, letting the results screen
		// be built from invented data.
		fakeResults = (oldState == GameState.NONE);
		if(fakeResults)
		{
			yield return StartCoroutine(StageHandler.CQuickInit());
			Player.ForAll(p => { p.characterSelected = Character.ROBOT; p.JoinMatch(true, "---"); });
		}

		List<Player> pWinners = new List<Player>(4);
		List<Player> pLosers = new List<Player>(4);
		if(fakeResults)
		{
			Rules.Set(GameMode.FREE_FOR_ALL);
			matchTied = false;
			Player.ForAll(player =>
			{
				player.characterSelected = Character.ROBOT;
				player.name = "P" + player.nr;
				// In the invented result player 0 is the sole winner and everyone else a loser,
				// with the match not tied.
				if(player.nr == 0) pWinners.Add(player);
				else pLosers.Add(player);
			});
		}
		else
		{
			Rules.current.GetWinners(out pWinners, out pLosers, out matchTied);
		}

		CachePlayers(pWinners, out winners);
		CachePlayers(pLosers, out losers);

		// Training and tutorial matches show no results screen and go straight on; a first-time
		// tutorial returns to the main menu and clears the flag so later runs return to the
		// single-player menu.
		if(curGameSettings.gameMode == GameMode.TRAINING) GameStates.Set(GameState.LOBBY_TRAINING);
		else if(curGameSettings.gameMode == GameMode.TUTORIAL)
		{
			if(Tutorial.firstTimeTutorial)
			{
				Tutorial.firstTimeTutorial = false;
				GameStatesMenu.JumpTo(ScreenType.MENU_MAIN);
			}
			else GameStatesMenu.JumpTo(ScreenType.MENU_SINGLE);
		}
		else
		{
			// The background is frozen for both the results and the error dialog.
			BG.timeScale = 0f;
			if(errMessage == string.Empty)
			{
				OpenResults();
			}
			else
			{
				screenError = UIScreen.Open(ScreenType.DIALOG, ScreenTransition.NONE) as ScreenDialog;
				screenError.SetText(errTitle, errMessage);
				screenError.ShowButton(string.Empty);
				if(errAutoClose) screenError.AutoClose(10f);
				UIInput.SetControl(UIControl.ALL_CONTROL);
			}
		}

		// These are cleared after the screens open, so only disconnects and platform drops
		// reported while this state runs are counted.
		quitReason = DisconnectReason.NONE;
		platformWasDisconnected = false;

		yield return null;
	}

	void CachePlayers(List<Player> players, out List<CachedPlayer> cache)
	{
		// Always yields a list, empty when players is null, so later code can iterate without a
		// null check.
		cache = new List<CachedPlayer>();
		if(players == null) return;
		foreach(Player p in players) cache.Add(new CachedPlayer(p));
	}

	void OpenResults()
	{
		PostFXPosterize pxp = UIScreen.activeCamera.GetComponentInChildren<PostFXPosterize>();
		BG.SetState(BGState.NORMAL);
		if(pxp == null) Debug.LogWarning("Couldn't find posterize effect in active camera", UIScreen.activeCamera.gameObject);
		else
		{
			pxp.SetForScene(StageHandler.curStage);
			pxp.enabled = true;
		}



		screenResults = UIScreen.Open(ScreenType.GAME_RESULTS, ScreenTransition.NONE) as ScreenGameResults;
		AudioHandler.PlayMusicPlayerSelection();

		// buttons
		bool showOnline = false;
		// Challenge and story matches offer only one way on; other modes also count the match for
		// achievements unless it was aborted.
		if(GameSettings.isChallenge) screenResults.ShowButtons(aborted ? ResultButtons.QUIT : ResultButtons.CONTINUE);
		else if(GameSettings.isStory) screenResults.ShowButtons(ResultButtons.CONTINUE);
		else
		{
			if(!aborted) Achievements.MatchPlayed();

			if(GameSettings.isOnline)
			{
				// Ranked matches never offer a rematch.
				if(GameSettings.onlineMode == OnlineMode.RANKED) screenResults.ShowButtons(ResultButtons.QUIT);
				else
				{
					// count how many other players are connected at all (not just actually playing)
					int nConnected = 0;
					Player.ForAll(player =>
					{
						if(player.inMatch) nConnected++;
						else if(player.nr == 0) nConnected = -1000;
					});

					if(nConnected > 1)
					{
						screenResults.ShowButtons(ResultButtons.REMATCH_QUIT);
						showOnline = true;
					}
					else screenResults.ShowButtons(ResultButtons.QUIT);
				}
			}
			else screenResults.ShowButtons(aborted ? ResultButtons.QUIT : ResultButtons.REMATCH_QUIT);
		}
		UIInput.SetControl(UIControl.NONE);


		// see who's the lucky winner
		bool abortAssumed = false;
		// In an aborted ranked match the aborting player must not stay a winner; when no number
		// was set, the local peer is taken as the one who aborted and abortAssumed records that
		// guess.
		if(aborted && GameSettings.onlineMode == OnlineMode.RANKED)
		{
			if(playerAbortedNr == -1)
			{
				if(P2P.localPeer != null) playerAbortedNr = P2P.localPeer.playerNr;	// assume we aborted if not forced
				abortAssumed = true;
			}

			foreach(CachedPlayer c in winners)
			{
				if(c.nr == playerAbortedNr)
				{
					// The loop breaks right after Remove, so the list is not iterated after being
					// changed; Remove finds the entry by struct value equality.
					losers.Add(c);
					winners.Remove(c);
					break;
				}
			}
		}


		// set results
		List<CachedPlayer> players = new List<CachedPlayer>();
		if(winners != null)
		{
			players.AddRange(winners);
            
            controlledPlayerWon = false;
			for(int i = 0; i < winners.Count; i++)
			{
                CachedPlayer w = winners[i];
				if(w.isControlled && !aborted) controlledPlayerWon = true;
			}
		}
		if(losers != null) players.AddRange(losers);

		// An aborted match reports zero winners to the screen, so every player is listed without a
		// win.
		int nWinners = !aborted && winners != null ? winners.Count : 0;
		screenResults.SetResult(players, nWinners, matchTied);
		Debug.Log("Result: " + string.Join(", ", players.ConvertAll(p => p.name)) + "; winners " + nWinners + (matchTied ? ", tied" : ""));
		screenResults.ShowOnlineChoices(showOnline);

		// XP
		int gainedXp = 0;
		if(GameSettings.isOnline || DebugSettings.instance.gainXpOffline) gainedXp = Progress.CalcXPGain(GameStatesGame.timePlaying);
		int gainedCurrency = Progress.CalcCurrencyGain(GameStatesGame.timePlaying);
		if(fakeResults)
		{
			gainedXp = 300;
			gainedCurrency = 100;
		}

		if(aborted && !GameSettings.isOnline)
		{
			gainedXp = 0;
			gainedCurrency = 0;
		}

		// XP is capped at what is left below XP_MAX: with 50 left and 120 earned, only 50 is
		// added; with none left, the level achievement is still checked.
		gainedXp = Mathf.Min(gainedXp, Progress.XP_MAX - Progress.GetXp());
		int startXP = Progress.GetXp();
		if(gainedXp > 0) Progress.AddXp(gainedXp);
		else Progress.CheckLevelAchievement(startXP);

		// Gaining a level adds a bonus of 80 currency, then the total is capped so the balance
		// stays at most 9999: a balance of 9950 with 100 earned adds only 49.
		if(Progress.XpToLevel(startXP) < Progress.GetLevel()) gainedCurrency += 80;
		gainedCurrency = Mathf.Min(gainedCurrency, 9999 - Progress.GetCurrency());
		int startCurrency = Progress.GetCurrency();
		if(gainedCurrency > 0) Progress.AddCurrency(gainedCurrency);

		if(GameSettings.isStory)
		{
			// Aborted takes precedence over lost or won when reporting the story event result.
			EventResult er = aborted ? EventResult.ABORTED : (!controlledPlayerWon ? EventResult.LOST : EventResult.WON);
			GameStatesStoryGrid.SetEventResult(er);
			GameStatesStoryComic.SetEventResult(er);
		}

		screenResults.Show(startXP, gainedXp, startCurrency, gainedCurrency);


		// notifications
		Platform.current.Notify(PlatformNotification.HIGHEST_BALLSPEED, GameStatesGame.highestBallSpeed);
		if(GameStatesGame.timesTaunted > 0) Platform.current.Notify(PlatformNotification.TIMES_TAUNTED, GameStatesGame.timesTaunted);
		if(gainedXp > 0) Platform.current.Notify(PlatformNotification.GAME_PROGRESS, Progress.GetProgressPercentage());
		// Sent only when the match was not aborted, with the current level plus one.
		if(!aborted) Platform.current.Notify(PlatformNotification.LEVEL_GAINED, Progress.GetLevel() + 1);

		bool importantWinner = false;
		if(GameSettings.isOnline && winners != null)
		{
			// The flag is true if any winner is important to the platform; it doubles as the win
			// flag for rank and stats below.
			for(int i = 0; i < winners.Count; i++) importantWinner |= winners[i].isImportant;
			if(importantWinner) Platform.current.Notify(PlatformNotification.WON_ONLINE);
		}


		// ranking
		if(GameSettings.isOnline && GameSettings.onlineMode == OnlineMode.RANKED)
		{
			bool tied = (matchTied && !aborted);

			// when the aborting player was only assumed and several winners remain, count the match as tied
			if(abortAssumed && winners.Count > 1)
			{
				tied = true;
				// Clearing importantWinner makes UpdateRank score 0.5 and UpdateStats count a tie
				// instead of a win.
				importantWinner = false;
			}

			// Rank is only updated while online is available, but stats are recorded either way
			// and uploaded later.
			if(Platform.current.OnlineAvailable() == OnlineAvailability.AVAILABLE) UpdateRank(importantWinner, tied);
			List<CachedPlayer> combinedPlayerList = new List<CachedPlayer>(winners);
			combinedPlayerList.AddRange(losers);
			UpdateStats(combinedPlayerList, winners, importantWinner, tied);
		}
	}

	public override IEnumerator CExitState(GameState oldState, GameState newState)
	{
		// Resets the aborting player so the next results state starts with none known.
		playerAbortedNr = -1;
		P2P.SetPinging(false, 0f);

		UIScreen.SetLoadingScreen(true);

		if(GameStatesGame.instance != null) yield return StartCoroutine(GameStatesGame.instance.CClearWorld());

		// The progress save completes before the slow flush is requested; both are skipped when
		// offline.
		yield return StartCoroutine(SaveData.instance.CSave(SaveDataPart.PROGRESS, SaveDataTarget.SKIP_WHEN_OFFLINE));
		SaveData.Save(SaveDataPart.SLOWFLUSH, SaveDataTarget.SKIP_WHEN_OFFLINE);

		// Only leaving for the main menu disconnects from peers; other next states keep the
		// session.
		if(newState == GameState.MENU) P2P.Disconnect(DisconnectReason.UNKNOWN_STATE_EXIT);
		UIScreen.SetLoadingScreen(false);
	}

	public override IEnumerator CAbortState(GameState state)
	{
		if(screenResults != null) screenResults.Abort();
		P2P.Disconnect(DisconnectReason.STATE_ABORTED);
		yield break;
	}

	/// <summary>
	/// Called while the state is active; online, any player whose peer is gone is shown as having
	/// quit, and if that is player 0 the local buttons drop to Quit only.
	/// </summary>
	public override void UpdateState(GameState state)
	{
		if(GameSettings.isOnline)
		{
			Player.ForAll(player =>
			{
				if(player.peer == null && screenResults != null)
				{
					screenResults.SetChoice(player.nr, RematchChoice.QUIT);

					if(player.nr == 0) screenResults.ShowButtons(ResultButtons.QUIT);
				}
			});
		}
	}

	public override bool ProcessMsg(GameState state, Message message)
	{
		// Messages for other states are ignored; the online lobby also sees every results message
		// first.
		if(state != GameState.GAME_RESULT) return true;
		if(GameStatesLobbyOnline.instance != null) GameStatesLobbyOnline.instance.ProcessMsgAlsoResults(state, message, true);


		// While the error dialog is open, every message is consumed here; only Back acts, closing
		// the dialog and opening the results screen.
		if(screenError != null)	// overrule any screen message except host-related stuff
		{
			if(message.msg == Msg.BACK)
			{
				UIScreen.Close(screenError);
				screenError = null;
				OpenResults();
			}
			return true;
		}


		switch(message.msg)
		{
			case Msg.BACK:
				if(screenResults != null && screenResults.unlockActive) screenResults.unlockActive = false;
			break;

			case Msg.MP_DISCONNECTED:
				if(!GameSettings.isOnline) break;

				int discPlayerNr = message.playerNr;
				DisconnectReason reason = (DisconnectReason)message.index;

				// Player 0 dropping is recorded as the host disconnecting and -1 stands for the
				// local peer; a reason is recorded only while none is set yet.
				if(quitReason == DisconnectReason.NONE)	// prioritize 'host disconnected' > 'you got kicked' > player dc'ed
				{
					if(discPlayerNr == 0) quitReason = DisconnectReason.RESULTS_HOST_DISCONNECTED;
					else if(discPlayerNr == -1) quitReason = reason;
				}

				// A local disconnect (-1) marks no slot; any other player's slot is shown as quit.
				if(discPlayerNr != -1) screenResults.SetChoice(discPlayerNr, RematchChoice.QUIT);
			break;

			case Msg.MP_PLATFORM_DISCONNECTED:
				if(message.index == 1) platformWasDisconnected = true;
			break;

			case Msg.START:
				// Only challenge and story modes react to Start, each choosing its next state from
				// whether a controlled player won.
				if(GameSettings.isChallenge)
				{
					if(controlledPlayerWon) GameStates.Set(GameState.CHALLENGE_LADDER);
					else GameStates.Set(GameState.CHALLENGE_LOST);
				}
				if(GameSettings.isStory)
				{
					if(controlledPlayerWon) GameStates.Set(GameState.STORY_COMIC);
					else GameStates.Set(GameState.STORY_GRID);
				}
				break;


			case Msg.SEL_USER:
				Platform.current.OpenUserInfo(Player.Get(message.index));
			break;

			case Msg.PEER_SEL_EJECT:
				if(P2P.localPeer != null && message.playerNr == P2P.localPeer.playerNr)
				{
					quitReason = DisconnectReason.EJECTED_BY_HOST;
					Platform.current.AvoidCurrentLobby();
				}
			break;

			case Msg.SEL_REMATCH:
				// A non-zero index means rematch, zero means quit.
				StartCoroutine(CPlayerChoice(message.index != 0));
			break;

			case Msg.COUNTDOWN_13:
				// Reaching this countdown message chooses rematch on the local player's behalf.
				StartCoroutine(CPlayerChoice(true));
			break;

			case Msg.PEER_REMATCH:
				RematchChoice choice = message.index != 0 ? RematchChoice.REMATCH : RematchChoice.QUIT;
				screenResults.SetChoice(message.playerNr, choice);
				// Player 0 choosing quit records that the host left, unless a later message
				// overwrites it.
				if(choice == RematchChoice.QUIT && message.playerNr == 0) quitReason = DisconnectReason.RESULTS_HOST_QUIT;
			break;
		}
		return true;
	}

	IEnumerator CPlayerChoice(bool rematch)
	{
		// Challenges always return to the single-player menu whatever was chosen; story mode is
		// handled through Msg.START instead.
		if(GameSettings.isChallenge)
		{
			GameStatesMenu.JumpTo(ScreenType.MENU_SINGLE);
			yield break;
		}
		else if(GameSettings.isStory)
		{
			Debug.LogError("Not implemented atm (see Msg.START)");
			yield break;
		}

		if(GameSettings.isOnline)
		{
			// send peers our choice
			if(platformWasDisconnected)
			{
				string c = P2P.GetDisconnectMessage(DisconnectReason.PLATFORM_DISCONNECTED, -1);
				GameStatesMenu.JumpTo(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, false, TextHandler.Get("MSG_HEADER_ONLINE"), c);
			}
			else
			{
				LocalPeer lp = P2P.localPeer;
				if(lp != null)
				{
					// Peers read this in their PEER_REMATCH case (1 rematch, 0 quit); quitting
					// also sends an eject message for the local player number.
					lp.SendOthers(new Message(Msg.PEER_REMATCH, lp.playerNr, rematch ? 1 : 0));	// results states just reads it
					if(!rematch) lp.SendOthers(new Message(Msg.PEER_SEL_EJECT, lp.playerNr, 41));

					UIInput.SetControl(UIControl.NONE);

					yield return new WaitForSeconds(0.2f);
				}


				// continue to lobby or menu
				if(rematch)
				{
					// A rematch cannot go back to the online lobby once a leave reason is known;
					// host-related reasons are shown as player 0 having left, any other uses the
					// recorded reason.
					if(quitReason != DisconnectReason.NONE)
					{
						string message;

						// this happens when host disconnects and all peers simuntaneously quit
						if(quitReason == DisconnectReason.RESULTS_HOST_DISCONNECTED || quitReason == DisconnectReason.RESULTS_HOST_QUIT) message = P2P.GetDisconnectMessage(DisconnectReason.PLAYER_LEFT, 0);
						else message = P2P.GetDisconnectMessage(quitReason, -1);

						GameStatesMenu.JumpTo(ScreenType.MENU_ONLINE, ScreenTransition.NONE, false, TextHandler.Get("MSG_HEADER_ONLINE"), message);
					}
					else GameStates.Set(GameState.LOBBY_ONLINE);
				}
                else
                {
                    GameStatesMenu.JumpTo(ScreenType.MENU_ONLINE, ScreenTransition.NONE, false, "", "");
                }
            }
		}
		else
		{
			if(rematch)
			{
				// With random stages, a new stage is drawn repeatedly until it differs from the
				// previous one.
				if(curGameSettings.stageRandom)
				{
					Stage oldStage = curGameSettings.stage;
					while(curGameSettings.stage == oldStage) curGameSettings.stage = StageHandler.GetRandomStage(true);
				}
				// Players who picked a random character have DetermineCharacter called with their
				// current character before the intro.
				Player.ForAll(p => { if(p.characterSelectedRandom) p.DetermineCharacter(new Character[] { p.character }); });
				GameStates.Set(GameState.GAME_INTRO);
			}
			else
			{
				// Quitting locally returns to the local lobby set to the mode just played.
				GameStatesLobbyLocal.startGameMode = curGameSettings.gameMode;
				GameStates.Set(GameState.LOBBY_LOCAL);
			}
		}
	}

	void UpdateRank(bool win, bool tied)
	{
		// Win scores 1, tie 0.5, loss 0; win takes precedence over tied.
		float hitResult = win ? 1f : (tied ? 0.5f : 0f);
		Debug.Log(hitResult);
		GameStates.instance.Ranking.UpdateUserRank(hitResult);
	}

	void UpdateStats(List<CachedPlayer> allPlayers, List<CachedPlayer> winners, bool won, bool tied)
	{
		// Per-player stats use the first controlled player's character; with none, Character.NONE
		// is passed on.
		Character character = Character.NONE;
		Character characterSelected = Character.NONE;
		foreach(CachedPlayer p in allPlayers)
		{
			if(!p.isControlled) continue;
			character = p.character;
			characterSelected = p.characterSelected;
			break;
		}


		// Index 0 counts every match, 1 a win and 2 a loss for that character; indices 3 to 5 are
		// the global counts used below.
		StatID[] statIDs = Stats.GetCharacterStatIDs(character);
		GameStates.instance.Stats.IncrementStatValue(statIDs[0]);
		if(characterSelected == Character.RANDOM) GameStates.instance.Stats.IncrementStatValue(StatID.numMatchesPlayed_RANDOM);
		GameStates.instance.Stats.IncrementStatValue(StatID.numMatchesPlayed);

		if(won)
		{
			GameStates.instance.Stats.IncrementStatValue(statIDs[1]);
			if(characterSelected == Character.RANDOM) GameStates.instance.Stats.IncrementStatValue(StatID.numMatchesWon_RANDOM);
			GameStates.instance.Stats.IncrementStatValue(StatID.numMatchesWon);

			GameStates.instance.Stats.IncrementStatValue(StatID.currentVictoryStreak);
			long currentVictoryStreak = GameStates.instance.Stats.GetStatValue(StatID.currentVictoryStreak);
			long highestVictoryStreak = GameStates.instance.Stats.GetStatValue(StatID.highestVictoryStreak);
			if(currentVictoryStreak > highestVictoryStreak)
			{
				GameStates.instance.Stats.SetStatValue(StatID.highestVictoryStreak, currentVictoryStreak);
				highestVictoryStreak = currentVictoryStreak;
			}
		}
		else if(tied)
		{
			// A tie only resets the victory streak; it counts as neither a win nor a loss.
			GameStates.instance.Stats.SetStatValue(StatID.currentVictoryStreak, 0L);
		}
		else
		{
			GameStates.instance.Stats.IncrementStatValue(statIDs[2]);
			if(characterSelected == Character.RANDOM) GameStates.instance.Stats.IncrementStatValue(StatID.numMatchesLost_RANDOM);
			GameStates.instance.Stats.IncrementStatValue(StatID.numMatchesLost);

			GameStates.instance.Stats.SetStatValue(StatID.currentVictoryStreak, 0L);
		}

		GameStates.instance.Stats.SetStatValue(StatID.lastMatchCompleted, 1L);

		// Only the host adds global stats, counting each distinct character once; its win or loss
		// is taken from the first player with that character, found in winners by struct value
		// equality.
		if(P2P.isHost)
		{
			GameStates.instance.Stats.IncrementStatValue(StatID.global_NumMatchesPlayed);
			List<Character> characters = new List<Character>();
			foreach(CachedPlayer p in allPlayers)
			{
				if(p.characterSelected == Character.RANDOM) GameStates.instance.Stats.IncrementStatValue(StatID.global_NumMatchesPlayed_RANDOM);
				if(!characters.Contains(p.character))
				{
					characters.Add(p.character);
					statIDs = Stats.GetCharacterStatIDs(p.character);
					GameStates.instance.Stats.IncrementStatValue(statIDs[3]);
					if(winners.Contains(p)) GameStates.instance.Stats.IncrementStatValue(statIDs[4]);
					else GameStates.instance.Stats.IncrementStatValue(statIDs[5]);
				}
			}
		}

		// Upload new stats if player online
		// ...but don't block normal flow if platform is offline. It will check if any data needs updating anyway next time it's online.
		GameStates.instance.Stats.UploadCachedStatsToServer(true, P2P.isHost);
	}
}



/// <summary>
/// A value copy of a player's result data taken when results are computed, so later changes to the
/// Player do not alter the listed results.
/// </summary>
public struct CachedPlayer
{
	public Character character;
	public Character characterSelected;
	public CharacterVariant variant;
	public bool isAi;
	public bool isControlled;
	public bool disconnected;
	public bool isImportant;
	public bool isLocal;
	public int nr;
	public int hits;
	public int outs;
	public string name;
	public string winnerName;


	public CachedPlayer(Player p)
	{
		character = p.character;
		characterSelected = p.characterSelected;
		variant = p.variant;
        isAi = p.isAI;
		// Counted as controlled whenever the player has any controller assigned.
		isControlled = !p.controller.IsNone();
		disconnected = p.disconnected;
		isImportant = Platform.current.IsImportant(p);
		isLocal = p.isLocal;
		nr = p.nr;

		// Players without an entity get zero hits and outs instead of asking the rules.
		if(p.playerEntity == null)
		{
			hits = outs = 0;
		}
		else
		{
			Rules.current.GetHitsOuts(p, out hits, out outs);
		}
		name = p.name;
		winnerName = Rules.current.GetWinnerName(p);
	}
}
