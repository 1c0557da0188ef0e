using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The challenge ladder and training, run from the program's start.</summary>
public class SinglePlayerTests
{
	// Past the title and the first-time prompt to the single-player menu (Story focused).
	private static readonly string ToSingle = Script.Of(Script.Title) + "DownArrow\nwait 15\nDownArrow\nwait 20\nReturn\nwait 60\n";
	// In the lobby the cursor goes from the centre to the KID button, picks it and starts.
	private static readonly string PickKid = "wait 200\n" + Script.Times("UpArrow", 30, 0) + "wait 5\n" + Script.Times("RightArrow", 12, 0) + "wait 10\nReturn\nwait 30\nTab\n";
	private static readonly string ToLadder = ToSingle + "DownArrow\nwait 15\nReturn\n" + PickKid + "wait 400\n";

	/// <summary>The states from the challenge lobby up to the first menu after it.</summary>
	private static List<string> Ladder(string output)
	{
		List<string> states = GameRun.States(output, "LOBBY_CHALLENGE");
		int menu = states.IndexOf("MENU");
		return menu < 0 ? states : states.Take(menu + 1).ToList();
	}

	[Fact]
	public void AWonChallengeMatchMovesOneStepUpAndTheStepIsSavedForAResume()
	{
		// Swinging all along beats the first step's CPU (KID, level 1); the results' OK goes on
		// to the ladder, whose second match (ROBOT, level 2) starts and is saved as the game goes.
		string data = GameRun.NewDir();
		string output = GameRun.Run(ToLadder + Script.Times("X", 2800, 7) + "wait 300\nReturn\nwait 400\n", 25500, data);
		Assert.Equal(new List<string> { "LOBBY_CHALLENGE", "CHALLENGE_LADDER", "GAME_INTRO", "GAME", "GAME_RESULT", "CHALLENGE_LADDER", "GAME_INTRO", "GAME" }, Ladder(output));
		GameRun.NoException(output);
		Dictionary<string, string> prefs = File.ReadAllLines(Path.Combine(data, "PlayerPrefs.txt")).Select(l => l.Split('\t')).ToDictionary(f => f[0].Trim('\uFEFF'), f => f[1]);
		Assert.Equal("1", prefs["ResumeState01"]);
		Assert.Equal(((int)Character.ROBOT).ToString(), prefs["ResumeStateP100"]);
		Assert.Equal("2", prefs["ResumeStateP104"]);
		Directory.Delete(data, true);
	}

	[Fact]
	public void ALostMatchOffersTheContinuesLeftAndTheLadderEndsWhenNoneAreLeft()
	{
		// Without a key the CPU wins. OK pressed all along takes each continue offered; the two
		// continues give the same step twice more, and the third loss shows game over, which goes
		// back to the menu by itself.
		string taken = GameRun.Run(ToLadder + Script.Times("Return", 900, 59), 56000);
		Assert.Equal(new List<string> { "LOBBY_CHALLENGE", "CHALLENGE_LADDER", "GAME_INTRO", "GAME", "GAME_RESULT", "CHALLENGE_LOST",
			"CHALLENGE_LADDER", "GAME_INTRO", "GAME", "GAME_RESULT", "CHALLENGE_LOST",
			"CHALLENGE_LADDER", "GAME_INTRO", "GAME", "GAME_RESULT", "CHALLENGE_LOST", "MENU" }, Ladder(taken));
		GameRun.NoException(taken.Substring(0, taken.IndexOf("GameStates: MENU", taken.LastIndexOf("CHALLENGE_LOST"))));

		// Down to No and OK refuses the continue offered.
		string refused = GameRun.Run(ToLadder + "wait 16000\n" + Script.Repeat("DownArrow\nwait 15\nReturn\nwait 45\n", 80), 23000);
		Assert.Equal(new List<string> { "LOBBY_CHALLENGE", "CHALLENGE_LADDER", "GAME_INTRO", "GAME", "GAME_RESULT", "CHALLENGE_LOST", "MENU" }, Ladder(refused));
	}

	[Fact]
	public void TrainingPlaysOnTheChosenStageAndIsLeftFromPause()
	{
		// Tab on the stage screen picks the centre stage; pause, Quit goes back to the training
		// lobby, as only the training rules do.
		string output = GameRun.Run(ToSingle + "DownArrow\nwait 15\nDownArrow\nwait 15\nReturn\n" + PickKid + "wait 100\nTab\nwait 600\nEscape\nwait 100\nDownArrow\nwait 15\nDownArrow\nwait 15\nReturn\nwait 300\n", 2500);
		Assert.Equal(new List<string> { "LOBBY_TRAINING", "GAME_INTRO", "GAME", "GAME_PAUSE", "GAME_RESULT", "LOBBY_TRAINING" }, GameRun.States(output, "LOBBY_TRAINING"));
		GameRun.NoException(output);
	}

