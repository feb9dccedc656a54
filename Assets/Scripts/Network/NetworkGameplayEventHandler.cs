/*
 * Keeps one persistent listener for Steam lobby member changes and turns departures into game
 * cleanup. Awake keeps the first instance across scene loads; later copies refresh its host ID and
 * destroy themselves. Start subscribes to the lobby chat events, and OnDestroy or LeaveLobby
 * unsubscribes. A member who leaves, disconnects, is kicked or is banned is removed from the
 * running game or the pre-game list, and their P2P session is closed. If that member was the host,
 * this client leaves the lobby and returns to game search.
 */
using System;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;

public class NetworkGameplayEventHandler : MonoBehaviour
{
	private Steam steamSDK;

	public static NetworkGameplayEventHandler instance;

	private SteamID activeLobby;

	private SteamID hostUser;

	private void Start()
	{
		this.steamSDK = Steam.Instance;
		this.steamSDK.Matchmaking.LobbyChatUpdate += this.HandleLobbyChatUpdate;
		this.steamSDK.Matchmaking.LobbyChatMsg += this.HandleLobbyChatMsg;
		this.activeLobby = CentralHQ.SteamActiveLobby;
		this.hostUser = NetworkHQ.instance.GetHost();
	}

	private void HandleLobbyChatMsg(CallbackStructures.LobbyChatMsg value)
	{
	}

	private string GetSteamUsername(SteamID user)
	{
		return this.steamSDK.Friends.GetFriendPersonaName(user);
	}

	private void HandleLobbyChatUpdate(CallbackStructures.LobbyChatUpdate value)
	{
		SteamID userIdChanged = value.SteamIDUserChanged;
		switch (value.ChatMemberStateChange)
		{
		case ChatMemberStateChange.Entered:
			break;
		case ChatMemberStateChange.Left:
			this.HandlePlayerLeaving(userIdChanged, "has left the mission");
			break;
		case ChatMemberStateChange.Disconnected:
			this.HandlePlayerLeaving(userIdChanged, "has disconnected from the mission");
			break;
		case ChatMemberStateChange.Kicked:
			this.HandlePlayerLeaving(userIdChanged, "has been kicked from the mission");
			break;
		case ChatMemberStateChange.Banned:
			this.HandlePlayerLeaving(userIdChanged, "has been banned");
			break;
		default:
			// Any state change other than the five listed throws.
			throw new ArgumentOutOfRangeException();
		}
	}

	private void HandlePlayerLeaving(SteamID userIdChanged, string tickerSuffix)
	{
		if (NetworkHQ.GameStarted)
		{
			// Steam IDs are compared as strings; this client's own departure shows no ticker and
			// removes nothing.
			if (userIdChanged.ToString() != this.steamSDK.User.GetSteamID().ToString())
			{
				NetworkHQ.instance.ShowTicker(this.GetSteamUsername(userIdChanged) + " " + tickerSuffix);
				NetworkHQ.instance.RemovePlayerAndCharacter(userIdChanged);
				// Only a host re-checks player states, and not when the departing user is the
				// stored host.
				if (this.hostUser != userIdChanged && NetworkHQ.IsHost && NetworkHQ.GameStarted)
				{
					NetworkHQ.instance.CheckPlayerNetworkStates();
				}
			}
		}
		else
		{
			NetworkHQ.instance.RemoveUserFromPreGame(userIdChanged);
		}
		// The P2P session is closed in both the in-game and pre-game cases.
		this.steamSDK.Networking.CloseP2PSessionWithUser(userIdChanged);
		if (userIdChanged == this.hostUser)
		{
			this.LeaveLobby();
		}
	}

	private void Awake()
	{
		if (NetworkGameplayEventHandler.instance == null)
		{
			NetworkGameplayEventHandler.instance = this;
		}
		if (NetworkGameplayEventHandler.instance != null && NetworkGameplayEventHandler.instance != this)
		{
			// The kept instance takes the current host from NetworkHQ, since this copy is
			// discarded.
			NetworkGameplayEventHandler.instance.hostUser = NetworkHQ.instance.GetHost();
			UnityEngine.Object.Destroy(base.gameObject);
		}
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	private void OnDestroy()
	{
		if (this.steamSDK != null)
		{
			this.steamSDK.Matchmaking.LobbyChatUpdate -= this.HandleLobbyChatUpdate;
			this.steamSDK.Matchmaking.LobbyChatMsg -= this.HandleLobbyChatMsg;
		}
	}

	private void LeaveLobby()
	{
		NetworkHQ.CurrentGameID = string.Empty;
		NetworkHQ.InLobby = false;
		this.steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
		// Unsubscribing here matters because the object survives the scene load and would
		// otherwise keep reacting to this lobby.
		this.steamSDK.Matchmaking.LobbyChatUpdate -= this.HandleLobbyChatUpdate;
		this.steamSDK.Matchmaking.LobbyChatMsg -= this.HandleLobbyChatMsg;
		Application.LoadLevel("NetworkSearchGame");
	}
}
