/*
 * Runs the challenge ladder, a fixed list of matches that player 0 fights in order against AI
 * opponents, with a limited number of continues. Entering CHALLENGE_LADDER sets up or advances the
 * run depending on the previous state, then shows the ladder screen. A START message there fills
 * the opponent slots and the match settings and moves to GAME_INTRO. In CHALLENGE_LOST, SEL_READY
 * spends a continue and START returns to the ladder. Progress lives in static fields that other
 * states read, and ApplyResumeState restores them from a saved ResumeState before the first state
 * is entered.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Rewired;

public class GameStatesChallenge : GameStatesBase {
	// Challenge state
	public static int challengeNr = 0;
	/// <summary>
	/// Continues left, starting at CONTINUES_START. ChallengeCompleted reports CONTINUES_START
	/// minus this as the number used, e.g. 2 - 0 = 2.
	/// </summary>
	public static int nContinues;
	/// <summary>
	/// Copied to mainPlayer.variant on each START, so it is the variant the main player takes into
	/// every match.
	/// </summary>
	public static CharacterVariant variantSelected = CharacterVariant.DEFAULT;
	/// <summary>
	/// Built by FillChallengeMatches and null until then; ProcessMsgLadder and CNewState index it
	/// by challengeNr.
	/// </summary>
	public static List<ChallengeMatch> challengeMatches;
	/// <summary>
	/// Cleared on every entry to CHALLENGE_LOST and set once SEL_READY spends a continue there.
	/// </summary>
	public static bool removedContinue;
	
	// Backup game settings to not override player selected options (when creating new game etc)
	private static GameSettings curGameSettings;
	
	private ScreenChallengeLadder screenLadder;
	private ScreenChallengeLost screenLost;
	
	/// <summary>
	/// Player 0, who plays the ladder. It is set on entry from MENU or LOBBY_CHALLENGE and on
	/// resume.
	/// </summary>
	private static Player mainPlayer;
	
	public int debugStartChallenge = 0;
	/// <summary>
	/// Continues a fresh run starts with.
	/// </summary>
	public const int CONTINUES_START = 2;

	/// <summary>A step of the ladder as a challenge: its number and whether it is above the highest step reached.</summary>
	public struct ChallengeStep {
		public int id;
		public bool isLocked;
	}

	/// <summary>The highest step of the ladder reached in this run.</summary>
	public static int highestUnlockedId;

	/// <summary>
	/// Locked when the current number is above the highest step reached, e.g. challengeNr 3 with
	/// highestUnlockedId 2 gives isLocked true.
	/// </summary>
	public static ChallengeStep Challenge {
		get { return new ChallengeStep { id = challengeNr, isLocked = challengeNr > highestUnlockedId }; }
	}

	/// <summary>
	/// Only raises the mark, to one past the given step: finishing step 4 while at 2 gives 5, and
	/// finishing step 1 while at 5 keeps 5.
	/// </summary>
	public static void UnlockNext(ChallengeStep challenge) {
		highestUnlockedId = Mathf.Max(highestUnlockedId, challenge.id + 1);
	}
	
	public GameStatesChallenge() {}
	
	public override IEnumerator CNewState(GameState oldState, GameState newState) {
		
		// ProcessMsgLadder writes each match's settings into the object captured here.
		curGameSettings = GameSettings.current;
		switch (newState) {
		case GameState.CHALLENGE_LADDER:
			// Opening the screen for the first time
			if (oldState == GameState.MENU) {
				// Coming from the main menu, stages get a quick setup and InitDefault builds a run
				// with a random character.
				yield return StartCoroutine(StageHandler.CQuickInit());
				InitDefault();
			}
			else if (oldState == GameState.LOBBY_CHALLENGE) {
				// Init values.
				challengeNr = 0;
				// From the challenge lobby only the progress is reset; the player and settings
				// chosen in the lobby are kept, and the match list is built only once.
				highestUnlockedId = 0;
				nContinues = CONTINUES_START;
				mainPlayer = Player.Get(0);
				if (challengeMatches == null) {
					FillChallengeMatches();
				}
			}
			
			// Increment challengeNr.
			if (oldState == GameState.GAME_RESULT) {
				// Returning from a finished match moves one step up. With the eleven matches
				// FillChallengeMatches adds, winning index 10 gives 11, which equals Count.
				challengeNr++;
				if (challengeNr >= challengeMatches.Count) {
					// We defeated the final boss?
					// This shouldn't happen, game mode change is interupted to credits.
					GameStates.Send(Msg.QUIT);
					// Leaves before any screen opens; the queued QUIT is handled once
					// CHALLENGE_LADDER is current, and ProcessMsgLadder turns it into the credits.
					yield break;
				}
			}
			// Cap it.
			else if (challengeNr >= challengeMatches.Count) {
				// Any other entry with a number past the end, such as a resumed one, shows the
				// last match.
				challengeNr = challengeMatches.Count - 1;
			}
			
			screenLadder = UIScreen.Open(ScreenType.CHALLENGE_LADDER) as ScreenChallengeLadder;
			if (challengeNr == 0) {
				// The first step has no earlier match; any other step also shows the one before
				// it, e.g. challengeNr 3 passes matches 2 and 3.
				screenLadder.ShowMatch(challengeNr, mainPlayer.character, variantSelected, challengeMatches[challengeNr]);
			}
			else {
				screenLadder.ShowMatch(challengeNr, mainPlayer.character, variantSelected, challengeMatches[challengeNr-1], challengeMatches[challengeNr]);
			}
			
			AudioHandler.PlayMusicMenu();
			UIInput.SetControl(UIControl.NONE);
			break;
		
		case GameState.CHALLENGE_LOST:
			removedContinue = false;
			// Without a list, a default run is built so that mainPlayer is set before SetInfo
			// reads it.
			if (challengeMatches == null) {
				InitDefault();
			}
			
			screenLost = UIScreen.Open(ScreenType.CHALLENGE_LOST) as ScreenChallengeLost;
			UIInput.SetControl(UIControl.NONE);
			screenLost.SetInfo(mainPlayer.character, mainPlayer.variant, nContinues);
			AudioHandler.PlayMusic();
			break;
		}
		
		yield break;
	}
	
	/// <summary>
	/// Starts a run without the lobby: a fresh list, reset settings marked as challenge, and player
	/// 0 joined with every controller.
	/// </summary>
	private void InitDefault() {
		FillChallengeMatches();
		
		GameSettings.Reset();
		GameSettings.isChallenge = true;
		
		mainPlayer = Player.Get(0);
		// The int Random.Range excludes its upper bound, so the cast yields one of the Character
		// values 0 to 5.
		mainPlayer.characterSelected = (Character) UnityEngine.Random.Range(0, 6);
		mainPlayer.controller = Controller.all;
		mainPlayer.JoinMatch(true);
		
		variantSelected = CharacterVariant.DEFAULT;
		
		challengeNr = 0;
		nContinues = CONTINUES_START;
	}
	
	/// <summary>
	/// Only a return to MENU resets player 0; other exits keep it for the match and the lost
	/// screen.
	/// </summary>
	public override IEnumerator CExitState(GameState oldState, GameState newState) {
		switch (newState) {
		case GameState.MENU:
			mainPlayer.Reset();
			break;
		}
		yield break;
	}
	
	public override IEnumerator CAbortState(GameState state) {
		// Player 0 is reset, and each screen opened in this run is aborted.
		mainPlayer.Reset();
		if (screenLadder != null) screenLadder.Abort();
		if (screenLost != null) screenLost.Abort();
		yield return null;
	}
	
	public override void UpdateState(GameState state) {}
	
	public override bool ProcessMsg(GameState state, Message message) {
		switch (state) {
		case GameState.CHALLENGE_LADDER:
			return ProcessMsgLadder(state, message);
		case GameState.CHALLENGE_LOST:
			return ProcessMsgLost(state, message);
		}
		// Messages in any other state are reported as taken.
		return true;
	}
	
	private bool ProcessMsgLadder(GameState state, Message message) {
		switch (message.msg) {
		case Msg.START:
			// Opponents fill slots from 1 upward in the order of match.opponents; player 0 is
			// never touched here.
			const int pNr = 1;
			if (challengeNr >= challengeMatches.Count) {
				return true;
			}
			
			ChallengeMatch match = challengeMatches[challengeNr];
			int i = pNr;
			mainPlayer.variant = variantSelected;
			foreach(ChallengeOpponent opponent in match.opponents) {
				Player opponentPlayer = Player.Get(i);
				
				// no opponent
				if (opponent.character == Character.NONE) {
					// A NONE opponent leaves its slot empty; the SHADOW match fills slot 1 further
					// down.
					opponentPlayer.Reset();
				}
				else {
					opponentPlayer.character = opponent.character;
					opponentPlayer.variant = opponent.variant;
					// dont let the cpu be same as player.
					if (opponentPlayer.character == mainPlayer.character && opponentPlayer.variant == mainPlayer.variant) {
						opponentPlayer.variant = opponentPlayer.GetVariantNext();
					}
					
					opponentPlayer.aiLevel = opponent.level;
					opponentPlayer.isAI = true;
					// Each AI gets the team matching its slot number, so in free-for-all no two
					// AIs share a team.
					opponentPlayer.team = (Team)opponentPlayer.nr;
					opponentPlayer.JoinMatch(true);
				}
				
				i++;
			}
			// Clear all other player slots.
			while (i < 4) {
				Player.Get(i).Reset();
				i++;
			}
			
			// Base rules for every match: four stocks, no time limit, ball tagging, regular ball,
			// minimum speed 8, energy 4. The special below then overrides parts of them.
			curGameSettings.stage = match.stage;
			curGameSettings.gameMode = GameMode.FREE_FOR_ALL;
			curGameSettings.stocks = 4;
			curGameSettings.usePoints = false;
			curGameSettings.timeInfinite = true;
			curGameSettings.ballTagging = true;
			curGameSettings.ballType = BallType.REGULAR;
			curGameSettings.minSpeed = 8;
			curGameSettings.energy = 4;
			
			switch (match.special) {
			case ChallengeSpecial.TEAM:
				curGameSettings.gameMode = GameMode.TEAM;
				Player.ForAll(delegate (Player player) {
					// Integer division pairs the slots: 0 and 1 are RED, 2 and 3 are GREEN.
					player.team = player.nr/2 == 0 ? Team.RED : Team.GREEN;
				});
				
				break;
			case ChallengeSpecial.STRIKERS:
				curGameSettings.gameMode = GameMode.STRIKERS;
				Player.ForAll(delegate (Player player) {
					// Player 0 is alone on RED and every other slot is on BLUE.
					player.team = (player.nr == 0)? Team.RED : Team.BLUE;
				});
				curGameSettings.usePoints = true;
				curGameSettings.points = 5;
				curGameSettings.ballType = BallType.BEACH;
				break;
			case ChallengeSpecial.VOLLEYBALL:
				curGameSettings.gameMode = GameMode.VOLLEYBALL;
				Player.ForAll(delegate (Player player) {
					player.team = (player.nr == 0)? Team.RED : Team.BLUE;
				});
				curGameSettings.usePoints = true;
				curGameSettings.points = 5;
				curGameSettings.ballType = BallType.BEACH;
				break;
			case ChallengeSpecial.POINTS:
				curGameSettings.usePoints = true;
				curGameSettings.points = 8;
				break;
			case ChallengeSpecial.SHADOW:
				{
					// Slot 1 becomes a copy of the main player's character in STATIC_ALT. The main
					// player is moved off STATIC_ALT so the two variants differ.
					Player shadow = Player.Get(pNr);
					
					// skin is the same as character
					shadow.character = mainPlayer.character;
					Debug.Log(shadow.character);
					shadow.variant = CharacterVariant.STATIC_ALT;
					if (mainPlayer.variant == CharacterVariant.STATIC_ALT) {
						mainPlayer.variant = CharacterVariant.DEFAULT;
					}
					shadow.aiLevel = 0;
					shadow.isAI = true;
					shadow.team = Team.BLUE;
					shadow.JoinMatch(true);
				}
				break;
			case ChallengeSpecial.BOSS:
				curGameSettings.stocks = 6;
				break;
			}
			// GameStatesGame keeps the special for the match, and SilentVoice reads it from there.
			GameStatesGame.challengeSpecial = match.special;
			GameStates.Set(GameState.GAME_INTRO);
			break;
		
		case Msg.QUIT:
			// Marks the ladder as finished, so the credits end on the THANKS screen instead of a
			// menu.
			GameStatesCredits.gameFinish = true;
			GameStates.Set(GameState.CREDITS);
			break;
		}
		
		return true;
	}
	
	public static void ChallengeCompleted() {
		Achievements.ChallengeCompleted(mainPlayer.characterSelected, CONTINUES_START-nContinues);
	}
	
	private bool ProcessMsgLost(GameState state, Message message) {
		switch (message.msg) {
		case Msg.SEL_READY:
			AudioHandler.PlayVoice(mainPlayer.character, Voice.SPECIAL_ACTIVATION);
			// nContinues is read again on the next lost screen and by ChallengeCompleted.
			nContinues--;
			removedContinue = true;
			break;
		case Msg.START:
			GameStates.Set(GameState.CHALLENGE_LADDER);
			break;
		case Msg.QUIT:
			GameStatesMenu.JumpTo(ScreenType.MENU_SINGLE, ScreenTransition.NONE, false);
			break;
		}
		
		return true;
	}
	
	/// <summary>
	/// True only for player 1 during a challenge's SHADOW match, the slot the shadow copy takes.
	/// </summary>
	public static bool SilentVoice(int playerNr) {
		if (playerNr != 1 || !GameSettings.isChallenge) return false;
		return GameStatesGame.challengeSpecial == ChallengeSpecial.SHADOW;
	}
	
	/// <summary>
	/// Eleven matches in ladder order. Each AddOpponent attaches to the match added last, so it
	/// must follow its AddMatch.
	/// </summary>
	private static void FillChallengeMatches() {
		challengeMatches = new List<ChallengeMatch>(12);
		// new line per match;
		AddMatch(Stage.JUNKTOWN, ChallengeSpecial.NONE, Character.KID, Voice.SPECIAL_ACTIVATION);
		AddOpponent(Character.KID, 1);
		AddMatch(Stage.POOL, ChallengeSpecial.NONE, Character.ROBOT, Voice.SPECIAL_ACTIVATION);
		AddOpponent(Character.ROBOT, 2);
		AddMatch(Stage.SUBWAY, ChallengeSpecial.NONE, Character.SKATE, Voice.SPECIAL_ACTIVATION);
		AddOpponent(Character.SKATE, 2);
		AddMatch(Stage.STREETS, ChallengeSpecial.NONE, Character.BOOM, Voice.SPECIAL_ACTIVATION);
		AddOpponent(Character.BOOM, 4);
		AddMatch(Stage.SEWERS, ChallengeSpecial.NONE, Character.CROC, Voice.SPECIAL_ACTIVATION);
		AddOpponent(Character.CROC, 3);
		
		AddMatch(Stage.ROOM21, ChallengeSpecial.NONE, Character.CANDY, Voice.SPECIAL_ACTIVATION);
		AddOpponent(Character.CANDY, 3);
		AddMatch(Stage.OUTSKIRTS, ChallengeSpecial.NONE, Character.PONG, Voice.SPECIAL_ACTIVATION);
		AddOpponent(Character.PONG, 4);
		AddMatch(Stage.STREETS, ChallengeSpecial.NONE, Character.COP, Voice.SPECIAL_ACTIVATION);
		AddOpponent(Character.COP, 4);
		
		AddMatch(Stage.CONSTRUCTION, ChallengeSpecial.NONE, Character.ELECTRO, Voice.SPECIAL_ACTIVATION);
		AddOpponent(Character.ELECTRO, 4);
		AddMatch(Stage.FACTORY, ChallengeSpecial.SHADOW, Character.NONE, Voice.NONE);
		AddOpponent(Character.NONE, CharacterVariant.STATIC_ALT, 0);
		AddMatch(Stage.STADIUM, ChallengeSpecial.BOSS, Character.BOSS, Voice.GAMEWIN);
		AddOpponent(Character.BOSS, 4);
	}
	
	private static void AddMatch(Stage level, ChallengeSpecial special, Character voiceCharacter, Voice voice) {
		challengeMatches.Add(new ChallengeMatch(level, special, voiceCharacter, voice));
	}
	private static void AddOpponent(Character character, int level) {
		// The indexer returns a copy of the struct, but opponents is a List reference, so the add
		// reaches the list stored in challengeMatches.
		challengeMatches[challengeMatches.Count-1].opponents.Add( new ChallengeOpponent(character, level) );
	}
	
	private static void AddOpponent(Character character, CharacterVariant variant, int level) {
		challengeMatches[challengeMatches.Count-1].opponents.Add( new ChallengeOpponent(character, level, variant) );
	}
	
	public static int GetNMatches() {
		return challengeMatches.Count;
	}
	
	public void ApplyResumeState(GameState gameState, ResumeState resumeState) {
		// GameStates.Start calls this for every resumed state, so states other than the ladder are
		// ignored.
		if (gameState != GameState.CHALLENGE_LADDER) {
			return;
		}
		
		// Init everything.
		FillChallengeMatches();
		GameSettings.Reset();
		GameSettings.isChallenge = true;
		// All saved players are applied first; then every slot but player 0 leaves the match, and
		// START fills the opponents again.
		resumeState.ApplyToPlayers();
		
		mainPlayer = Player.Get(0);
		Player.ForAll(delegate(Player player) {
			player.JoinMatch(player == mainPlayer);
		});
		
		variantSelected = mainPlayer.variant;
		
		challengeNr = resumeState.challengeNr;
		nContinues = resumeState.challengeContinues;
		
	}
}

/// <summary>
/// One ladder step; its opponent list starts empty with room for four.
/// </summary>
public struct ChallengeMatch {
	public Stage stage;
	public ChallengeSpecial special;
	public List<ChallengeOpponent> opponents;
	public Character voiceCharacter;
	public Voice voice;
	
	public ChallengeMatch(Stage _level, ChallengeSpecial _special, Character _voiceCharacter, Voice _voice) {
		stage = _level;
		special = _special;
		voiceCharacter = _voiceCharacter;
		voice = _voice;
		opponents = new List<ChallengeOpponent>(4);
	}
}

public struct ChallengeOpponent {
	public Character character;
	public CharacterVariant variant;
	public int level;
	
	public ChallengeOpponent(Character _character, int _level, CharacterVariant _variant = CharacterVariant.DEFAULT) {
		character = _character;
		variant = _variant;
		level = _level;
	}
}
