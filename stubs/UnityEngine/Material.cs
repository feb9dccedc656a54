// Stands in for UnityEngine (Unity engine runtime): Material and Shader (values kept; nothing drawn).
using System.Collections.Generic;

namespace UnityEngine {
	public class Shader : Object {
		/// <summary>
		/// Always returns a new shader with the given name, while Unity returns null when no such
		/// shader exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object {
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public Shader shader;
		public Texture mainTexture;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; name = source.name; values = new Dictionary<string, object>(source.values); }
		internal Material() { }

		public void SetFloat(string property, float v) { values[property] = v; }
		public void SetColor(string property, Color v) { values[property] = v; }
		public void SetVector(string property, Vector4 v) { values[property] = v; }
		public void SetTexture(string property, Texture v) { values[property] = v; }
		public Texture GetTexture(string property) { return values.TryGetValue(property, out var v) ? v as Texture : property == "_MainTex" ? mainTexture : null; }
		public float GetFloat(string property) { return values.TryGetValue(property, out var v) && v is float f ? f : 0f; }
		public Vector4 GetVector(string property) { return values.TryGetValue(property, out var v) && v is Vector4 c ? c : Vector4.zero; }
	}
}
