// Stands in for ManagedSteam (Steamworks wrapper): Steam.Stats, the local user's stats, achievements and leaderboards kept in the in-process SteamWorld.
using System.Collections.Generic;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam {
	public sealed class SteamStats {
		public event ResultEvent<LeaderboardFindResult> LeaderboardFindResult;
		public event ResultEvent<LeaderboardScoresDownloaded> LeaderboardScoresDownloaded;

		readonly Dictionary<ulong, List<KeyValuePair<LeaderboardEntry, int[]>>> downloads = new Dictionary<ulong, List<KeyValuePair<LeaderboardEntry, int[]>>>();

		static string Key(string name) { return SteamWorld.LocalUser + "/" + name; }

		/// <summary>
		/// Accepts any name, while Steam returns false for a stat the app does not define.
		/// </summary>
		public bool SetStat(string name, int value) {
			SteamWorld.stats[Key(name)] = value;
			return true;
		}

		public bool SetAchievement(string name) {
			SteamWorld.achievements.Add(Key(name));
			return true;
		}

		public bool GetAchievement(string name, out bool achieved) {
			achieved = SteamWorld.achievements.Contains(Key(name));
			return true;
		}

		public bool IndicateAchievementProgress(string name, uint current, uint max) {
			return !SteamWorld.achievements.Contains(Key(name)) && current < max;
		}

		/// <summary>
		/// Only counts calls; Steam's StoreStats is asynchronous and posts UserStatsStored_t.
		/// </summary>
		public bool StoreStats() {
			SteamWorld.StatsStored++;
			return true;
		}

		public bool ResetAllStats(bool achievementsToo) {
			string prefix = SteamWorld.LocalUser + "/";
			foreach (string key in new List<string>(SteamWorld.stats.Keys)) if (key.StartsWith(prefix)) SteamWorld.stats.Remove(key);
			if (achievementsToo) SteamWorld.achievements.RemoveWhere(k => k.StartsWith(prefix));
			return true;
		}

		/// <summary>
		/// Creates unknown boards and reports them found, where Steam's FindLeaderboard reports not
		/// found.
		/// </summary>
		public void FindLeaderboard(string name) {
			LeaderboardFindResult value = new LeaderboardFindResult { Leaderboard = SteamWorld.FindOrCreateLeaderboard(name), LeaderboardFound = true };
			Steam.Post(() => { if (LeaderboardFindResult != null) LeaderboardFindResult(value, false); });
		}

		public int GetLeaderboardEntryCount(LeaderboardHandle board) {
			Dictionary<SteamID, int[]> entries;
			return SteamWorld.boards.TryGetValue(board.AsUInt64, out entries) ? entries.Count : 0;
		}

		public void UploadLeaderboardScore(LeaderboardHandle board, LeaderboardUploadScoreMethod method, int score, int[] details) {
			SteamWorld.UploadScore(SteamWorld.LocalUser, board, method, score, details);
		}

		/// <summary>
		/// request is ignored: ranks are always global, highest first, while Steam honours
		/// user-relative and friends requests and the board's sort order.
		/// </summary>
		public void DownloadLeaderboardEntries(LeaderboardHandle board, LeaderboardDataRequest request, int rangeStart, int rangeEnd) {
			List<KeyValuePair<LeaderboardEntry, int[]>> rows = new List<KeyValuePair<LeaderboardEntry, int[]>>();
			Dictionary<SteamID, int[]> entries;
			if (SteamWorld.boards.TryGetValue(board.AsUInt64, out entries)) {
				List<KeyValuePair<SteamID, int[]>> sorted = new List<KeyValuePair<SteamID, int[]>>(entries);
				sorted.Sort((a, b) => b.Value[0].CompareTo(a.Value[0]));
				for (int rank = System.Math.Max(rangeStart, 1); rank <= rangeEnd && rank <= sorted.Count; rank++) {
					int[] scores = sorted[rank - 1].Value;
					LeaderboardEntry entry = new LeaderboardEntry { User = sorted[rank - 1].Key, Rank = rank, Score = scores[0], DetailCount = scores.Length - 1 };
					rows.Add(new KeyValuePair<LeaderboardEntry, int[]>(entry, scores));
				}
			}
			LeaderboardEntriesHandle handle = new LeaderboardEntriesHandle(SteamWorld.NewId());
			downloads[handle.AsUInt64] = rows;
			LeaderboardScoresDownloaded value = new LeaderboardScoresDownloaded { Leaderboard = board, Entries = handle, EntryCount = rows.Count };
			Steam.Post(() => { if (LeaderboardScoresDownloaded != null) LeaderboardScoresDownloaded(value, false); });
		}

		public bool GetDownloadedLeaderboardEntry(LeaderboardEntriesHandle entries, int index, out LeaderboardEntry entry, int[] details) {
			entry = new LeaderboardEntry();
			List<KeyValuePair<LeaderboardEntry, int[]>> rows;
			if (!downloads.TryGetValue(entries.AsUInt64, out rows) || index < 0 || index >= rows.Count) return false;
			entry = rows[index].Key;
			if (details != null) System.Array.Copy(rows[index].Value, 1, details, 0, System.Math.Min(details.Length, entry.DetailCount));
			return true;
		}
	}
}
