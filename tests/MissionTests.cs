using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class MissionTests {
	/// <summary>
	/// player is 0-based and Unity joysticks are 1-based, so Pad(1, 0) presses Joystick2Button0.
	/// </summary>
	static void Pad(int player, int button) {
		Game.Press((KeyCode)System.Enum.Parse(typeof(KeyCode), "Joystick" + (player + 1) + "Button" + button));
	}

	static void ToPlayerSelect() {
		Run.Boot();
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		Game.Press(KeyCode.Return);
		Run.ToScene("PlayerSelectOffline");
	}

	/// <summary>
	/// Five Returns take player 1 from joining to LevelSelect. The 80 frames let the scene settle
	/// before input.
	/// </summary>
	static void ToLevelSelect() {
		ToPlayerSelect();
		for (int i = 0; i < 5; i++) Game.Press(KeyCode.Return);
		Run.ToScene("LevelSelect");
		Game.Frames(80);
	}

	/// <summary>
	/// The seed is set three frames after the load and before generation, then 300 frames let the
	/// map finish.
	/// </summary>
	static string Map(int seed) {
		Application.LoadLevel("GameCommando");
		Game.Frames(3);
		Random.seed = seed;
		Game.Frames(300);
		var map = GameObject.Find("MapParent").transform;
		// The map is 568 tiles of 0.64 units, so every child must lie within x 0 to 363.52.
		Assert.All(map.Cast<Transform>(), t => Assert.InRange(t.position.x, 0f, 568 * 0.64f));
		Assert.Equal(GameDirector.GameplayMgr.GetStructureForCurrentLevel(false).MaxObjectives, GameDirector.GameCamera._objectives.Count);
		var paths = PathFinder.instance.parentPathMap;
		foreach (var t in Object.FindObjectsOfType<Tile>().Where(t => t.PropConfig != null && t.PropConfig.bCover)) {
			// World position divided by 0.64 and truncated gives the path-map cell. A wall prop's
			// Wall flag is checked two cells to its right.
			int x = (int)(t.transform.position.x / 0.64f), y = (int)(t.transform.position.y / 0.64f);
			Assert.NotEqual(0, (int)(paths[x, y] & PathFinderFlag.Cover));
			if (t.PropConfig.bWall) Assert.NotEqual(0, (int)(paths[x + 2, y] & PathFinderFlag.Wall));
		}
		var nodes = PathFinder._searchNodes;
		// Any node whose right-hand node exists must list it as a neighbour.
		Assert.All(nodes.Where(n => nodes.ContainsKey(n.Key + Vector3.right)), n => Assert.Contains(nodes[n.Key + Vector3.right], n.Value.Neighbours));
		var gen = Object.FindObjectOfType<LevelGeneratorV4>();
		// Reads private fields of LevelGeneratorV4 by name. Renaming roomMap or _enemySpawnMap
		// breaks this test.
		System.Func<string, object> field = n => typeof(LevelGeneratorV4).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gen);
		var rooms = (bool[,])field("roomMap");
		// Spawn points with z of 20 must not fall on a room cell.
		Assert.DoesNotContain((List<Vector3>)field("_enemySpawnMap"), s => s.z == 20f && rooms[(int)System.Math.Round(s.x / 0.64f), (int)System.Math.Round(s.y / 0.64f)]);
		// Every map child's name and position, so two generations can be compared as strings.
		return string.Join(";", map.Cast<Transform>().Select(t => t.name + t.position));
	}

	[Fact]
	public void TwoPlayersJoinPickDifferentHeroesAndLockInToLevelSelect() {
		ToPlayerSelect();
		Pad(1, 0);
		var panels = Object.FindObjectOfType<PlayerJoinManager>().Panels;
		Assert.True(panels[1].JoinedObject.activeSelf);
		for (int i = 0; i < 4; i++) Game.Press(KeyCode.Return);
		Game.Press(KeyCode.Escape);
		Pad(1, 14);
		for (int i = 0; i < 4; i++) Pad(1, 0);
		Game.Press(KeyCode.Return);
		Game.Press(KeyCode.Return);
		Run.ToScene("LevelSelect");
		Assert.Equal(new[] { EJoinState.LockedIn, EJoinState.LockedIn }, CentralHQ.JoinStates.Take(2));
		Assert.NotEqual(CentralHQ.CharacterChoices[0], CentralHQ.CharacterChoices[1]);
		Game.Frames(80);
		Game.Press(KeyCode.Escape);
		Run.ToScene("PlayerSelectOffline");
		Game.Press(KeyCode.Return);
		Game.Press(KeyCode.Return);
		// Player 1 alone cannot move on again after coming back. The screen leaves only once pad 2
		// presses its button 0.
		Game.Frames(150);
		Assert.Equal("PlayerSelectOffline", Application.loadedLevelName);
		Pad(1, 0);
		Game.Press(KeyCode.Return);
		Run.ToScene("LevelSelect");
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void BackWithNobodyJoinedReturnsToMainMenu() {
		ToPlayerSelect();
		Game.Press(KeyCode.Escape);
		Run.ToScene("MainMenu");
	}

	[Fact]
	public void LevelSelectRefusesALockedStageAndStartsAnOpenOne() {
		ToLevelSelect();
		var lsm = Object.FindObjectOfType<LevelSelectManager>();
		lsm.StopTVVideo();
		// On a fresh save the stage to the right of the first is locked.
		Game.Press(KeyCode.RightArrow);
		Game.Frames(60);
		Assert.True(lsm._outOfStockDisplay.gameObject.activeSelf);
		Game.Press(KeyCode.Return);
		Game.Frames(5);
		Assert.Equal("menu_cancel", MasterAudio.played.Last());
		Game.Press(KeyCode.LeftArrow);
		Game.Frames(60);
		Assert.False(lsm._outOfStockDisplay.gameObject.activeSelf);
		Game.Press(KeyCode.Return);
		Run.ToScene("GameCommando");
		Assert.Equal(ETheme.Coastal, CentralHQ.WorldTheme);
		Assert.Equal(EWorldStage.StageOne, CentralHQ.WorldStage);
	}

	[Fact]
	public void SameSeedGivesTheSameMap() {
		ToLevelSelect();
		// The same seed must rebuild the identical map, and a different seed must change it.
		string a = Map(1234), b = Map(1234), c = Map(99);
		Assert.Equal(a, b);
		Assert.NotEqual(a, c);
		Assert.Empty(PlayerLoop.exceptions);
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
		var cm = GameDirector.ConvManager;
		Assert.True(cm.bPlayingConversation && cm.ConversationBox.activeSelf);
		Assert.Equal("Colonel Tango", cm.NameLabel.text);
		Game.Frames(20);
		Assert.StartsWith("Wake up", cm.TextLabel.text);
		// The line types out over frames. The first Return completes it, the next moves to the
		// following speaker.
		Assert.NotEqual("Wake up, soldier. We have a situation.", cm.TextLabel.text);
		Game.Press(KeyCode.Return);
		Assert.Equal("Wake up, soldier. We have a situation.", cm.TextLabel.text);
		Game.Press(KeyCode.Return);
		Assert.Equal(("John Strong", "CHARACTERS_JOHNSTRONG_portrait"), (cm.NameLabel.text, cm.Portrait.spriteName));
		for (int i = 0; i < 3; i++) { Game.Press(KeyCode.Escape); Game.Frames(10); }
		Assert.True(GameDirector.CanStartGame);
		Assert.False(cm.ConversationBox.activeSelf || cm.BGFade.activeSelf);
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
