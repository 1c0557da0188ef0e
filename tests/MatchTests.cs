using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Local versus and the attract demo, run as the program runs them.</summary>
public class VersusJobTests
{
	// From the title into Royale; P0 picks KID, adds a CPU on the second panel that picks RANDOM,
	// starts on a random stage; rematch after the match, and back to the lobby after the second.
	static readonly string Start = Script.Of(Script.Title) + Script.MatchKeys();

	[Fact]
	public void AMatchIsPlayedToItsResultsThenRematchedAndLeftForTheLobby()
	{
		string keys = Start + "wait 17700\nReturn\nwait 36600\nDownArrow\nwait 20\nReturn\nwait 300\n";
		string output = GameRun.Run(keys, 57700);
		GameRun.NoException(output);
		Assert.Equal(new[] { "LOBBY_LOCAL", "GAME_INTRO", "GAME", "GAME_RESULT", "GAME_INTRO", "GAME", "GAME_RESULT", "LOBBY_LOCAL" },
			GameRun.States(output, "LOBBY_LOCAL"));
		Assert.DoesNotContain("animatie niet gev0nden", output);
	}

	[Fact]
	public void AMatchPausedAndResumedPausesAgainAndItsQuitEndsIt()
	{
		string keys = Start + "Escape\nwait 60\nReturn\nwait 120\nEscape\nwait 60\nDownArrow\nwait 15\nDownArrow\nwait 15\nReturn\nwait 300\n";
		string output = GameRun.Run(keys, 2600);
		GameRun.NoException(output);
		Assert.Equal(new[] { "GAME", "GAME_PAUSE", "GAME", "GAME_PAUSE", "GAME_RESULT" }, GameRun.States(output, "GAME"));
	}

	[Fact]
	public void IdlingOnTheTitlePlaysACpuMatchAndReturnsToTheTitle()
	{
		string output = GameRun.Run("wait 4500\n", 4500);
		GameRun.NoException(output);
		Assert.Equal(new[] { "INTRO", "GAME", "INTRO" }, GameRun.States(output).Where(s => s != "NONE"));
	}

	[Fact]
	public void AKeyDuringTheDemoOpensAMainMenuThatQuits()
	{
		string output = GameRun.Run(Script.Of("wait 2400;Space;wait 100;Escape;wait 60;UpArrow;wait 20;Return;wait 30;Return;wait 30"), 3000);
		GameRun.NoException(output);
		Assert.Equal(new[] { "INTRO", "GAME", "NONE", "MENU", "QUIT" }, GameRun.States(output));
	}
}

/// <summary>CPU matches set up in the lobby and started as its stage choice starts them.</summary>
[Collection("game in process")]
public class MatchRuleTests
{
	/// <summary>Opens the lobby of the mode, puts CPUs of the given teams in (KID, CANDY, ...), and starts.</summary>
	static void StartCpuMatch(GameMode mode, Team[] teams, System.Action<GameSettings> settings = null, uint seed = 7)
	{
		// Results are quit for the lobby; anything else is broken off, as the title breaks off its
		// demo; then the menu opens.
		if (GameStates.GetCurrent() == GameState.GAME_RESULT) {
			BootedGame.Frames(600);
			GameStates.Send(new Message(Msg.SEL_REMATCH, -1, 0));
			Frames(s => s != GameState.GAME_RESULT && !GameStates.IgnoreInput(), 2000);
		}
		else {
			GameStates.instance.StartCoroutine(GameStates.instance.CAbort());
			BootedGame.Frames(30);
			GameStates.ClearMessages();
		}
		GameStates.Set(GameState.MENU);
		Frames(s => s == GameState.MENU && !GameStates.IgnoreInput(), 600);
		// A match's stage left behind by a test that went straight to the menu is cleared as the
		// results clear it.
		if (StageHandler.gameStageLoaded != Stage.NONE) {
			GameStatesGame.instance.StartCoroutine(GameStatesGame.instance.CClearWorld());
			BootedGame.Frames(60);
		}
		GameStatesLobbyLocal.startGameMode = mode;
		GameStates.Set(GameState.LOBBY_LOCAL);
		Frames(s => s == GameState.LOBBY_LOCAL && !GameStates.IgnoreInput(), 600);
		Player.ForAll(p => {
			p.JoinMatch(p.nr < teams.Length, "test");
			if (p.nr < teams.Length) {
				p.isAI = true;
				p.aiLevel = 7;
				p.characterSelected = p.nr % 2 == 0 ? Character.KID : Character.CANDY;
				p.team = teams[p.nr];
			}
		});
		GameSettings.current.stage = Stage.STREETS;
		if (settings != null) settings(GameSettings.current);
		GameStates.Send(Msg.SEL_STAGES, 0);
		BootedGame.Frames(60);
		// The CPUs' choices come from the engine's random numbers, the match's own from ControlledRandom.
		UnityEngine.Random.InitState((int)seed);
		ControlledRandom.SetSeed(seed);
		GameStates.Send(new Message(Msg.SEL_STAGE, 0, (int)Stage.STREETS));
		Frames(s => s == GameState.GAME, 2000);
		// The first burst spawns the players and serves the ball.
		BootedGame.Frames(300);
	}

