// Stands in for Steamworks.NET (namespace Steamworks): only imported by two legacy scripts; SteamAPI reports whether Steam runs.
namespace Steamworks {
	public static class SteamAPI {
		public static bool IsSteamRunning() { return ManagedSteam.Steam.IsInitialized; }
	}
}
