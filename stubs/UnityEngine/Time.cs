// Stand-in for UnityEngine.Time: a fixed 60 frames a second of game time, so a run is the same
// every time; realtimeSinceStartup advances with the frames too.
namespace UnityEngine
{
	public static class Time
	{
		private const float FRAME = 1f / EngineLoop.FPS;
		private static float scale = 1f;
		public static int frameCount { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float deltaTime { get { return FRAME * scale; } }
		public static float unscaledDeltaTime { get { return FRAME; } }
		/// <summary>The project's fixed step: one frame.</summary>
		public static float fixedDeltaTime { get; set; } = FRAME;
		public static float timeScale { get { return scale; } set { scale = value < 0f ? 0f : value; } }

		internal static void Advance()
		{
			frameCount++;
			if (frameCount == 1) return;
			unscaledTime += FRAME;
			time += FRAME * scale;
		}
	}
}
