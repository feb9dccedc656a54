// Stands in for ManagedSteam (Steamworks wrapper): the SteamTypes enums the scripts name (Steam's values).
using System;

namespace ManagedSteam.SteamTypes {
	/// <summary>
	/// Only four of Steam's many result codes; any other comes through unnamed.
	/// </summary>
	public enum Result { OK = 1, Fail = 2, FileNotFound = 9, AccessDenied = 15 }
	public enum PersonaState { Offline = 0, Online = 1 }
	public enum FriendFlags { Immediate = 4 }
	public enum LobbyType { Invalid = -1, Invite = 0, Friends = 1, Public = 2 }
	public enum LobbyDistanceFilter { Worldwide = 3 }
	public enum ChatRoomEnterResponse { Success = 1, DoesntExist, NotAllowed, Full, Error, Banned, Limited, ClanDisabled, CommunityBan, MemberBlockedYou, YouBlockedMember }
	[Flags] public enum ChatMemberStateChange { Entered = 1, Left = 2, Disconnected = 4, Kicked = 8, Banned = 16 }
	public enum LeaderboardDataRequest { Global = 0 }
	public enum LeaderboardUploadScoreMethod { KeepBest = 1, ForceUpdate = 2 }
	public enum RemoteStoragePublishedFileVisibility { Public = 0 }
	public enum WorkshopFileType { Community = 0 }
	public enum P2PSend { Unreliable = 0, Reliable = 2 }
}
