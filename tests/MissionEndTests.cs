/*
 * Plays missions to their end states and checks the splash screens and the flow after them:
 * objectives finished, last player dead, boss beaten, a bonus enemy wave, and friendly-fire modes.
 * Until advances frames until a condition holds and fails when its frame budget runs out.
 * CompleteObjectives and the mode test steer the game's random end-of-stage event. They search for
 * a seed whose first draws give the wanted outcome, then reset Random.seed to it just before the
 * final objective update, so the game repeats those draws.
 */
using System;
using System.Linq;
using UnityEngine;
using DarkTonic.MasterAudio;
using Xunit;

public class MissionEndTests {
	/// <summary>
	/// The condition is checked before each frame, and the optional key is pressed on frames 0, 30,
	/// 60 and so on. The closing assert fails if 3000 frames (by default) pass without the
	/// condition holding.
	/// </summary>
	static void Until(Func<bool> done, int frames = 3000, KeyCode press = KeyCode.None) {
		for (int i = 0; i < frames && !done(); i++) {
			if (press != KeyCode.None && i % 30 == 0) Input.Press(press);
			PlayerLoop.Frame();
		}
		Assert.True(done());
	}

	internal static void CompleteObjectives(bool evilEvent) {
		var om = ObjectiveManager.instance;
		// The final objective is credited to the first player slot that is not null.
		om.LastObjectiveDestroyed = GameDirector.PlayerList.First(p => p != null).gameObject;
		while (om.ObjectivesRemaining > 1) om.UpdateObjectives(EObjectiveType.TargetBuilding, 1);
		// The loop above leaves exactly one objective. Seeds are tried from 1 upward until the
		// first Range(0, 100) draw is below 50 exactly when evilEvent is true, for example a draw
		// of 30 when evilEvent is true.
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
		// The part of the score label after its double space must be the whole-number decades
		// followed by the fixed wording.
		Assert.Equal((int)GameDirector.instance.DecadesOfRelevance + " DECADES OF RELEVANCE", splash.lblScore.text.Substring(splash.lblScore.text.IndexOf("  ") + 2));
		Game.Frames(200);
		Assert.Equal("P1", splash.ResultGroups[0].PlayerIndexSprite.spriteName);
		Assert.Equal("1ST", splash.ResultGroups[0].PlayerPositionSprite.spriteName);
		// Completing stage one makes index 1 of the Coastal theme available.
		Assert.True(GameSettings.WorldlevelAvailableStatus[(int)ETheme.Coastal, 1]);
		Assert.Empty(PlayerLoop.exceptions);
		Game.Press(KeyCode.Return);
		Assert.Equal(EWorldStage.StageTwo, CentralHQ.WorldStage);
		Assert.Equal(1, GameDirector.LevelsComplete);
		// Return is pressed every 30 frames for up to 6000 frames to get through any screens
		// before play resumes.
		Until(() => GameDirector.GameActive, 6000, KeyCode.Return);
		Assert.NotNull(GameDirector.PlayerList[0]);
		Assert.Null(Splash());
	}

