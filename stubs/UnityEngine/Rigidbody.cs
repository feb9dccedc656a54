// Stands in for UnityEngine (Unity engine runtime): Rigidbody (velocity moves the transform each fixed step; no gravity, no collisions).
namespace UnityEngine {
	public class Rigidbody : Component {
		public Vector3 velocity;
		public bool isKinematic;
		public void MovePosition(Vector3 position) { transform.position = position; }
	}
}
