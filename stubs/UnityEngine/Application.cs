// Stands in for UnityEngine (Unity engine runtime): Application (level loading through the host's scene loader, paths, quit).
using System;

namespace UnityEngine {
	public static class Application {
		public static Action<string> sceneLoader;
		public static string[] levelNames = new string[0];
		public static string loadedLevelName = "";
		public static int loadedLevel = -1;
		public static bool isLoadingLevel;
		public static bool quitRequested;
		public static bool isEditor { get { return false; } }
		public static string dataPath = Environment.CurrentDirectory;
		public static string persistentDataPath = Environment.CurrentDirectory;
		internal static string pendingLevel;

		public static void LoadLevel(string name) { pendingLevel = name; isLoadingLevel = true; }
		public static void Quit() { quitRequested = true; }
	}
}
