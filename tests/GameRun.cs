using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Runs the program (the Runner built beside the tests) with a key script as its keyboard.</summary>
public static class GameRun
{
	public static string NewDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>The program to start, with its keyboard and console redirected.</summary>
	public static ProcessStartInfo StartInfo()
	{
		ProcessStartInfo psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		psi.ArgumentList.Add(Path.Combine(Path.GetDirectoryName(typeof(GameRun).Assembly.Location), "Runner.dll"));
		return psi;
	}

	/// <summary>The program's output; with frames 0 it runs until the game quits, which must happen within a minute.</summary>
	public static string Run(string keys, int frames, string data = null)
	{
		ProcessStartInfo psi = StartInfo();
		if (frames > 0) {
			psi.ArgumentList.Add("--frames");
			psi.ArgumentList.Add(frames.ToString());
		}
		string own = NewDir();
		foreach (string arg in new[] { "--data", data ?? Path.Combine(own, "data"), "-steamNet", Path.Combine(own, "net") }) {
			psi.ArgumentList.Add(arg);
		}
		try {
			using (Process p = Process.Start(psi)) {
				var output = p.StandardOutput.ReadToEndAsync();
				p.StandardInput.Write(keys);
				p.StandardInput.Close();
				bool ended = p.WaitForExit(60000);
				if (!ended) {
					p.Kill();
					p.WaitForExit();
				}
				Assert.True(ended, "the program did not end");
				return output.Result;
			}
		} finally {
			Directory.Delete(own, true);
		}
	}

	/// <summary>The states entered, in order.</summary>
	public static List<string> States(string output)
	{
		return output.Split('\n').Where(l => l.StartsWith("GameStates: ")).Select(l => l.Substring(12).Trim()).ToList();
	}

	/// <summary>The states entered, from the first time the given one was.</summary>
	public static List<string> States(string output, string from)
	{
		return States(output).SkipWhile(s => s != from).ToList();
	}

	public static void NoException(string output)
	{
		Assert.DoesNotContain("\nException:", "\n" + output);
	}
}

[CollectionDefinition("game in process")]
public class GameInProcess : ICollectionFixture<BootedGame> { }

/// <summary>The game started in the test process as the Runner starts it, on a fresh data folder, past the title and the first-time prompt.</summary>
public class BootedGame
{
	public BootedGame()
	{
		string dir = GameRun.NewDir();
		Environment.SetEnvironmentVariable("STEAM_NET", Path.Combine(dir, "net"));
		Application.SetDataFolder(Path.Combine(dir, "data"));
		Keyboard.Use(new StringReader("wait 300\nReturn\nwait 30\nEscape\n"));
		GameStates.Spawn(GameState.INTRO);
		Frames(400);
		Assert.Equal(GameState.MENU, GameStates.GetCurrent());
	}

	public static void Frames(int n)
	{
		FramesUntil(() => false, n);
	}

	/// <summary>Runs frames until the condition holds, at most max.</summary>
	public static void FramesUntil(Func<bool> until, int max)
	{
		for (int i = 0; i < max && !until(); i++) {
			EngineLoop.Frame();
		}
	}
}
