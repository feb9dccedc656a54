// Stands in for ManagedSteam (Steamworks wrapper): SteamTypes ids, handles, callback delegates, P2P and leaderboard entry results.
using System;

namespace ManagedSteam.SteamTypes {
	public delegate void CallbackEvent<T>(T value);
	public delegate void ResultEvent<T>(T value, bool ioFailure);

	public struct SteamID : IEquatable<SteamID> {
		public static readonly SteamID Invalid = new SteamID(0);
		readonly ulong id;
		public SteamID(ulong id) { this.id = id; }
		public ulong AsUInt64 { get { return id; } }
		public bool Equals(SteamID other) { return id == other.id; }
		public override bool Equals(object obj) { return obj is SteamID && Equals((SteamID)obj); }
		public override int GetHashCode() { return id.GetHashCode(); }
		public override string ToString() { return id.ToString(); }
		public static bool operator ==(SteamID a, SteamID b) { return a.id == b.id; }
		public static bool operator !=(SteamID a, SteamID b) { return a.id != b.id; }
	}

	public struct LeaderboardHandle {
		readonly ulong id;
		public LeaderboardHandle(ulong id) { this.id = id; }
		public ulong AsUInt64 { get { return id; } }
		public override bool Equals(object obj) { return obj is LeaderboardHandle && ((LeaderboardHandle)obj).id == id; }
		public override int GetHashCode() { return id.GetHashCode(); }
		public static bool operator ==(LeaderboardHandle a, LeaderboardHandle b) { return a.id == b.id; }
		public static bool operator !=(LeaderboardHandle a, LeaderboardHandle b) { return a.id != b.id; }
	}

	public struct LeaderboardEntriesHandle {
		readonly ulong id;
		public LeaderboardEntriesHandle(ulong id) { this.id = id; }
		public ulong AsUInt64 { get { return id; } }
	}

	public struct PublishedFileId {
		readonly ulong id;
		public PublishedFileId(ulong id) { this.id = id; }
		public ulong AsUInt64 { get { return id; } }
		public override string ToString() { return id.ToString(); }
	}

	public struct UGCHandle {
		readonly ulong id;
		public UGCHandle(ulong id) { this.id = id; }
		public ulong AsUInt64 { get { return id; } }
		public override string ToString() { return id.ToString(); }
	}

	public struct LeaderboardEntry {
		public SteamID User;
		public int Rank;
		public int Score;
		public int DetailCount;
	}

	public struct NetworkingIsP2PPacketAvailableResult {
		public bool Result;
		public uint MsgSize;
	}

	public struct NetworkingReadP2PPacketResult {
		public bool Result;
		public uint MsgSize;
		public SteamID SteamIDRemote;
	}
}
