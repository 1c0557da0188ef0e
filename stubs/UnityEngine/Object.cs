// Stand-in for the engine's object model: Object, GameObject, Component, Behaviour and
// MonoBehaviour, with the engine's life cycle (Awake, OnEnable, Start, Update, LateUpdate,
// OnDisable, OnDestroy), Instantiate, Destroy, DontDestroyOnLoad and FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		private static int nextId = 1;
		private int instanceId = nextId++;
		internal bool destroyed;
		private string objName = string.Empty;

		public virtual string name { get { return objName; } set { objName = value; } }
		public HideFlags hideFlags { get; set; }

		public override int GetHashCode() { return instanceId; }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// Instantiate
		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, new Pose(position, rotation)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, true, new Pose(position, rotation)); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Clone(original, parent, worldPositionStays, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, new Pose(position, rotation)); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true, new Pose(position, rotation)); }

		internal Object ShallowCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = nextId++;
			return copy;
		}

		// Destroy
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (t > 0f) { EngineLoop.DestroyLater(obj, t); return; }
			EngineLoop.QueueDestroy(obj);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored, so an asset is destroyed too, unlike Unity, which
		/// refuses to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			EngineLoop.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go == null) return;
			// Keeps the root of any object here, unlike Unity, which only keeps root objects and
			// warns for others.
			go.transform.root.gameObject.sceneHandle = SceneManager.dontDestroyHandle;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineLoop.LiveObjects(type, false)) return o;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in EngineLoop.LiveObjects(typeof(T), false)) list.Add((T)o);
			return list.ToArray();
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			return new List<Object>(EngineLoop.LiveObjects(type, false)).ToArray();
		}
	}

	internal struct Pose
	{
		public Vector3 position;
		public Quaternion rotation;
		public Pose(Vector3 p, Quaternion r) { position = p; rotation = r; }
	}

	/// <summary>Assets made in code or loaded: ScriptableObject is the game's own data objects' base.</summary>
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		/// <summary>-1: an asset (a loaded prefab) that takes no part in the life cycle.</summary>
		internal int sceneHandle;
		private Transform tf;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			sceneHandle = inScene ? SceneManager.activeHandle : -1;
			tf = new Transform();
			Attach(tf);
			if (inScene) EngineLoop.Register(tf);
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
		}

		internal void ReplaceTransform(Transform newTf)
		{
			Transform old = tf;
			newTf.CopyFrom(old);
			int i = components.IndexOf(old);
			components[i] = newTf;
			newTf.go = this;
			newTf.parentTf = old.parentTf;
			if (old.parentTf != null) old.parentTf.children[old.parentTf.children.IndexOf(old)] = newTf;
			foreach (Transform child in old.children) {
				child.parentTf = newTf;
				newTf.children.Add(child);
			}
			tf = newTf;
			old.destroyed = true;
			if (inScene) EngineLoop.Register(newTf);
		}

		public Transform transform { get { return tf; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get {
				for (Transform t = tf; t != null; t = t.parentTf) {
					if (!t.go.activeSelfFlag) return false;
				}
				return true;
			}
		}
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool CompareTag(string t) { return tag == t; }
		public Scene scene { get { return new Scene(tf.root.gameObject.sceneHandle); } }
		internal bool inScene { get { return tf.root.gameObject.sceneHandle >= 0; } }

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			bool wasActive = activeInHierarchy;
			activeSelfFlag = value;
			bool isActive = activeInHierarchy;
			if (wasActive != isActive) EngineLoop.ActivationChanged(this, isActive);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (type != tf.GetType()) ReplaceTransform((Transform)Activator.CreateInstance(type, true));
				return tf;
			}
			if ((typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) || type == typeof(Canvas)) && !(tf is RectTransform)) ReplaceTransform(new RectTransform());
			Component c = EngineLoop.Construct(type);
			Attach(c);
			EngineLoop.Added(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) {
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in components) {
				if (!c.destroyed && c.GetType().Name == type) return c;
			}
			return null;
		}
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components) {
				if (!c.destroyed && c is T) list.Add((T)(object)c);
			}
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			Collect(type, includeInactive, list);
			return list.Count > 0 ? list[0] : null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> list = new List<Component>();
			Collect(typeof(T), includeInactive, list);
			T[] result = new T[list.Count];
			for (int i = 0; i < list.Count; i++) result[i] = (T)(object)list[i];
			return result;
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			Collect(type, includeInactive, list);
			return list.ToArray();
		}
		private void Collect(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components) {
				if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			}
			foreach (Transform child in tf.children) child.go.Collect(type, includeInactive, list);
		}
		/// <summary>
		/// Inactive parents are searched too, unlike Unity, which skips inactive objects here.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = tf; t != null; t = t.parentTf) {
				T c = t.go.GetComponent<T>();
				if (c != null && !(c is Object && !(Object)(object)c)) return c;
			}
			return default(T);
		}
		/// <summary>
		/// includeInactive is ignored and inactive parents are always searched, unlike Unity, which
		/// skips them unless it is true.
		/// </summary>
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			for (Transform t = tf; t != null; t = t.parentTf) list.AddRange(t.go.GetComponents<T>());
			return list.ToArray();
		}

		public void SendMessage(string methodName, object value = null) { EngineLoop.Message(this, methodName, value, false); }
		public void BroadcastMessage(string methodName, object value = null) { EngineLoop.Message(this, methodName, value, true); }

		public static GameObject CreatePrimitive(PrimitiveType type) { return Primitives.Create(type); }

		/// <summary>
		/// Matches only a transform's own name, unlike Unity, which also takes a path of names
		/// separated by '/'.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (Object o in EngineLoop.LiveObjects(typeof(Transform), false)) {
				Transform t = (Transform)o;
				if (t.name == name && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public bool CompareTag(string t) { return go.tag == t; }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public bool TryGetComponent<T>(out T component) { return go.TryGetComponent(out component); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return go.GetComponentsInParent<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null) { go.SendMessage(methodName, value); }
		public void BroadcastMessage(string methodName, object value = null) { go.BroadcastMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;
		public bool enabled
		{
			get { return enabledFlag; }
			set {
				if (enabledFlag == value) return;
				enabledFlag = value;
				EngineLoop.EnabledChanged(this);
			}
		}
		public bool isActiveAndEnabled { get { return enabledFlag && go != null && go.activeInHierarchy && !destroyed; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = EngineLoop.FindMethod(GetType(), methodName);
			return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, null));
		}
		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, routine); }
		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, routine); }

		public void Invoke(string methodName, float time) { EngineLoop.InvokeLater(this, methodName, time); }
		public void CancelInvoke() { EngineLoop.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { EngineLoop.CancelInvoke(this, methodName); }
		public bool IsInvoking(string methodName) { return EngineLoop.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
