// Stands in for UnityEngine (Unity engine runtime): Physics casts (find nothing), RaycastHit, Collision (built by tests/host).
namespace UnityEngine {
	public static class Physics {
		public static bool Linecast(Vector3 start, Vector3 end) { return false; }
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit) { hit = default(RaycastHit); return false; }
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask) { hit = default(RaycastHit); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) { hit = default(RaycastHit); return false; }
		public static Collider[] OverlapSphere(Vector3 position, float radius) { return new Collider[0]; }
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collision {
		public Collider collider;
		public Vector3 relativeVelocity;
		public Collision() { }
		public Collision(Collider collider) { this.collider = collider; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}
}