	[Fact]
	public void BackFromTheTutorialLobbyFocusesTheTutorialButton()
	{
		string output = GameRun.Run(ToSingle + Script.Times("DownArrow", 3) + "Return\nwait 200\nEscape\nwait 100\nReturn\nwait 100\n", 1200);
		Assert.Equal(new List<string> { "LOBBY_TUTORIAL", "MENU", "LOBBY_TUTORIAL" }, GameRun.States(output, "LOBBY_TUTORIAL"));
	}
}

/// <summary>The resume state's round trip and the tutorial's lessons, on the game running in this process.</summary>
[Collection("game in process")]
public class SinglePlayerRulesTests
{
	public SinglePlayerRulesTests()
	{
		GameStates.Set(GameState.MENU, false);
		BootedGame.Frames(30);
	}

	[Fact]
	public void TheResumeStateSavedOnEnteringAStateIsAppliedBackToTheSettingsAndTheLadder()
	{
		GameSettings gs = GameSettings.current;
		gs.usePoints = true;
		gs.points = 5;
		gs.pointsInfinite = gs.timeInfinite = true;
		GameStatesChallenge.challengeNr = 4;
		GameStatesChallenge.nContinues = 1;
		Player.Get(0).characterSelected = Character.CROC;
		Player.Get(0).JoinMatch(true);
		Player.Get(1).characterSelected = Character.ROBOT;
		Player.Get(1).isAI = true;
		Player.Get(1).JoinMatch(true);
		GameStates.Set(GameState.OPTIONS_GAME);
		BootedGame.Frames(30);

		GameSettings.Reset();
		Player.ResetAll();
		GameStatesChallenge.challengeNr = 0;
		SaveData.instance.StartCoroutine(SaveData.instance.CLoad(SaveDataPart.RESUMESTATE));
		BootedGame.Frames(2);
		// Infinite points and time come back as their flags; the numbers behind them are not kept.
		SaveData.resumeState.ApplyToGameSettings();
		Assert.True(gs.usePoints && gs.pointsInfinite && gs.timeInfinite);
		Assert.Equal(8, gs.points);

		var challenge = GameStates.instance.GetComponent<GameStatesChallenge>();
		challenge.ApplyResumeState(GameState.LOBBY_LOCAL, SaveData.resumeState);
		Assert.Equal(0, GameStatesChallenge.challengeNr);
		challenge.ApplyResumeState(GameState.CHALLENGE_LADDER, SaveData.resumeState);
		Assert.Equal(4, GameStatesChallenge.challengeNr);
		Assert.Equal(1, GameStatesChallenge.nContinues);
		Assert.True(Player.Get(0).inMatch);
		Assert.Equal(Character.CROC, Player.Get(0).characterSelected);
		// The opponents join when the ladder starts the match.
		Assert.False(Player.Get(1).inMatch);
		GameSettings.Reset();
		Player.ResetAll();
	}

	[Fact]
	public void TheBasicTutorialsFirstLessonEndsOnlyWhenTheBallIsHit()
	{
		GameStates.Send(Msg.SEL_BASIC);
		BootedGame.Frames(60);
		GameStates.Send(Msg.SEL_CHAR, 0, (int)Character.KID);
		GameStates.Send(Msg.SEL_STAGES);
		// The lesson asks to hit the ball a second after the ball is there, waiting in the middle.
		BootedGame.FramesUntil(() => BallHandler.instance != null && BallHandler.instance.GetBall(0).ballData.ballState == BallState.READY, 1500);
		BootedGame.Frames(120);
		var hud = UIScreen.GetScreen(ScreenType.GAME_HUD) as ScreenGameHud;
		string aim = TextHandler.Get("TUT1_AIM");

		// What other lessons ask for, as often as they ask, does not end this one.
		for (int i = 0; i < 5; i++) {
			Tutorial.PlayerBuntedBall();
			Tutorial.PlayerGrabBall();
			Tutorial.PlayerSmashedBall();
			Tutorial.BallHitTarget();
			Tutorial.PlayerActivatedSpecial();
		}
		BootedGame.Frames(300);
		Assert.NotEqual(aim, hud.lbMessage.text);

		// The player goes right of the ball, turns to it and swings (the swing key as the
		// keyboard's map has it now).
		string swing = InputConfig.GetAssignment(Controller.mouseKeyboard.GetMap(), InputAction.SWING, false).keyCode.ToString();
		Keyboard.Use(new StringReader(Script.Times("RightArrow", 32, 0) + "LeftArrow\n" + Script.Times(swing, 60, 7)));
		BootedGame.FramesUntil(() => hud.lbMessage.text == aim, 1200);
		Assert.Equal(aim, hud.lbMessage.text);
		GameStates.Set(GameState.MENU);
		BootedGame.Frames(30);
	}
}
