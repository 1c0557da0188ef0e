// Stand-in for UnityEngine.Screen and Resolution: a 1280x720 window that takes the
// resolution it is given; nothing is shown.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static Resolution[] resolutions
		{
			get {
				return new[] {
					new Resolution { width = 1280, height = 720, refreshRate = 60 },
					new Resolution { width = 1920, height = 1080, refreshRate = 60 }
				};
			}
		}
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
		/// <summary>
		/// preferredRefreshRate is ignored, and currentResolution always reports 60.
		/// </summary>
		public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
	}
}
