using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Run {
	public static readonly string Root = FindRoot();

	public static string Boot(string save = null) {
		save = save ?? Path.Combine(Path.GetTempPath(), "tf-tests", Guid.NewGuid().ToString("N"));
		Game.Boot(Root, save);
		PlayerLoop.exceptions.Clear();
		Game.Frames(3);
		return save;
	}

	public static void ToScene(string name, int frames = 600) {
		for (int i = 0; i < frames && Application.loadedLevelName != name; i++) PlayerLoop.Frame();
		Assert.Equal(name, Application.loadedLevelName);
		Game.Frames(2);
	}

	static string FindRoot() {
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (Directory.Exists(Path.Combine(dir.FullName, "001_Assets", "Resources"))) return dir.FullName;
		throw new DirectoryNotFoundException("001_Assets");
	}
}
