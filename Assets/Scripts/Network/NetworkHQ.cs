/*
 * Hub for Steam peer-to-peer traffic, kept alive across scenes. A packet is UTF-8 text: a kind
 * letter ('L' for lobby, 'G' for gameplay), the numeric type, then '^'-separated arguments.
 * HandlePacket parses this header and passes the type to the lobby or gameplay handler. The host
 * sends to every lobby member, clients send only to the host, and during play Update sends
 * positions SendRate times a second. Static registries map string ids to players, enemies, tiles,
 * pickups, bosses and choppers so packets can address them; LobbyJoined and SoftReset clear them
 * between games.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using P2PPacketSniffer;
using UnityEngine;

/// <summary>
/// P2PPacketCheck is required because Awake subscribes HandlePacket to its OnP2PPacketReceived
/// event.
/// </summary>
[RequireComponent(typeof(P2PPacketCheck))]
public class NetworkHQ : MonoBehaviour {
	/// <summary>
	/// Separates the header from the data and also splits the data fields, so an argument
	/// containing '^' arrives as extra fields.
	/// </summary>
	public const char PacketDelimiter = '^';
	/// <summary>
	/// Position sends per second; at 15, each send waits about 0.067 seconds.
	/// </summary>
	public static float SendRate = 15f;

	public static bool IsHost;
	public static bool InLobby;
	public static bool GameStarted;
	public static bool IsJoiningGame;
	public static int NetworkPlayerIndex;
	public static string CurrentGameID = string.Empty;
	public static SteamID ActiveLobbyRef = SteamID.Invalid;
	public static int SceneLoadedCount;
	public static int ClientMapLoadedCount;

	public static PlayerController LocalPlayer;
	public static GameObject MapParentReference;
	/// <summary>
	/// Indexed by network player index; gaps stay null until AddPlayer fills them.
	/// </summary>
	public static List<PlayerController> NetworkPlayers = new List<PlayerController>();
	public static Dictionary<string, Enemy> NetworkEnemies = new Dictionary<string, Enemy>();
	public static Dictionary<string, ZombieEnemy> NetworkZombies = new Dictionary<string, ZombieEnemy>();
	public static Dictionary<string, Tile> NetworkTiles = new Dictionary<string, Tile>();
	public static Dictionary<string, Tile> NetworkObjectives = new Dictionary<string, Tile>();
	public static Dictionary<string, Pickup> NetworkPickups = new Dictionary<string, Pickup>();
	public static Dictionary<string, EnemyBoss> BossList = new Dictionary<string, EnemyBoss>();
	public static Dictionary<string, ChopperEnemy> ChopperList = new Dictionary<string, ChopperEnemy>();

	public PlayerJoinManager ActiveJoinManager;

	private static NetworkHQ _instance;
	private Steam steamSDK { get { return Steam.Instance; } }
	private LobbyPacketHandler lobbyHandler;
	private GameplayPacketHandler gameplayHandler;
	private SteamID hostUser = SteamID.Invalid;
	/// <summary>
	/// Keyed by SteamID string and used to find the controller to destroy when a member leaves.
	/// </summary>
	private Dictionary<string, PlayerController> playersBySteamID = new Dictionary<string, PlayerController>();
	/// <summary>
	/// SteamID strings of users whose map has loaded; the Contains check means each user counts
	/// once.
	/// </summary>
	private List<string> mapLoadedUsers = new List<string>();
	private int workshopUsersComplete;
	private int readyCount;
	private float sendTimer;

	public static NetworkHQ instance {
		get {
			// Creates the GameObject on first access; Awake runs inside AddComponent and sets
			// _instance before the getter returns it.
			if (_instance == null) {
				new GameObject("NetworkHQ").AddComponent<NetworkHQ>();
			}
			return _instance;
		}
	}

	public static NetworkSteamLobby NetworkSteamLobby {
		get { return global::NetworkSteamLobby.instance; }
	}

	public static int PlayerCount {
		// At least 1, so counts still compare against one player when the lobby reports zero
		// members.
		get { return Mathf.Max(1, Steam.Instance.Matchmaking.GetNumLobbyMembers(ActiveLobbyRef)); }
	}

	void Awake() {
		// A duplicate from a reloaded scene destroys itself, so the first hub and its event hookup
		// remain.
		if (_instance != null && _instance != this) {
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
		lobbyHandler = new LobbyPacketHandler();
		gameplayHandler = new GameplayPacketHandler();
		GetComponent<P2PPacketCheck>().OnP2PPacketReceived += HandlePacket;
	}

	void OnDestroy() {
		// Only the active hub clears the shared flags, so destroying a duplicate leaves them
		// alone.
		if (_instance == this) {
			_instance = null;
			IsHost = false;
			InLobby = false;
			GameStarted = false;
			IsJoiningGame = false;
		}
	}

	void Update() {
		if (CentralHQ.IsOnlineGame && GameStarted) {
			sendTimer += Time.deltaTime;
			// The timer resets to zero instead of subtracting, so leftover time is dropped and the
			// real rate can fall slightly below SendRate.
			if (sendTimer >= 1f / SendRate) {
				sendTimer = 0f;
				SendPositions();
			}
		}
	}

	/// <summary>
	/// Example: "G12^a^b" has code 12 between the letter and the first '^' and data "a^b". A packet
	/// with no '^', or no characters between the letter and the '^', is logged and dropped. Any
	/// letter other than 'L' is handled as gameplay.
	/// </summary>
	private void HandlePacket(SteamID sender, byte[] message, int channel) {
		string packet = Encoding.UTF8.GetString(message);
		int split = packet.IndexOf(PacketDelimiter);
		int code;
		if (packet.Length < 2 || split < 2 || !int.TryParse(packet.Substring(1, split - 1), out code)) {
			Debug.LogError("Malformed packet from " + sender + ": " + packet);
			return;
		}
		string data = packet.Substring(split + 1);
		if (packet[0] == 'L') {
			lobbyHandler.HandlePacket((ELobbyPacketType)code, data, sender);
		} else {
			gameplayHandler.HandlePacket((EGameplayPacketType)code, data, sender);
		}
	}

	/// <summary>
	/// Kind 'G', code 3 and args {1, "x"} give "G3^1^x"; with no arguments the packet ends in '^',
	/// which still parses as empty data.
	/// </summary>
	private static string BuildPacket(char kind, int code, object[] args) {
		StringBuilder sb = new StringBuilder();
		sb.Append(kind).Append(code).Append(PacketDelimiter);
		if (args != null) {
			for (int i = 0; i < args.Length; i++) {
				if (i > 0) sb.Append(PacketDelimiter);
				sb.Append(args[i]);
			}
		}
		return sb.ToString();
	}

	private void Send(SteamID user, string packet) {
		// Skips invalid IDs and this user's own ID, so loops over all members never send to self.
		if (user == SteamID.Invalid || user == steamSDK.User.GetSteamID()) return;
		byte[] bytes = Encoding.UTF8.GetBytes(packet);
		steamSDK.Networking.SendP2PPacket(user, bytes, bytes.Length, P2PSend.Reliable, 0);
	}

	private void SendToMembers(string packet, int ignoreIndex) {
		// Only the host sends to members; on a client, SendToClients does nothing. ignoreIndex is
		// a lobby member position, or -1 to send to all, and SendToClientsAndIgnorePlayer passes a
		// player index here, so the two orders must match.
		if (!IsHost) return;
		int count = steamSDK.Matchmaking.GetNumLobbyMembers(ActiveLobbyRef);
		for (int i = 0; i < count; i++) {
			if (i != ignoreIndex) {
				Send(steamSDK.Matchmaking.GetLobbyMemberByIndex(ActiveLobbyRef, i), packet);
			}
		}
	}

	public void SendToUser(SteamID user, ELobbyPacketType type, params object[] args) {
		Send(user, BuildPacket('L', (int)type, args));
	}

	public void SendToUser(SteamID user, EGameplayPacketType type, params object[] args) {
		Send(user, BuildPacket('G', (int)type, args));
	}

	public void SendToHost(ELobbyPacketType type, params object[] args) {
		Send(hostUser, BuildPacket('L', (int)type, args));
	}

	public void SendToHost(EGameplayPacketType type, params object[] args) {
		Send(hostUser, BuildPacket('G', (int)type, args));
	}

	public void SendToClients(ELobbyPacketType type, params object[] args) {
		SendToMembers(BuildPacket('L', (int)type, args), -1);
	}

	public void SendToClients(EGameplayPacketType type, params object[] args) {
		SendToMembers(BuildPacket('G', (int)type, args), -1);
	}

	public void SendToClientsAndIgnorePlayer(int playerIndex, EGameplayPacketType type, params object[] args) {
		SendToMembers(BuildPacket('G', (int)type, args), playerIndex);
	}

	public void SendMapDataToPeers(string data) {
		SendToClients(EGameplayPacketType.MapGenerationData, data);
	}

	private void SendPositions() {
		if (!IsHost) {
			if (LocalPlayer != null) {
				Vector3 p = LocalPlayer.transform.position;
				// A client sends only its own player's index, x, y and aim direction, and sends it
				// only to the host.
				SendToHost(EGameplayPacketType.ClientReportPositionAndRotation, NetworkPlayerIndex, p.x, p.y, LocalPlayer.AimDirection);
			}
			return;
		}
		List<string> players = new List<string>();
		for (int i = 0; i < NetworkPlayers.Count; i++) {
			if (NetworkPlayers[i] != null) {
				Vector3 p = NetworkPlayers[i].transform.position;
				// Each player entry is "index|x|y" in invariant culture, such as "0|1.5|-2", and
				// entries are joined by ','.
				players.Add(i + "|" + p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}
		if (players.Count > 0) {
			SendToClients(EGameplayPacketType.PlayerPosRotUpdate, string.Join(",", players.ToArray()));
		}
		List<string> enemies = new List<string>();
		foreach (KeyValuePair<string, Enemy> e in NetworkEnemies) {
			// Choppers are left out here and sent separately with their rotation.
			if (e.Value != null && !(e.Value is ChopperEnemy)) {
				Vector3 p = e.Value.transform.position;
				enemies.Add(e.Key + "|" + p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}
		List<string> choppers = new List<string>();
		foreach (KeyValuePair<string, ChopperEnemy> c in ChopperList) {
			if (c.Value != null) {
				Vector3 p = c.Value.transform.position;
				float z = c.Value.transform.eulerAngles.z;
				// Brings the euler angle into -180 to 180, so 350 becomes -10 before the division
				// by 2.3.
				if (z > 180f) z -= 360f;
				choppers.Add(c.Key + "|" + p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + (z / 2.3f).ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}
		if (enemies.Count > 0 || choppers.Count > 0) {
			string data = string.Join(",", enemies.ToArray());
			// Enemies and choppers travel in one packet, separated by '^'; the chopper part is
			// left off when there are none.
			if (choppers.Count > 0) data += PacketDelimiter + string.Join(",", choppers.ToArray());
			SendToClients(EGameplayPacketType.EnemyPosRotUpdate, data);
		}
	}

	public void LobbyJoined() {
		// The lobby owner is the host. NetworkPlayerIndex becomes this user's position in the
		// lobby member list, so player indexes follow lobby order.
		ActiveLobbyRef = CentralHQ.SteamActiveLobby;
		CentralHQ.IsOnlineGame = true;
		InLobby = true;
		GameStarted = false;
		hostUser = steamSDK.Matchmaking.GetLobbyOwner(ActiveLobbyRef);
		SteamID me = steamSDK.User.GetSteamID();
		IsHost = hostUser == me;
		IsJoiningGame = !IsHost;
		NetworkPlayerIndex = 0;
		int count = steamSDK.Matchmaking.GetNumLobbyMembers(ActiveLobbyRef);
		for (int i = 0; i < count; i++) {
			if (steamSDK.Matchmaking.GetLobbyMemberByIndex(ActiveLobbyRef, i) == me) {
				NetworkPlayerIndex = i;
			}
		}
		if (IsHost) {
			// The host's game ID joins the lobby ID and the current tick count with a '-'.
			CurrentGameID = ActiveLobbyRef.AsUInt64 + "-" + DateTime.Now.Ticks;
		}
		// Clears registries and counters left over from any earlier game.
		SoftReset();
	}

	public void SetHost(SteamID host) {
		hostUser = host;
	}

	public SteamID GetHost() {
		return hostUser;
	}

	public bool CheckForHost() {
		// A client checks that the stored host is still a member; false means the host has left.
		if (IsHost) return true;
		int count = steamSDK.Matchmaking.GetNumLobbyMembers(ActiveLobbyRef);
		for (int i = 0; i < count; i++) {
			if (steamSDK.Matchmaking.GetLobbyMemberByIndex(ActiveLobbyRef, i) == hostUser) return true;
		}
		return false;
	}

	public void LeaveGame(string reason) {
		Debug.Log(reason);
		steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
		CentralHQ.SteamActiveLobby = SteamID.Invalid;
		CurrentGameID = string.Empty;
		InLobby = false;
		IsHost = false;
		GameStarted = false;
		Application.LoadLevel("NetworkSearchGame");
	}

	public void SoftReset() {
		SceneLoadedCount = 0;
		ClientMapLoadedCount = 0;
		readyCount = 0;
		mapLoadedUsers.Clear();
		NetworkEnemies.Clear();
		// NetworkZombies gets a new dictionary instead of being cleared, so any reference still
		// held to the old one keeps its contents.
		NetworkZombies = new Dictionary<string, ZombieEnemy>();
		NetworkTiles.Clear();
		NetworkObjectives.Clear();
		NetworkPickups.Clear();
		BossList.Clear();
		ChopperList.Clear();
	}

	public static bool EveryoneLoaded() {
		// True once scene-load reports reach the member count, with a minimum of 1.
		return SceneLoadedCount >= PlayerCount;
	}

	public void MapLoadedAndReady(SteamID user) {
		// Host only. Each user counts once by SteamID string. When all PlayerCount members are in,
		// the list is cleared and a spawn packet is sent to clients and also handled locally. The
		// packet gives each slot's character and three weapons, such as "2,5,1,0", joined by '@'.
		if (!IsHost) return;
		if (!mapLoadedUsers.Contains(user.ToString())) {
			mapLoadedUsers.Add(user.ToString());
		}
		ClientMapLoadedCount = mapLoadedUsers.Count;
		if (ClientMapLoadedCount < PlayerCount) return;
		mapLoadedUsers.Clear();
		string[] players = new string[PlayerCount];
		for (int i = 0; i < players.Length; i++) {
			// Missing choice data falls back to character 0 and all-zero weapons.
			int character = CentralHQ.CharacterChoices != null ? CentralHQ.CharacterChoices[i] : 0;
			int[,] w = CentralHQ.WeaponChoices ?? new int[4, 3];
			players[i] = character + "," + w[i, 0] + "," + w[i, 1] + "," + w[i, 2];
		}
		string data = string.Join("@", players);
		SendToClients(EGameplayPacketType.SignalSpawnPlayers, data);
		gameplayHandler.HandlePacket(EGameplayPacketType.SignalSpawnPlayers, data, user);
	}

	public void LockedAndLoaded() {
		// Each call counts one ready player; at PlayerCount the counter resets, the lobby is
		// marked InGame, and clients and the local game are told to start.
		readyCount++;
		if (readyCount < PlayerCount) return;
		readyCount = 0;
		GameStarted = true;
		steamSDK.Matchmaking.SetLobbyData(ActiveLobbyRef, "CurrentLobbyState", "InGame");
		SendToClients(EGameplayPacketType.SignalStartGameplay);
		GameDirector.instance.NWStartGame();
	}

	public void AddPlayer(PlayerController player) {
		int index = player.NetworkIndex;
		// Pads with nulls so slot 3 can be set before slots 0 to 2 exist.
		while (NetworkPlayers.Count <= index) {
			NetworkPlayers.Add(null);
		}
		NetworkPlayers[index] = player;
		// The player whose index matches this user's lobby position becomes LocalPlayer.
		if (index == NetworkPlayerIndex) {
			LocalPlayer = player;
		}
	}

	public void AssignPlayerController(string steamID, PlayerController player) {
		playersBySteamID[steamID] = player;
	}

	public void RemovePlayerAndCharacter(SteamID user) {
		PlayerController player;
		if (!playersBySteamID.TryGetValue(user.ToString(), out player)) return;
		playersBySteamID.Remove(user.ToString());
		if (player == null) return;
		// Frees the same index in NetworkPlayers and GameDirector.PlayerList, then destroys the
		// player and refreshes the camera's player set.
		int index = NetworkPlayers.IndexOf(player);
		if (index >= 0) NetworkPlayers[index] = null;
		if (GameDirector.PlayerList != null && index >= 0 && index < GameDirector.PlayerList.Length) {
			GameDirector.PlayerList[index] = null;
		}
		Destroy(player.gameObject);
		if (GameDirector.GameCamera != null) GameDirector.GameCamera.ResetPlayers();
	}

	public void CheckPlayerNetworkStates() {
		int alive = 0;
		for (int i = 0; i < NetworkPlayers.Count; i++) {
			if (NetworkPlayers[i] != null && NetworkPlayers[i].PawnState == EPawnState.Alive) alive++;
		}
		GameDirector.AlivePlayers = alive;
	}

	public void RemoveUserFromPreGame(SteamID user) {
		mapLoadedUsers.Remove(user.ToString());
		playersBySteamID.Remove(user.ToString());
		if (ActiveJoinManager != null) ActiveJoinManager.RemoveNetworkSlot(user);
	}

	public void ShowTicker(string message) {
		NewsTicker ticker = (NewsTicker)FindObjectOfType(typeof(NewsTicker));
		// Logs the message even when the scene has no NewsTicker.
		Debug.Log(message);
		if (ticker == null) return;
		ticker.gameObject.SetActive(true);
		ticker.AppendMessage(message);
	}

	public void OnTickerFinished() {
		NewsTicker ticker = (NewsTicker)FindObjectOfType(typeof(NewsTicker));
		if (ticker != null) ticker.NewsLabel.text = string.Empty;
	}

	public GamePawn FindPawn(int tag, string uid) {
		// Tag 0 is a player addressed by an index string; any other tag looks the id up among
		// enemies and returns null when it is absent.
		if (tag == 0) {
			int index = int.Parse(uid);
			return index < NetworkPlayers.Count ? NetworkPlayers[index] : null;
		}
		Enemy enemy;
		NetworkEnemies.TryGetValue(uid, out enemy);
		return enemy;
	}

	public void AddEnemy(Enemy enemy, string uid) {
		NetworkEnemies[uid] = enemy;
	}

	public void RecycleEnemy(string uid) {
		Enemy enemy;
		// Unknown ids are ignored, so repeated recycle or defeat packets for one enemy act only
		// once.
		if (!NetworkEnemies.TryGetValue(uid, out enemy)) return;
		NetworkEnemies.Remove(uid);
		if (enemy != null) GameDirector.GameCamera.RecycleEnemySpawnLocation(enemy);
	}

	public void DefeatEnemy(string uid, int combo) {
		Enemy enemy;
		if (!NetworkEnemies.TryGetValue(uid, out enemy)) return;
		NetworkEnemies.Remove(uid);
		if (enemy != null) enemy.StartDeathSequence(true);
	}

	public void WipeAllEnemies() {
		foreach (Enemy enemy in NetworkEnemies.Values) {
			if (enemy != null) Destroy(enemy.gameObject);
		}
		NetworkEnemies.Clear();
		ChopperList.Clear();
		// Resets the active enemy count to match the emptied registry.
		if (GameDirector.intervalManager != null) GameDirector.intervalManager.ActiveEnemyCount = 0;
	}

	public void SetPlayerSpeedAndRotation(int index, float x, float y, int rotation) {
		// Ignores updates for the local player's own index and for unknown or empty slots.
		if (index == NetworkPlayerIndex || index >= NetworkPlayers.Count || NetworkPlayers[index] == null) return;
		NetworkPlayers[index].SetNetworkPacket(x, y, rotation);
	}

	public void SetEnemyPositionAndRotation(string uid, float x, float y, int rotation) {
		Enemy enemy;
		if (NetworkEnemies.TryGetValue(uid, out enemy) && enemy != null) {
			enemy.SetNetworkPacket(x, y, rotation);
		}
	}

	public void ProcessPickupReceived(string uid, int playerIndex) {
		RemovePowerup(uid);
		// On the host, the pickup is relayed to everyone except the collecting player.
		if (IsHost) {
			SendToClientsAndIgnorePlayer(playerIndex, EGameplayPacketType.PowerupCollected, playerIndex, uid);
		}
	}

	public void RemovePowerup(string uid) {
		Pickup pickup;
		if (!NetworkPickups.TryGetValue(uid, out pickup)) return;
		NetworkPickups.Remove(uid);
		if (pickup != null) pickup.gameObject.SetActive(false);
	}

	public void RegisterObjective(Tile objective, string uid) {
		NetworkObjectives[uid] = objective;
	}

	public void SendWorkshopPacketToHost(CommunityItem item) {
		if (item == null) {
			SendToHost(ELobbyPacketType.NoWorkshopFile);
		} else {
			SendToHost(ELobbyPacketType.PrepareWorkshopTransmission, NetworkPlayerIndex, item.WorkshopID, item.WorkshopTitle);
		}
	}

	public void PrepareWorkshopFiles(string[] data) {
		// A missing workshop item is only logged, and the user still counts as done.
		if (ResourcesManager.RequestTexturesForWorkshop(data[1]) == null) {
			Debug.LogError("Workshop hero " + data[2] + " (" + data[1] + ") is not installed");
		}
		WorkshopFilesCompleteForUser();
	}

	public void WorkshopFilesCompleteForUser() {
		workshopUsersComplete++;
		// Progress is shown against PlayerCount - 1, the members other than one.
		Debug.Log("Workshop files ready for " + workshopUsersComplete + "/" + (PlayerCount - 1) + " players");
	}

	/// <summary>
	/// Returns the MD5 hash of the UTF-8 text as 32 lowercase hex digits.
	/// </summary>
	public static string Md5Sum(string input) {
		byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input));
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < hash.Length; i++) {
			sb.Append(hash[i].ToString("x2"));
		}
		return sb.ToString();
	}
}
