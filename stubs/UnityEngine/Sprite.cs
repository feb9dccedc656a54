// Stands in for UnityEngine (Unity engine runtime): Sprite (texture, rect, pivot).
namespace UnityEngine {
	public class Sprite : Object {
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" }; }
	}
}
