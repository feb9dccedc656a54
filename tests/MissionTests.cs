using System.Linq;
using UnityEngine;
using Xunit;

public class MissionTests {
	static void ToLevelSelect() {
		Run.Boot();
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		Game.Press(KeyCode.Return);
		Run.ToScene("PlayerSelectOffline");
		for (int i = 0; i < 5; i++) Game.Press(KeyCode.Return);
		Run.ToScene("LevelSelect");
		Game.Frames(80);
	}

	[Fact]
	public void SinglePlayerGoesFromTitleIntoARunningMissionAndPauses() {
		ToLevelSelect();
		Game.Press(KeyCode.Return);
		Run.ToScene("GameCommando");
		Game.Frames(400);
		Assert.True(GameObject.Find("MapParent").transform.childCount > 100);
		Assert.NotNull(GameDirector.PlayerList[0]);
		Assert.All(GameDirector.instance.JoinUI.Skip(1), j => Assert.True(j.gameObject.activeSelf));
		Game.Press(KeyCode.Return);
		Assert.True(GameDirector.ConvManager.bPlayingConversation);
		for (int i = 0; i < 3; i++) { Game.Press(KeyCode.Escape); Game.Frames(10); }
		Assert.True(GameDirector.CanStartGame);
		Game.Press(KeyCode.Return);
		Game.Frames(60);
		Game.Press(KeyCode.Return);
		Game.Frames(300);
		Assert.True(GameDirector.GameActive);
		Assert.True(IntervalManager.instance.ActiveEnemyCount > 0);
		Game.Press(KeyCode.Escape);
		Assert.True(GameDirector.GamePaused);
		Assert.NotNull(Object.FindObjectOfType<PauseMenu>());
		Assert.Empty(PlayerLoop.exceptions);
	}
}
