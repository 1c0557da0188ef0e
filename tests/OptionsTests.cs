using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The options pages, saved and applied at the next start.</summary>
public class OptionsTests
{
	[Fact]
	public void SettingsKeyAndVolumeChangedAreThereAtTheNextStart()
	{
		// Options: the language one step on (Game), pause rebound to P (Input: Change, up to the
		// pause row, P, down to Save), the global volume lowered by two frames' steps (Audio), the
		// screen shake off (Video, sixth row).
		string data = GameRun.NewDir();
		string keys = Script.Of("wait 300;Return;wait 60;Escape;wait 30;UpArrow;wait 20;UpArrow;wait 20;Return;wait 40;Return;wait 60;DownArrow;wait 20;RightArrow;wait 20;Escape;wait 60"
			+ ";DownArrow;wait 20;Return;wait 60;Return;wait 20;UpArrow;wait 20;UpArrow;wait 20;P;wait 20;DownArrow;wait 20;DownArrow;wait 20;Return;wait 20;Escape;wait 60"
			+ ";DownArrow;wait 20;Return;wait 60;LeftArrow;wait 20;LeftArrow;wait 20;Escape;wait 60;DownArrow;wait 20;Return;wait 60")
			+ Script.Times("DownArrow", 5, 20) + Script.Of("LeftArrow;wait 20;Escape;wait 60");
		GameRun.NoException(GameRun.Run(keys, 1500, data));
		string prefs = File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt"));
		foreach (string saved in new[] { "ConfigSetting101\t2", "ConfigSetting200\t96", "ConfigSetting100\t0", "InputConfig0_0_240\t0_0_112" }) {
			Assert.Contains(saved, prefs);
		}

		// The next start: the volume goes on down from 96, and in a match P pauses.
		string next = GameRun.Run(Script.Of("wait 300;Return;wait 60;UpArrow;wait 20;UpArrow;wait 20;Return;wait 40;DownArrow;wait 20;DownArrow;wait 20;Return;wait 60;LeftArrow;wait 20;Escape;wait 60;Escape;wait 100")
			+ Script.Times("DownArrow", 2, 20) + Script.MatchKeys() + Script.Of("wait 300;P;wait 60"), 2700, data);
		Assert.Contains("ConfigSetting200\t94", File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt")));
		Assert.Equal("GAME_PAUSE", GameRun.States(next).Last());
		Directory.Delete(data, true);
	}
}

[Collection("game in process")]
public class InputRemapTests
{
	[Fact]
	public void AKeyBoundTwiceShowsBothRowsRedAndAnAlternateLikeItsMainIsCleared()
	{
		GameStates.Set(GameState.OPTIONS_INPUT);
		BootedGame.Frames(60);
		ScreenOptions screen = (ScreenOptions)UIScreen.GetScreen(1);
		InputConfigController keyboard = GameStatesOptions.inputConfigControllers[0];
		List<OptionsBarInputConfig> swing = screen.optionBars.OfType<OptionsBarInputConfig>().Where(b => b.inputAction == InputAction.SWING).ToList();
		OptionsBarInputConfig bunt = screen.optionBars.OfType<OptionsBarInputConfig>().First(b => b.inputAction == InputAction.BUNT);

		// Change; down past Use defaults round to swing's main row, then C (bunt's key).
		UnityEngine.Keyboard.Use(new StringReader(Script.Of("Return;wait 20;DownArrow;wait 20;DownArrow;wait 20;C;wait 20")));
		BootedGame.Frames(100);
		Assert.Equal("C", swing[0].GetCurControlText(keyboard));
		Assert.Equal(UnityEngine.Color.red, swing[0].imBar.GetComponentInChildren<LLButton>().lbText.color);
		Assert.Equal(UnityEngine.Color.red, bunt.imBar.GetComponentInChildren<LLButton>().lbText.color);

		// Swing's alternate row, then C again: the same as its main binding, so it stays unbound.
		UnityEngine.Keyboard.Use(new StringReader(Script.Of("DownArrow;wait 20;C;wait 20")));
		BootedGame.Frames(60);
		Assert.Equal("-", swing[1].GetCurControlText(keyboard));

		// Save, then Use defaults: swing is X again.
		keyboard.Button1();
		keyboard.Button2();
		Assert.Equal("X", swing[0].GetCurControlText(keyboard));
		GameStates.Set(GameState.MENU);
		BootedGame.Frames(60);
	}
}
