// Stands in for UnityEngine (Unity engine runtime): GameObject (components, activation, tags, find, messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public sealed class GameObject : Object {
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool active = true, isAsset, keep;
		[NonSerialized] Transform _transform;
		/// <summary>
		/// Any string is accepted here, while Unity throws a UnityException when a tag not defined
		/// in the project is set.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name) : this(name, false) { PlayerLoop.objects.Add(this); }
		internal GameObject(string name, bool detached) {
			this.name = name;
			_transform = new Transform();
			_transform.gameObject = this;
			components.Add(_transform);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); } }
		internal bool Live { get { return !destroyed && !isAsset && activeInHierarchy; } }

		public void SetActive(bool value) {
			if (active == value) return;
			var was = Object.Walk(this).Where(g => g.activeInHierarchy).ToList();
			active = value;
			if (isAsset || destroyed) return;
			if (value) PlayerLoop.Activate(this);
			else foreach (var g in was) PlayerLoop.Deactivate(g);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type t) {
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			if (t == typeof(Transform)) return _transform;
			var c = (Component)Activator.CreateInstance(t, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb && Live) PlayerLoop.Wake(mb);
			return c;
		}

		public Component GetComponent(Type t) {
			foreach (var c in components) if (t.IsInstanceOfType(c)) return c;
			// On an asset, a missing component is added and returned, where Unity returns null
			// instead.
			if (isAsset && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) return AddComponent(t);
			return null;
		}
		public T GetComponent<T>() { return GetComponent(typeof(T)) is T x ? x : default(T); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			return Object.Walk(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		}

		public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, SendMessageOptions options) { SendMessage(method, null, options); }
		public void SendMessage(string method, object value, SendMessageOptions options) {
			if (!Live) return;
			bool got = false;
			foreach (var c in components.ToArray()) if (c is MonoBehaviour mb) got |= Messages.Send(mb, method, value);
			if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public static GameObject Find(string name) {
			if (name.Contains("/")) {
				var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (var g in PlayerLoop.objects) if (g && g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy) {
					var t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return PlayerLoop.objects.FirstOrDefault(g => g && g.name == name && g.activeInHierarchy);
		}
	}
}
