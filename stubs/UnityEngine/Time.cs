// Stands in for UnityEngine (Unity engine runtime): Time (advanced by PlayerLoop.Frame; realtime is the unscaled frame clock).
namespace UnityEngine {
	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float fixedTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		internal static void Reset() { deltaTime = time = fixedTime = unscaledDeltaTime = realtimeSinceStartup = 0; timeScale = 1; fixedDeltaTime = 0.02f; frameCount = 0; }
	}
}
