// Stands in for UnityEngine (Unity engine runtime): Collider, BoxCollider, SphereCollider (shapes kept; no collision detection).
using System;

namespace UnityEngine {
	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		/// <summary>
		/// Scales the box but ignores rotation, whereas Unity's bounds enclose the rotated box.
		/// </summary>
		public override Bounds bounds {
			get { var s = transform.lossyScale; return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z))); }
		}
	}

	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		public override Bounds bounds {
			get { var s = transform.lossyScale; float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))) * 2f; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r)); }
		}
	}
}