	/// <summary>Runs frames until the state matches, at most max.</summary>
	static void Frames(System.Func<GameState, bool> until, int max)
	{
		BootedGame.FramesUntil(() => until(GameStates.GetCurrent()), max);
	}

	static PlayerData Data(int nr)
	{
		return Player.Get(nr).playerEntity.playerData;
	}

	static List<int> Winners()
	{
		List<Player> winners, losers;
		bool tied;
		Rules.current.GetWinners(out winners, out losers, out tied);
		return winners.Select(p => p.nr).ToList();
	}

	static void PlayToResults()
	{
		Frames(s => s == GameState.GAME_RESULT, 60000);
		Assert.Equal(GameState.GAME_RESULT, GameStates.GetCurrent());
	}

	[Fact]
	public void StocksAreLostAndTheLastOneWithStocksWins()
	{
		StartCpuMatch(GameMode.FREE_FOR_ALL, new[] { Team.RED, Team.BLUE, Team.YELLOW }, gs => gs.stocks = 1);
		PlayToResults();
		int winner = Assert.Single(Winners());
		Assert.Equal(1, Data(winner).stocks);
		Assert.All(new[] { 0, 1, 2 }.Where(n => n != winner), n => Assert.Equal(0, Data(n).stocks));
	}

	[Fact]
	public void WithPointsTheTimeOutEndsTheMatchAndTheMostPointsWinOrTie()
	{
		StartCpuMatch(GameMode.FREE_FOR_ALL, new[] { Team.RED, Team.BLUE }, gs => { gs.usePoints = true; gs.points = 99; gs.time = 60; });
		PlayToResults();
		Assert.True(World.instance.worldData.timeLeft <= 0, "ended by the time-out");
		int most = System.Math.Max(Data(0).points, Data(1).points);
		Assert.Equal(new[] { 0, 1 }.Where(n => Data(n).points == most), Winners());
	}

	[Fact]
	public void ATeamIsOutWhenAllItsPlayersAreAndBothOfTheOtherWin()
	{
		StartCpuMatch(GameMode.TEAM, new[] { Team.RED, Team.RED, Team.BLUE, Team.BLUE }, gs => gs.stocks = 1);
		PlayToResults();
		List<int> winners = Winners();
		Assert.Equal(2, winners.Count);
		Assert.Equal(Player.Get(winners[0]).team, Player.Get(winners[1]).team);
		Assert.Contains(winners, n => Data(n).stocks == 1);
		Assert.All(new[] { 0, 1, 2, 3 }.Except(winners), n => Assert.Equal(0, Data(n).stocks));
	}

