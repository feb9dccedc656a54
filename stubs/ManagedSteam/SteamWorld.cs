// Stands in for the Steam backend (no ManagedSteam type): one static in-process world of users, lobbies, packets, stats, boards and Workshop items; host/test-facing.
using System;
using System.Collections.Generic;
using System.IO;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam {
	public sealed class P2PPacket {
		public SteamID From;
		public SteamID To;
		public byte[] Data;
		public int Channel;
	}

	public static class SteamWorld {
		internal sealed class Lobby {
			public SteamID Id, Owner;
			public LobbyType Type;
			public int MaxMembers;
			public List<SteamID> Members = new List<SteamID>();
			public Dictionary<string, string> Data = new Dictionary<string, string>();
		}

		internal sealed class Item {
			public PublishedFileId Id;
			public SteamID Owner;
			public string Title, Description, FileName;
			public UGCHandle File, Preview;
			public List<string> Tags;
		}

		public static string CloudFolder = Path.Combine(Path.GetTempPath(), "ManagedSteam", "cloud");
		public static string WorkshopFolder = Path.Combine(Path.GetTempPath(), "ManagedSteam", "workshop");
		public static uint AppID;
		public static string Language = "english";
		public static string AvailableLanguages = "english,french,german,russian";
		public static string OverlayUrl;
		public static int StatsStored;
		public static SteamID LocalUser { get; private set; }

		static readonly Dictionary<SteamID, string> names = new Dictionary<SteamID, string>();
		static readonly HashSet<KeyValuePair<SteamID, SteamID>> friends = new HashSet<KeyValuePair<SteamID, SteamID>>();
		internal static readonly Dictionary<SteamID, Lobby> lobbies = new Dictionary<SteamID, Lobby>();
		static readonly List<P2PPacket> packets = new List<P2PPacket>();
		internal static readonly HashSet<SteamID> sessions = new HashSet<SteamID>();
		internal static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
		internal static readonly HashSet<string> achievements = new HashSet<string>();
		internal static readonly Dictionary<string, LeaderboardHandle> boardNames = new Dictionary<string, LeaderboardHandle>();
		internal static readonly Dictionary<ulong, Dictionary<SteamID, int[]>> boards = new Dictionary<ulong, Dictionary<SteamID, int[]>>();
		internal static readonly Dictionary<ulong, Item> items = new Dictionary<ulong, Item>();
		internal static readonly Dictionary<ulong, string> ugcFiles = new Dictionary<ulong, string>();
		static readonly Dictionary<SteamID, List<PublishedFileId>> subscriptions = new Dictionary<SteamID, List<PublishedFileId>>();
		static ulong nextId;

		static SteamWorld() { Reset(); }

		public static void Reset() {
			Steam.Drop();
			names.Clear(); friends.Clear(); lobbies.Clear(); packets.Clear(); sessions.Clear();
			stats.Clear(); achievements.Clear(); boardNames.Clear(); boards.Clear();
			items.Clear(); ugcFiles.Clear(); subscriptions.Clear();
			OverlayUrl = null;
			StatsStored = 0;
			nextId = 1;
			SetLocalUser(76561197960265729UL, "Player");
		}

		public static void SetLocalUser(ulong id, string personaName) {
			LocalUser = AddUser(id, personaName);
		}

		public static SteamID AddUser(ulong id, string personaName) {
			SteamID user = new SteamID(id);
			names[user] = personaName;
			return user;
		}

		internal static bool AreFriends(SteamID a, SteamID b) { return friends.Contains(new KeyValuePair<SteamID, SteamID>(a, b)); }

		internal static string PersonaName(SteamID user) {
			string name;
			return names.TryGetValue(user, out name) ? name : "[unknown]";
		}

		internal static ulong NewId() { return nextId++; }

		internal static bool IsLocal(SteamID user) { return user == LocalUser && Steam.IsInitialized; }

		// Lobbies
		public static SteamID CreateLobby(SteamID owner, LobbyType type, int maxMembers) {
			Lobby lobby = new Lobby { Id = new SteamID(109775241000000000UL + NewId()), Owner = owner, Type = type, MaxMembers = maxMembers };
			lobby.Members.Add(owner);
			lobbies[lobby.Id] = lobby;
			return lobby.Id;
		}

		public static ChatRoomEnterResponse JoinLobby(SteamID user, SteamID lobbyId) {
			Lobby lobby;
			if (!lobbies.TryGetValue(lobbyId, out lobby)) return ChatRoomEnterResponse.DoesntExist;
			if (lobby.Members.Contains(user)) return ChatRoomEnterResponse.Success;
			if (lobby.Members.Count >= lobby.MaxMembers) return ChatRoomEnterResponse.Full;
			lobby.Members.Add(user);
			ChatUpdate(lobby, user, ChatMemberStateChange.Entered);
			return ChatRoomEnterResponse.Success;
		}

		public static void LeaveLobby(SteamID user, SteamID lobbyId, ChatMemberStateChange how = ChatMemberStateChange.Left) {
			Lobby lobby;
			if (!lobbies.TryGetValue(lobbyId, out lobby) || !lobby.Members.Remove(user)) return;
			if (lobby.Members.Count == 0) {
				lobbies.Remove(lobbyId);
				return;
			}
			if (lobby.Owner == user) lobby.Owner = lobby.Members[0];
			ChatUpdate(lobby, user, how);
		}

		public static bool SetLobbyData(SteamID user, SteamID lobbyId, string key, string value) {
			Lobby lobby;
			if (!lobbies.TryGetValue(lobbyId, out lobby) || lobby.Owner != user) return false;
			lobby.Data[key] = value ?? "";
			return true;
		}

		static void ChatUpdate(Lobby lobby, SteamID user, ChatMemberStateChange change) {
			if (user == LocalUser || !lobby.Members.Contains(LocalUser) || !Steam.IsInitialized) return;
			Steam.Current.Matchmaking.PostChatUpdate(new LobbyChatUpdate { SteamIDLobby = lobby.Id, SteamIDUserChanged = user, SteamIDMakingChange = user, ChatMemberStateChange = change });
		}

		// P2P
		public static void SendP2P(SteamID from, SteamID to, byte[] data, int channel = 0) {
			packets.Add(new P2PPacket { From = from, To = to, Data = (byte[])data.Clone(), Channel = channel });
			if (IsLocal(to) && sessions.Add(from))
				Steam.Current.Networking.PostSessionRequest(new P2PSessionRequest { SteamIDRemote = from });
		}

		public static List<P2PPacket> TakeP2P(SteamID to) {
			List<P2PPacket> taken = packets.FindAll(p => p.To == to);
			packets.RemoveAll(p => p.To == to);
			return taken;
		}

		internal static P2PPacket PeekP2P(SteamID to, int channel) {
			return packets.Find(p => p.To == to && p.Channel == channel);
		}

		internal static void RemoveP2P(P2PPacket packet) { packets.Remove(packet); }

		// Leaderboards
		public static LeaderboardHandle FindOrCreateLeaderboard(string name) {
			LeaderboardHandle handle;
			if (!boardNames.TryGetValue(name, out handle)) {
				handle = new LeaderboardHandle(NewId());
				boardNames[name] = handle;
				boards[handle.AsUInt64] = new Dictionary<SteamID, int[]>();
			}
			return handle;
		}

		public static bool UploadScore(SteamID user, LeaderboardHandle board, LeaderboardUploadScoreMethod method, int score, int[] details) {
			Dictionary<SteamID, int[]> entries;
			if (!boards.TryGetValue(board.AsUInt64, out entries)) return false;
			int[] old;
			// KeepBest here always treats a higher score as better, while Steam's KeepBest follows
			// the board's sort method.
			if (method == LeaderboardUploadScoreMethod.KeepBest && entries.TryGetValue(user, out old) && old[0] >= score) return false;
			int[] entry = new int[1 + (details == null ? 0 : details.Length)];
			entry[0] = score;
			if (details != null) details.CopyTo(entry, 1);
			entries[user] = entry;
			return true;
		}

		// Workshop
		public static PublishedFileId Publish(SteamID owner, string filePath, string previewPath, string title, string description, List<string> tags = null) {
			Item item = new Item { Id = new PublishedFileId(NewId()), Owner = owner, Title = title, Description = description, FileName = Path.GetFileName(filePath), Tags = tags ?? new List<string>() };
			string folder = Path.Combine(WorkshopFolder, item.Id.ToString());
			Directory.CreateDirectory(folder);
			item.File = StoreUGC(filePath, Path.Combine(folder, item.FileName));
			if (previewPath != null) item.Preview = StoreUGC(previewPath, Path.Combine(folder, "preview_" + Path.GetFileName(previewPath)));
			items[item.Id.AsUInt64] = item;
			return item.Id;
		}

		static UGCHandle StoreUGC(string source, string target) {
			File.Copy(source, target, true);
			UGCHandle handle = new UGCHandle(NewId());
			ugcFiles[handle.AsUInt64] = target;
			return handle;
		}

		public static bool Subscribe(SteamID user, PublishedFileId file) {
			if (!items.ContainsKey(file.AsUInt64)) return false;
			List<PublishedFileId> list = Subscriptions(user);
			if (!list.Contains(file)) list.Add(file);
			if (IsLocal(user)) Steam.Current.Cloud.PostSubscribed(new CloudSubscribePublishedFileResult { Result = Result.OK, PublishedFileId = file });
			return true;
		}

		internal static List<PublishedFileId> Subscriptions(SteamID user) {
			List<PublishedFileId> list;
			if (!subscriptions.TryGetValue(user, out list)) subscriptions[user] = list = new List<PublishedFileId>();
			return list;
		}

		public static List<PublishedFileId> PublishedBy(SteamID owner) {
			List<PublishedFileId> list = new List<PublishedFileId>();
			foreach (Item item in items.Values) if (item.Owner == owner) list.Add(item.Id);
			return list;
		}
	}
}
