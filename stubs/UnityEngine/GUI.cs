// Stands in for UnityEngine (Unity engine runtime): immediate-mode GUI, GUILayout, GUIStyle (nothing drawn; GUI.Label texts of the frame's OnGUI kept in GUI.labels).
namespace UnityEngine {
	public class GUIStyle { }
	public sealed class GUILayoutOption { }

	public static class GUI {
		public static readonly System.Collections.Generic.List<string> labels = new System.Collections.Generic.List<string>();
		public static void Box(Rect position, string text) { }
		public static void Label(Rect position, string text) { labels.Add(text); }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	public static class GUILayout {
		public static void BeginArea(Rect screenRect, string text) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		/// <summary>
		/// Never reports a click in this stub, while Unity returns true on the frame the button is
		/// clicked.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
	}

	public static class Gizmos {
		public static Color color = Color.white;
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
