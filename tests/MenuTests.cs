using System.Collections.Generic;
using Xunit;

/// <summary>The main menu, its submenus and quitting.</summary>
public class MenuTests
{
	// Past the title and the first-time prompt, on the main menu's first button (Online); Up from
	// there is Quit, and Up once more wraps round to Options.
	private const string ToMainMenu = "wait 300\nReturn\nwait 60\nEscape\nwait 30\n";

	[Fact]
	public void MainMenuOpensTheOptionsSubmenuAndItsGamePage()
	{
		string output = GameRun.Run(ToMainMenu + "UpArrow\nwait 20\nUpArrow\nwait 20\nReturn\nwait 40\nReturn\nwait 40\nEscape\nwait 40\n", 700);
		Assert.Equal(new List<string> { "INTRO", "NONE", "MENU", "OPTIONS_GAME", "MENU" }, GameRun.States(output));
		GameRun.NoException(output);
	}

	[Fact]
	public void QuitConfirmedEndsTheProgramAndQuitRefusedKeepsTheMenu()
	{
		// No frame limit: only the game's quit ends the run.
		List<string> confirmed = GameRun.States(GameRun.Run(ToMainMenu + "UpArrow\nwait 20\nReturn\nwait 30\nReturn\n", 0));
		Assert.Equal("QUIT", confirmed[confirmed.Count - 1]);

		// Escape closes the dialog; the menu then goes on to Options.
		List<string> refused = GameRun.States(GameRun.Run(ToMainMenu + "UpArrow\nwait 20\nReturn\nwait 30\nEscape\nwait 30\nUpArrow\nwait 20\nReturn\nwait 40\nReturn\nwait 40\n", 700));
		Assert.DoesNotContain("QUIT", refused);
		Assert.Equal("OPTIONS_GAME", refused[refused.Count - 1]);
	}
}
