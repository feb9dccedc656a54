// Stands in for ManagedSteam (Steamworks wrapper): Steam.Friends, Steam.User and Steam.Apps, read from the in-process SteamWorld.
using ManagedSteam.SteamTypes;

namespace ManagedSteam {
	public sealed class SteamFriends {
		public string GetPersonaName() { return SteamWorld.PersonaName(SteamWorld.LocalUser); }
		public string GetFriendPersonaName(SteamID user) { return SteamWorld.PersonaName(user); }
		public PersonaState GetPersonaState() { return Steam.IsInitialized ? PersonaState.Online : PersonaState.Offline; }
		/// <summary>
		/// flags are ignored, while Steam checks only the relationship kinds they select.
		/// </summary>
		public bool HasFriend(SteamID user, FriendFlags flags) { return SteamWorld.AreFriends(SteamWorld.LocalUser, user); }
		public void ActivateGameOverlayToWebPage(string url) { SteamWorld.OverlayUrl = url; }
	}

	public sealed class SteamUser {
		public SteamID GetSteamID() { return SteamWorld.LocalUser; }
		public bool IsLoggedOn() { return Steam.IsInitialized; }
	}

	public sealed class SteamApps {
		public string GetCurrentGameLanguage() { return SteamWorld.Language; }
		public string GetAvailableGameLanguages() { return SteamWorld.AvailableLanguages; }
	}
}
