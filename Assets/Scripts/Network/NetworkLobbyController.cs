/*
 * Lets a player browse Steam lobbies and join one. Start builds four reusable list rows,
 * subscribes to the lobby-list and lobby-enter callbacks, leaves any active lobby, and then either
 * joins a pending startup invite or requests the lobby list. Each list result is turned by
 * RefreshList into TFHostData entries filtered by visibility, which PopulateLobbyDisplay shows
 * four per page. Update drives refreshing, navigation, Back and selection. Selecting a lobby
 * checks its open slots, state and password before JoinLobby. A successful enter callback records
 * the lobby globally, and a client then repeatedly sends the owner a FirstCommChat packet carrying
 * the password while JoiningGame stays true.
 */
using System.Collections;
using System.Collections.Generic;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using TeamUtility.IO;
using UnityEngine;

public class NetworkLobbyController : MonoBehaviour
{
    public tk2dTextMesh refreshLabelRenderer;
    public GameLobbyInfo giPrefab;
    /// <summary>
    /// Page p shows _tfHostData entries p*ResultsPerPage through p*ResultsPerPage+ResultsPerPage-1.
    /// </summary>
    int _pageIndex = 0;
    /// <summary>
    /// PopulateLobbyDisplay forces this to 4 to match the four rows made in Start, since rows are
    /// indexed by selectionIndex % ResultsPerPage.
    /// </summary>
    public int ResultsPerPage = 4;
    bool _bFinalPage;
    private Steam steamSDK;
    /// <summary>
    /// Read by the parameterless FinishLobbyJoin to find the lobby owner to contact.
    /// </summary>
    public static SteamID activeLobby;
    private List<SteamID> activeLobbyList;

    /// <summary>
    /// True from JoinLobby until a failed enter, a connection timeout or a refused password clears
    /// it. While set, it blocks selection changes and new joins, keeps the ping loop running and
    /// stops GetLobbysAndRefresh.
    /// </summary>
    public static bool JoiningGame;
    /// <summary>
    /// Back only leaves the scene while this is true; it is set in Start and on every list result.
    /// </summary>
    private bool bCanQuit;

	public LobbyDisplayPrompt JoinStatusLabel;
    private List<GameLobbyInfo> displayOptions;
    private float _connectionAttemptTimer;
    private bool bConnectingToGame;

    public TFLabel steamUserDisplay;
    public TFLabel debugDisplay;

    private PassswordPrompter passwordPrompt;
    public PassswordPrompter pwPromptPrefab;
    private string joinPassword;

    void Start()
    {
        steamSDK = Steam.Instance;
        Debug.Log("Start has been called on lobby controller");
        // Assigned in Start rather than Awake, so code reading instance before this object's Start
        // sees whatever it held before.
        instance = this;

        displayOptions = new List<GameLobbyInfo>();

        // A gameplay event handler left over from a previous match is destroyed immediately so it
        // cannot act in the lobby browser.
        if (FindObjectOfType(typeof(NetworkGameplayEventHandler)) != null)
        {
            DestroyImmediate(FindObjectOfType(typeof(NetworkGameplayEventHandler)));
        }

        // Row i is moved i*spacingY below the prefab position; for example, with spacingY 1.5, row
        // 2 sits 3 units down. Rows stay hidden until a page fills them.
        for (int i = 0; i < 4; i++)
        {
            GameLobbyInfo gi = (GameLobbyInfo)Instantiate(giPrefab);
            displayOptions.Add(gi);
            gi.transform.Translate(Vector3.down*i*spacingY);
            displayOptions[i].gameObject.SetActive(false);
        }
        NetworkHQ.InLobby = false;
        NetworkHQ.IsHost = false;

        steamSDK.Matchmaking.LobbyEnterResult += HandleLobbyEnterResult;
        steamSDK.Matchmaking.LobbyMatchListResult += HandleLobbyMatchListResult;

        JoiningGame = false;
        bCanQuit = true;

		if(CentralHQ.SteamActiveLobby != SteamID.Invalid)
			steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);

        // A pending invite is joined directly and the flag cleared so it happens once; no lobby
        // list is requested in that case.
        if (GameSettings.StartupGameInvite)
        {
            JoinLobby(GameSettings.InviteSteamID);
            GameSettings.StartupGameInvite = false;
            return;
        }

