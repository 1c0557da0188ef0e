using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coroutines with an id, a finalizer and children. A koroutine body calls SetFinalizer to get its
/// own id; stopping that id (from inside in a finally block, or from outside) stops its children,
/// ends the body (running its finally blocks) and runs the finalizer once. A body that ends by
/// itself is stopped the same way. Ids are global, so a koroutine started on one behaviour may
/// call SetFinalizer and StopKoroutine on another.
/// </summary>
public class KoroutineBehaviour : MonoBehaviour
{
	public delegate void FinalizeAction();

	public struct KoroutineId
	{
		private int id;

		internal KoroutineId(int id)
		{
			this.id = id;
		}

		public static KoroutineId empty { get { return default(KoroutineId); } }

		internal int Value { get { return id; } }

		public bool IsRunning()
		{
			return id != 0 && running.ContainsKey(id);
		}

		public void SetEmpty()
		{
			id = 0;
		}

		public static bool operator ==(KoroutineId a, KoroutineId b) { return a.id == b.id; }
		public static bool operator !=(KoroutineId a, KoroutineId b) { return a.id != b.id; }
		public override bool Equals(object obj) { return obj is KoroutineId && ((KoroutineId)obj).id == id; }
		public override int GetHashCode() { return id; }
	}

	private class Koroutine
	{
		public int id;
		public KoroutineBehaviour owner;
		public Coroutine coroutine;
		public IEnumerator routine;
		public FinalizeAction finalizer;
		public List<Koroutine> children = new List<Koroutine>();
	}

	private static readonly Dictionary<int, Koroutine> running = new Dictionary<int, Koroutine>();
	private static readonly List<Koroutine> executing = new List<Koroutine>();
	private static int nextId = 1;

	public Coroutine StartKoroutine(IEnumerator routine)
	{
		KoroutineId id;
		return StartKoroutine(KoroutineId.empty, routine, out id);
	}

	public Coroutine StartKoroutine(IEnumerator routine, out KoroutineId id)
	{
		return StartKoroutine(KoroutineId.empty, routine, out id);
	}

	public Coroutine StartKoroutine(KoroutineId parent, IEnumerator routine)
	{
		KoroutineId id;
		return StartKoroutine(parent, routine, out id);
	}

	public Coroutine StartKoroutine(KoroutineId parent, IEnumerator routine, out KoroutineId id)
	{
		Koroutine k = new Koroutine { id = nextId++, owner = this, routine = routine };
		running[k.id] = k;
		Koroutine p;
		if (running.TryGetValue(parent.Value, out p)) {
			p.children.Add(k);
		}
		id = new KoroutineId(k.id);
		k.coroutine = StartCoroutine(Run(k));
		return k.coroutine;
	}

	/// <summary>
	/// Sets the finalizer of the koroutine whose body is running and returns its id. Outside any
	/// koroutine, a koroutine without a body is made, so the finalizer still runs when it is stopped.
	/// </summary>
	public KoroutineId SetFinalizer(FinalizeAction action = null)
	{
		Koroutine k = executing.Count > 0 ? executing[executing.Count - 1] : null;
		if (k == null) {
			k = new Koroutine { id = nextId++, owner = this };
			running[k.id] = k;
		}
		k.finalizer = action;
		return new KoroutineId(k.id);
	}

	public void StopKoroutine(KoroutineId id, bool finalize = true)
	{
		Koroutine k;
		if (!running.TryGetValue(id.Value, out k)) {
			return;
		}
		running.Remove(k.id);
		foreach (Koroutine child in k.children.ToArray()) {
			StopKoroutine(new KoroutineId(child.id), true);
		}
		FinalizeAction action = k.finalizer;
		k.finalizer = null;
		// A body that stops itself ends after its current step; one stopped from outside ends now.
		if (!executing.Contains(k)) {
			if (k.coroutine != null && k.owner != null) {
				k.owner.StopCoroutine(k.coroutine);
			}
			Dispose(k);
		}
		if (finalize && action != null) {
			action();
		}
	}

	public bool AreKoroutineChildrenRunning(KoroutineId id)
	{
		Koroutine k;
		if (!running.TryGetValue(id.Value, out k)) {
			return false;
		}
		foreach (Koroutine child in k.children) {
			if (running.ContainsKey(child.id)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>Stops the koroutines this behaviour runs, with their finalizers.</summary>
	protected virtual void OnDestroy()
	{
		foreach (Koroutine k in new List<Koroutine>(running.Values)) {
			if (k.owner == this) {
				StopKoroutine(new KoroutineId(k.id), true);
			}
		}
	}

	private static void Dispose(Koroutine k)
	{
		System.IDisposable d = k.routine as System.IDisposable;
		k.routine = null;
		if (d != null) {
			d.Dispose();
		}
	}

	/// <summary>
	/// Drives the body with the koroutine marked as executing, so SetFinalizer inside it finds it.
	/// An IEnumerator the body yields runs as a child koroutine with its own id.
	/// </summary>
	private IEnumerator Run(Koroutine k)
	{
		IEnumerator top = k.routine;
		while (running.ContainsKey(k.id)) {
			bool moved = false;
			bool failed = false;
			executing.Add(k);
			try {
				moved = top.MoveNext();
			}
			catch (System.Exception e) {
				Debug.LogException(e);
				failed = true;
			}
			finally {
				executing.Remove(k);
			}
			if (!running.ContainsKey(k.id)) {
				Dispose(k);
				yield break;
			}
			if (failed || !moved) {
				break;
			}
			object current = top.Current;
			if (current is IEnumerator && !(current is CustomYieldInstruction)) {
				yield return StartKoroutine(new KoroutineId(k.id), (IEnumerator)current);
			}
			else {
				yield return current;
			}
		}
		StopKoroutine(new KoroutineId(k.id), true);
	}
}
