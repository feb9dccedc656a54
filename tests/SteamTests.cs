using System.Collections.Generic;
using System.IO;
using System.Text;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using P2PPacketSniffer;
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
	public void PacketCheckHandsOnPeerPacketsUntilStopped() {
		Run.Boot();
		var peer = SteamWorld.AddUser(7002, "Peer");
		var got = new List<string>();
		var check = new GameObject("Sniffer").AddComponent<P2PPacketCheck>();
		check.OnP2PPacketReceived += (from, msg, ch) => got.Add(from.AsUInt64 + ":" + Encoding.UTF8.GetString(msg));
		SteamWorld.SendP2P(peer, SteamWorld.LocalUser, Encoding.UTF8.GetBytes("hello"));
		Game.Frames(2);
		Assert.Equal(new[] { "7002:hello" }, got);
		check.CheckForPackets = false;
		SteamWorld.SendP2P(peer, SteamWorld.LocalUser, Encoding.UTF8.GetBytes("late"));
		Game.Frames(2);
		Assert.Single(got);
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
