// Stand-in for the engine's Instantiate: clones an object tree, copying each script's serialized
// fields (public or [SerializeField], not [NonSerialized]) and pointing references into the
// original tree at their clones; the stand-ins' own components keep all their state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private static readonly object Skip = new object();
		private static readonly Assembly engine = typeof(Object).Assembly;

		public static Object Clone(Object original, Transform parent, bool worldPositionStays, Pose? pose)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcGo == null) {
				Object copy = original.ShallowCopy();
				CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcGo, null, map, pairs);
			root.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map, 0);

			root.sceneHandle = SceneManagement.SceneManager.activeHandle;
			if (parent != null) {
				root.transform.parentTf = parent;
				parent.children.Add(root.transform);
				if (worldPositionStays && !pose.HasValue) {
					root.transform.position = srcGo.transform.position;
					root.transform.rotation = srcGo.transform.rotation;
				}
			}
			if (pose.HasValue) {
				root.transform.position = pose.Value.position;
				root.transform.rotation = pose.Value.rotation;
			}
			EngineLoop.Spawned(root);
			return original is GameObject ? root : (Object)map[original];
		}

		private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name, false);
			map[src] = go;
			go.activeSelfFlag = src.activeSelfFlag;
			go.layer = src.layer;
			go.tag = src.tag;
			go.AddComponent(src.transform.GetType());
			go.transform.CopyFrom(src.transform);
			map[src.transform] = go.transform;
			if (parent != null) {
				go.transform.parentTf = parent;
				parent.children.Add(go.transform);
			}
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				Component copy = EngineLoop.Construct(c.GetType());
				go.Attach(copy);
				if (c is Behaviour) ((Behaviour)copy).enabledFlag = ((Behaviour)c).enabledFlag;
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src.transform.children) CloneTree(child.gameObject, go.transform, map, pairs);
			return go;
		}

		private static bool IsEngine(Type t) { return t.Assembly == engine || t.Assembly.GetName().Name == "TMPro"; }

		private static bool Serialized(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return SerializableType(f.FieldType);
		}

		private static bool SerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t == typeof(decimal)) return true;
			if (t.IsArray) return SerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !typeof(Object).IsAssignableFrom(t)) return false;
			return t.IsValueType || t.GetCustomAttribute<SerializableAttribute>() != null || IsEngine(t);
		}

		private static object Convert(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			Type t = v.GetType();
			if (v is Object) {
				object mapped;
				return map.TryGetValue(v, out mapped) ? mapped : v;
			}
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
			if (depth > 8) return Skip;
			if (t.IsArray) {
				Array a = (Array)v;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) {
					object e = Convert(a.GetValue(i), map, depth + 1);
					if (e != Skip) copy.SetValue(e, i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)v;
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object o in list) {
					object e = Convert(o, map, depth + 1);
					copy.Add(e == Skip ? null : e);
				}
				return copy;
			}
			if (!SerializableType(t)) return Skip;
			if (t.IsValueType) {
				if (t.IsPrimitive || t.Namespace == "UnityEngine") return v;
				object boxed = RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, boxed, map, depth + 1);
				return boxed;
			}
			object obj = RuntimeHelpers.GetUninitializedObject(t);
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null) ctor.Invoke(obj, null);
			CopyFields(v, obj, map, depth + 1);
			return obj;
		}

		/// <summary>Copies the fields of a cloned script or asset (depth 0) or of a value nested in one, as serialized; a struct's other fields come as they are, and those of Object, Component, Behaviour and MonoBehaviour stay the copy's.</summary>
		private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType) {
				bool all = IsEngine(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (all ? f.IsDefined(typeof(NonSerializedAttribute), false) : !Serialized(f)) {
						if (t.IsValueType) f.SetValue(dst, f.GetValue(src));
						continue;
					}
					object v = Convert(f.GetValue(src), map, depth);
					if (v != Skip) f.SetValue(dst, v);
				}
			}
		}
	}
}
