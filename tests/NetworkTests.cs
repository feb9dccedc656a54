using System.Linq;
using System.Text;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;
using Xunit;

public class NetworkTests {
	static SteamMatchmaking Mm { get { return Steam.Instance.Matchmaking; } }

	static void Keys(params KeyCode[] keys) {
		foreach (var k in keys) Game.Press(k);
	}

	static void Text(string line) {
		Game.Type(line);
		Game.Frames(20);
	}

	static void ToNetworkMenu() {
		Run.Boot();
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Run.ToScene("NetworkEntryPoint");
	}

	static void Send(SteamID from, string packet) {
		SteamWorld.SendP2P(from, SteamWorld.LocalUser, Encoding.UTF8.GetBytes(packet));
	}

	static string[] Taken(SteamID to) {
		return SteamWorld.TakeP2P(to).Select(p => Encoding.UTF8.GetString(p.Data)).ToArray();
	}

	static SteamID RemoteLobby(SteamID owner, string name, string password = "", LobbyType type = LobbyType.Public) {
		var lobby = SteamWorld.CreateLobby(owner, type, 4);
		string[] data = { "GameName", name, "HostName", "Remote", "LevelTheme", "2", "LevelStage", "3", "HasPassword", (password != "").ToString(),
			"Password", password, "LobbyType", ((int)type).ToString(), "CurrentLobbyState", "InLobby", "OpenSlots", "3" };
		for (int i = 0; i < data.Length; i += 2) SteamWorld.SetLobbyData(owner, lobby, data[i], data[i + 1]);
		return lobby;
	}

	[Fact]
	public void HostGameCreatesLobbyWithItsDataAndEntersLobbyScene() {
		ToNetworkMenu();
		Keys(KeyCode.Return);
		Run.ToScene("NetworkHostGame");
		Keys(KeyCode.Return);
		Text("Fiesta");
		Keys(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return, KeyCode.RightArrow, KeyCode.Return);
		Keys(KeyCode.DownArrow, KeyCode.Return, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.Return);
		Keys(KeyCode.DownArrow, KeyCode.Return, KeyCode.RightArrow, KeyCode.Return);
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Text("secret");
		Keys(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Run.ToScene("NetworkLobby");
		var lobby = CentralHQ.SteamActiveLobby;
		Assert.Equal("Fiesta", Mm.GetLobbyData(lobby, "GameName"));
		Assert.Equal("Player", Mm.GetLobbyData(lobby, "HostName"));
		Assert.Equal(new[] { "1", "2", "True", "secret", "2", "InLobby", "3" },
			new[] { "LevelTheme", "LevelStage", "HasPassword", "Password", "LobbyType", "CurrentLobbyState", "OpenSlots" }.Select(k => Mm.GetLobbyData(lobby, k)));
		Assert.True(NetworkHQ.IsHost && NetworkHQ.InLobby && CentralHQ.IsOnlineGame);
		Assert.Empty(PlayerLoop.exceptions);
	}
}
