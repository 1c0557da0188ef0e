using System.Collections.Generic;
using Xunit;

/// <summary>The credits and the thanks after the end.</summary>
public class CreditsTests
{
	[Fact]
	public void CreditsFromTheOptionsRollAndReturn()
	{
		string output = GameRun.Run(Script.Of("wait 300;Return;wait 60;Escape;wait 30;UpArrow;wait 20;UpArrow;wait 20;Return;wait 40") + Script.Times("DownArrow", 4, 20) + Script.Of("Return;wait 1900"), 2400);
		Assert.Equal(new List<string> { "INTRO", "NONE", "MENU", "CREDITS", "MENU" }, GameRun.States(output));
		GameRun.NoException(output);
	}
}

/// <summary>
/// Tests in one xUnit collection run one after another, since they share static game state.
/// </summary>
[Collection("game in process")]
public class ThanksTests
{
	[Fact]
	public void AfterTheEndTheRolledCreditsShowTheThanksThenTheMenu()
	{
		// Set before entering CREDITS so that the roll ends with the thanks screen.
		GameStatesCredits.gameFinish = true;
		GameStates.Set(GameState.CREDITS);
		BootedGame.Frames(1860);
		Assert.NotNull(UIScreen.GetScreen(ScreenType.THANKS));
		Assert.Equal(GameState.CREDITS, GameStates.GetCurrent());
		BootedGame.Frames(400);
		Assert.Equal(GameState.MENU, GameStates.GetCurrent());
	}
}
