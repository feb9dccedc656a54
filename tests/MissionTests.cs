using System.Linq;
using UnityEngine;
using Xunit;

public class MissionTests {
	static void Wait(int frames) { Game.Frames(frames); }

	static void ToLevelSelect() {
		Run.Boot();
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		Game.Press(KeyCode.Return);
		Run.ToScene("PlayerSelectOffline");
		for (int i = 0; i < 4; i++) Game.Press(KeyCode.Return);
		Game.Press(KeyCode.Return);
		Run.ToScene("LevelSelect");
		Wait(80);
	}

	[Fact]
	public void SinglePlayerReachesARunningMission() {
		ToLevelSelect();
		Game.Press(KeyCode.Return);
		Run.ToScene("GameCommando");
		Wait(600);
		System.Console.WriteLine(string.Join("\n----\n", PlayerLoop.exceptions.Select(e => e.ToString())));
		Assert.Empty(PlayerLoop.exceptions);
	}
}
