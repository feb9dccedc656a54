// Stands in for ManagedSteam (Steamworks wrapper): Steam.Matchmaking, lobbies of the in-process SteamWorld with Steam's callbacks.
using System.Collections.Generic;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam {
	public sealed class SteamMatchmaking {
		public event ResultEvent<LobbyCreated> LobbyCreatedResult;
		public event ResultEvent<LobbyEnter> LobbyEnterResult;
		public event ResultEvent<LobbyMatchList> LobbyMatchListResult;
		public event CallbackEvent<LobbyChatUpdate> LobbyChatUpdate;
		public event CallbackEvent<LobbyChatMsg> LobbyChatMsg;

		readonly List<SteamID> lobbyList = new List<SteamID>();
		int slotsAvailableFilter = -1;

		public void CreateLobby(LobbyType type, int maxMembers) {
			SteamID lobby = SteamWorld.CreateLobby(SteamWorld.LocalUser, type, maxMembers);
			Steam.Post(() => { if (LobbyCreatedResult != null) LobbyCreatedResult(new LobbyCreated { Result = Result.OK, SteamIDLobby = lobby }, false); });
			PostEnter(lobby, ChatRoomEnterResponse.Success);
		}

		public void JoinLobby(SteamID lobby) {
			PostEnter(lobby, SteamWorld.JoinLobby(SteamWorld.LocalUser, lobby));
		}

		void PostEnter(SteamID lobby, ChatRoomEnterResponse response) {
			LobbyEnter value = new LobbyEnter { SteamIDLobby = lobby, ChatRoomEnterResponse = response };
			Steam.Post(() => { if (LobbyEnterResult != null) LobbyEnterResult(value, false); });
		}

		public void LeaveLobby(SteamID lobby) { SteamWorld.LeaveLobby(SteamWorld.LocalUser, lobby); }

		public bool SetLobbyData(SteamID lobby, string key, string value) { return SteamWorld.SetLobbyData(SteamWorld.LocalUser, lobby, key, value); }

		public string GetLobbyData(SteamID lobby, string key) {
			SteamWorld.Lobby l;
			string value;
			return SteamWorld.lobbies.TryGetValue(lobby, out l) && l.Data.TryGetValue(key, out value) ? value : "";
		}

		/// <summary>
		/// Posts no data update callback, while Steam's RequestLobbyData answers with
		/// LobbyDataUpdate_t.
		/// </summary>
		public bool RequestLobbyData(SteamID lobby) { return SteamWorld.lobbies.ContainsKey(lobby); }

		public int GetNumLobbyMembers(SteamID lobby) {
			SteamWorld.Lobby l;
			return SteamWorld.lobbies.TryGetValue(lobby, out l) ? l.Members.Count : 0;
		}

		public SteamID GetLobbyMemberByIndex(SteamID lobby, int index) {
			SteamWorld.Lobby l;
			return SteamWorld.lobbies.TryGetValue(lobby, out l) && index >= 0 && index < l.Members.Count ? l.Members[index] : SteamID.Invalid;
		}

		public SteamID GetLobbyOwner(SteamID lobby) {
			SteamWorld.Lobby l;
			return SteamWorld.lobbies.TryGetValue(lobby, out l) ? l.Owner : SteamID.Invalid;
		}

		/// <summary>
		/// Empty: the distance filter is ignored, while Steam narrows results by it.
		/// </summary>
		public void AddRequestLobbyListDistanceFilter(LobbyDistanceFilter filter) { }

		public void AddRequestLobbyListFilterSlotsAvailable(int slots) { slotsAvailableFilter = slots; }

		/// <summary>
		/// Returns every match, while Steam caps the list at 50 by default.
		/// </summary>
		public void RequestLobbyList() {
			lobbyList.Clear();
			foreach (SteamWorld.Lobby l in SteamWorld.lobbies.Values)
				if (l.Type == LobbyType.Public && l.MaxMembers - l.Members.Count >= slotsAvailableFilter) lobbyList.Add(l.Id);
			slotsAvailableFilter = -1;
			LobbyMatchList value = new LobbyMatchList { LobbiesMatching = (uint)lobbyList.Count };
			Steam.Post(() => { if (LobbyMatchListResult != null) LobbyMatchListResult(value, false); });
		}

		public SteamID GetLobbyByIndex(int index) {
			return index >= 0 && index < lobbyList.Count ? lobbyList[index] : SteamID.Invalid;
		}

		internal void PostChatUpdate(LobbyChatUpdate value) {
			Steam.Post(() => { if (LobbyChatUpdate != null) LobbyChatUpdate(value); });
		}
	}
}
