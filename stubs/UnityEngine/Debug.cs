// Stands in for UnityEngine (Unity engine runtime): Debug (logs go to Console.Out).
using System;

namespace UnityEngine {
	public static class Debug {
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }
	}
}
