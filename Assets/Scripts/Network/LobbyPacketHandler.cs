/*
 * Routes each lobby packet, by its type, to NetworkHQ, the lobby controller or the join manager.
 * Joining follows a fixed order: the host answers the client's FirstCommChat with
 * IncorrectPassword or InitialCommunication. The client then records the host, replies
 * ClientConfirmHostConnect with its Steam ID and loads the lobby or game scene, and the host
 * answers with HostSyncGameID. Selection changes go from a client to the host as
 * ReportSelectionChoiceChanged and are relayed to clients as SelectionChoiceChanged. Multi-field
 * data is split on NetworkHQ.PacketDelimiter, and int.Parse throws on malformed numbers.
 */
using System;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;

public class LobbyPacketHandler
{
	private SteamID latestPacketSender;

	private Steam steamSDK;

	public LobbyPacketHandler()
	{
		this.steamSDK = Steam.Instance;
	}

	public void HandlePacket(ELobbyPacketType code, string data, SteamID senderID)
	{
		this.latestPacketSender = senderID;
		switch (code)
		{
		case ELobbyPacketType.RemoveJoinManager:
		{
			int joinCharacter = NetworkHQ.instance.ActiveJoinManager.JoinCharacter[NetworkHQ.NetworkPlayerIndex];
			// Characters above 5 are community items indexed from 6: character 7 requests item 1,
			// which is sent to the host before the join manager is destroyed.
			if (joinCharacter > 5)
			{
				CommunityItem cItem = ResourcesManager.RequestCommunityItem(joinCharacter - 6);
				NetworkHQ.instance.SendWorkshopPacketToHost(cItem);
			}
			UnityEngine.Object.Destroy(NetworkHQ.instance.ActiveJoinManager.gameObject);
			break;
		}
		case ELobbyPacketType.PrepareWorkshopTransmission:
			NetworkHQ.instance.PrepareWorkshopFiles(data.Split(NetworkHQ.PacketDelimiter));
			break;
		case ELobbyPacketType.NoWorkshopFile:
			NetworkHQ.instance.WorkshopFilesCompleteForUser();
			break;
		case ELobbyPacketType.FirstCommChat:
			Debug.LogError("First contact made by client...");
			// The password check runs only on a host with a password set, comparing the packet
			// data with it; otherwise the reply is InitialCommunication.
			if (NetworkHQ.IsHost && CentralHQ.ActiveTFHostData.bPassword && data != CentralHQ.ActiveTFHostData.HostPassword)
			{
				NetworkHQ.instance.SendToUser(senderID, ELobbyPacketType.IncorrectPassword);
				break;
			}
			NetworkHQ.instance.SendToUser(senderID, ELobbyPacketType.InitialCommunication);
			break;
		case ELobbyPacketType.IncorrectPassword:
			if (NetworkHQ.IsJoiningGame)
			{
				NetworkLobbyController.instance.PasswordRefused();
			}
			break;
		case ELobbyPacketType.InitialCommunication:
			this.ConfirmJoinCommunication(data, senderID);
			break;
		case ELobbyPacketType.SetNetworkID:
			NetworkHQ.NetworkPlayerIndex = int.Parse(data);
			break;
		case ELobbyPacketType.ClientConfirmHostConnect:
			Debug.LogError("Received confirmation from Client");
			// Both branches sync the game ID; if the game is already running the sender is
			// announced as a late joiner, otherwise the lobby confirms the join.
			if (NetworkHQ.GameStarted)
			{
				NetworkHQ.instance.SendToUser(senderID, ELobbyPacketType.HostSyncGameID, NetworkHQ.CurrentGameID);
				GameDirector.instance.BroadcastOnlinePlayerJoin(senderID);
			}
			else
			{
				NetworkHQ.instance.SendToUser(senderID, ELobbyPacketType.HostSyncGameID, NetworkHQ.CurrentGameID);
				NetworkSteamLobby.instance.ConfirmJoin(senderID);
			}
			break;
		case ELobbyPacketType.HostSyncGameID:
			this.OnSyncGameID(data);
			break;
		case ELobbyPacketType.SignalCharacterSelection:
			this.OnSignalCharSelection();
			break;
		case ELobbyPacketType.SignalStartGame:
			this.LobbyStartGame();
			break;
		case ELobbyPacketType.CancelStartGame:
			break;
		case ELobbyPacketType.StartJoinCountdown:
			this.OnJoinStartCountdown();
			break;
		case ELobbyPacketType.SelectionChoiceChanged:
			this.OnJoinManagerChoiceChanged(data);
			break;
		case ELobbyPacketType.ReportSelectionChoiceChanged:
			this.OnReportJoinManagerChoiceChanged(data);
			break;
		}
	}

