using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>The keyboard as the game reads it.</summary>
public class InputTests
{
	[Fact]
	public void AKeyOnTheTitleLeavesIntroForTheMenu()
	{
		string output = GameRun.Run("wait 300\nReturn\nwait 30\n", 400);
		Assert.Equal(new List<string> { "INTRO", "NONE", "MENU" }, GameRun.States(output));
		GameRun.NoException(output);
	}

	[Fact]
	public void AHeldKeyIsDownOnceThenHeld()
	{
		// Return held from the title on: its one press leaves the title, and the first-time prompt
		// that opens while it is still held is not answered (its OK would go to the tutorial).
		// Then DownArrow held for 35 frames steps from Online every 0.23 s: Versus, Single, Unlocks.
		string keys = "wait 300\n" + Script.Times("Return", 120, 0) + "wait 10\nEscape\nwait 10\n" + Script.Times("DownArrow", 35, 0) + "wait 10\nReturn\nwait 30\n";
		List<string> states = GameRun.States(GameRun.Run(keys, 560));
		Assert.Equal(new List<string> { "INTRO", "NONE", "MENU", "UNLOCKS" }, states);
	}
}

[Collection("game in process")]
public class InputConfigTests
{
	[Fact]
	public void ARemappedKeyIsSavedAndLoadedBackForTheKeyboard()
	{
		// As the input options do: rebind the keyboard's swing and save the map; then, with the map
		// back on the defaults, the saved input is loaded as the start loads it.
		Controller keyboard = Controller.mouseKeyboard;
		Rewired.ControllerMap map = keyboard.GetMap();
		InputConfigAssignment swing = InputConfig.GetAssignment(map, InputAction.SWING, false);
		swing.keyCode = UnityEngine.KeyCode.Z;
		InputConfig.SetAssignment(map, Rewired.ControllerType.Keyboard, swing);
		InputConfig.SaveInputConfig(keyboard.GetNr(false), keyboard.GetHardwareName(), InputConfig.GetInputConfig(map));
		SaveData.Save(SaveDataPart.INPUT);
		BootedGame.Frames(2);

		InputConfig.SetInputConfig(map, Rewired.ControllerType.Keyboard, InputHandler.GetDefaultConfig(keyboard.GetHardwareName()));
		SaveData.instance.StartCoroutine(SaveData.instance.CLoad(SaveDataPart.INPUT));
		BootedGame.Frames(2);
		Assert.Equal(UnityEngine.KeyCode.Z, InputConfig.GetAssignment(keyboard.GetMap(), InputAction.SWING, false).keyCode);
		Assert.Equal(UnityEngine.KeyCode.C, InputConfig.GetAssignment(keyboard.GetMap(), InputAction.BUNT, false).keyCode);
	}
}
