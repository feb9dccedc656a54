// Stands in for UnityEngine (Unity engine runtime): UnityException, SendMessageOptions, HostData (legacy networking record).
using System;

namespace UnityEngine {
	public class UnityException : Exception {
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class HostData {
		public string gameName = "", gameType = "", comment = "", guid = "";
		public string[] ip = new string[0];
		public int port, connectedPlayers, playerLimit;
		public bool passwordProtected, useNat;
	}
}
