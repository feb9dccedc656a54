// Stands in for UnityEngine (Unity engine runtime): Component (part of a GameObject) with the Unity 4 shortcuts.
using System;

namespace UnityEngine {
	public class Component : Object {
		[NonSerialized] internal GameObject _gameObject;
		public GameObject gameObject { get { return _gameObject; } internal set { _gameObject = value; } }
		public Transform transform { get { return _gameObject.transform; } }
		public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
		/// <summary>
		/// A plain string comparison: an undefined tag just gives false here, while Unity reports
		/// it as an error.
		/// </summary>
		public bool CompareTag(string t) { return _gameObject.tag == t; }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string method) { _gameObject.SendMessage(method); }
		public void SendMessage(string method, object value) { _gameObject.SendMessage(method, value); }
		public void SendMessage(string method, object value, SendMessageOptions options) { _gameObject.SendMessage(method, value, options); }

		public Renderer renderer { get { return _gameObject.renderer; } }
		public Collider collider { get { return _gameObject.collider; } }
		public Rigidbody rigidbody { get { return _gameObject.rigidbody; } }
		public AudioSource audio { get { return _gameObject.audio; } }
		public Camera camera { get { return _gameObject.camera; } }
	}
}
