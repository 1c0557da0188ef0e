using System;
using System.Globalization;

/// <summary>
/// Settings from the program's arguments: -playerId N and -playerName NAME (the local user, so two
/// instances can run side by side), -quickMatchDelay SECONDS, and the engine's -screen-width W,
/// -screen-height H and -screen-fullscreen 0/1 (any of which overrides the resolution), and the
/// platform's +connect_lobby LOBBY, with which a game launched from an invite joins that lobby.
/// </summary>
public static class CommandLine
{
	public static int? playerId;
	public static string playerName;
	public static float? quickMatchDelay;
	public static bool overrideResolution;
	public static int screenWidth = 1280;
	public static int screenHeight = 720;
	public static bool fullScreen;

	static CommandLine()
	{
		string[] args = Environment.GetCommandLineArgs();
		for (int i = 0; i + 1 < args.Length; i++) {
			string value = args[i + 1];
			switch (args[i]) {
			case "-playerId":
				playerId = int.Parse(value, CultureInfo.InvariantCulture);
				break;
			case "-playerName":
				playerName = value;
				break;
			case "-quickMatchDelay":
				quickMatchDelay = float.Parse(value, CultureInfo.InvariantCulture);
				break;
			case "-screen-width":
				screenWidth = int.Parse(value, CultureInfo.InvariantCulture);
				overrideResolution = true;
				break;
			case "-screen-height":
				screenHeight = int.Parse(value, CultureInfo.InvariantCulture);
				overrideResolution = true;
				break;
			case "+connect_lobby":
				PlatformSteam.InvitedOnStart(value);
				break;
			case "-screen-fullscreen":
				fullScreen = value != "0";
				overrideResolution = true;
				break;
			}
		}
	}
}
