/*
 * Shared test harness that boots the game against the project folder with a fresh save directory
 * and reset static state. It then advances frames until a wanted scene or a running mission is
 * reached. Every test here calls Boot first, directly or through ToMission, because game state
 * lives in statics.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Run {
	public static readonly string Root = FindRoot();

	public static string Boot(string save = null, string data = null) {
		// A new GUID-named folder under the temp path keeps each test's save files apart.
		save = save ?? Path.Combine(Path.GetTempPath(), "tf-tests", Guid.NewGuid().ToString("N"));
		GameDirector.GamePaused = false;
		GameSettings.HideGUI = false;
		GameDirector.DifficultyScalar = 1f;
		GameSettings.WorldlevelAvailableStatus = new bool[5, 4];
		CentralHQ.IsOnlineGame = false;
		// Clearing these private static fields keeps a previous test's cached values from carrying
		// over.
		typeof(ResourcesManager).GetField("_communityLibrary", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(GamePrompter).GetField("_promptPrefab", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Game.Boot(Root, save);
		Application.dataPath = data ?? Application.dataPath;
		UnityEngine.Random.seed = 3;
		PlayerLoop.exceptions.Clear();
		Game.Frames(3);
		return save;
	}

	public static void ToScene(string name, int frames = 600) {
		// Polls for at most the given number of frames and stops early once the scene is loaded.
		// The assert fails if the scene never arrived.
		for (int i = 0; i < frames && Application.loadedLevelName != name; i++) PlayerLoop.Frame();
		Assert.Equal(name, Application.loadedLevelName);
		Game.Frames(2);
	}

	public static void ToMission(ETheme theme = ETheme.Coastal, EWorldStage stage = EWorldStage.StageOne, string save = null) {
		Boot(save);
		Game.Press(KeyCode.Return);
		ToScene("MainMenu");
		Game.Press(KeyCode.Return);
		ToScene("PlayerSelectOffline");
		for (int i = 0; i < 5; i++) Game.Press(KeyCode.Return);
		ToScene("LevelSelect");
		CentralHQ.WorldTheme = theme;
		CentralHQ.WorldStage = stage;
		Application.LoadLevel("GameCommando");
		ToScene("GameCommando");
		Game.Frames(400);
		Game.Press(KeyCode.Return);
		for (int i = 0; i < 3; i++) { Game.Press(KeyCode.Escape); Game.Frames(10); }
		Game.Press(KeyCode.Return);
		Game.Frames(60);
		Game.Press(KeyCode.Return);
		for (int i = 0; i < 600 && !GameDirector.GameActive; i++) PlayerLoop.Frame();
		Assert.True(GameDirector.GameActive);
	}

	static string FindRoot() {
		// Walks up from the test binary folder to the first folder that holds Assets/Resources.
		// Root is set once, when the class is first used.
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Resources"))) return dir.FullName;
		throw new DirectoryNotFoundException("Assets");
	}
}
