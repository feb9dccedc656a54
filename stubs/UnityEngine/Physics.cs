// Stands in for UnityEngine (Unity engine runtime): Physics casts (find nothing), RaycastHit, Collision.
namespace UnityEngine {
	public static class Physics {
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit) { hit = default(RaycastHit); return false; }
	}

	public struct RaycastHit {
		public Vector3 point;
	}

	public class Collision {
		public Collider collider;
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}
}
