// Stand-in for the engine's legacy Animation: clips and their playing states, whose time advances with game time at their speed; nothing moves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default, Once, Loop }

	public sealed class AnimationClip : Object
	{
		public WrapMode wrapMode;
		/// <summary>Blank clips have no curves: a clip lasts a second unless its view gives its length.</summary>
		public float length { get; internal set; } = 1f;
	}

	/// <summary>A clip's state on one Animation. While enabled its time runs at its speed; a clip that does not loop stops and rewinds at its end.</summary>
	public sealed class AnimationState
	{
		private float baseTime;
		private float stamp;
		private float spd = 1f;
		private bool on;
		public string name;
		public AnimationClip clip;
		public float weight;
		public WrapMode wrapMode;

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
			wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		public float length { get { return clip != null ? clip.length : 0f; } }

		// Brings the time up to now.
		private void Fold()
		{
			if (on) {
				baseTime += (Time.time - stamp) * spd;
				if (wrapMode != WrapMode.Loop && spd > 0f && baseTime >= length) {
					on = false;
					baseTime = 0f;
				}
			}
			stamp = Time.time;
		}

		public float time { get { Fold(); return baseTime; } set { Fold(); baseTime = value; } }
		public float speed { get { return spd; } set { Fold(); spd = value; } }
		public bool enabled { get { Fold(); return on; } set { Fold(); on = value; } }
		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		private readonly List<AnimationState> states = new List<AnimationState>();
		/// <summary>The default clip, which Play() plays.</summary>
		public AnimationClip clip;

		public AnimationState this[string name]
		{
			get {
				foreach (AnimationState s in states) {
					if (s.name == name) return s;
				}
				return null;
			}
		}

		/// <summary>The clips the object is made with (its view lists them), each under its own name.</summary>
		public AnimationClip[] clips { set { foreach (AnimationClip c in value) AddClip(c, c.name); } }

		public IEnumerator GetEnumerator() { return new List<AnimationState>(states).GetEnumerator(); }
		public int GetClipCount() { return states.Count; }
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = this[newName];
			if (s == null) states.Add(new AnimationState(clip, newName));
			else s.clip = clip;
			if (this.clip == null) this.clip = clip;
		}

		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		/// <summary>Plays the default clip (giving it a state if it has none) from its state's current time.</summary>
		public bool Play()
		{
			if (clip == null) return false;
			foreach (AnimationState s in states) {
				if (s.clip == clip) return Play(s.name);
			}
			AddClip(clip, clip.name);
			return Play(clip.name);
		}
		/// <summary>Plays that state from its current time and stops the others.</summary>
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState other in states) {
				if (other != s && other.enabled) Stop(other);
			}
			s.enabled = true;
			s.weight = 1f;
			return true;
		}

		/// <summary>Stops every state and rewinds it.</summary>
		public void Stop() { foreach (AnimationState s in states) Stop(s); }
		private static void Stop(AnimationState s)
		{
			s.enabled = false;
			s.time = 0f;
			s.weight = 0f;
		}

		/// <summary>Poses the model at the states' times: there is nothing to pose.</summary>
		public void Sample() { }
	}
}
