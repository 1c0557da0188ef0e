// Stand-in for UnityEngine.SceneManagement: every scene loads empty (scenes are not written); a
// single load destroys the objects of the other scenes but those kept with DontDestroyOnLoad.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int handle;
		internal Scene(int handle) { this.handle = handle; }
		public string name { get { return SceneManager.NameOf(handle); } }
		public bool IsValid() { return handle >= 0 && SceneManager.NameOf(handle) != null; }
		public bool isLoaded { get { return IsValid(); } }
	}

	public static class SceneManager
	{
		internal const int dontDestroyHandle = 0;
		private static readonly Dictionary<int, string> scenes = new Dictionary<int, string> { { 0, "DontDestroyOnLoad" }, { 1, "Start" } };
		private static int nextHandle = 2;
		internal static int activeHandle = 1;

		internal static string NameOf(int handle)
		{
			string n;
			return scenes.TryGetValue(handle, out n) ? n : null;
		}

		public static Scene GetActiveScene() { return new Scene(activeHandle); }
		public static Scene GetSceneByName(string name)
		{
			foreach (KeyValuePair<int, string> kv in scenes) {
				if (kv.Value == name && kv.Key != dontDestroyHandle) return new Scene(kv.Key);
			}
			return new Scene(-1);
		}

		public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
		public static void LoadScene(string name, LoadSceneMode mode) { LoadSceneAsync(name, mode); }

		public static AsyncOperation LoadSceneAsync(string name) { return LoadSceneAsync(name, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			EngineLoop.AtFrameStart(() => Load(name, mode, op));
			return op;
		}

		private static void Load(string name, LoadSceneMode mode, AsyncOperation op)
		{
			if (mode == LoadSceneMode.Single) {
				EngineLoop.UnloadScene(-2);
				foreach (int h in new List<int>(scenes.Keys)) {
					if (h != dontDestroyHandle) scenes.Remove(h);
				}
			}
			// Any name loads here, unlike Unity, which fails for a scene not in the build
			// settings.
			int handle = nextHandle++;
			scenes[handle] = name;
			if (mode == LoadSceneMode.Single) activeHandle = handle;
			op.Finish();
		}
	}
}
