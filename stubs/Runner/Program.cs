// Stand-in for the engine's player: it loads the first scene, whose root object is the game's
// start (GameStates.Spawn), then runs frames until the game quits or --frames N have run.
// The keyboard is standard input (see UnityEngine.Keyboard).
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = int.MaxValue;
		bool realtime = Array.IndexOf(args, "--realtime") >= 0;
		for (int i = 0; i + 1 < args.Length; i++) {
			if (args[i] == "--frames") {
				frames = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
			}
		}
		GameStates.Spawn(GameState.INTRO);
		Stopwatch clock = Stopwatch.StartNew();
		for (int frame = 0; frame < frames && !EngineLoop.quitRequested; frame++) {
			EngineLoop.Frame();
			if (realtime) {
				long due = (frame + 1) * 1000L / EngineLoop.FPS - clock.ElapsedMilliseconds;
				if (due > 0) Thread.Sleep((int)due);
			}
		}
		EngineLoop.Shutdown();
		Console.Out.Flush();
		return 0;
	}
}
