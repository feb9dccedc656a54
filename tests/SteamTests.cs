using System.Collections.Generic;
using System.IO;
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
}