	private void OnSignalCharSelection()
	{
	}

	private void OnJoinStartCountdown()
	{
		NetworkHQ.instance.ActiveJoinManager.StartCountdown();
	}

	private void OnSyncGameID(string packetParams)
	{
		string[] fields = packetParams.Split(NetworkHQ.PacketDelimiter);
		NetworkHQ.CurrentGameID = fields[0];
		Debug.LogError("Received GameID: " + NetworkHQ.CurrentGameID);
	}

	private void OnJoinManagerChoiceChanged(string packetParams)
	{
		string[] fields = packetParams.Split(NetworkHQ.PacketDelimiter);
		int playerIndex = int.Parse(fields[0]);
		// A change carrying this player's own index is skipped.
		if (playerIndex == NetworkHQ.NetworkPlayerIndex)
		{
			return;
		}
		string input = fields[1];
		int index = int.Parse(fields[2]);
		NetworkHQ.instance.ActiveJoinManager.NetworkChangeSelection(playerIndex, input, index);
	}

	private void OnReportJoinManagerChoiceChanged(string packetParams)
	{
		string[] fields = packetParams.Split(NetworkHQ.PacketDelimiter);
		int playerIndex = int.Parse(fields[0]);
		string input = fields[1];
		int index = int.Parse(fields[2]);
		NetworkHQ.instance.ActiveJoinManager.NetworkChangeSelection(playerIndex, input, index);
		// The host applies the change itself, then relays it to clients with the same three
		// fields.
		NetworkHQ.instance.SendToClients(ELobbyPacketType.SelectionChoiceChanged, playerIndex, input, index);
	}

	private void ConfirmHotJoin()
	{
	}

	private void ConfirmJoinCommunication(string packetParams, SteamID sender)
	{
		// Only the first InitialCommunication while joining is acted on; clearing IsJoiningGame at
		// once makes repeats do nothing.
		if (NetworkHQ.IsJoiningGame && !NetworkHQ.GameStarted)
		{
			NetworkHQ.IsJoiningGame = false;
			// A lobby whose state string is "InGame" sends the client straight into the game scene
			// instead of the lobby.
			NetworkHQ.GameStarted = (CentralHQ.ActiveTFHostData.OnlineLobbyState == "InGame");
			NetworkHQ.instance.SetHost(sender);
			NetworkHQ.instance.SendToHost(ELobbyPacketType.ClientConfirmHostConnect, this.steamSDK.User.GetSteamID());
			NetworkLobbyController networkLobbyController = (NetworkLobbyController)UnityEngine.Object.FindObjectOfType(typeof(NetworkLobbyController));
			// Without a lobby controller in the scene, the confirmation is still sent but no scene
			// is loaded.
			if (networkLobbyController != null)
			{
				if (NetworkHQ.GameStarted)
				{
					networkLobbyController.CleanupAndGotoLevel("NetworkGame");
				}
				else
				{
					networkLobbyController.CleanupAndGotoLevel("NetworkLobby");
				}
			}
		}
	}

	private void LobbyStartGame()
	{
		// Lobby cleanup and a soft reset run before the game scene loads.
		NetworkHQ.NetworkSteamLobby.Cleanup();
		NetworkHQ.instance.SoftReset();
		Application.LoadLevel("NetworkGame");
	}
}
