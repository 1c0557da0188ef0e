using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Story mode.</summary>
public class StoryTests
{
	// Main menu, Single, Story.
	private static readonly string ToStory = Script.Of(Script.Title) + "DownArrow\nwait 20\nDownArrow\nwait 20\nReturn\nwait 60\nReturn\nwait 600\n";

	[Fact]
	public void TheFirstMatchEventPlaysItsComicAndMatchAndItsWinIsThereAtTheNextStart()
	{
		// The first story plays the intro (no match, no comic) and opens the grid; Up is the first
		// match event: Return zooms, Return starts, two Returns go through its comic's two panels.
		// Swinging every third frame wins its match (a match plays the same each time); Return leaves
		// the results.
		string data = Path.Combine(GameRun.NewDir(), "data");
		string output = GameRun.Run(ToStory + "UpArrow\nwait 30\nReturn\nwait 100\nReturn\nwait 300\nReturn\nwait 60\nReturn\n"
			+ Script.Times("X", 5000, 2) + "Return\nwait 200\n", 17500, data);
		Assert.Equal(new List<string> { "INTRO", "NONE", "MENU", "STORY_GRID", "STORY_COMIC", "STORY_GRID", "STORY_COMIC", "GAME_INTRO", "GAME", "GAME_RESULT", "STORY_COMIC", "STORY_GRID" }, GameRun.States(output));
		GameRun.NoException(output);

		// Next start: the grid opens at once, and two up is the event the win opened (it has no
		// comic, so its match begins).
		output = GameRun.Run(ToStory + "UpArrow\nwait 30\nUpArrow\nwait 30\nReturn\nwait 100\nReturn\nwait 300\n", 1800, data);
		Assert.Equal(new List<string> { "INTRO", "NONE", "MENU", "STORY_GRID", "STORY_COMIC", "GAME_INTRO", "GAME" }, GameRun.States(output));
		GameRun.NoException(output);
	}
}

/// <summary>The story's rules, on the game running in this process.</summary>
[Collection("game in process")]
public class StoryRuleTests
{
	public StoryRuleTests()
	{
		GameStates.Set(GameState.MENU, false);
		BootedGame.Frames(30);
	}

	/// <summary>
	/// The saved progress: 5 bits per event from INTRO on, its done bit then one per fighter slot,
	/// 8 to a char, low bit first.
	/// </summary>
	private static string Saved(params (EventCode ev, int bits)[] events)
	{
		char[] s = new char[15];
		foreach (var e in events) {
			for (int b = 0; b < 5; b++) {
				int bit = 5 * ((int)e.ev - 1) + b;
				if ((e.bits & 1 << b) != 0) s[bit / 8] |= (char)(1 << bit % 8);
			}
		}
		return new string(s);
	}

	private static string Done(params EventCode[] events)
	{
		return Saved(events.Select(e => (e, 1)).ToArray());
	}

	private static EventStatus Status(EventCode ev)
	{
		return GameStatesStoryGrid.GetEvent(ev).status;
	}

	/// <summary>The grid reads the progress anew only when it differs from what it read last.</summary>
	private static void Load(string saved)
	{
		SaveData.eventsCompleted = saved;
		GameStatesStoryGrid.ResetEvents();
	}

	[Fact]
	public void AnEventOpensWhenOneOfItsNeedsIsDoneOrAllForSomeAndItsFightersMakeItFullyDone()
	{
		Load(Done());
		Assert.Equal(EventStatus.UNLOCKED, Status(EventCode.INTRO));
		Assert.Equal(EventStatus.LOCKED, Status(EventCode.RENEGADES));
		Assert.Equal(EventStatus.LOCKED_EXTRA, Status(EventCode.BOSS));

		Load(Done(EventCode.INTRO));
		Assert.Equal(EventStatus.FULLY_COMPLETED, Status(EventCode.INTRO));
		Assert.Equal(EventStatus.UNLOCKED, Status(EventCode.RENEGADES));
		Assert.Equal(EventStatus.LOCKED, Status(EventCode.CHALLENGER));

		// Either need of the street showdown opens it; both are needed for the first round.
		Load(Done(EventCode.CHALLENGER, EventCode.SQUAD));
		Assert.Equal(EventStatus.UNLOCKED, Status(EventCode.STREET_SHOWDOWN));
		Assert.Equal(EventStatus.UNLOCKED, Status(EventCode.CITYNETICS));
		Assert.Equal(EventStatus.LOCKED, Status(EventCode.TRI_GOVERNMENT));
		Assert.Equal(EventStatus.COMPLETED, Status(EventCode.CHALLENGER));
		Assert.Equal(EventStatus.LOCKED, Status(EventCode.ROUND1_MATCH1));

		// With both its fighters done, an event is fully done; the boss opens after round 2.
		Load(Saved((EventCode.SQUAD, 0b111), (EventCode.SAFETY_LEAGUE, 1), (EventCode.ROUND2, 1)));
		Assert.Equal(EventStatus.FULLY_COMPLETED, Status(EventCode.SQUAD));
		Assert.Equal(EventStatus.UNLOCKED, Status(EventCode.ROUND1_MATCH1));
		Assert.Equal(EventStatus.UNLOCKED, Status(EventCode.BOSS));
	}

	/// <summary>Starts the event from the story grid, with the given events done, and runs the frames.</summary>
	private static void StartEvent(EventCode ev, int frames, params EventCode[] done)
	{
		SaveData.eventsCompleted = Done(done);
		GameStates.Set(GameState.STORY_GRID);
		BootedGame.Frames(120);
		GameStates.Send(Msg.START, 0, (int)ev);
		BootedGame.Frames(frames);
	}

	[Fact]
	public void AWonEventIsSavedWithItsPlayersSlot()
	{
		// An event with no match and no comic is won as soon as it is started.
		StartEvent(EventCode.SAFETY_LEAGUE, 120, EventCode.INTRO, EventCode.ENQUIRY);
		Assert.Equal(GameState.STORY_GRID, GameStates.GetCurrent());
		Assert.Equal(Saved((EventCode.INTRO, 1), (EventCode.ENQUIRY, 1), (EventCode.SAFETY_LEAGUE, 0b11)), SaveData.eventsCompleted);
	}

	[Fact]
	public void TheComicShowsItsPanelsInOrderOnKeyPresses()
	{
		StartEvent(EventCode.RENEGADES, 300, EventCode.INTRO);
		ScreenStoryComic screen = (ScreenStoryComic)UIScreen.GetScreen(0);
		Assert.StartsWith("<color=yellow>Raptor:", screen.lbLines.text);
		UnityEngine.Keyboard.Use(new StringReader("Return\n"));
		BootedGame.Frames(60);
		Assert.StartsWith("<color=yellow>Switch:", screen.lbLines.text);
		GameStates.Send(Msg.BACK);
		BootedGame.Frames(60);
		Assert.Equal(GameState.STORY_GRID, GameStates.GetCurrent());
	}

	[Fact]
	public void TheBossEventsMatchIsABossFight()
	{
		// The boss event opens the story lobby; the fighter picked there plays against the boss.
		StartEvent(EventCode.BOSS, 120, EventCode.INTRO, EventCode.ROUND2);
		Assert.Equal(GameState.LOBBY_STORY, GameStates.GetCurrent());
		GameStates.Send(Msg.SEL_CHAR, 0, (int)Character.KID);
		GameStates.Send(Msg.SEL_STAGES, 0);
		BootedGame.Frames(60);
		Assert.True(GameStatesGame.isBossFight);
	}
}
