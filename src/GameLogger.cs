using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// The frame log of the match simulation: what each frame did, one line per call, to compare the
/// runs of two peers after a desync. Like Sync.FrameLog it exists only in builds that define
/// LL_LOG; then the lines go to framelog.txt in the data folder, which each run starts anew.
/// </summary>
public static class GameLogger
{
	public const string FILE_NAME = "framelog.txt";

	private static StreamWriter writer;

	[Conditional("LL_LOG")]
	public static void Log(string line)
	{
		if (writer == null)
		{
			writer = new StreamWriter(Path.Combine(Application.persistentDataPath, FILE_NAME), false);
			writer.AutoFlush = true;
		}
		writer.WriteLine(global::Log.TimePrefix() + line);
	}
}