        GetLobbies();
    }

    
    /// <summary>
    /// Input is ignored while a level is loading so a second scene load cannot be queued.
    /// </summary>
    void ConfirmSelection(string key)
    {
        if (Application.isLoadingLevel)
            return;
        switch (key)
        {
            case "HostGame":
                Application.LoadLevel("NetworkHostGame");
                break;

            case "HidePrompt":
                JoinStatusLabel.gameObject.SetActive(false);
                break;

            case "NextPage":
                NextPage();
                break;

            case "PreviousPage":
                PreviousPage();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// With zero lobbies, the notice is hidden after 2 seconds by name through Invoke. Otherwise
    /// the IDs at indices 0 to LobbiesMatching-1 are copied and RefreshList builds the display.
    /// activeLobbyList is replaced only in the non-empty branch, which is also the only place
    /// RefreshList starts.
    /// </summary>
    void HandleLobbyMatchListResult(CallbackStructures.LobbyMatchList value, bool ioFailure)
    {
        Debug.Log("Received lobby list");
        bCanQuit = true;
        Debug.Log("Received " + value.LobbiesMatching + " lobbies");
        if (value.LobbiesMatching == 0)
        {
            JoinStatusLabel.SetDisplayMessage(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1790), GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1810), false, 20);
            Invoke("HidePrompt", 2f);
        }
        else
        {
            activeLobbyList = new List<SteamID>();
            for (int i = 0; i < value.LobbiesMatching; i++)
            {
                activeLobbyList.Add(steamSDK.Matchmaking.GetLobbyByIndex(i));
            }
            refreshLabelRenderer.text = "Refreshing\nReceived Lobbies from Steam";
            JoinStatusLabel.SetDisplayMessage("Game lobbies", "Processing Lobbies", false, 20);
            StartCoroutine(RefreshList());

        }
    }

    /// <summary>
    /// On success, the lobby is stored in CentralHQ before NetworkHQ.LobbyJoined runs and before
    /// the handshake starts. On failure, the joining flags are cleared so the player can choose
    /// again, and the response is shown.
    /// </summary>
    void HandleLobbyEnterResult(CallbackStructures.LobbyEnter value, bool ioFailure)
    {
        ChatRoomEnterResponse response = value.ChatRoomEnterResponse;
        if (response == ChatRoomEnterResponse.Success)
        {
            NetworkHQ.GameStarted = false;
            activeLobby = value.SteamIDLobby;

            CentralHQ.ActiveTFHostData = new TFHostData(value.SteamIDLobby);

            Debug.LogError("Joined Lobby, establishing connection");
            CentralHQ.SteamActiveLobby = value.SteamIDLobby;
            
            Debug.Log("NetworkHQ instance is " + NetworkHQ.instance);
            NetworkHQ.instance.LobbyJoined();

            FinishLobbyJoin(value.SteamIDLobby);
        }
        else
        {
            Debug.Log("error joining game");
            NetworkHQ.IsJoiningGame = false;
            JoiningGame = false;
            DisplayErrorMessage(response);
        }
    }

    /// <summary>
    /// Requests a fresh list every time seconds until a join begins.
    /// </summary>
    IEnumerator GetLobbysAndRefresh(float time)
    {
        while (!JoiningGame)
        {
            GetLobbies();
            yield return new WaitForSeconds(time);
        }
    }

    bool IsFriend(SteamID id)
    {
        return steamSDK.Friends.HasFriend(id, FriendFlags.Immediate);
    }

    /// <summary>
    /// Shows the error for 2 seconds, then resets every join flag and leaves the lobby so the
    /// browser is usable again.
    /// </summary>
    public IEnumerator ProgressBarFinished()
    {
        JoinStatusLabel.SetDisplayMessage("Connection Error",
                                          "Unable to establish connection to host", false, 20);
        yield return new WaitForSeconds(2f);
        JoinStatusLabel.gameObject.SetActive(false);
        bConnectingToGame = false;
        NetworkHQ.IsJoiningGame = false;
        _connectionAttemptTimer = 0;
        steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
        JoiningGame = false;
    }

    /// <summary>
    /// Leaves the lobby, reopens the prompt for the same host data, and marks the field as refused
    /// so the player can retry.
    /// </summary>
    public void PasswordRefused()
    {
        JoinStatusLabel.gameObject.SetActive(false);
        NetworkHQ.IsJoiningGame = false;
        steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
        JoiningGame = false;
        DisplayPasswordPrompt(CentralHQ.ActiveTFHostData);
        passwordPrompt.passwordField.PasswordRefused();
    }

    /// <summary>
    /// bEnteringPassword blocks refresh and repeated prompts; Back destroys the prompt through
    /// HidePasswordPrompt.
    /// </summary>
    void DisplayPasswordPrompt(TFHostData gametoJoin)
    {
        bEnteringPassword = true;
        gameToJoinPostPassword = gametoJoin;
        passwordPrompt = (PassswordPrompter) Instantiate(pwPromptPrefab);
        passwordPrompt.Init(gametoJoin);
    }

    /// <summary>
    /// Indexes the whole _tfHostData list, not a row; the row is selectionIndex % ResultsPerPage
    /// and the page is selectionIndex / ResultsPerPage.
    /// </summary>
    public static int selectionIndex = 0;
    public static int oldSelectionIndex = 0;
    public static NetworkLobbyController instance;
    private bool bCanChangeSelection;
    public float baseY;
    public float spacingY;
    public Transform selectionMarker;
    private HostData[] _hostList;

    void Awake()
    {

    }

    private void HidePasswordPrompt()
    {
        JoiningGame = false;
        bEnteringPassword = false;
        Destroy(passwordPrompt.gameObject);
    }

    /// <summary>
    /// The worldwide distance filter and the minimum of one free slot are added before each
    /// RequestLobbyList, and the answer arrives in HandleLobbyMatchListResult.
    /// </summary>
    private void GetLobbies()
    {
        Debug.Log("Requesting steam lobbies");
        JoinStatusLabel.gameObject.SetActive(true);
        JoinStatusLabel.SetDisplayMessage(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1790), GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1800), false, 20);
		steamSDK.Matchmaking.AddRequestLobbyListDistanceFilter(LobbyDistanceFilter.Worldwide);
		steamSDK.Matchmaking.AddRequestLobbyListFilterSlotsAvailable(1);
		steamSDK.Matchmaking.RequestLobbyList();
    }

    void HidePrompt()
    {
        JoinStatusLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Unsubscribes before loading so Steam callbacks do not reach this controller during or after
    /// the scene change.
    /// </summary>
    public void CleanupAndGotoLevel(string level)
    {
        steamSDK.Matchmaking.LobbyEnterResult -= HandleLobbyEnterResult;
        steamSDK.Matchmaking.LobbyMatchListResult -= HandleLobbyMatchListResult;
        Application.LoadLevel(level);
    }

    #region Steam Server List

    private TFHostData gameToJoinPostPassword;
    private bool bEnteringPassword;
    #endregion

    void Update()
    {
        if (!bEnteringPassword)
        {
            if (CentralHQ.SystemInput.GetButtonDown("RefreshLobbies"))
            {
                GetLobbies();
            }
        }

        // Moves wrap around both ends. With 6 lobbies, down from 5 gives 6 % 6 = 0, and up from 0
        // gives -1, reset to 5. The guard flag is true only when the list is non-empty, so the
        // modulo never divides by zero.
        if (bCanChangeSelection && !JoiningGame)
        {
            oldSelectionIndex = selectionIndex;

            if (CentralHQ.SystemInput.GetButtonDown("NavDown"))
            {
                selectionIndex++;
                selectionIndex %= _tfHostData.Count;
            }
            else if (CentralHQ.SystemInput.GetButtonDown("NavUp"))
            {
                selectionIndex--;
                if (selectionIndex == -1)
                {
                    selectionIndex = _tfHostData.Count - 1;
                }
            }
            if (oldSelectionIndex != selectionIndex)
            {
                // Crossing a page boundary redraws the page; for example, moving from 3 to 4 gives
                // 4 / 4 = 1, so page 1 is drawn and row 0 is highlighted. Within a page, only the
                // old row's highlight is removed.
                if (selectionIndex / ResultsPerPage != _pageIndex)
                {
                    _pageIndex = selectionIndex / ResultsPerPage;
                    ClearLobbyDisplay();
                    PopulateLobbyDisplay(_pageIndex);
                }
                else
                    displayOptions[oldSelectionIndex % ResultsPerPage].HideHighlight();
                displayOptions[selectionIndex % ResultsPerPage].Highlight();
                oldSelectionIndex = selectionIndex;
            }
        }
        // Back closes an open password prompt first. Otherwise it leaves the scene only if
        // quitting is allowed and no status prompt is visible.
        if (InputManager.MenuAction(EMenuAction.Back))
        {
            if (bEnteringPassword)
            {
                HidePasswordPrompt();
            }
            else
            {
                if (bCanQuit)
                {
                    if (!JoinStatusLabel.gameObject.activeInHierarchy)
                    {
                        MasterAudio.PlaySound("menu_cancel");
                        steamSDK.Matchmaking.LobbyEnterResult -= HandleLobbyEnterResult;
                        steamSDK.Matchmaking.LobbyMatchListResult -= HandleLobbyMatchListResult;
                        CleanupAndGotoLevel("NetworkEntryPoint");
                    }
                }
            }
        }

	    if (CentralHQ.SystemInput.GetButtonDown("SelectOption"))
		{
            if (_tfHostData != null && _tfHostData.Count > 0)
            {
                Debug.Log("Joining Lobby...");
                // Host data is re-read from Steam just before the checks, so the slot count and
                // lobby state are current rather than from the last list refresh.
                _tfHostData[selectionIndex].Update();
                if (_tfHostData[selectionIndex].OpenSlots == 0)
                {
                    Debug.LogError("There are no open slots available");
                    JoinStatusLabel.gameObject.SetActive(true);
                    JoinStatusLabel.SetDisplayMessage("Cannot Join Lobby", "There are no available slots in the game", false, 20);
                    return;
                }
                else
                {
                    if (!JoiningGame)
                    {

                        // Only lobbies whose host has set "InLobby" in SetupGame can be joined;
                        // any other state shows a notice for 3 seconds.
                        if (_tfHostData[selectionIndex].OnlineLobbyState == "InLobby")
                        {
                            if (_tfHostData[selectionIndex].bPassword)
                            {
                                if (!bEnteringPassword)
                                    DisplayPasswordPrompt(_tfHostData[selectionIndex]);
                            }
                            else
                            {
                                JoinLobby(_tfHostData[selectionIndex]);
                            }
                        }
                        else
                        {
                            DisplayMessage("Cannot Join Lobby", "Unable to join game as\nits already started");
                            Invoke("HidePrompt", 3);
                        }
                    }
                }
            }
        }

        // Recomputed at the end of each frame, so navigation becomes possible on the frame after
        // the list first has entries.
        if (_tfHostData != null)
            bCanChangeSelection = (_tfHostData.Count > 0);
    }

    /// <summary>
    /// The default duration of -1 leaves the message up; any other value hides it after that many
    /// seconds.
    /// </summary>
    void DisplayMessage(string header, string msg, float duration = -1)
    {
        JoinStatusLabel.SetDisplayMessage(header, msg, false, 20);
        JoinStatusLabel.gameObject.SetActive(true);
        if (duration != -1)
        {
            Invoke("HidePrompt", duration);
        }
    }

    /// <summary>
    /// Password-protected lobbies go to the prompt unless bIgnorePassword is set. The stored
    /// HostPassword becomes joinPassword, which is sent to the owner after entry; the result
    /// arrives in HandleLobbyEnterResult.
    /// </summary>
    public void JoinLobby(TFHostData data, bool bIgnorePassword = false)
    {
        Debug.LogError("Starting to join game");

        if (CentralHQ.SteamActiveLobby != SteamID.Invalid)
            steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
        if (data.bPassword && !bIgnorePassword)
        {
            DisplayPasswordPrompt(data);
            return;
        }
        JoiningGame = true;
        CentralHQ.ActiveTFHostData = data;
        joinPassword = data.HostPassword;

        JoinStatusLabel.gameObject.SetActive(true);
        bConnectingToGame = true;
        JoinStatusLabel.SetDisplayMessage(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1820), GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1840), false, 20);

        steamSDK.Matchmaking.JoinLobby(data.lobbyOrigin);
    }

    /// <summary>
    /// An invite has no host data or password, so joinPassword is null and
    /// CentralHQ.ActiveTFHostData is filled only in the enter callback.
    /// </summary>
    public void JoinLobby(SteamID id)
    {
        Debug.LogError("Starting to join invite game");

        if (CentralHQ.SteamActiveLobby != SteamID.Invalid)
            steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);

        JoiningGame = true;
        joinPassword = null;

        JoinStatusLabel.gameObject.SetActive(true);
        bConnectingToGame = true;
        JoinStatusLabel.SetDisplayMessage(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1820), GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1840), false, 20);

        steamSDK.Matchmaking.JoinLobby(id);
    }

    /// <summary>
    /// Responses not listed here show no message, though the join flags are still cleared by the
    /// caller.
    /// </summary>
    private void DisplayErrorMessage(ChatRoomEnterResponse response)
    {
        switch (response)
        {
            case ChatRoomEnterResponse.DoesntExist:
                DisplayMessage("Connection Error", "Lobby Doesn't Exist", 4);
                break;
            case ChatRoomEnterResponse.NotAllowed:
                DisplayMessage("Connection Error", "Not Allowwed to Join", 4);
                break;
            case ChatRoomEnterResponse.Full:
                DisplayMessage("Connection Error", "Lobby is Full", 4);
                break;
            case ChatRoomEnterResponse.Error:
                DisplayMessage("Connection Error", "Error joining lobby, please try again", 4);
                break;
            case ChatRoomEnterResponse.Banned:
                DisplayMessage("Connection Error", "You are banned from this lobby", 4);
                break;
            case ChatRoomEnterResponse.Limited:
                DisplayMessage("Connection Error", "Lobby is Limited", 4);
                break;
            case ChatRoomEnterResponse.ClanDisabled:
                DisplayMessage("Connection Error", "Clan Disabled", 4);
                break;
            case ChatRoomEnterResponse.CommunityBan:
                DisplayMessage("Connection Error", "Community Ban is in effect", 4);
                break;
            case ChatRoomEnterResponse.MemberBlockedYou:
                DisplayMessage("Connection Error", "A member of the lobby has blocked you", 4);
                break;
            case ChatRoomEnterResponse.YouBlockedMember:
                DisplayMessage("Connection Error", "You have blocked a member of the lobby", 4);
                break;
        }
    }

    /// <summary>
    /// A host goes straight to the lobby scene; a client sends one FirstCommChat packet to the
    /// owner of activeLobby.
    /// </summary>
    public void FinishLobbyJoin()
    {
        JoinStatusLabel.SetDisplayMessage(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1820), GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1830), true, 20);
        if (NetworkHQ.IsHost)
        {
            CleanupAndGotoLevel("NetworkLobby");
        }
        else
        {
            NetworkHQ.instance.SendToUser(steamSDK.Matchmaking.GetLobbyOwner(activeLobby),
                                          ELobbyPacketType.FirstCommChat, joinPassword);
        }
    }

    /// <summary>
    /// Stores the lobby for later use, and for a client starts the repeating handshake instead of a
    /// single send.
    /// </summary>
    public void FinishLobbyJoin(SteamID newLobby)
    {
        activeLobby = newLobby;
        JoinStatusLabel.SetDisplayMessage(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1820), GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1830), true, 20);
        if (NetworkHQ.IsHost)
        {
            CleanupAndGotoLevel("NetworkLobby");
        }
        else
        {
            StartCoroutine(PingTheFuckOutOfTheHost(newLobby));
        }
    }

    /// <summary>
    /// Sends every 1.5 seconds; after JoiningGame is cleared, the loop ends at its next check.
    /// </summary>
    private IEnumerator PingTheFuckOutOfTheHost(SteamID lobby)
    {
        while (JoiningGame)
        {
            Debug.LogError("Pinging HOst");
            NetworkHQ.instance.SendToUser(steamSDK.Matchmaking.GetLobbyOwner(lobby),
                                          ELobbyPacketType.FirstCommChat, joinPassword);
            yield return new WaitForSeconds(1.5f);
        }
    }

    /// <summary>
    /// The 0.1-second wait lets the status message appear before the list is rebuilt from scratch.
    /// </summary>
    private IEnumerator RefreshList()
    {
        Debug.Log("Refreshing List");
        JoinStatusLabel.SetDisplayMessage(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1800), GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2780), true, 20);
        yield return new WaitForSeconds(0.1f);

        if (_tfHostData == null)
        {
            _tfHostData = new List<TFHostData>();
        }
        _tfHostData.Clear();

        if(activeLobbyList.Count > 0)
        {
            foreach (SteamID lobby in activeLobbyList)
            {
                TFHostData thd = new TFHostData(lobby);

                // Public lobbies are always listed, and Friends lobbies only when the host is an
                // immediate friend. Invite, Invalid and unknown types are skipped.
                switch ((LobbyType) thd.LobbyVisibility)
                {
                    case LobbyType.Public:
                        _tfHostData.Add(thd);
                        break;
                    case LobbyType.Friends:
                        if (IsFriend(thd.HostSteamID))
                        {
                            Debug.LogError("This is a friends game, adding");
                            thd.IsFriendGame = true;
                            _tfHostData.Add(thd);
                        }
                        break;
                    case LobbyType.Invite:
                        break;
                    case LobbyType.Invalid:
                        break;
                    default:
                        Debug.Log("Lobby type is " + (LobbyType)thd.LobbyVisibility);
                        break;

                }
            }
        }
        // The first page is drawn and the selection reset to the first entry.
        ClearLobbyDisplay();
        PopulateLobbyDisplay(0);

        Debug.Log("Search Results: " + activeLobbyList.Count + " games found");
        Debug.Log("Public Results: " + _tfHostData.Count + " games found");
		JoinStatusLabel.gameObject.SetActive(false);
	    selectionIndex = 0;
		oldSelectionIndex = 0;

    }


    /// <summary>
    /// gameIndex is the list position and slotIndex is the row; the data is refreshed before being
    /// shown.
    /// </summary>
    private void SetLobbySlot(int gameIndex, int slotIndex)
    {
        TFHostData tfhd = _tfHostData[gameIndex];
        tfhd.Update();
        displayOptions[slotIndex].SetGameInfo(gameIndex, tfhd, tfhd.GameName,
                                              tfhd.HostName,
                                              tfhd.ConnectedPlayers);
        displayOptions[slotIndex].gameObject.SetActive(true);
    }

    private List<TFHostData> _tfHostData;

    /// <summary>
    /// With 6 lobbies on page 1, i runs from 4 while i &lt; min(6, 8), so entries 4 and 5 fill rows
    /// 0 and 1, and _bFinalPage is true because 8 &gt;= 6. On page 0 it is false because 4 &lt; 6.
    /// </summary>
    private void PopulateLobbyDisplay(int page)
    {
        int slotIndex = 0;


        ResultsPerPage = 4;
        _bFinalPage = (page + 1) * ResultsPerPage >= _tfHostData.Count;
        
        for (int i = (page * ResultsPerPage); i < _tfHostData.Count && i<(page*ResultsPerPage) + ResultsPerPage; i++)
        {
            SetLobbySlot(i, slotIndex);
            slotIndex++;
        }
        
    }

    void NextPage()
    {
        if (!_bFinalPage)
        {
            _pageIndex += 1;
            ClearLobbyDisplay();
            PopulateLobbyDisplay(_pageIndex);
       }
    }

    void PreviousPage()
    {
        if (_pageIndex > 0)
        {
            _pageIndex -= 1;
            ClearLobbyDisplay();
            PopulateLobbyDisplay(_pageIndex);
        }
    }

    /// <summary>
    /// Hides every row; PopulateLobbyDisplay reactivates only the rows it fills.
    /// </summary>
    void ClearLobbyDisplay()
    {
        for (int i = 0; i < displayOptions.Count; i++)
        {
            displayOptions[i].gameObject.SetActive(false);
        }
    }
}
