/*
 * Creates a Steam lobby for a game this player hosts, then moves to the network lobby scene.
 * HostServer stores the chosen settings, points the status label at the host wizard's prompt,
 * subscribes to the matchmaking callbacks, leaves any current lobby and asks Steam for a
 * four-member lobby. Steam answers asynchronously through HandleLobbyCreatedResult, which starts
 * SetupGame only on the first success. SetupGame records the lobby in CentralHQ and publishes the
 * settings as string lobby data, which TFHostData.Update reads back on browsing clients. It then
 * notifies NetworkHQ, marks the lobby joinable, unsubscribes and loads the "NetworkLobby" scene.
 */
using System;
using ManagedSteam;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ManagedSteam.SteamTypes;
using TeamUtility.IO;

public class NetworkHost : NetworkManager
{
    private bool _bSetupHost;
    private bool _bHosting;
    /// <summary>
    /// Set on the first successful creation callback so SetupGame starts once; nothing in this
    /// class clears it.
    /// </summary>
    private bool bSetup;
    private bool _bIsServer;
    private bool _bConnected;
    /// <summary>
    /// Replaced in HostServer by the HostGameWizard's label, so a GameObject named "HostGameWizard"
    /// with that component must exist before hosting.
    /// </summary>
    public LobbyDisplayPrompt JoinStatusLabel;
    private String _gameName;
    private int _theme;
    private int _stage;
    private int _diff;
    private int _reserved;
    private bool bPassword;
    private string password;

    private LobbyType _lobbyType;
    
    public override void Init()
    {

    }

    #region Steamy

