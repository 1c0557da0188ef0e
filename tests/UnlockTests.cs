using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Key scripts written with ';' between the frames' lines.</summary>
public static class Script
{
	public static string Of(string lines)
	{
		return lines.Replace(";", "\n") + "\n";
	}

	/// <summary>A key pressed n times, each followed by the given wait.</summary>
	public static string Times(string key, int n, int wait = 15)
	{
		return Repeat(key + "\n" + (wait > 0 ? "wait " + wait + "\n" : ""), n);
	}

	/// <summary>The script's lines n times over.</summary>
	public static string Repeat(string lines, int n)
	{
		return string.Concat(Enumerable.Repeat(lines, n));
	}

	// Past the title and the first-time prompt (or, without it, nothing) to the main menu's first button.
	public const string Title = "wait 300;Return;wait 100;Escape;wait 60";

	/// <summary>From the main menu's first button to a local match of KID against a random CPU.</summary>
	public static string MatchKeys()
	{
		return Of("DownArrow;wait 20;Return;wait 60;Return;wait 200") + Times("UpArrow", 30, 0) + Of("wait 5") + Times("RightArrow", 12, 0) + Of("wait 10;Return;wait 30")
			+ Times("DownArrow", 40, 0) + Of("wait 5") + Times("LeftArrow", 24, 0) + Of("wait 10;Return;wait 30")
			+ Times("UpArrow", 40, 0) + Of("wait 5") + Times("RightArrow", 16, 0) + Of("wait 10;Return;wait 30;Tab;wait 100;Tab;wait 600");
	}
}

/// <summary>Currency earned by matches and spent on unlocks.</summary>
public class UnlockTests
{
	[Fact]
	public void MatchesEarnCurrencyThatBuysAModeOwnedAtTheNextStart()
	{
		// Two local matches (the second a rematch) earn 100 each; then Unlocks, Modes: the advanced
		// tutorial (160) is bought (OK, Back closes the question, OK the notice) and volleyball (400)
		// refused. The next start's single-player menu then has the advanced tutorial, fifth.
		string data = GameRun.NewDir();
		string keys = Script.Of(Script.Title) + Script.MatchKeys() + Script.Of("wait 17700;Return;wait 36600;DownArrow;wait 20;Return;wait 400;Escape;wait 400;Escape;wait 60")
			+ Script.Times("DownArrow", 2) + Script.Of("Return;wait 120;DownArrow;wait 15;Return;wait 60") + Script.Times("DownArrow", 9)
			+ Script.Of("Return;wait 30;Return;wait 30;Escape;wait 60;Return;wait 60") + Script.Times("UpArrow", 6)
			+ Script.Of("Return;wait 60;Return;wait 60;Escape;wait 60;Escape;wait 60");
		string first = GameRun.Run(keys, 58250, data);
		GameRun.NoException(first);
		Assert.Equal(1, first.Split('\n').Count(l => l.StartsWith("Unlocked ")));
		Assert.Contains("Unlocked ADVANCED_TUTORIAL", first);
		Assert.Equal("MENU", GameRun.States(first).Last());

		string next = GameRun.Run(Script.Of("wait 300;Return;wait 60") + Script.Times("DownArrow", 2) + Script.Of("Return;wait 60") + Script.Times("DownArrow", 4) + Script.Of("Return;wait 100"), 700, data);
		Assert.Equal(new List<string> { "INTRO", "NONE", "MENU", "LOBBY_TUTORIAL" }, GameRun.States(next));
		Directory.Delete(data, true);
	}

	[Fact]
	public void OkOnTheSelectedTrackPlaysItFromTheKeyboard()
	{
		// Unlocks, Music: the first track is selected as the page opens, and the buy and play
		// buttons stay hidden while the keyboard moves the focus; OK on that track plays it.
		string keys = Script.Of(Script.Title) + Script.Times("DownArrow", 3) + Script.Of("Return;wait 120")
			+ Script.Times("DownArrow", 3) + Script.Of("Return;wait 60") + Script.Times("Return", 2, 30);
		string output = GameRun.Run(keys, 900);
		GameRun.NoException(output);
		Assert.Equal(2, output.Split('\n').Count(l => l.Trim() == "Now playing BEVERLY_CHILLS"));
	}
}

[Collection("game in process")]
public class UnlockRuleTests
{
	[Fact]
	public void APurchaseCostsItsPriceAndOneCostingMoreThanTheBalanceIsRefused()
	{
		// Nothing bought: the Versus menu offers neither locked mode.
		Assert.Equal(new[] { false, false }, VersusOffers());
		GameStates.Set(GameState.UNLOCKS);
		BootedGame.Frames(60);
		GameStates.Send(Msg.SEL_MODES);
		BootedGame.Frames(30);
		SaveData.currency = 500;

		// In focus mode a hovered mode is bought on OK: the question comes first, and OK pays.
		GameStates.Send(Msg.HOVER_MODE, 0, (int)UnlockableMode.STRIKERS);
		GameStates.Send(Msg.SEL_MODE, 0, (int)UnlockableMode.STRIKERS);
		BootedGame.Frames(10);
		Assert.Equal(500, SaveData.currency);
		(UIScreen.GetScreen(2) as ScreenDialogConfirmation).btOk.OnClick(0);
		Assert.Equal(100, SaveData.currency);
		Assert.True(Progress.IsUnlocked(UnlockableMode.STRIKERS));
		GameStates.Send(Msg.BACK);
		BootedGame.Frames(30);
		Assert.IsType<ScreenUnlock>(UIScreen.GetScreen(2));
		GameStates.Send(Msg.BACK);
		BootedGame.Frames(30);

		// Volleyball costs 400 too: only the notice opens, and nothing is paid or unlocked.
		GameStates.Send(Msg.HOVER_MODE, 0, (int)UnlockableMode.VOLLEYBALL);
		GameStates.Send(Msg.SEL_MODE, 0, (int)UnlockableMode.VOLLEYBALL);
		BootedGame.Frames(10);
		Assert.IsType<ScreenDialog>(UIScreen.GetScreen(2));
		Assert.Equal(100, SaveData.currency);
		Assert.False(Progress.IsUnlocked(UnlockableMode.VOLLEYBALL));

		GameStates.Send(Msg.BACK);
		BootedGame.Frames(30);

		// The next open of the Versus menu offers the bought mode.
		Assert.Equal(new[] { true, false }, VersusOffers());
		SaveData.currency = SaveData.modesUnlocked = 0;
		GameStates.Set(GameState.MENU);
		BootedGame.Frames(60);
	}

	private static bool[] VersusOffers()
	{
		GameStates.Set(GameState.MENU, false);
		BootedGame.Frames(30);
		GameStates.Send(Msg.SEL_VERSUS);
		BootedGame.Frames(30);
		ScreenMenuVersus versus = (ScreenMenuVersus)UIScreen.GetScreen(1);
		return new[] { versus.btStrikers.GetActive(), versus.btVolley.GetActive() };
	}
}
