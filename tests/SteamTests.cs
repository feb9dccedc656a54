using System.Collections.Generic;
using System.IO;
using System.Linq;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;
using Xunit;

public class SteamTests {
	[Fact]
	public void HostDataReadsTheLobbyAHostAdvertises() {
		Run.Boot();
		var host = SteamWorld.AddUser(7001, "Rival");
		var lobby = SteamWorld.CreateLobby(host, LobbyType.Public, 4);
		var data = new Dictionary<string, string> { { "GameName", "Fiesta" }, { "HostName", "Rival" }, { "HasPassword", "True" }, { "Password", "pw" },
			{ "LevelTheme", "1" }, { "LevelStage", "2" }, { "LobbyType", "2" }, { "CurrentLobbyState", "InLobby" }, { "OpenSlots", "3" } };
		foreach (var kv in data) SteamWorld.SetLobbyData(host, lobby, kv.Key, kv.Value);
		SteamWorld.JoinLobby(SteamWorld.LocalUser, lobby);
		var thd = new TFHostData(lobby);
		Assert.Equal(("Fiesta", "Rival", true, "pw", 3, 2), (thd.GameName, thd.HostName, thd.bPassword, thd.HostPassword, thd.OpenSlots, thd.ConnectedPlayers));
		Assert.Equal("Jungle\nStageThree", thd.LevelName);
		SteamWorld.SetLobbyData(host, lobby, "CurrentLobbyState", "InGame");
		thd.Update();
		Assert.Equal("InGame", thd.OnlineLobbyState);
	}

	[Fact]
	public void DamagedStatsFileIsIgnoredAtStart() {
		string save = Path.Combine(Path.GetTempPath(), "tf-tests", System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(save, "cloud"));
		File.WriteAllBytes(Path.Combine(save, "cloud", "wstaprog.cfg"), new byte[48]);
		Run.Boot(save);
		Assert.Empty(GameStats.WeaponStatistics);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void LeaderboardPagesThroughScoresInRankOrder() {
		Run.Boot();
		Object.Destroy(Object.FindObjectOfType<SplashController>());
		var board = SteamWorld.FindOrCreateLeaderboard("SinglePlayer");
		for (int i = 1; i <= 25; i++) SteamWorld.UploadScore(SteamWorld.AddUser(8000UL + (ulong)i, "P" + i), board, LeaderboardUploadScoreMethod.KeepBest, i * 100, new[] { 0 });
		foreach (var n in new[] { "lblLeaderHeader", "lblStatus", "lblPageStatus" }) {
			var go = new GameObject(n);
			go.AddComponent<tk2dTextMesh>();
			go.AddComponent<Renderer>();
		}
		var lb = Object.FindObjectOfType<LeaderboardController>() ?? new GameObject("Leaderboard").AddComponent<LeaderboardController>();
		Application.loadedLevelName = "Leaderboard";
		Game.Frames(1);
		lb.SendMessage("OnLevelWasLoaded", 0);
		Game.Frames(3);
		Assert.Equal(new[] { "2500", "2400" }, Scores().Take(2));
		Assert.Equal(10, Scores().Length);
		Game.Press(KeyCode.PageDown);
		Assert.Equal("1500", Scores()[0]);
		Game.Press(KeyCode.PageDown);
		Assert.Equal(new[] { "500", "400", "300", "200", "100" }, Scores());
		Game.Press(KeyCode.PageDown);
		Assert.Equal(5, Scores().Length);
		Assert.Empty(PlayerLoop.exceptions);
	}

	static string[] Scores() {
		return Object.FindObjectsOfType<LBEntry>().OrderBy(e => int.Parse(e.lblRank.text)).Select(e => e.lblScore.text).ToArray();
	}
}
