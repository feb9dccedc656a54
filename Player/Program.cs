/*
 * Runs the headless game from the console. It boots from the folder holding Assets/Resources, and
 * a background thread queues stdin lines. Each frame feeds at most one line to Game.Type, runs the
 * loop and prints the screen.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program {
	public static void Main() {
		string root = FindRoot();
		Game.Boot(root, Path.Combine(root, "Player", "save"));
		var lines = new BlockingCollection<string>();
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		// At an interactive console, each frame waits at most one loop step for input, so frames
		// keep running. With redirected input, each frame waits for the next line, and the loop
		// ends when input runs out.
		bool paced = !Console.IsInputRedirected;
		var screen = new Screenshot();
		while (!Application.quitRequested) {
			string line = null;
			if (paced) lines.TryTake(out line, (int)(PlayerLoop.step * 1000));
			else if (!lines.TryTake(out line, Timeout.Infinite)) break;
			if (line == null && lines.IsCompleted) break;
			if (line != null) Game.Type(line);
			PlayerLoop.Frame();
			screen.Print(Console.Out);
		}
		PlayerLoop.Quit();
		screen.Print(Console.Out);
	}

	/// <summary>
	/// Walks up from the executable's folder to the first directory that contains Assets/Resources.
	/// If none is found, it falls back to the working directory.
	/// </summary>
	static string FindRoot() {
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Resources"))) return dir.FullName;
		return Directory.GetCurrentDirectory();
	}
}
