using Xunit;

/// <summary>The state machine's rules, on the game running in this process.</summary>
[Collection("game in process")]
public class GameStatesTests
{
	public GameStatesTests()
	{
		// Each test starts on the main page of the menu.
		GameStates.Set(GameState.MENU, false);
		BootedGame.Frames(30);
	}

	private static ScreenType Page()
	{
		return UIScreen.GetScreen(1).screenType;
	}

	[Fact]
	public void SetLeavesAndEntersThroughTheHandlersAndIgnoresTheCurrentStateUnlessNotContinuous()
	{
		// The options handler opens its page on entry and, on leaving, clears the block that
		// editing a binding sets; the menu handler opens the main page on entry.
		GameStates.Set(GameState.OPTIONS_GAME);
		BootedGame.Frames(30);
		Assert.Equal(GameState.OPTIONS_GAME, GameStates.GetCurrent());
		Assert.Equal(ScreenType.OPTIONS, Page());
		UIScreen.blockGlobalInput = true;
		GameStates.Set(GameState.MENU);
		BootedGame.Frames(30);
		Assert.Equal(GameState.MENU, GameStates.GetCurrent());
		Assert.False(UIScreen.blockGlobalInput);
		Assert.Equal(ScreenType.MENU_MAIN, Page());

		GameStates.Send(Msg.SEL_VERSUS);
		BootedGame.Frames(30);
		GameStates.Set(GameState.MENU);
		BootedGame.Frames(30);
		Assert.Equal(ScreenType.MENU_VERSUS, Page());
		GameStates.Set(GameState.MENU, false);
		BootedGame.Frames(30);
		Assert.Equal(ScreenType.MENU_MAIN, Page());
	}

	[Fact]
	public void MessagesReachTheCurrentStatesHandlerAndSendAfterWaitsItsTime()
	{
		// BACK in the options state is the options handler's: it goes back to the menu, whose
		// handler then takes the messages.
		GameStates.Set(GameState.OPTIONS_GAME);
		BootedGame.Frames(30);
		GameStates.Send(Msg.BACK);
		BootedGame.Frames(30);
		Assert.Equal(GameState.MENU, GameStates.GetCurrent());
		GameStates.Send(Msg.SEL_VERSUS);
		BootedGame.Frames(30);
		Assert.Equal(ScreenType.MENU_VERSUS, Page());

		GameStates.SendAfter(1f, new Message(Msg.BACK));
		BootedGame.Frames(54);
		Assert.Equal(ScreenType.MENU_VERSUS, Page());
		BootedGame.Frames(12);
		Assert.Equal(ScreenType.MENU_MAIN, Page());
	}
}
