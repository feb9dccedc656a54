// Stands in for UnityEngine (Unity engine runtime): UnityException, SendMessageOptions, HostData (legacy networking record).
using System;

namespace UnityEngine {
	public class UnityException : Exception {
		public UnityException(string message) : base(message) { }
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class HostData {
	}
}
