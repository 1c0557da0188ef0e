// Stand-in for the engine's coroutines and yield instructions: yield return null, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, WaitUntil/WaitWhile, nested IEnumerator, Coroutine,
// CustomYieldInstruction and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	/// <summary>A background operation (scene or bundle load) that is done at a later frame.</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get { return isDone ? 1f : 0f; } }
		public int priority { get; set; }
		public event Action<AsyncOperation> completed;

		internal void Finish()
		{
			isDone = true;
			if (completed != null) completed(this);
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;
		internal int yieldFrame;
		internal float waitUntil;
		internal bool yieldedAtEnd;
		internal bool done;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
	}

	internal static class Coroutines
	{
		private static readonly List<Coroutine> running = new List<Coroutine>();
		private static bool inEndOfFrame;

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, root = routine };
			co.stack.Push(routine);
			running.Add(co);
			Step(co);
			return co;
		}

		public static void Stop(MonoBehaviour owner, Coroutine co)
		{
			if (co == null || co.owner != owner) return;
			End(co);
		}

		public static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in new List<Coroutine>(running)) {
				if (co.owner == (object)owner && co.root == routine) End(co);
			}
		}

		public static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in new List<Coroutine>(running)) {
				if (co.owner == (object)owner) End(co);
			}
		}

		/// <summary>Ends a coroutine, finished or stopped; those waiting on it go on at once.</summary>
		private static void End(Coroutine co)
		{
			if (co.done) return;
			co.done = true;
			running.Remove(co);
			foreach (Coroutine w in new List<Coroutine>(co.waiters)) {
				if (!w.done && w.waitingFor == co && !w.owner.destroyed && w.owner.gameObject.activeInHierarchy) {
					w.waitingFor = null;
					Step(w);
				}
			}
		}

		/// <summary>Runs the coroutine until its next wait.</summary>
		private static void Step(Coroutine co)
		{
			while (!co.done) {
				IEnumerator top = co.stack.Peek();
				bool moved = false;
				try {
					moved = top.MoveNext();
				}
				catch (Exception e) {
					Debug.LogException(e);
					End(co);
					return;
				}
				if (!moved) {
					co.stack.Pop();
					if (co.stack.Count == 0) {
						End(co);
						return;
					}
					continue;
				}
				object y = top.Current;
				co.waitingFor = y;
				co.yieldFrame = Time.frameCount;
				co.yieldedAtEnd = inEndOfFrame;
				if (y == null) return;
				if (y is WaitForSeconds) {
					co.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
					return;
				}
				if (y is Coroutine) {
					Coroutine child = (Coroutine)y;
					if (child.done) { co.waitingFor = null; continue; }
					child.waiters.Add(co);
					return;
				}
				if (y is AsyncOperation) {
					if (((AsyncOperation)y).isDone) { co.waitingFor = null; continue; }
					return;
				}
				if (y is IEnumerator) {
					co.waitingFor = null;
					co.stack.Push((IEnumerator)y);
					continue;
				}
				return;
			}
		}

		private static bool Ready(Coroutine co, bool endOfFrame)
		{
			object y = co.waitingFor;
			if (y is WaitForEndOfFrame) return endOfFrame && !(co.yieldFrame == Time.frameCount && co.yieldedAtEnd);
			if (endOfFrame) return false;
			if (co.yieldFrame >= Time.frameCount) return false;
			if (y == null) return true;
			if (y is WaitForSeconds) return Time.time >= co.waitUntil;
			if (y is Coroutine) return false;
			if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
			return true;
		}

		public static void Resume(bool endOfFrame)
		{
			inEndOfFrame = endOfFrame;
			foreach (Coroutine co in new List<Coroutine>(running)) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) {
					End(co);
					continue;
				}
				if (!Ready(co, endOfFrame)) continue;
				co.waitingFor = null;
				Step(co);
			}
			inEndOfFrame = false;
		}
	}
}
