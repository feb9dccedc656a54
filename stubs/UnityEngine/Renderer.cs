// Stands in for UnityEngine (Unity engine runtime): Renderer and SpriteRenderer (state only; draw nothing).
using System;

namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		public Material sharedMaterial;
		[NonSerialized] bool ownMaterial;
		public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);

		public Material material {
			get {
				if (!ownMaterial) { sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null); ownMaterial = true; }
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = true; }
		}
		/// <summary>
		/// Unity reports whether any camera sees the renderer; here it is only enabled and active
		/// in the hierarchy.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public Bounds bounds {
			get { return new Bounds(transform.TransformPoint(localBounds.center), Vector3.Scale(localBounds.size, Abs(transform.lossyScale))); }
		}
		static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}
}
