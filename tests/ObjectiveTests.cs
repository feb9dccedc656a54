/*
 * Plays a stage to completion by clearing every objective: choppers are killed with direct damage,
 * plain objective tiles are shot down, and tiles with a control panel are hacked by standing at
 * the panel and holding E. Each step must lower the remaining count by exactly one.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ObjectiveTests {
	[Fact]
	public void DestroyingHutsHackingTowersAndDowningChoppersCompletesTheStage() {
		Run.ToMission();
		Random.seed = 0;
		var om = ObjectiveManager.instance;
		// The private god-mode field is set through reflection so that the player survives the
		// enemies that hacking brings.
		typeof(GamePawn).GetField("_bGodMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(GameDirector.PlayerList[0], true);
		var player = GameDirector.PlayerList[0];
		var tiles = Object.FindObjectsOfType<Tile>().Where(t => t.ObjectiveActive && t.name.Contains("Objective")).ToArray();
		var choppers = Object.FindObjectsOfType<ChopperEnemy>();
		// Objectives are exactly the active objective tiles plus the choppers.
		Assert.Equal(om.ObjectivesRemaining, tiles.Length + choppers.Length);
		Assert.True(om.ObjectivesRemaining > 0);
		Assert.Contains(tiles, t => t.ControlPanelPos.x != 0f);
		foreach (var c in choppers) c.SendMessage("TakeDamage", new DamageData(100000, 0, 0, player, c.transform.position, 0));
		Game.Frames(30);
		Assert.Equal(tiles.Length, om.ObjectivesRemaining);
		foreach (var t in tiles) {
			int left = om.ObjectivesRemaining;
			// A nonzero panel x marks a hackable tile. The player is moved onto it with z kept,
			// and the peak enemy count during up to 900 held frames must exceed the count at the
			// start.
			if (t.ControlPanelPos.x != 0f) {
				var panel = t.ControlPanelPos;
				player.transform.position = new Vector3(panel.x, panel.y, player.transform.position.z);
				int enemies = IntervalManager.instance.ActiveEnemyCount, most = enemies;
				Input.Hold(KeyCode.E, true);
				for (int i = 0; i < 900 && t.ObjectiveActive; i++) { Game.Frames(1); most = Mathf.Max(most, IntervalManager.instance.ActiveEnemyCount); }
				Input.Hold(KeyCode.E, false);
				Assert.True(most > enemies);
			} else
				for (int i = 0; i < 50 && t.ObjectiveActive; i++) {
					t.SendMessage("TakeDamage", new DamageData(1000, 0, 0, player, t.transform.position, 0));
					Game.Frames(1);
				}
			Assert.False(t.ObjectiveActive, t.name);
			Assert.Equal(left - 1, om.ObjectivesRemaining);
		}
		Assert.Equal(0, om.ObjectivesRemaining);
		Assert.True(GameDirector.MissionOutro);
		GameDirector.MissionOutro = false;
		Assert.Empty(PlayerLoop.exceptions);
	}
}
