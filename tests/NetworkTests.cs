using System.Globalization;
using System.Linq;
using System.Text;
using DarkTonic.MasterAudio;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using P2PPacketSniffer;
using UnityEngine;
using Xunit;

public class NetworkTests {
	/// <summary>
	/// Matchmaking view of the simulated Steam. Tests read lobby data and member counts through it,
	/// the way the game sees them.
	/// </summary>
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

	/// <summary>
	/// Delivers a packet from a remote user to the local player, as UTF-8 bytes in the same text
	/// form the game sends.
	/// </summary>
	static void Send(SteamID from, string packet) {
		SteamWorld.SendP2P(from, SteamWorld.LocalUser, Encoding.UTF8.GetBytes(packet));
	}

	/// <summary>
	/// Takes every queued packet addressed to the given user. The tests also call it just to throw
	/// away earlier traffic before they count new packets.
	/// </summary>
	static string[] Taken(SteamID to) {
		return SteamWorld.TakeP2P(to).Select(p => Encoding.UTF8.GetString(p.Data)).ToArray();
	}

	/// <summary>
	/// Builds a lobby with 4 slots, owned by a remote user, and fills in the same keys the host
	/// wizard publishes. HasPassword is bool.ToString(), so it is "True" or "False". LobbyType is
	/// the enum's integer.
	/// </summary>
	static SteamID RemoteLobby(SteamID owner, string name, string password = "", LobbyType type = LobbyType.Public) {
		var lobby = SteamWorld.CreateLobby(owner, type, 4);
		string[] data = { "GameName", name, "HostName", "Remote", "LevelTheme", "2", "LevelStage", "3", "HasPassword", (password != "").ToString(),
			"LobbyType", ((int)type).ToString(), "CurrentLobbyState", "InLobby", "OpenSlots", "3" };
		// The data array holds key/value pairs, so it must have an even length. Its 18 entries
		// give 9 SetLobbyData calls.
		for (int i = 0; i < data.Length; i += 2) SteamWorld.SetLobbyData(owner, lobby, data[i], data[i + 1]);
		return lobby;
	}

