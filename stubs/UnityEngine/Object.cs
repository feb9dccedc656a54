// Stands in for UnityEngine (Unity engine runtime): Object (base of engine objects; destroy, find, instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		static int nextId;
		[NonSerialized] internal int id = ++nextId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string _name;

		public virtual string name { get { return _name; } set { _name = value; } }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return o is Object x ? this == x : o == null && destroyed; }
		public override int GetHashCode() { return id; }

		static bool Dead(Object o) { return (object)o == null || o.destroyed; }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public static bool operator ==(Object a, Object b) {
			bool an = Dead(a), bn = Dead(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object o) { Destroy(o, 0f); }
		public static void Destroy(Object o, float t) { if (o) PlayerLoop.destroyQueue.Add((o, Time.time + t)); }
		public static void DestroyImmediate(Object o) { PlayerLoop.DestroyNow(o); }
		public static void DontDestroyOnLoad(Object o) {
			GameObject go = o as GameObject ?? (o as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keep = true;
		}

		public static Object[] FindObjectsOfType(Type t) {
			var found = new List<Object>();
			foreach (var go in PlayerLoop.objects.ToArray()) {
				if (!go || !go.activeInHierarchy) continue;
				if (t.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.components) if (t.IsInstanceOfType(c)) found.Add(c);
			}
			var arr = Array.CreateInstance(t, found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
		public static Object FindObjectOfType(Type t) { var a = FindObjectsOfType(t); return a.Length > 0 ? a[0] : null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object Instantiate(Object original) { return Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

		static Object Clone(Object original, Vector3? pos, Quaternion? rot) {
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) {
				// Makes a shallow copy here, so a copied Material shares its property dictionary
				// with the original, while Unity's instantiated copy is independent.
				var copy = (Object)original.MemberwiseClone();
				copy.id = ++nextId;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var root = CloneTree(src, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			root.name = src.name + "(Clone)";
			if (pos.HasValue) root.transform.position = pos.Value;
			if (rot.HasValue) root.transform.rotation = rot.Value;
			foreach (var go in Walk(root)) { PlayerLoop.objects.Add(go); }
			PlayerLoop.Activate(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
			var go = new GameObject(src.name, true);
			go.tag = src.tag; go.layer = src.layer; go.active = src.active;
			map[src] = go;
			Transform st = src.transform, t = go.transform;
			map[st] = t;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (var c in src.components) {
				if (c is Transform) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.gameObject = go; go.components.Add(nc);
				map[c] = nc;
			}
			foreach (var child in st.children) CloneTree(child.gameObject, map).transform.SetParentRaw(t);
			return go;
		}

		internal static IEnumerable<GameObject> Walk(GameObject go) {
			yield return go;
			foreach (var c in go.transform.children.ToArray()) foreach (var g in Walk(c.gameObject)) yield return g;
		}

		/// <summary>
		/// Yields every field not marked NonSerialized, private ones included, while Unity copies
		/// only serialized fields, and private fields are serialized only when marked
		/// SerializeField.
		/// </summary>
		internal static IEnumerable<FieldInfo> Fields(Type t) {
			for (; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					#pragma warning disable SYSLIB0050
					if (!f.IsNotSerialized) yield return f;
#pragma warning restore SYSLIB0050
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			foreach (var f in Fields(from.GetType())) f.SetValue(to, Remap(f.GetValue(from), map));
		}

		/// <summary>
		/// Values other than engine objects, arrays and List&lt;T&gt; are shared rather than
		/// copied, whereas Unity gives the clone its own copy of serialized plain classes.
		/// </summary>
		static object Remap(object v, Dictionary<Object, Object> map) {
			if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
			if (v is Array a) {
				var na = (Array)a.Clone();
				for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
				return na;
			}
			if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (var e in l) nl.Add(Remap(e, map));
				return nl;
			}
			return v;
		}
	}
}
