// Stands in for UnityEngine (Unity engine runtime): TextAsset and ScriptableObject (data assets).
using System;
using System.Text;

namespace UnityEngine {
	public class TextAsset : Object {
		internal TextAsset(byte[] data) { bytes = data; }
		public byte[] bytes { get; private set; }
		public string text { get { return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'); } }
		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object {
		public static ScriptableObject CreateInstance(Type t) { return (ScriptableObject)Activator.CreateInstance(t, true); }
	}
}