	[Fact]
	public void HostGameCreatesLobbyWithItsDataAndEntersLobbyScene() {
		ToNetworkMenu();
		Keys(KeyCode.Return);
		Run.ToScene("NetworkHostGame");
		var wizard = Object.FindObjectOfType<HostGameWizard>();
		Game.Type("click hdrGameName");
		Text("Fiesta");
		Keys(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return, KeyCode.RightArrow, KeyCode.Return);
		Assert.Equal(wizard._themeLabel.text, wizard._stageLabel.text);
		Keys(KeyCode.DownArrow, KeyCode.Return, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.Return);
		Keys(KeyCode.DownArrow, KeyCode.Return, KeyCode.RightArrow, KeyCode.Return);
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Text("secret");
		Keys(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Run.ToScene("NetworkLobby");
		var lobby = CentralHQ.SteamActiveLobby;
		Assert.Equal("Fiesta", Mm.GetLobbyData(lobby, "GameName"));
		Assert.Equal("Player", Mm.GetLobbyData(lobby, "HostName"));
		// Password stays empty even though HasPassword is "True". The password is never published.
		// The host checks it against the FirstCommChat packet below.
		Assert.Equal(new[] { "1", "2", "True", "", "2", "InLobby", "3" },
			new[] { "LevelTheme", "LevelStage", "HasPassword", "Password", "LobbyType", "CurrentLobbyState", "OpenSlots" }.Select(k => Mm.GetLobbyData(lobby, k)));
		Assert.True(NetworkHQ.IsHost && NetworkHQ.InLobby && CentralHQ.IsOnlineGame);
		var client = SteamWorld.AddUser(3, "Client");
		SteamWorld.JoinLobby(client, lobby);
		Send(client, L(ELobbyPacketType.FirstCommChat, "nope"));
		// The host needs a couple of frames to read the packet and reply.
		Game.Frames(2);
		Assert.Equal(new[] { L(ELobbyPacketType.IncorrectPassword) }, Taken(client));
		Send(client, L(ELobbyPacketType.FirstCommChat, "secret"));
		Game.Frames(2);
		Assert.Equal(new[] { L(ELobbyPacketType.InitialCommunication) }, Taken(client));
		SteamWorld.LeaveLobby(client, lobby);
		Game.Type("click GutterBack");
		Run.ToScene("NetworkSearchGame");
		Assert.False(NetworkHQ.InLobby || NetworkHQ.IsHost);
		// Leaving the lobby as host must empty it, because the client had already left.
		Assert.Equal(0, Mm.GetNumLobbyMembers(lobby));
		Game.Type("click GutterBack");
		Run.ToScene("NetworkEntryPoint");
		Assert.Empty(PlayerLoop.exceptions);
	}

	/// <summary>
	/// Lobby packet text: "L", the enum's integer, "^", then the arguments joined by "^". With no
	/// arguments the text ends in "^". For a type of value 5, L(t) is "L5^" and L(t, "pw") is
	/// "L5^pw". The tests rely on this, since the bare form works as a prefix that matches any
	/// packet of that type.
	/// </summary>
	static string L(ELobbyPacketType type, params object[] args) {
		return "L" + (int)type + "^" + string.Join("^", args);
	}

	/// <summary>
	/// Only active rows count. Rows outside the current page are inactive, so the length is the
	/// size of the visible page.
	/// </summary>
	static GameLobbyInfo[] Rows() {
		return Object.FindObjectsOfType<GameLobbyInfo>().Where(r => r.gameObject.activeInHierarchy).ToArray();
	}

	static void ToBrowser() {
		ToNetworkMenu();
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Run.ToScene("NetworkSearchGame");
		Game.Frames(20);
	}

	[Fact]
	public void FindGameAsksPasswordRefusesWrongOneAndJoinsHost() {
		var host = SteamWorld.AddUser(2, "Remote");
		ToBrowser();
		var lobby = RemoteLobby(host, "Duel", "pw");
		Keys(KeyCode.F5);
		Game.Frames(20);
		var row = Assert.Single(Rows());
		Assert.Equal(new[] { "Duel", "Remote", "1/4", "Gameshow\nStageBoss" }, new[] { row._gameName, row._hostName, row._playerLabel, row._mapName }.Select(l => l.mainText.text));
		Assert.True(row.lockSprite.activeSelf);
		Keys(KeyCode.Return);
		Text("nope");
		Keys(KeyCode.Return);
		Game.Frames(5);
		// Joining happens before the password is checked, so the lobby briefly holds 2 members.
		Assert.Equal(2, Mm.GetNumLobbyMembers(lobby));
		Assert.Contains(L(ELobbyPacketType.FirstCommChat, "nope"), Taken(host));
		Send(host, L(ELobbyPacketType.IncorrectPassword));
		Game.Frames(2);
		var prompt = Object.FindObjectOfType<PassswordPrompter>();
		Assert.Equal("Incorrect password", prompt.statusField.text);
		// After IncorrectPassword the client must leave the lobby again.
		Assert.Equal(1, Mm.GetNumLobbyMembers(lobby));
		Game.Frames(100);
		Assert.Equal("", prompt.statusField.text);
		// While the prompt waits for a new password, nothing more may go to the host.
		Assert.Empty(Taken(host));
		Text("pw");
		Keys(KeyCode.Return);
		Game.Frames(5);
		Assert.Equal(2, Mm.GetNumLobbyMembers(lobby));
		Assert.Contains(L(ELobbyPacketType.FirstCommChat, "pw"), Taken(host));
		Send(host, L(ELobbyPacketType.InitialCommunication));
		Run.ToScene("NetworkLobby");
		// Any FirstCommChat still queued is filtered out by its bare prefix. What remains must be
		// exactly the confirmation that carries the local SteamID.
		Assert.Equal(new[] { L(ELobbyPacketType.ClientConfirmHostConnect, SteamWorld.LocalUser) }, Taken(host).Where(p => !p.StartsWith(L(ELobbyPacketType.FirstCommChat))));
		Assert.Equal(host, NetworkHQ.instance.GetHost());
		Assert.False(NetworkHQ.IsHost);
		// A packet whose type is not a number comes before the valid ones. The later packets must
		// still be handled, and the final check allows no exceptions.
		Send(host, "Lx^1");
		Send(host, L(ELobbyPacketType.SetNetworkID, 1));
		Send(host, L(ELobbyPacketType.HostSyncGameID, "g7"));
		Send(host, L(ELobbyPacketType.SignalStartGame));
		Run.ToScene("NetworkGame");
		Assert.Equal(1, NetworkHQ.NetworkPlayerIndex);
		Assert.Equal("g7", NetworkHQ.CurrentGameID);
		Assert.Empty(PlayerLoop.exceptions);
	}

	/// <summary>
	/// Shortest way to host: enter a game name and create the lobby. Returns the new lobby.
	/// </summary>
	static SteamID HostLobby() {
		ToNetworkMenu();
		Keys(KeyCode.Return);
		Run.ToScene("NetworkHostGame");
		Keys(KeyCode.Return);
		Text("Fiesta");
		Keys(KeyCode.Return, KeyCode.UpArrow, KeyCode.Return);
		Run.ToScene("NetworkLobby");
		return CentralHQ.SteamActiveLobby;
	}

	[Fact]
	public void LobbyHandshakeGivesNetworkIdAndGameIdThenHostStartsGame() {
		var client = SteamWorld.AddUser(3, "Client");
		var lobby = HostLobby();
		Assert.Equal(ChatRoomEnterResponse.Success, SteamWorld.JoinLobby(client, lobby));
		var check = NetworkHQ.instance.GetComponent<P2PPacketCheck>();
		// With packet checking off the host must not answer. The packet must wait, not be lost:
		// once checking is back on, the reply arrives.
		check.CheckForPackets = false;
		// No password argument. The lobby has no password, so the handshake must still succeed.
		Send(client, L(ELobbyPacketType.FirstCommChat));
		Game.Frames(2);
		Assert.Empty(Taken(client));
		check.CheckForPackets = true;
		Game.Frames(2);
		Assert.Equal(new[] { L(ELobbyPacketType.InitialCommunication) }, Taken(client));
		Send(client, L(ELobbyPacketType.ClientConfirmHostConnect, client));
		Game.Frames(2);
		// The game ID comes before the network ID. The joining client gets index 1, because the
		// host is 0.
		Assert.Equal(new[] { L(ELobbyPacketType.HostSyncGameID, NetworkHQ.CurrentGameID), L(ELobbyPacketType.SetNetworkID, 1) }, Taken(client));
		// Game IDs start with the lobby's 64-bit ID and a dash.
		Assert.StartsWith(lobby.AsUInt64 + "-", NetworkHQ.CurrentGameID);
		Assert.Equal("2/2 players ready", Object.FindObjectOfType<NetworkSteamLobby>().StatusLabel.text);
		Keys(KeyCode.Return);
		Run.ToScene("NetworkGame");
		Assert.Equal(new[] { L(ELobbyPacketType.SignalStartGame) }, Taken(client));
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void ClientThatCancelsCharacterSelectThenHostsKeepsItsLobbyWhenTheFormerHostLeavesIt() {
		var other = SteamWorld.AddUser(2, "Remote");
		ToBrowser();
		RemoteLobby(other, "Coop");
		ToClientCharacterSelect(other);
		Game.Frames(10);
		Keys(KeyCode.Escape);
		Run.ToScene("NetworkEntryPoint");
		Keys(KeyCode.Return);
		Run.ToScene("NetworkHostGame");
		Keys(KeyCode.Return);
		Text("Fiesta");
		Keys(KeyCode.Return, KeyCode.UpArrow, KeyCode.Return);
		Run.ToScene("NetworkLobby");
		var lobby = CentralHQ.SteamActiveLobby;
		SteamWorld.JoinLobby(other, lobby);
		Send(other, L(ELobbyPacketType.ClientConfirmHostConnect, other));
		Game.Frames(2);
		Keys(KeyCode.Return);
		Run.ToScene("NetworkGame");
		SteamWorld.LeaveLobby(other, lobby);
		Game.Frames(5);
		// The new host stays in its game when the other user, its former host, leaves. Only the
		// host remains in the lobby.
		Assert.Equal("NetworkGame", Application.loadedLevelName);
		Assert.Equal(1, Mm.GetNumLobbyMembers(lobby));
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void BrowserPagesPastFourLobbiesAndJoinsStartupInvite() {
		// Host IDs 10 to 15, so the lobbies are named Game10 to Game15.
		var hosts = Enumerable.Range(0, 6).Select(i => SteamWorld.AddUser(10UL + (ulong)i, "Host" + i)).ToArray();
		ToBrowser();
		var lobbies = hosts.Select(h => RemoteLobby(h, "Game" + h.AsUInt64)).ToArray();
		Keys(KeyCode.F5);
		Game.Frames(20);
		Assert.Equal(4, Rows().Length);
		// Five downs from the first row pass the four rows of page one. The cursor lands on the
		// second row of page two, Game15, which is lobbies[5].
		Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
		// Sorted because the order of the rows on the page is not fixed.
		Assert.Equal(new[] { "Game14", "Game15" }, Rows().Select(r => r._gameName.mainText.text).OrderBy(n => n));
		Keys(KeyCode.Return);
		Game.Frames(5);
		Assert.Equal(2, Mm.GetNumLobbyMembers(lobbies[5]));
		Assert.Contains(L(ELobbyPacketType.FirstCommChat), Taken(hosts[5]));
		Assert.Empty(PlayerLoop.exceptions);

		ToNetworkMenu();
		// The invite must be joined as soon as the search scene opens, and the flag must then be
		// cleared so it is used only once.
		var invite = RemoteLobby(hosts[2], "Invite", "pw");
		GameSettings.StartupGameInvite = true;
		GameSettings.InviteSteamID = invite;
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Run.ToScene("NetworkSearchGame");
		Assert.Equal(2, Mm.GetNumLobbyMembers(invite));
		Assert.Contains(L(ELobbyPacketType.FirstCommChat), Taken(hosts[2]));
		Assert.False(GameSettings.StartupGameInvite);
	}

	[Fact]
	public void HostWizardRefusesMissingNameOrPassword() {
		ToNetworkMenu();
		Keys(KeyCode.Return);
		Run.ToScene("NetworkHostGame");
		var wizard = Object.FindObjectOfType<HostGameWizard>();
		Keys(KeyCode.UpArrow, KeyCode.Return);
		// The exact text includes a trailing newline.
		Assert.Equal("Please enter a game name\n", wizard._errorLabel.text);
		Keys(KeyCode.UpArrow, KeyCode.Return, KeyCode.RightArrow, KeyCode.Return);
		Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Return);
		Text("Solo");
		Keys(KeyCode.Return, KeyCode.UpArrow, KeyCode.Return);
		Assert.Equal("Error: Password enabled, but no password has been set", wizard._errorLabel.text);
		// A refused wizard must not create a lobby.
		Assert.Equal(SteamID.Invalid, CentralHQ.SteamActiveLobby);
		Game.Frames(160);
		Assert.False(wizard._errorLabel.renderer.enabled);
		Assert.Equal("NetworkHostGame", Application.loadedLevelName);
		Game.Type("click GutterBack");
		Run.ToScene("NetworkEntryPoint");
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void BrowserRefusesStartedClosedAndFullLobbies() {
		var hosts = Enumerable.Range(0, 6).Select(i => SteamWorld.AddUser(20UL + (ulong)i, "Host" + i)).ToArray();
		ToBrowser();
		var lobbies = hosts.Take(3).Select(h => RemoteLobby(h, "Game" + h.AsUInt64)).ToArray();
		// Rows come in creation order: started game first, then the one with no open slots, then
		// the one that is full.
		SteamWorld.SetLobbyData(hosts[0], lobbies[0], "CurrentLobbyState", "InGame");
		SteamWorld.SetLobbyData(hosts[1], lobbies[1], "OpenSlots", "0");
		Keys(KeyCode.F5);
		Game.Frames(20);
		var status = Object.FindObjectOfType<NetworkLobbyController>().JoinStatusLabel;
		Keys(KeyCode.Return);
		Assert.Equal("Unable to join game as\nits already started", status.DisplayMessage.text);
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("There are no available slots in the game", status.DisplayMessage.text);
		// Three more members plus the owner fill all 4 slots. OpenSlots still says "3", so "full"
		// must come from the member count.
		foreach (var h in hosts.Skip(3)) SteamWorld.JoinLobby(h, lobbies[2]);
		Keys(KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("Lobby is Full", status.DisplayMessage.text);
		// The browser must never have joined any of these lobbies, in any of the 4 member slots.
		Assert.All(lobbies, l => Assert.DoesNotContain(SteamWorld.LocalUser, Enumerable.Range(0, 4).Select(i => Mm.GetLobbyMemberByIndex(l, i))));
		Assert.Equal("NetworkSearchGame", Application.loadedLevelName);
		Assert.Empty(PlayerLoop.exceptions);
	}
	/// <summary>
	/// Gameplay packet text, built like L but with the prefix "G".
	/// </summary>
	static string G(EGameplayPacketType type, params object[] args) {
		return "G" + (int)type + "^" + string.Join("^", args);
	}

	/// <summary>
	/// Polls for up to 600 frames and returns the first packet that starts with the prefix, or
	/// null. Each poll takes every queued packet, so packets that don't match are discarded.
	/// </summary>
	static string Got(SteamID to, string packet, int frames = 600) {
		for (int i = 0; i < frames; i++) {
			var found = Taken(to).FirstOrDefault(p => p.StartsWith(packet));
			if (found != null) return found;
			PlayerLoop.Frame();
		}
		return null;
	}

	/// <summary>
	/// Runs exactly 60 frames and returns every matching packet. A count of 15 means one packet
	/// every 4 frames.
	/// </summary>
	static string[] Sent(SteamID to, string packet) {
		return Enumerable.Range(0, 60).SelectMany(i => { PlayerLoop.Frame(); return Taken(to); }).Where(p => p.StartsWith(packet)).ToArray();
	}

	/// <summary>
	/// Joins the first listed lobby and plays the host's side of the handshake. The local player
	/// becomes network index 1.
	/// </summary>
	static void ToClientCharacterSelect(SteamID host) {
		Keys(KeyCode.F5);
		Game.Frames(20);
		Keys(KeyCode.Return);
		Send(host, L(ELobbyPacketType.InitialCommunication));
		Run.ToScene("NetworkLobby");
		Send(host, L(ELobbyPacketType.SetNetworkID, 1));
		Send(host, L(ELobbyPacketType.SignalStartGame));
		Run.ToScene("NetworkGame");
	}

	static SteamID ClientInGame(SteamID host, SteamID lobby) {
		ToClientCharacterSelect(host);
		Send(host, L(ELobbyPacketType.RemoveJoinManager));
		// The client must answer map data with ClientMapLoaded, and the spawn signal with
		// PlayersSpawnedAndReady.
		Send(host, G(EGameplayPacketType.MapGenerationData, "4242#n89g43ig48g"));
		Assert.NotNull(Got(host, G(EGameplayPacketType.ClientMapLoaded)));
		// One entry per player, separated by "@". The second entry is the local player, index 1.
		Send(host, G(EGameplayPacketType.SignalSpawnPlayers, "0,0,1,2@1,0,1,2"));
		Assert.NotNull(Got(host, G(EGameplayPacketType.PlayersSpawnedAndReady)));
		Assert.Equal(2, NetworkHQ.NetworkPlayers.Count);
		Assert.Same(NetworkHQ.NetworkPlayers[1], NetworkHQ.LocalPlayer);
		Send(host, G(EGameplayPacketType.SignalStartGameplay));
		return lobby;
	}

	[Fact]
	public void InGameClientFollowsHostsMapPlayersEnemiesPickupsAndLeavesWithHost() {
		var host = SteamWorld.AddUser(2, "Remote");
		ToBrowser();
		var lobby = RemoteLobby(host, "Coop");
		// Theme and stage are set before joining, so the client builds this level.
		SteamWorld.SetLobbyData(host, lobby, "LevelTheme", "1");
		SteamWorld.SetLobbyData(host, lobby, "LevelStage", "2");
		ClientInGame(host, lobby);
		Send(host, G(EGameplayPacketType.WeatherLightingSetup, "rain", 0));
		// Pairs of an enemy kind number on the wire and the component class that must be spawned
		// for it.
		var kinds = new[] { (0, typeof(Enemy)), (6, typeof(Enemy)), (14, typeof(GhostEnemy)), (17, typeof(ZombieEnemy)), (25, typeof(DroneEnemy)) };
		for (int i = 0; i < kinds.Length; i++)
			Send(host, G(EGameplayPacketType.EnemySpawned, 3 + i, 4, kinds[i].Item1, "e" + (i + 1), 0, 0));
		Send(host, G(EGameplayPacketType.PowerupSpawned, 1, 2, 0, 0, 0, 0, "p1"));
		Game.Frames(8);
		Assert.True(NetworkHQ.GameStarted);
		Assert.Contains(GameDirector.GameCamera.transform.Cast<Transform>(), t => t.name.Contains("Rain_A_Loop"));
		for (int i = 0; i < kinds.Length; i++) {
			var spawned = NetworkHQ.NetworkEnemies["e" + (i + 1)];
			Assert.Equal((kinds[i].Item2, EPawnState.Alive, 3f + i, 4f), (spawned.GetType(), spawned.PawnState, spawned.transform.position.x, spawned.transform.position.y));
		}
		Assert.True(NetworkHQ.NetworkPickups["p1"].gameObject.activeSelf);
		Send(host, G(EGameplayPacketType.SignalPauseGameplay));
		Game.Frames(2);
		// A pause started by the host must not be undone by the client's own input. Only
		// SignalResumeGameplay ends it.
		Game.Press(KeyCode.Return);
		Assert.True(GameDirector.GamePaused);
		Send(host, G(EGameplayPacketType.SignalResumeGameplay));
		Game.Frames(2);
		Assert.False(GameDirector.GamePaused);
		Assert.Null(Object.FindObjectOfType<PauseMenu>());
		int bullets = Object.FindObjectsOfType<Bullet>().Length;
		Send(host, G(EGameplayPacketType.BulletSpawned, 1, "e1", 3, 4, false, 0, 0, 0, -1, 0));
		Game.Frames(3);
		Assert.Equal(bullets + 1, Object.FindObjectsOfType<Bullet>().Length);
		Send(host, G(EGameplayPacketType.PowerupCollected, 0, "p1"));
		Send(host, G(EGameplayPacketType.EnemyKilled, "e1", 1));
		Game.Frames(3);
		Assert.False(NetworkHQ.NetworkEnemies.ContainsKey("e1"));
		Assert.False(NetworkHQ.NetworkPickups.ContainsKey("p1"));
		SteamWorld.LeaveLobby(host, lobby);
		// When the host leaves, the client must go back to the browser.
		Run.ToScene("NetworkSearchGame");
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void InGameHostSyncsCharacterChoicesMapAndPlayersTakesClientReportsAndDropsLeavingClient() {
		var lobby = HostLobby();
		var client = SteamWorld.AddUser(3, "Client");
		SteamWorld.JoinLobby(client, lobby);
		Send(client, L(ELobbyPacketType.ClientConfirmHostConnect, client));
		Game.Frames(2);
		Keys(KeyCode.Return);
		Run.ToScene("NetworkGame");
		Game.Frames(10);
		foreach (var choice in new[] { "CharConfirm^2", "AConfirm^0", "B^2", "BConfirm^0", "ConfirmWeaponChoices^-1" })
			Send(client, L(ELobbyPacketType.ReportSelectionChoiceChanged, 1, choice));
		Assert.NotNull(Got(client, L(ELobbyPacketType.SelectionChoiceChanged, 1, "CharConfirm", 2)));
		Keys(KeyCode.Return, KeyCode.Return);
		Assert.NotNull(Got(client, L(ELobbyPacketType.SelectionChoiceChanged, 0, "AConfirm", 2)));
		for (int i = 0; i < 3; i++) Game.Press(KeyCode.Return);
		Assert.NotNull(Got(client, L(ELobbyPacketType.StartJoinCountdown)));
		Assert.NotNull(Got(client, G(EGameplayPacketType.MapGenerationData, "")));
		Send(client, G(EGameplayPacketType.ClientMapLoaded));
		Assert.Equal(G(EGameplayPacketType.SignalSpawnPlayers, "0,0,2,3@2,0,2,3"), Got(client, G(EGameplayPacketType.SignalSpawnPlayers, "")));
		Assert.Equal(2, NetworkHQ.NetworkPlayers.Count);
		Send(client, G(EGameplayPacketType.PlayersSpawnedAndReady));
		Assert.NotNull(Got(client, G(EGameplayPacketType.SignalStartGameplay)));
		// The lobby must show InGame so the browser refuses new joins.
		Assert.Equal("InGame", Mm.GetLobbyData(lobby, "CurrentLobbyState"));
		// Presses Return every 30 frames to get through the intro until gameplay starts, for at
		// most 6000 frames.
		for (int i = 0; i < 6000 && !GameDirector.GameActive; i++) {
			if (i % 30 == 0) Input.Press(KeyCode.Return);
			PlayerLoop.Frame();
		}
		Taken(client);
		var culture = CultureInfo.CurrentCulture;
		// Under a culture with a decimal comma, the forwarded update must still read "5.5". The
		// old culture is restored in finally so later tests are not affected.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		string[] updates;
		try {
			Send(client, G(EGameplayPacketType.ClientReportPositionAndRotation, 1, 5.5f, 6, 0));
			updates = Sent(client, G(EGameplayPacketType.PlayerPosRotUpdate, ""));
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
		Assert.Equal(15, updates.Length);
		Assert.EndsWith(",1|5.5|6", updates.Last());
		var remote = NetworkHQ.NetworkPlayers[1];
		var me = NetworkHQ.LocalPlayer;
		// Damage this large downs the host's own player, so the client's revive has someone to
		// revive.
		me.SendMessage("TakeDamage", new DamageData(10000, 0, 0, null, me.transform.position, 0));
		Send(client, G(EGameplayPacketType.ClientReportStartRevive, 1, 0));
		Assert.NotNull(Got(client, G(EGameplayPacketType.StartRevive, 1, 0)));
		Assert.NotNull(Got(client, G(EGameplayPacketType.PlayerRevived, 0)));
		Assert.Equal(EPawnState.Alive, me.PawnState);
		var gun = remote.ActiveWeapon;
		var objective = NetworkHQ.NetworkObjectives.Values.First(t => t.name.EndsWith("_Objective_Radio"));
		// A pooled pickup only gets the UniqueID the packet refers to after InitPickup.
		var pickup = GameDirector.PickupPool.RequestObject();
		pickup.InitPickup();
		Send(client, G(EGameplayPacketType.ClientReportObjRadioTowerStart, objective.UniqueID, 1));
		Send(client, G(EGameplayPacketType.PowerupCollected, 1, pickup.UniqueID));
		Send(client, G(EGameplayPacketType.ClientReportAction, 1, (int)EPlayerAction.SwapWeapon));
		Game.Frames(3);
		Assert.True(MasterAudio.played.Contains("radiomast_alarm"));
		Assert.False(pickup.gameObject.activeSelf);
		Assert.NotSame(gun, remote.ActiveWeapon);
		Send(client, G(EGameplayPacketType.ClientReportObjRadioTowerComplete, objective.UniqueID, 1));
		Send(client, G(EGameplayPacketType.ClientBulletSpawned, 0, 1, 1, 2, false, 0, 0, 0, 0, 0));
		Game.Frames(2);
		Assert.Same(objective.gameObject, ObjectiveManager.instance.LastObjectiveDestroyed);
		Assert.Equal(1, remote.ShotsFired);
		SteamWorld.LeaveLobby(client, lobby);
		Game.Frames(3);
		// Unity objects compare as false once destroyed, so this checks that the leaving client's
		// player was removed.
		Assert.False(remote);
		Assert.Null(GameDirector.PlayerList[1]);
		Assert.Equal("Client has left the mission", Object.FindObjectOfType<NewsTicker>().NewsLabel.text);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void InGameClientFollowsHostsBulletsObjectivesResultsNextStageAndBossAndReportsItsShots() {
		var host = SteamWorld.AddUser(2, "Remote");
		ToBrowser();
		var lobby = RemoteLobby(host, "Coop");
		SteamWorld.SetLobbyData(host, lobby, "LevelStage", "0");
		ClientInGame(host, lobby);
		Send(host, G(EGameplayPacketType.SkipEntireConversation, "intro"));
		Game.Frames(30);
		Assert.True(GameDirector.GameActive);
		Game.Press(KeyCode.A);
		// Read after the key press, so every report must end with this aim value.
		int aim = NetworkHQ.LocalPlayer.AimDirection;
		Taken(host);
		// The "" argument leaves a trailing "^", which matches every position report from player
		// 1.
		var sent = Sent(host, G(EGameplayPacketType.ClientReportPositionAndRotation, 1, ""));
		Assert.Equal(15, sent.Length);
		Assert.NotEqual(0, aim);
		Assert.All(sent, p => Assert.EndsWith("^" + aim, p));
		var downed = NetworkHQ.NetworkPlayers[0];
		Send(host, G(EGameplayPacketType.PlayerNeedRevive, 0));
		Game.Frames(2);
		// The local player must be on the downed player for holding E to start a revive. Releasing
		// E must send the stop.
		NetworkHQ.LocalPlayer.ForcePosition(downed.transform.position);
		Input.Hold(KeyCode.E, true);
		Assert.NotNull(Got(host, G(EGameplayPacketType.ClientReportStartRevive, 1, 0)));
		Input.Hold(KeyCode.E, false);
		Assert.NotNull(Got(host, G(EGameplayPacketType.ClientReportStopRevive, 1, 0)));
		Send(host, G(EGameplayPacketType.PlayerRevived, 0));
		Game.Frames(2);
		Assert.Equal(EPawnState.Alive, downed.PawnState);
		var radio = NetworkHQ.NetworkObjectives.Values.First(t => t.name.EndsWith("_Objective_Radio"));
		var hut = NetworkHQ.NetworkObjectives.Values.First(t => !t.name.EndsWith("_Objective_Radio"));
		int bullets = Object.FindObjectsOfType<Bullet>().Length;
		Send(host, G(EGameplayPacketType.BulletSpawned, 0, 0, 3, 4, false, 2, 0, 0, 0, 0));
		Send(host, G(EGameplayPacketType.ObjRadioTowerStart, radio.UniqueID));
		Game.Frames(3);
		Assert.Equal(bullets + 1, Object.FindObjectsOfType<Bullet>().Length);
		// Bullets from the host are counted as shots of the shooting player, player 0 here.
		Assert.Equal(1, NetworkHQ.NetworkPlayers[0].ShotsFired);
		Assert.True(radio.ObjectiveActive && MasterAudio.played.Contains("radiomast_alarm"));
		int left = ObjectiveManager.instance.ObjectivesRemaining;
		Send(host, G(EGameplayPacketType.ObjRadioTowerComplete, radio.UniqueID));
		Send(host, G(EGameplayPacketType.ObjectiveDestroyed, radio.UniqueID));
		Send(host, G(EGameplayPacketType.ObjectiveHealthUpdate, hut.UniqueID, 0));
		Send(host, G(EGameplayPacketType.ObjectiveDestroyed, hut.UniqueID));
		Send(host, G(EGameplayPacketType.ObjectiveComplete));
		Send(host, G(EGameplayPacketType.ObjectiveComplete));
		Game.Frames(6);
		Assert.False(radio.ObjectiveActive);
		Assert.Equal("TF_Gameshow_Objective_Uplink_Destroyed", hut.GetComponent<tk2dSprite>().CurrentSprite.name);
		// Destroying the radio tower and the other objective must lower the count by exactly 2.
		Assert.Equal(left - 2, ObjectiveManager.instance.ObjectivesRemaining);
		Game.Press(KeyCode.Space);
		Assert.NotNull(Got(host, G(EGameplayPacketType.ClientBulletSpawned, 0, 1, "")));
		Send(host, G(EGameplayPacketType.MissionComplete));
		Send(host, G(EGameplayPacketType.SkipEntireConversation, "outro"));
		Game.Frames(120);
		Send(host, G(EGameplayPacketType.MissionResults, 1, "01:02", 7, "0,0,5,2,0,300,40@1,0,1,0,1,100,0"));
		Game.Frames(3);
		var splash = Assert.Single(Object.FindObjectsOfType<MissionStatusSplash>());
		Assert.Equal(new[] { "MISSION COMPLETE", "TIME 01:02", "400 POINTS  7 DECADES OF RELEVANCE", "WAITING FOR HOST" },
			new[] { splash.lblTitle, splash.lblTime, splash.lblScore, splash.lblOptions }.Select(l => l.text));
		Assert.Equal(("P2", "2ND"), (splash.ResultGroups[1].PlayerIndexSprite.spriteName, splash.ResultGroups[1].PlayerPositionSprite.spriteName));

		SteamWorld.SetLobbyData(host, lobby, "LevelTheme", "3");
		SteamWorld.SetLobbyData(host, lobby, "LevelStage", "3");
		Send(host, G(EGameplayPacketType.SignalWorldTransition));
		Send(host, G(EGameplayPacketType.MapGenerationData, "77#n89g43ig48g"));
		Assert.NotNull(Got(host, G(EGameplayPacketType.ClientMapLoaded)));
		// A world transition must close the results splash.
		Assert.Empty(Object.FindObjectsOfType<MissionStatusSplash>());
		Send(host, G(EGameplayPacketType.SignalSpawnPlayers, "0,0,1,2@1,0,1,2"));
		Send(host, G(EGameplayPacketType.SignalStartGameplay));
		Send(host, G(EGameplayPacketType.BossSpawned, "OldRamishar"));
		Game.Frames(120);
		Send(host, G(EGameplayPacketType.SkipEntireConversation, "intro"));
		Game.Frames(30);
		var boss = Assert.Single(Object.FindObjectsOfType<BossOldRamishar>());
		Assert.Same(boss, NetworkHQ.BossList["B0"]);
		bullets = Object.FindObjectsOfType<Bullet>().Length;
		Send(host, G(EGameplayPacketType.BulletSpawned, 2, "B0", 5, 6, false, 2, 0, 0, 0, -1));
		// Health at a quarter of base must scale the boss bar to 0.25. BaseHealth / 4 is integer
		// division, so the check allows 2 decimal places.
		Send(host, G(EGameplayPacketType.BossNetworkPacket, "B0", (int)EBossNetworkAction.BossHealthUpdate, CentralHQ.BossList[boss.bossConfigName].BaseHealth / 4));
		Game.Frames(3);
		Assert.Equal(bullets + 1, Object.FindObjectsOfType<Bullet>().Length);
		Assert.Equal(0.25f, GameDirector.instance._bossUIHP.transform.localScale.x, 2);
		Send(host, G(EGameplayPacketType.BossNetworkPacket, "B0", (int)EBossNetworkAction.BossDeath));
		Game.Frames(3);
		Assert.Null(boss.rigidbody);
		// The ID "B0" is used again for the next boss once the first one has died.
		Send(host, G(EGameplayPacketType.BossSpawned, "Gordon"));
		Game.Frames(3);
		var gordon = Assert.Single(Object.FindObjectsOfType<BossGordon>());
		Send(host, G(EGameplayPacketType.BossNetworkPacket, "B0", (int)EBossNetworkAction.Custom, "StartDash"));
		Game.Frames(2);
		var dash = gordon.GetComponentsInChildren<Transform>().Single(t => t.name.Contains("Gordon_Dash_A")).gameObject;
		Send(host, G(EGameplayPacketType.BossNetworkPacket, "B0", (int)EBossNetworkAction.Custom, "EndDash"));
		Game.Frames(2);
		// The dash effect must be destroyed, which Unity's == null detects.
		Assert.True(dash == null && MasterAudio.played.Contains("gordon_knife_swipe"));
		Assert.Empty(PlayerLoop.exceptions);
	}
}
