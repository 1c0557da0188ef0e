using System;
using UnityEngine;

/// <summary>
/// Prefixes for log lines, so the lines of two peers can be lined up.
/// </summary>
public static class Log
{
	/// <summary>
	/// Seconds since the start and the frame number, e.g. "[12.350 #741] ".
	/// </summary>
	public static string TimePrefix()
	{
		return "[" + Time.realtimeSinceStartup.ToString("0.000") + " #" + Time.frameCount + "] ";
	}

	/// <summary>
	/// The wall-clock date and time, then the time prefix.
	/// </summary>
	public static string DateTimePrefix()
	{
		return "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + TimePrefix();
	}
}
