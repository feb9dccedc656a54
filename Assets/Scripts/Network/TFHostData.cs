/*
 * Holds a client's view of one Steam lobby, built from the string lobby data that NetworkHost
 * publishes. The constructor stores the lobby ID and calls Update, which requests the data and
 * parses each key into typed fields. Fields are filled only once GameName is non-empty, so a lobby
 * whose data has not arrived keeps its previous or default values. HostPassword is never read from
 * Steam; callers set it.
 */
using System;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;


public class TFHostData
{
    public SteamID origin;
    public SteamID lobbyOrigin;
    bool _bFinalPage;
    int _pageIndex;
    public String GameName;
    public SteamID HostSteamID;
    public String HostName;
    public bool bPassword;
    public string HostPassword;
    public int LevelTheme;
    public int LevelStage;
    public int ReservedSlots;
    public int Difficulty;
    public int LobbyVisibility;
    public bool IsFriendGame;


    public int OpenSlots;
    public string OnlineLobbyState;

    public int ConnectedPlayers;

    public TFHostData(SteamID owner)
    {
        lobbyOrigin = owner;
        Update();
    }

    public string LevelName
    {
        get
        {
            // Joins the theme and stage enum names with a newline.
            return ((ETheme) LevelTheme) + "\n" + ((EWorldStage) LevelStage);
        }
    }

    public void Update()
    {
        var SteamSDK = Steam.Instance;

        SteamSDK.Matchmaking.RequestLobbyData(lobbyOrigin);

        GameName =         SteamSDK.Matchmaking.GetLobbyData(lobbyOrigin, "GameName");
        // An empty GameName means the lobby data is not available, so every other field is left
        // untouched; for example, LobbyVisibility stays 0 on a new instance.
        if (GameName != string.Empty)
        {
            HostName =         SteamSDK.Matchmaking.GetLobbyData(lobbyOrigin, "HostName");
            HostSteamID = SteamSDK.Matchmaking.GetLobbyOwner(lobbyOrigin);
            // bool.Parse and int.Parse throw if a key is missing or malformed while GameName is
            // present.
            bPassword =
                bool.Parse(SteamSDK.Matchmaking.GetLobbyData(lobbyOrigin, "HasPassword"));
            LevelTheme = int.Parse(SteamSDK.Matchmaking.GetLobbyData(lobbyOrigin, "LevelTheme"));
            LevelStage = int.Parse(SteamSDK.Matchmaking.GetLobbyData(lobbyOrigin, "LevelStage"));
            LobbyVisibility = int.Parse(SteamSDK.Matchmaking.GetLobbyData(lobbyOrigin, "LobbyType"));
            OnlineLobbyState = SteamSDK.Matchmaking.GetLobbyData(lobbyOrigin, "CurrentLobbyState");
            OpenSlots = int.Parse((SteamSDK.Matchmaking.GetLobbyData(lobbyOrigin, "OpenSlots")));

            // The member count comes from Steam's membership, not from lobby data.
            ConnectedPlayers = SteamSDK.Matchmaking.GetNumLobbyMembers(lobbyOrigin);
        }
    }

}
