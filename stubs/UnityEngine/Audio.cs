// Stand-in for the engine's audio (AudioSource, AudioClip, AudioListener, AudioSettings): a source plays silently, its time running with game time (at its pitch) until the clip ends, a scheduled end comes, or it is stopped.
namespace UnityEngine
{
	public enum AudioDataLoadState { Unloaded, Loaded }

	public sealed class AudioClip : Object
	{
		/// <summary>Blank clips hold no samples: their length is what their maker gives.</summary>
		public float length { get; internal set; }
		public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public static class AudioSettings
	{
		/// <summary>The audio clock, which sources play by: game time.</summary>
		public static double dspTime { get { return Time.time; } }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float spatialBlend;
		public float panStereo;

		private bool playing;
		private float position;
		private double startClock;
		private double endClock = double.MaxValue;

		// Brings the play position up to now; a source that does not loop stops (and rewinds) at the clip's end.
		private void Fold()
		{
			if (!playing) return;
			double now = AudioSettings.dspTime;
			if (now > startClock) {
				position += (float)(now - startClock) * pitch;
				startClock = now;
			}
			float length = clip != null ? clip.length : 0f;
			if (loop && length > 0f) position %= length;
			else if (position >= length) Stop();
			if (now >= endClock) Stop();
		}

		public bool isPlaying { get { Fold(); return playing; } }
		/// <summary>The play position in seconds; set before playing, it is where the clip starts.</summary>
		public float time
		{
			get { Fold(); return position; }
			set { Fold(); position = Mathf.Max(0f, value); }
		}

		public void Play() { PlayScheduled(AudioSettings.dspTime); }
		/// <summary>Plays from the current position once the audio clock reaches that time; a source without a clip, or with an empty one, is done at once.</summary>
		public void PlayScheduled(double time)
		{
			Fold();
			if (clip == null || clip.length <= 0f) {
				Stop();
				return;
			}
			playing = true;
			startClock = time;
			endClock = double.MaxValue;
		}
		public void SetScheduledEndTime(double time) { Fold(); endClock = time; }
		public void Stop()
		{
			playing = false;
			position = 0f;
			endClock = double.MaxValue;
		}
		/// <summary>A one-shot plays over the source without changing its state: nothing to keep.</summary>
		public void PlayOneShot(AudioClip clip) { }
	}
}
