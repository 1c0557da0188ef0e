using System.Collections.Generic;
using Xunit;

/// <summary>The program starts, and a later start reads what an earlier one saved.</summary>
public class BootTests
{
	[Fact]
	public void StartReachesTheTitleAndStaysThereWithoutAKey()
	{
		string output = GameRun.Run("", 300);
		Assert.Equal(new List<string> { "INTRO" }, GameRun.States(output));
		GameRun.NoException(output);
	}

	[Fact]
	public void SecondStartReadsTheProgressTheFirstSaved()
	{
		// On the first start the main menu opens the first-time tutorial prompt, whose OK goes to
		// the tutorial; the menu saves that the prompt was shown, so the second start does not show it.
		string data = GameRun.NewDir();
		string keys = "wait 300\nReturn\nwait 60\nReturn\nwait 60\n";
		Assert.Contains("LOBBY_TUTORIAL", GameRun.States(GameRun.Run(keys, 450, data)));
		List<string> second = GameRun.States(GameRun.Run(keys, 450, data));
		Assert.Contains("MENU", second);
		Assert.DoesNotContain("LOBBY_TUTORIAL", second);
		System.IO.Directory.Delete(data, true);
	}
}