    /// <summary>
    /// Only stores state and starts an asynchronous request; the lobby ID arrives later in
    /// HandleLobbyCreatedResult.
    /// </summary>
    public void HostServer(string gameName, int theme, int stage, int diff, LobbyType lobbyType, int reserved, bool bHasPassword, string password)
    {
        _gameName = gameName;
        _theme = theme;
        _stage = stage;
        _diff = diff;
        _reserved = reserved;
        bPassword = bHasPassword;
        this.password = password;

        _lobbyType = lobbyType;

        JoinStatusLabel = GameObject.Find("HostGameWizard").GetComponent<HostGameWizard>().JoinStatusLabel;
        JoinStatusLabel.gameObject.SetActive(true);
        SetStatus("Creating Lobby...");
        _bIsServer = true;

        // steamSDK is inherited and may be unset here, so it falls back to the shared Steam
        // instance before any Matchmaking use.
        if (steamSDK == null)
        {
            Debug.Log("Missing sdk reference, re-allocating");
            steamSDK = Steam.Instance;
        }

        steamSDK.Matchmaking.LobbyEnterResult += HandleLobbyEnterResult;
        steamSDK.Matchmaking.LobbyCreatedResult += HandleLobbyCreatedResult;


        try
        {
            Debug.LogError("Trying to host a lobby...");
            SetStatus(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1620));
            // Leaving the current lobby first keeps the host from staying a member of an old lobby
            // while creating the new one.
            steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
            Debug.Log("Leaving lobby that I'm already a part of because i'm clingy as fuck");
            // The limit of 4 members is the host plus three others, which is why SetupGame
            // publishes 3 minus the reserved count as open slots.
            steamSDK.Matchmaking.CreateLobby(lobbyType, 4);

        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    #endregion


    private void HandleLobbyCreatedResult(CallbackStructures.LobbyCreated value, bool ioFailure)
    {
        Debug.Log("Lobby Created");
        Debug.Log("Setup: " + bSetup);
        // On an IO failure or a non-OK result, bSetup stays false, so a later successful callback
        // can still start setup.
        if (ioFailure || value.Result != Result.OK)
        {
            JoinStatusLabel.SetDisplayMessage("Connection Error", "Unable to create lobby", false, 20);
            return;
        }
        if (!bSetup)
        {
            bSetup = true;
            StartCoroutine(SetupGame(value.SteamIDLobby));
        }
    }

    private void HandleLobbyEnterResult(CallbackStructures.LobbyEnter value, bool ioFailure)
    {
    }

    private void OnDestroy()
    {
        steamSDK.Matchmaking.LobbyEnterResult -= HandleLobbyEnterResult;
        steamSDK.Matchmaking.LobbyCreatedResult -= HandleLobbyCreatedResult;
    }

    private void SetStatus(string message)
    {
        JoinStatusLabel.SetDisplayMessage("Please Wait", message, false, 20);
    }

    /// <summary>
    /// The short waits let each localized status message show before the next step replaces it.
    /// </summary>
    private IEnumerator SetupGame(SteamID lobby)
    {
        SetStatus(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1630));
        yield return new WaitForSeconds(0.25f);

        CentralHQ.SteamActiveLobby = lobby;

        Debug.LogError("CentralHQ.ActiveLobby = " + CentralHQ.SteamActiveLobby);
        Debug.Log("Joining created lobby...");

        // Prepending string.Empty turns each int into a decimal string; for example, 1 reserved
        // slot publishes "2" open slots.
        steamSDK.Matchmaking.SetLobbyData(lobby, "OpenSlots",     string.Empty + (3 - _reserved));
        steamSDK.Matchmaking.SetLobbyData(lobby, "ReservedSlots", string.Empty + _reserved);
        steamSDK.Matchmaking.SetLobbyData(lobby, "GameName",      _gameName);
        steamSDK.Matchmaking.SetLobbyData(lobby, "HostName",      steamSDK.Friends.GetPersonaName());
        steamSDK.Matchmaking.SetLobbyData(lobby, "LevelTheme",    string.Empty + _theme);
        steamSDK.Matchmaking.SetLobbyData(lobby, "LevelStage",    string.Empty + _stage);
        // Concatenating a bool yields "True" or "False", the form bool.Parse in TFHostData.Update
        // accepts.
        steamSDK.Matchmaking.SetLobbyData(lobby, "HasPassword", string.Empty + bPassword);

        steamSDK.Matchmaking.SetLobbyData(lobby, "LobbyType", string.Empty + (int)_lobbyType);
        
        
        Debug.Log("Initialising Server...");

        NetworkHQ.instance.LobbyJoined();

        SetStatus(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1640));
        yield return new WaitForSeconds(0.25f);

        // Browsing clients refuse to join unless this key reads "InLobby", so it is set only after
        // NetworkHQ has been told the lobby exists.
        steamSDK.Matchmaking.SetLobbyData(lobby, "CurrentLobbyState", "InLobby");

        // The password is kept only in the local host data and is never published as lobby data.
        CentralHQ.ActiveTFHostData = new TFHostData(lobby);
        CentralHQ.ActiveTFHostData.HostPassword = password;

        SetStatus(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1650));
        yield return new WaitForSeconds(0.2f);

        // Handlers are removed before the scene load so callbacks cannot reach this object during
        // the change.
        steamSDK.Matchmaking.LobbyEnterResult -= HandleLobbyEnterResult;
        steamSDK.Matchmaking.LobbyCreatedResult -= HandleLobbyCreatedResult;
        Application.LoadLevel("NetworkLobby");
    }

    /// <summary>
    /// Joins the lobby ID, persona name, password flag, password, theme, stage, difficulty,
    /// reserved count and lobby type with commas, in that order.
    /// </summary>
    private string HostParams()
    {
        string hostData = string.Empty;

        hostData += CentralHQ.SteamActiveLobby.AsUInt64 + string.Empty;
        hostData += "," + steamSDK.Friends.GetPersonaName();
        hostData += "," + bPassword;
        hostData += "," + password;
        hostData += "," + _theme;
        hostData += "," + _stage;
        hostData += "," + _diff;
        hostData += "," + _reserved;
        hostData += "," + (int)_lobbyType;

        return hostData;
    }
}
