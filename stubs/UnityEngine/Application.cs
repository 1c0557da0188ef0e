// Stand-in for UnityEngine.Application: Quit ends the run after the frame; the data folder that
// PlayerPrefs and persistentDataPath use comes from the setting GAME_DATA (environment) or
// --data DIR (command line), else ./data.
using System;
using System.IO;

namespace UnityEngine
{
	public enum SystemLanguage { English, French, German, Italian, Japanese, Portuguese, Russian, Spanish, Unknown }
	public enum RuntimePlatform { WindowsPlayer, LinuxPlayer, OSXPlayer, WindowsEditor }
	public enum ThreadPriority { Low, BelowNormal, Normal, High }

	public static class Application
	{
		private static string dataFolder;

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static string version { get { return "1.0"; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		/// <summary>The game's data folder beside the program: its parent holds Bundles/.</summary>
		public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data").Replace('\\', '/'); } }

		public static string persistentDataPath
		{
			get {
				if (dataFolder == null) {
					string dir = Environment.GetEnvironmentVariable("GAME_DATA");
					string[] args = Environment.GetCommandLineArgs();
					for (int i = 0; i + 1 < args.Length; i++) {
						if (args[i] == "--data") dir = args[i + 1];
					}
					dataFolder = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "data" : dir);
					Directory.CreateDirectory(dataFolder);
				}
				return dataFolder;
			}
		}

		/// <summary>Points the data folder elsewhere (a test's fresh folder).</summary>
		public static void SetDataFolder(string dir)
		{
			dataFolder = null;
			Environment.SetEnvironmentVariable("GAME_DATA", dir);
			PlayerPrefs.Reload();
		}

		public static void Quit() { EngineLoop.quitRequested = true; }
	}
}
