/*
 * Tracks which Steam lobby members have confirmed their join and lets the host start the networked
 * game once enough are ready. ConfirmJoin records a member and sends that member its lobby index
 * as a network ID. Update recounts readiness against the live member list every frame and shows it
 * on the label. On the host's SelectOption press it broadcasts the start signal, clears local
 * state, soft-resets the network layer and loads the game scene.
 */
using System.Collections.Generic;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;

public class NetworkSteamLobby : MonoBehaviour {
	public static NetworkSteamLobby instance;

	public tk2dTextMesh StatusLabel;

	private Steam steamSDK { get { return Steam.Instance; } }
	private List<SteamID> confirmedUsers = new List<SteamID>();

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}

	void Update() {
		int members = steamSDK.Matchmaking.GetNumLobbyMembers(CentralHQ.SteamActiveLobby);
		// The count starts at one before any member is matched, so a lobby of three with two
		// confirmed members reads 3/3 and the host can start.
		int ready = 1;
		for (int i = 0; i < members; i++) {
			if (confirmedUsers.Contains(steamSDK.Matchmaking.GetLobbyMemberByIndex(CentralHQ.SteamActiveLobby, i))) ready++;
		}
		if (StatusLabel != null) {
			StatusLabel.text = ready + "/" + members + " players ready";
		}
		if (NetworkHQ.IsHost && ready >= members && !Application.isLoadingLevel && CentralHQ.SystemInput.GetButtonDown("SelectOption")) {
			NetworkHQ.instance.SendToClients(ELobbyPacketType.SignalStartGame);
			Cleanup();
			NetworkHQ.instance.SoftReset();
			Application.LoadLevel("NetworkGame");
		}
	}

	public void ConfirmJoin(SteamID user) {
		if (!confirmedUsers.Contains(user)) {
			confirmedUsers.Add(user);
		}
		// The member's position in the lobby list becomes its network ID; a user not found in the
		// lobby gets no packet.
		int members = steamSDK.Matchmaking.GetNumLobbyMembers(CentralHQ.SteamActiveLobby);
		for (int i = 0; i < members; i++) {
			if (steamSDK.Matchmaking.GetLobbyMemberByIndex(CentralHQ.SteamActiveLobby, i) == user) {
				NetworkHQ.instance.SendToUser(user, ELobbyPacketType.SetNetworkID, i);
			}
		}
	}

	public void LeaveLobby() {
		// Clears the ready list, leaves the Steam lobby, resets the shared lobby flags and returns
		// to the search scene.
		Cleanup();
		steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
		CentralHQ.SteamActiveLobby = SteamID.Invalid;
		NetworkHQ.InLobby = false;
		NetworkHQ.IsHost = false;
		NetworkHQ.CurrentGameID = string.Empty;
		Application.LoadLevel("NetworkSearchGame");
	}

	public void Cleanup() {
		confirmedUsers.Clear();
		if (StatusLabel != null) {
			StatusLabel.text = string.Empty;
		}
	}
}
