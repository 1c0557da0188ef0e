// Stand-in for UnityEngine.Debug: each log call writes one line to the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get { return false; } }
		public static bool developerConsoleVisible { get; set; }
		public static void Log(object message) { Console.Out.WriteLine(OneLine(message)); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + OneLine(message)); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.Out.WriteLine("Error: " + OneLine(message)); }
		public static void LogException(Exception e) { Console.Out.WriteLine("Exception: " + OneLine(e.GetType().Name + ": " + e.Message + " " + e.StackTrace)); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		private static string OneLine(object message) { return (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace('\n', ' '); }
	}
}
