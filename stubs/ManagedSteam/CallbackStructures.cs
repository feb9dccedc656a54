// Stands in for ManagedSteam (Steamworks wrapper): CallbackStructures, the values Steam's callbacks and call results carry.
using ManagedSteam.SteamTypes;

namespace ManagedSteam.CallbackStructures {
	public struct LobbyCreated { public Result Result; public SteamID SteamIDLobby; }
	public struct LobbyEnter { public SteamID SteamIDLobby; public ChatRoomEnterResponse ChatRoomEnterResponse; }
	public struct LobbyMatchList { public uint LobbiesMatching; }
	public struct LobbyChatUpdate { public SteamID SteamIDLobby; public SteamID SteamIDUserChanged; public SteamID SteamIDMakingChange; public ChatMemberStateChange ChatMemberStateChange; }
	/// <summary>
	/// Carries nothing, unlike Steam's LobbyChatMsg_t, which holds lobby, sender, entry type and
	/// chat id.
	/// </summary>
	public struct LobbyChatMsg { }
	public struct P2PSessionRequest { public SteamID SteamIDRemote; }

	public struct LeaderboardFindResult { public LeaderboardHandle Leaderboard; public bool LeaderboardFound; }
	public struct LeaderboardScoresDownloaded { public LeaderboardHandle Leaderboard; public LeaderboardEntriesHandle Entries; public int EntryCount; }

	public struct CloudFileShareResult { public Result Result; public UGCHandle File; }
	public struct CloudPublishFileResult { public Result Result; public PublishedFileId PublishedFileId; }
	public struct CloudSubscribePublishedFileResult { public Result Result; public PublishedFileId PublishedFileId; }
	/// <summary>
	/// Empty, unlike Steam's unsubscribe result with its result code and file id.
	/// </summary>
	public struct CloudUnsubscribePublishedFileResult { }
	public struct CloudEnumerateUserSubscribedFilesResult { public Result Result; public int ResultsReturned; public int TotalResultCount; public PublishedFileId[] PublishedFileId; }
	public struct CloudDownloadUGCResult { public Result Result; public UGCHandle Handle; public string FileName; public int SizeInBytes; }
	public struct CloudGetPublishedFileDetailsResult {
		public Result Result;
		public PublishedFileId PublishedFileId;
		public SteamID SteamIDOwner;
		public UGCHandle File;
		public UGCHandle PreviewFile;
		public string Title;
		public string Description;
		public string FileName;
	}
}
