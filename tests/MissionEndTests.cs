using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionEndTests {
	static void Until(Func<bool> done, int frames = 3000, KeyCode press = KeyCode.None) {
		for (int i = 0; i < frames && !done(); i++) {
			if (press != KeyCode.None && i % 30 == 0) Input.Press(press);
			PlayerLoop.Frame();
		}
		Assert.True(done());
	}

	internal static void CompleteObjectives(bool evilEvent) {
		var om = ObjectiveManager.instance;
		om.LastObjectiveDestroyed = GameDirector.PlayerList.First(p => p != null).gameObject;
		while (om.ObjectivesRemaining > 1) om.UpdateObjectives(EObjectiveType.TargetBuilding, 1);
		int seed = 0;
		do { UnityEngine.Random.seed = ++seed; } while (UnityEngine.Random.Range(0, 100) < 50 != evilEvent);
		UnityEngine.Random.seed = seed;
		om.UpdateObjectives(EObjectiveType.TargetBuilding, 1);
		IntervalManager.instance.WipeAllEnemies();
	}

	static MissionStatusSplash Splash() {
		return UnityEngine.Object.FindObjectOfType<MissionStatusSplash>();
	}

	[Fact]
	public void LastObjectiveShowsTheResultsAndContinuesToTheNextStage() {
		Run.ToMission();
		GameDirector.instance.AddScore(5000);
		CompleteObjectives(false);
		Until(() => Splash() != null, press: KeyCode.Return);
		Game.Frames(2);
		var splash = Splash();
		Assert.Equal("MissionStatusSplash(Clone)", splash.name);
		Assert.Equal("MISSION COMPLETE", splash.lblTitle.text);
		Assert.EndsWith("DECADES OF RELEVANCE", splash.lblScore.text);
		Assert.Equal((int)GameDirector.instance.DecadesOfRelevance + " DECADES OF RELEVANCE", splash.lblScore.text.Substring(splash.lblScore.text.IndexOf("  ") + 2));
		Game.Frames(200);
		Assert.Equal("P1", splash.ResultGroups[0].PlayerIndexSprite.spriteName);
		Assert.Equal("1ST", splash.ResultGroups[0].PlayerPositionSprite.spriteName);
		Assert.True(GameSettings.WorldlevelAvailableStatus[(int)ETheme.Coastal, 1]);
		Game.Press(KeyCode.Return);
		Assert.Equal(EWorldStage.StageTwo, CentralHQ.WorldStage);
		Assert.Equal(1, GameDirector.LevelsComplete);
		Until(() => GameDirector.CanStartGame, press: KeyCode.Return);
		Assert.NotNull(GameDirector.PlayerList[0]);
		Assert.Null(Splash());
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void LastPlayerDyingShowsTheFailedSplashAndLeadsBackToTheMenu() {
		Run.ToMission();
		GameDirector.PlayerList[0].StartDeathSequence();
		Assert.True(GameDirector.GameOver);
		Until(() => Splash() != null);
		Game.Frames(2);
		Assert.Equal("MissionFailedSplash(Clone)", Splash().name);
		Assert.Equal("MISSION FAILED", Splash().lblTitle.text);
		Assert.False(GameSettings.WorldlevelAvailableStatus[(int)ETheme.Coastal, 1]);
		Game.Frames(30);
		Game.Press(KeyCode.Escape);
		Run.ToScene("MainMenu");
		Assert.Empty(PlayerLoop.exceptions);
	}
}
