// Stand-in for UnityEngine.Video: VideoPlayer prepares at once and plays silently for the clip's length; nothing is shown.
namespace UnityEngine.Video
{
	public enum VideoSource { VideoClip }
	public enum VideoRenderMode { RenderTexture }
	public enum VideoAudioOutputMode { None, AudioSource }
	public enum VideoAspectRatio { NoScaling, FitHorizontally }

	public sealed class VideoClip : Object
	{
		/// <summary>Blank clips hold no frames: their length is what their maker gives.</summary>
		public double length { get; internal set; }
	}

	public sealed class VideoPlayer : Behaviour
	{
		public VideoSource source;
		public VideoClip clip;
		public bool playOnAwake = true;
		public bool waitForFirstFrame = true;
		public bool isLooping;
		public VideoRenderMode renderMode;
		public RenderTexture targetTexture;
		public VideoAspectRatio aspectRatio = VideoAspectRatio.FitHorizontally;
		public VideoAudioOutputMode audioOutputMode;
		public ushort controlledAudioTrackCount;

		private bool prepared;
		private bool playing;
		private double startTime;

		public bool isPrepared { get { return prepared; } }
		/// <summary>True from Play until the clip's length has passed (a looping player until Stop); without a clip it is done at once.</summary>
		public bool isPlaying
		{
			get {
				if (playing && !isLooping && Time.time - startTime >= (clip != null ? clip.length : 0.0)) playing = false;
				return playing;
			}
		}

		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
		public void Prepare() { prepared = true; }
		public void Play()
		{
			prepared = true;
			playing = clip != null && clip.length > 0.0;
			startTime = Time.time;
		}
		public void Stop() { playing = false; }
	}
}
