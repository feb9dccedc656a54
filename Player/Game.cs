/*
 * Drives the game without a window. Boot must run first: it resets the player loop and Steam
 * state, points Unity's data and resource paths at the project and save folders, and loads the
 * entry scene through Scenes. Type turns a text line into a click, key presses or typed text, and
 * Frames and Press advance the loop.
 */
using System;
using System.IO;
using System.Linq;
using ManagedSteam;
using UnityEngine;

public static class Game {
	public static void Boot(string root, string saveFolder) {
		PlayerLoop.Reset();
		SteamWorld.Reset();
		Resources.root = Path.Combine(root, "Assets", "Resources");
		Application.dataPath = Path.Combine(root, "Assets");
		Application.persistentDataPath = saveFolder;
		SteamWorld.CloudFolder = Path.Combine(saveFolder, "cloud");
		SteamWorld.WorkshopFolder = Path.Combine(saveFolder, "workshop");
		Application.sceneLoader = Scenes.Load;
		Application.loadedLevelName = "GameEntryPointAndLoading";
		Scenes.Load(Application.loadedLevelName);
	}

	public static void Type(string line) {
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		KeyCode key;
		// Only the exact form "click <name>" is treated as a click; any other word count goes on
		// to the key check.
		if (words.Length == 2 && words[0] == "click") {
			Click(words[1]);
			return;
		}
		// Enum.TryParse also accepts numeric strings, so plain numbers are excluded. "LeftArrow
		// Return" presses two keys, while "5" or "hello world" is set as inputString.
		if (words.All(w => Enum.TryParse(w, out key) && !int.TryParse(w, out _)))
			Input.Press(words.Select(w => Enum.Parse<KeyCode>(w)).ToArray());
		else
			Input.inputString = line;
	}

	public static void Click(string name) {
		var go = GameObject.Find(name);
		if (go == null) {
			Debug.Log("nothing to click: " + name);
			return;
		}
		foreach (var m in new[] { "OnMouseEnter", "OnMouseDown", "OnMouseUp" }) go.SendMessage(m, SendMessageOptions.DontRequireReceiver);
	}

	public static void Frames(int count) {
		for (int i = 0; i < count; i++) PlayerLoop.Frame();
	}

	public static void Press(params KeyCode[] keys) {
		Input.Press(keys);
		PlayerLoop.Frame();
		PlayerLoop.Frame();
	}
}
