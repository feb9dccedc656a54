// Stands in for UnityEngine (Unity engine runtime): Input (keys, text and mouse set by the host per frame); host-facing Press/Hold.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public static class Input {
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pending = new HashSet<KeyCode>();
		static HashSet<KeyCode> now = new HashSet<KeyCode>(), prev = new HashSet<KeyCode>();
		static string pendingText = "";
		static string text = "";

		public static void Press(params KeyCode[] keys) { foreach (var k in keys) pending.Add(k); }
		public static void Hold(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
		/// <summary>
		/// The setter queues text that becomes readable from the next BeginFrame on, while Unity's
		/// inputString is read-only.
		/// </summary>
		public static string inputString { get { return text; } set { pendingText = value ?? ""; } }
		public static Vector3 mousePosition;

		internal static void BeginFrame() {
			prev = now;
			now = new HashSet<KeyCode>(held.Concat(pending));
			pending.Clear();
			text = pendingText; pendingText = "";
		}
		internal static void Reset() { held.Clear(); pending.Clear(); now.Clear(); prev.Clear(); text = pendingText = ""; mousePosition = Vector3.zero; }

		public static bool GetKey(KeyCode k) { return now.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return now.Contains(k) && !prev.Contains(k); }
		public static bool anyKey { get { return now.Count > 0; } }
		public static bool anyKeyDown { get { return now.Any(k => !prev.Contains(k)); } }
	}
}