	[Fact]
	public void LastPlayerDyingShowsTheFailedSplashAndLeadsBackToTheMenu() {
		Run.ToMission();
		GameDirector.PlayerList[0].StartDeathSequence();
		// The only player's death sets GameOver at once.
		Assert.True(GameDirector.GameOver);
		Until(() => Splash() != null);
		Game.Frames(2);
		// The failed splash is a different prefab but is still found as a MissionStatusSplash.
		Assert.Equal("MissionFailedSplash(Clone)", Splash().name);
		Assert.Equal(("MISSION FAILED", "RESTART / BACK: MAIN MENU"), (Splash().lblTitle.text, Splash().lblOptions.text));
		Game.Frames(30);
		Game.Press(KeyCode.Escape);
		Run.ToScene("MainMenu");
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void BossWinLeadsThroughTheWeaponRepickToTheNextWorldWithDifficultyUp() {
		Run.ToMission(ETheme.Foundry, EWorldStage.StageBoss);
		var boss = UnityEngine.Object.FindObjectOfType<BossArbyter>();
		// The second pad joins only once the boss reaches its Movement phase.
		Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
		PauseTests.PadJoins(1);
		float difficulty = GameDirector.DifficultyScalar;
		GameDirector.instance.MissionComplete();
		Until(() => Splash() != null, press: KeyCode.Return);
		Game.Frames(30);
		Game.Press(KeyCode.Return);
		var screen = UnityEngine.Object.FindObjectOfType<WeaponSelectScreen>();
		Assert.Equal(ETheme.Coastal, CentralHQ.WorldTheme);
		Assert.Equal(EWorldStage.StageOne, CentralHQ.WorldStage);
		// Beating the boss moves on to Coastal stage one and raises difficulty by 0.2, compared to
		// three decimal places.
		Assert.Equal(difficulty + 0.2f, GameDirector.DifficultyScalar, 3);
		Assert.True(screen._panels[1].IsEnabled);
		// Button1 on the second pad turns off that player's panel, so only one player starts the
		// next world.
		Game.Press(KeyCode.Joystick2Button1);
		Assert.False(screen._panels[1].IsEnabled);
		for (int i = 0; i < 4; i++) Game.Press(KeyCode.Return);
		Until(() => screen == null);
		Until(() => GameDirector.GameActive, 6000, KeyCode.Return);
		Assert.NotNull(GameDirector.PlayerList[0]);
		Assert.True(GameDirector.PlayerList[1] == null);
		Assert.Equal(1, GameDirector.PlayerCount);
	}

	[Fact]
	public void EnemyWipeWaveMustBeKilledBeforeTheStageEnds() {
		Run.ToMission();
		CompleteObjectives(true);
		// With evilEvent true the last objective starts bonus mode with enemies and the survival
		// announcement.
		Until(() => GameDirector.BonusModeActive && IntervalManager.instance.ActiveEnemyCount > 0);
		Assert.Contains("announce_survival", MasterAudio.played);
		Game.Frames(120);
		// After 120 frames there is still no splash while the wave lives, and it appears only
		// after every living enemy dies.
		Assert.Null(Splash());
		foreach (var e in UnityEngine.Object.FindObjectsOfType<Enemy>()) if (e.PawnState == EPawnState.Alive) e.StartDeathSequence();
		Until(() => Splash() != null, press: KeyCode.Return);
		Assert.False(GameDirector.BonusModeActive);
	}

	[Theory]
	[InlineData("FreeForAll")]
	[InlineData("TraitorMode")]
	public void FreeForAllAndDoubleCrossEndWhenTheirSideFalls(string mode) {
		Run.ToMission();
		PauseTests.PadJoins(1);
		var om = ObjectiveManager.instance;
		om.LastObjectiveDestroyed = GameDirector.PlayerList[0].gameObject;
		while (om.ObjectivesRemaining > 1) om.UpdateObjectives(EObjectiveType.TargetBuilding, 1);
		// The loop repeats the game's draw sequence: 5 percent for TraitorMode, 5 for FreeForAll
		// and 50 for EnemyWipe, then one more draw among whichever were added. The first seed
		// whose pick equals mode is used.
		int seed = 0;
		string pick;
		do {
			UnityEngine.Random.seed = ++seed;
			var options = new System.Collections.Generic.List<string>();
			if (UnityEngine.Random.Range(0, 100) < 5) options.Add("TraitorMode");
			if (UnityEngine.Random.Range(0, 100) < 5) options.Add("FreeForAll");
			if (UnityEngine.Random.Range(0, 100) < 50) options.Add("EnemyWipe");
			pick = options.Count > 0 ? options[UnityEngine.Random.Range(0, options.Count)] : null;
		} while (pick != mode);
		UnityEngine.Random.seed = seed;
		om.UpdateObjectives(EObjectiveType.TargetBuilding, 1);
		Until(() => GameDirector.FriendlyFireEnabled);
		Assert.Equal(mode == "FreeForAll", GameDirector.FreeForAllMode);
		Assert.Equal(mode == "TraitorMode", GameDirector.DoubleCrossMode);
		var hurt = GameDirector.PlayerList[0];
		float health = hurt.Health;
		// No instigator and ammo index -1 still hurt player 1 once friendly fire is on.
		hurt.SendMessage("TakeDamage", new DamageData(10, -1, 0, null, hurt.transform.position, 0));
		Assert.Empty(PlayerLoop.exceptions);
		Assert.True(hurt.Health < health);
		// In FreeForAll the second player is the losing side, and otherwise it is the player
		// marked as traitor. That death plays announce_goodwin and ends the stage.
		var loser = mode == "FreeForAll" ? GameDirector.PlayerList[1] : System.Array.Find(GameDirector.PlayerList, p => p != null && p.IsTraitor);
		loser.StartDeathSequence();
		Assert.Contains("announce_goodwin", MasterAudio.played);
		Until(() => Splash() != null, press: KeyCode.Return);
	}

	[Fact]
	public void NightLightingFadesMuzzleAndExplosionLightsAndKeepsTheHeroLight() {
		Run.ToMission();
		var light = LightingManager.Instance;
		Assert.Equal(ELightingMode.Day, GameDirector.DayState);
		// The night overlay renderer stays off by day and turns on after StartLighting(false) and
		// NightMan.
		Assert.False(light.renderer.enabled);
		light.StartLighting(false);
		light.NightMan();
		Assert.Equal(ELightingMode.Night, GameDirector.DayState);
		Assert.True(light.renderer.enabled);
		var hero = GameDirector.PlayerList[0];
		// The hero source is keyed by its character name and follows the hero transform. The other
		// two sources are placed at the hero's position without a parent.
		LightingManager.AddLightSource(hero.transform.position, ((ECharacters)hero.HeroIndex).ToString(), hero.transform);
		LightingManager.AddLightSource(hero.transform.position, "TF_GFX_Explosion_A");
		LightingManager.AddLightSource(hero.transform.position, "AriusA1");
		Game.Frames(3);
		// After 3 frames _Parameters2 holds a value. After 120 more frames _Parameters0 is still
		// set while _Parameters1 has returned to zero.
		Assert.NotEqual(Vector4.zero, light._nightMaterial.GetVector("_Parameters2"));
		Game.Frames(120);
		Assert.NotEqual(Vector4.zero, light._nightMaterial.GetVector("_Parameters0"));
		Assert.Equal(Vector4.zero, light._nightMaterial.GetVector("_Parameters1"));
	}
}