	[Fact]
	public void GoalsScoreForTheSideTheBallWasShotTo()
	{
		StartCpuMatch(GameMode.STRIKERS, new[] { Team.RED, Team.BLUE });
		BallEntity ball = BallHandler.instance.GetBall(0);
		int red = Data(0).teamPoints, blue = Data(1).teamPoints;
		ball.hitableData.lastHitterIndex = 1;
		ball.ballData.team = Team.BLUE;
		ball.SetPosition(World.instance.GetGoalCenter(Team.RED));
		ball.HitWall(Side.RIGHT);
		Assert.Equal(blue, Data(1).teamPoints);
		ball.HitWall(Side.LEFT);
		Assert.Equal(blue + 1, Data(1).teamPoints);
		Assert.Equal(red, Data(0).teamPoints);

		StartCpuMatch(GameMode.VOLLEYBALL, new[] { Team.RED, Team.BLUE });
		ball = BallHandler.instance.GetBall(0);
		red = Data(0).teamPoints;
		blue = Data(1).teamPoints;
		ball.hitableData.lastHitterIndex = 0;
		ball.SetPosition(World.instance.GetStageCenter() + new Vector2f(1, -20));
		ball.HitWall(Side.DOWN);
		Assert.Equal(red + 1, Data(0).teamPoints);
		Assert.Equal(blue, Data(1).teamPoints);
	}

	[Fact]
	public void AHitSpeedsTheBallUpAndMakesTheHitterItsOwner()
	{
		StartCpuMatch(GameMode._1v1, new[] { Team.RED, Team.BLUE });
		BallEntity ball = BallHandler.instance.GetBall(0);
		PlayerEntity hitter = Player.Get(1).playerEntity;
		floatf before = ball.GetFlySpeed();
		hitter.HandleHitboxHit("NEUTRAL_HITBOX", ball);
		Assert.True(ball.GetFlySpeed() > before);
		Assert.Same(hitter, ball.GetLastPlayerHitter());
	}

	[Fact]
	public void WithHPOffAPowerupComesIn()
	{
		// Each burst draws whether the machine comes and its wait, so the match is given a few minutes.
		StartCpuMatch(GameMode.FREE_FOR_ALL, new[] { Team.RED, Team.BLUE }, gs => { gs.useHP = false; gs.havePowerups = true; gs.stocks = 99; gs.usePoints = false; gs.time = 600; });
		BootedGame.FramesUntil(() => PowerupHandler.instance.powerupData.state == PowerupState.COMING_IN, 18000);
		Assert.Equal(PowerupState.COMING_IN, PowerupHandler.instance.powerupData.state);
	}

	[Fact]
	public void ACpuHoldingTheShockBallLeavesAnOpponentWithNoHurtboxAlone()
	{
		// Getting up with a grab, a player has no hurtbox in its first two phases.
		StartCpuMatch(GameMode._1v1, new[] { Team.RED, Team.BLUE });
		PowerupHandler.instance.powerupData.state = PowerupState.POWERUP_IN_MATCH;
		PowerupHandler.instance.powerupData.powerup = Powerup.SHOCK;
		PowerupHandler.instance.powerupData.powerupPhase = PowerupPhase.ACTIVE;
		BallHandler.instance.GetBall(0).ballData.lastHitterIndex = 1;
		Player.Get(0).playerEntity.SetAbilityState("GET_UP_GRAB_PRE");
		Assert.Null(Player.Get(0).playerEntity.GetCurrentlyActiveHurtbox());
		AIHandler.instance.GetAI(1).PowerupBehavoir();
	}

	[Fact]
	public void TheSameSeedPlaysTheSameMatch()
	{
		string Play()
		{
			StartCpuMatch(GameMode._1v1, new[] { Team.RED, Team.BLUE }, gs => gs.stocks = 1, 1234);
			PlayToResults();
			return World.instance.worldData.timeLeft + " " + Winners()[0] + " " + Data(0).kills + " " + Data(1).kills;
		}
		Assert.Equal(Play(), Play());
	}
}
