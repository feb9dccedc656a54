/*
 * Runs a character-select lobby for four slots, tracking each slot's join state, the character
 * each slot holds and which characters are taken. Panels call back into it to select, lock, unlock
 * and return characters. Update reads local controllers offline, or the host's start button
 * online. Once every active slot is locked in, a two-second countdown can start. At zero the
 * choices are copied into CentralHQ. Offline, the LevelSelect scene then loads; an online host
 * tells clients to remove their join managers, spawns the generator and players, and destroys this
 * object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ManagedSteam;
using ManagedSteam.SteamTypes;

public class PlayerJoinManager : MonoBehaviour
{
    /// <summary>
    /// Language key used in LockIn for the all-locked message that an online client sees instead of
    /// the Start text.
    /// </summary>
    private const int CLIENT_ALL_LOCKED_KEY = 1730;
    private const int COUNTDOWN_NOT_READY_KEY = 2740;

    /// <summary>
    /// Indexed by character, holding the slot that owns that character or -1 when it is free. Start
    /// fills it with -1.
    /// </summary>
    public int[] _availableChoices;
    public TFLabel GameModeLabel;
    private int _levelChoice;
    public CharacterSelectPanel[] Panels;
    private Rewired.Player[] _playerInput;
    private string[] _selectionSounds;
    private int _activeCount;
    private bool _bCountdown = false;
    private bool _bCanQuitMenu = true;
    internal int[] CharacterChoice;
    /// <summary>
    /// Shown whenever AddPlayer joins a slot.
    /// </summary>
    private string COUNTDOWN_ABORT_TEXT;
    private float _countdownTimer;
    public GameDirector GdObject;
    /// <summary>
    /// Indexed by slot, holding that slot's character index, or -1 after ReturnCharacter.
    /// </summary>
    internal int[] JoinCharacter;
    /// <summary>
    /// Per-slot state. The locked-in counts taken over it are compared with _activeCount to decide
    /// when every active slot is locked.
    /// </summary>
    private EJoinState[] _joinStates;
    private string[] _levelChoices;
    public TFLabel LobbyStatus;
    private string LOCKED_READY_TEXT;
    /// <summary>
    /// Set when all active slots lock in, lowered by ReturnChoice and recounted in NwPlayerLeft.
    /// Update compares it with _activeCount offline, or with the lobby member count for an online
    /// host.
    /// </summary>
    private int _lockedInCount;

    public int[,] NetworkWeaponChoices = new int[4, 3];
    /// <summary>
    /// Per-slot controller index returned by GetControllerIndex. Start resets every entry to -1.
    /// </summary>
    private int[] _slotInputIndexes = new int[4];
    [HideInInspector]
    public List<string> SpritePrefixes;
    private string START_TEXT;
    private string WAIT_FOR_LOCKIN_TEXT;
    private string COUNTDOWN_NOT_READY_TEXT;
    /// <summary>
    /// Steam user in each slot, stored by AddPlayer in online games. RemoveNetworkSlot searches it
    /// to find a leaving user's slot.
    /// </summary>
    private SteamID[] _networkPanelRefs;
    public int[] AvailableChoices { get { return this._availableChoices; } }
    private void Start()
    {
        Debug.Log("-- PLAYERJOINMANAGER LOADING -- ");
        Debug.Log("Preparing Join Manager...");
        // A started online game destroys this object before anything is set up, so none of the
        // arrays are allocated.
        if (CentralHQ.IsOnlineGame && NetworkHQ.GameStarted)
        {
            Debug.Log("Removing this instance through network rules");
            Destroy(this.gameObject);
            return;
        }
        Debug.Log("Preparing Sprite Prefixes...");
        this._playerInput = CentralHQ.AllPlayerInputs;
        SpritePrefixes = new List<string>();
        // The position in this list is the character index used by _availableChoices and
        // JoinCharacter. Workshop characters are appended after the six built-in ones.
        SpritePrefixes.Add("JohnStrong"); SpritePrefixes.Add("MacMillan"); SpritePrefixes.Add("Miller"); SpritePrefixes.Add("BionicCop"); SpritePrefixes.Add("Conchita"); SpritePrefixes.Add("DrHenk");
        this._networkPanelRefs = new SteamID[4];

        SpritePrefixes.AddRange(ResourcesManager.GetWorkshopCharacterNames());
        Debug.Log("Retrieving Language Keys...");
        START_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, ELanguageMenu.ButtonStart);
        LOCKED_READY_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, ELanguageMenu.StartGame);
        WAIT_FOR_LOCKIN_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, ELanguageMenu.WaitingforPlayers);
        COUNTDOWN_ABORT_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, ELanguageMenu.Joinlate);
        COUNTDOWN_NOT_READY_TEXT = GameSettings.Languages.GetLanguageForKey(COUNTDOWN_NOT_READY_KEY);
        this._joinStates = new EJoinState[4];
        this.CharacterChoice = new int[4];
        this.JoinCharacter = new int[4];
        this._availableChoices = new int[SpritePrefixes.Count];
        for (int i = 0; i < _availableChoices.Length; i++)
        {
            _availableChoices[i] = -1;
        }

        Debug.Log("Preparing Audio...");
        // Announcer cues exist only for the six built-in characters, in the same order as
        // SpritePrefixes.
        _selectionSounds = new string[] 
        { 
            "announce_john_strong", 
            "announce_macmillan", 
            "announce_miller", 
            "announce_bionic_cop", 
            "announce_conchita", "announce_dr_henk" 
        };
        if (CentralHQ.isReturningFromLevelSelect)
        {
            Debug.Log("[RETURNING FROM LEVEL SELECT]");
            this._levelChoice = (int)CentralHQ.WorldTheme;

            this.JoinCharacter = CentralHQ.CharacterChoices;
            this._joinStates = CentralHQ.JoinStates;
            // Previously locked-in slots become the active count. In the loop below, each one
            // marks its character taken and is moved back to WeaponSelect, so those players must
            // lock in again.
            this._activeCount = this._joinStates.Where(p => p == EJoinState.LockedIn).ToArray().Length;
            _lockedInCount = 0;
            Debug.Log("Restoring Previous Choices...");
            for (int i = 0; i < 4; i++)
            {
                this.Panels[i].ReturnFromLevelSelect(i);
                if (this._joinStates[i] == EJoinState.LockedIn)
                {
                    // Example: if slot 2 held character 4, _availableChoices[4] becomes 2.
                    this._availableChoices[this.JoinCharacter[i]] = i;
                    this._joinStates[i] = EJoinState.WeaponSelect;
                }
            }
            CentralHQ.isReturningFromLevelSelect = false;
        }
        else
        {
            // On a fresh entry, the auto-join slot joins immediately as a keyboard user.
            AddPlayer(CentralHQ.AutoJoinIndex, true);
        }
        this.LobbyStatus.SetText(WAIT_FOR_LOCKIN_TEXT, true, 1f);
        _slotInputIndexes = new int[] { -1, -1, -1, -1 };
        // The countdown in Update subtracts Time.deltaTime, which is scaled by timeScale, so time
        // must run at normal speed.
        Time.timeScale = 1f;
        this._levelChoices = new string[2];
        this._levelChoices[0] = "Predator"; this._levelChoices[1] = "Commando";

        if (CentralHQ.IsOnlineGame)
        {
            Debug.Log("Online Game, Preparing network slots...");
            // Slots 0 to PlayerCount-1 join in order, and AddPlayer reads each slot's Steam user
            // at the same lobby index.
            for (int x = 0; x < NetworkHQ.PlayerCount; x++)
            {
                Debug.Log("Adding network slot:" + x);
                AddPlayer(x, true);
            }
            NetworkHQ.instance.ActiveJoinManager = this;
            // Replaces the increments made by AddPlayer with the lobby member count.
            this._activeCount = Steam.Instance.Matchmaking.GetNumLobbyMembers(CentralHQ.SteamActiveLobby);
        }
        else
        {
            Debug.Log("Offline Game...");
            // Offline always starts at stage one with the Coastal theme, replacing any theme
            // restored above.
            CentralHQ.WorldStage = EWorldStage.StageOne;
            this._levelChoice = (int)ETheme.Coastal;
            CentralHQ.WorldTheme = ETheme.Coastal;
        }
    }
    public void RemoveNetworkSlot(SteamID userIdChanged)
    {
        // Every slot held by the user is unlocked if locked in, which also stops the countdown,
        // then marked vacant and inactive. _activeCount is left unchanged here.
        for (int i = 0; i < 4; i++)
        {
            if (_networkPanelRefs[i] == userIdChanged)
            {
                if (this._joinStates[i] == EJoinState.LockedIn)
                {
                    this.UnlockPanel(i);
                }
                Panels[i].MarkAsVacant(false);
                this._joinStates[i] = EJoinState.Inactive;

            }
        }
    }

    private void ConfirmSelection(string key)
    {
        if (key == "GotoMenu")
        {

        }
    }

    public void NetworkChangeSelection(int index, string key, int value)
    {
        // Applies a remote player's choice to that slot's panel.
        Panels[index].NetworkSetChoice(key, value);
    }

    public void SelectCharacter(int player, int character)
    {
        // Marks the new character as taken by this slot but does not free the slot's previous
        // character; ReturnCharacter does that. The other panels then refresh so they can react to
        // the taken character.
        this.JoinCharacter[player] = character;
        _availableChoices[character] = player;

        for (int i = 0; i < 4; i++)
        {
            if (i != player)
            {
                Panels[i].ForceUpdateOnOtherLock();
            }
        }

    }

    public void LockCharacter(int player, int character)
    {
        // Same bookkeeping as SelectCharacter, except the loop runs over Panels.Length instead of
        // a fixed four.
        this.JoinCharacter[player] = character;
        _availableChoices[character] = player;
        for (int i = 0; i < Panels.Length; i++)
        {
            if (i != player)
            {
                this.Panels[i].ForceUpdateOnOtherLock();
            }
        }
    }

    public void LockIn(int player)
    {
        // Example with two active slots: the first LockIn counts 1, which is not 2, so the other
        // panels refresh. The second counts 2, so the count is stored and each locked panel may
        // start the game.
        this._joinStates[player] = EJoinState.LockedIn;
        int lockedIn = this._joinStates.Where(p => p == EJoinState.LockedIn).ToArray().Length;
        if (lockedIn == _activeCount)
        {
            _lockedInCount = lockedIn;

            this.LobbyStatus.SetText(GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 
                (NetworkHQ.IsHost && CentralHQ.IsOnlineGame) || !CentralHQ.IsOnlineGame ?  ELanguageMenu.Start : CLIENT_ALL_LOCKED_KEY
                ), 
                true, 1f);
            for (int i = 0; i < 4; i++)
            {
                if (this._joinStates[i] == EJoinState.LockedIn)
                {
                    this.Panels[i].CanStartGame();
                }
            }
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                if (i != player)
                {
                    this.Panels[i].ForceUpdateOnOtherLock();
                }
            }
        }
    }

    /// <summary>
    /// Returns the next available character index.
    /// </summary>
    public int NextIndex(int curIndex)
    {
        // Steps forward with wrap-around, checking each character once, and returns the first free
        // one. curIndex itself is checked last, after a full lap, and is returned if nothing is
        // free. Example with four characters: curIndex 3, character 0 taken and 1 free gives 1.
        int current = curIndex;
        int DefReturn = current;
        for (int i = 0; i < this._availableChoices.Length; i++)
        {
            current++;
            current %= this._availableChoices.Length;
            if (this._availableChoices[current] == -1)
            {
                return current;
            }
        }
        return DefReturn;
    }

    public int FirstAvailable(int curIndex)
    {
        // Unlike NextIndex, this checks curIndex itself first, wrapping by modulo, so curIndex 5
        // with four characters starts at 1. It returns 0 when nothing is free.
        for (int i = 0; i < _availableChoices.Length; i++)
        {
            curIndex %= _availableChoices.Length;
            if (_availableChoices[curIndex] == -1)
            {
                return curIndex;
            }
            else
            {
                curIndex++;
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns the previous available character index
    /// </summary>
    public int PrevIndex(int curIndex)
    {
        int current = curIndex;
        int defReturn = current;
        // Mirror of NextIndex stepping backwards: below 0 it wraps to the last character, and it
        // returns curIndex when nothing is free.
        for (int i = 0; i < this._availableChoices.Length; i++)
        {
            current--;
            if (current < 0)
            {
                current = this._availableChoices.Length - 1;
            }
            if (this._availableChoices[current] == -1)
            {
                return current;
            }
        }
        return defReturn;
    }

    public void ReturnCharacter(int player, int character)
    {
        // Frees the character and clears the slot's choice but leaves the join state unchanged.
        JoinCharacter[player] = -1;
        _availableChoices[character] = -1;
    }


    public void ReturnChoice(int player, int character)
    {
        // Always lowers _lockedInCount by one and puts the waiting text back.
        this._joinStates[player] = EJoinState.CharacterSelect;
        _availableChoices[character] = -1;
        this._lockedInCount--;
        this.LobbyStatus.SetText(WAIT_FOR_LOCKIN_TEXT, true, 1f);
    }
    private int[,] BuidlWeaponChoices()
    {
        // Rows are slots and columns are weapons A, B and T, read from each locked-in panel. Rows
        // for other slots stay 0.
        int[,] weaponData = new int[4, 3];
        for (int i = 0; i < 4; i++)
        {
            if (this._joinStates[i] == EJoinState.LockedIn)
            {
                weaponData[i, 0] = this.Panels[i].WeaponA;
                weaponData[i, 1] = this.Panels[i].WeaponB;
                weaponData[i, 2] = this.Panels[i].WeaponT;
            }

        }
        return weaponData;
    }

    private int[,] RawWeaponChoices()
    {
        // Same layout, filled with the panels' raw weapon values.
        int[,] weaponData = new int[4, 3];
        for (int i = 0; i < 4; i++)
        {
            if (this._joinStates[i] == EJoinState.LockedIn)
            {
                weaponData[i, 0] = this.Panels[i].WeaponARaw;
                weaponData[i, 1] = this.Panels[i].WeaponBRaw;
                weaponData[i, 2] = this.Panels[i].WeaponTRaw;
            }

        }
        return weaponData;
    }
    public void ReturnToCharSelection(int index, int character)
    {
        // ReturnChoice sets the same state again, then frees the character and lowers
        // _lockedInCount.
        _joinStates[index] = EJoinState.CharacterSelect;
        ReturnChoice(index, character);
    }

    public void SetWeaponChoiceActive(int index)
    {
        _joinStates[index] = EJoinState.WeaponSelect;
    }

    /// <summary>
    /// Gets the controller binding for the input of the player index.
    /// </summary>
    /// <param name="i">Player Character Index (0 - 3, left - right)</param>
    public int GetControllerIndex(int i)
    {
        return _slotInputIndexes[i];
    }

    private void AddPlayer(int i, bool bKeyboardUser)
    {
        // Does not check the slot's current state, so each call raises _activeCount. Joining also
        // cancels any running countdown.
        this._joinStates[i] = EJoinState.CharacterSelect;
        this.Panels[i].MarkAsJoined(i, bKeyboardUser);
        MasterAudio.PlaySound("menu_confirm");
        if (CentralHQ.IsOnlineGame)
        {
            this._networkPanelRefs[i] = Steam.Instance.Matchmaking.GetLobbyMemberByIndex(NetworkHQ.ActiveLobbyRef, i);
        }
        this._activeCount++;
        this._bCountdown = false;
        this.LobbyStatus.SetText(COUNTDOWN_ABORT_TEXT, true, 1f);
    }

    public void StartCountdown()
    {
        MasterAudio.PlaySound("menu_start");
        // Online host path: clients are told to start their countdown, then a two-second countdown
        // begins here, ticked down in Update.
        NetworkHQ.instance.SendToClients(ELobbyPacketType.StartJoinCountdown);
        this._bCountdown = true;
        this._countdownTimer = 2f;
    }

    public void UnlockPanel(int i, bool bFromPanel = false)
    {
        // bFromPanel true means the panel has already unlocked itself, so only the manager's state
        // changes.
        if (!bFromPanel)
        {
            this.Panels[i].Unlock();
        }
        this._joinStates[i] = EJoinState.WeaponSelect;
        MasterAudio.PlaySound("menu_cancel");
        if (_bCountdown)
        {
            this.LobbyStatus.SetText(COUNTDOWN_NOT_READY_TEXT, true, 1f);
        }
        this._bCountdown = false;
        // Every panel still locked in loses its start option until all active slots lock again.
        for (int j = 0; j < 4; j++)
        {
            if (this._joinStates[j] == EJoinState.LockedIn)
            {
                this.Panels[j].PreventStartGame();
            }
        }

    }

    public void NwPlayerLeft(int index)
    {
        _activeCount--;
        this._joinStates[index] = EJoinState.Inactive;
        this.LobbyStatus.SetText("A Player has left the game", true, 1f);
        // Recounted from the join states, because the leaving slot may have been locked in.
        this._lockedInCount = this._joinStates.Where(p => p == EJoinState.LockedIn).Count();
    }

    void Update()
    {
        // In debug mode, Q, W, E and R join slots 0 to 3 directly.
        if (GameSettings.DebugMode)
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                AddPlayer(0, true);
            }
            if (Input.GetKeyDown(KeyCode.W))
            {
                AddPlayer(1, true);
            }
            if (Input.GetKeyDown(KeyCode.E))
            {
                AddPlayer(2, true);
            }
            if (Input.GetKeyDown(KeyCode.R))
            {
                AddPlayer(3, true);
            }
        }

        if (CentralHQ.IsOnlineGame)
        {
            //is host and everybody has locked in
            if (NetworkHQ.IsHost && _lockedInCount == Steam.Instance.Matchmaking.GetNumLobbyMembers(CentralHQ.SteamActiveLobby))
            {

                // Only the host can start, and StartCountdown also notifies the clients.
                if (CentralHQ.SystemInput.GetButtonDown("StartGame") && !this._bCountdown)
                {
                    this.StartCountdown();
                }
            }
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                // Slots without a Rewired player are skipped completely.
                if (this._playerInput[i] == null) continue;

                //No active players and is allowed to quit, we go back to the menu
                if (_activeCount == 0 && this._bCanQuitMenu && InputManager.MenuAction(EMenuAction.Back) && !Application.isLoadingLevel)
                {
                    Application.LoadLevel("MainMenu");
                }
                // An inactive slot joins when its own controller presses SelectOption, as a
                // non-keyboard user.
                if ((this._joinStates[i] == EJoinState.Inactive) && (this._playerInput[i].GetButtonDown("SelectOption")))
                {
                    AddPlayer(i, false);
                }
                // Once all active slots are locked, any locked-in player can start. Offline this
                // starts the countdown directly, without StartCountdown's network send.
                if ((_lockedInCount == _activeCount) && (this._joinStates[i] == EJoinState.LockedIn) && (this._playerInput[i].GetButtonDown("StartGame")) && !this._bCountdown)
                {
                    MasterAudio.PlaySound("menu_start");
                    this._bCountdown = true;
                    this._countdownTimer = 2f;
                }

                // Back in CharacterSelect leaves the slot; back while LockedIn unlocks it; in
                // WeaponSelect nothing happens here.
                if (this._playerInput[i].GetButtonDown("GoBackCancel"))
                {
                    if (this._joinStates[i] == EJoinState.CharacterSelect)
                    {
                        // Stops this press from also counting as a quit-to-menu press for later
                        // slots in this frame.
                        this._bCanQuitMenu = false;
                        this._joinStates[i] = EJoinState.Inactive;
                        Panels[i].MarkAsVacant(true);
                        _activeCount--;
                        MasterAudio.PlaySound("menu_cancel");
                        if (_bCountdown)
                        {
                            this.LobbyStatus.SetText(COUNTDOWN_NOT_READY_TEXT, true, 1f);
                        }
                        this._bCountdown = false;
                        if (_activeCount == 0 && !Application.isLoadingLevel)
                        {
                            Application.LoadLevel("MainMenu");
                        }
                    }
                    else if (this._joinStates[i] == EJoinState.LockedIn)
                    {
                        UnlockPanel(i);
                    }
                }
            }

            // Quitting is allowed again only in a frame where no key is held, so a held button
            // cannot turn a leave into a quit.
            this._bCanQuitMenu = !Input.anyKey;
        }

        if (_bCountdown)
        {
            // Example at 60 fps: 2.00 minus about 0.0167 per frame reaches zero after about 120
            // frames.
            this._countdownTimer -= Time.deltaTime;
            this.LobbyStatus.SetText(START_TEXT + " " + this._countdownTimer.ToString("0.00") + "s", true, 1f);
            if (this._countdownTimer <= 0f)
            {
                this.LobbyStatus.SetText(START_TEXT + " 0.00s", true, 1f);
                // Start reads JoinStates and CharacterChoices back from here when returning from
                // level select.
                CentralHQ.JoinStates = _joinStates;
                CentralHQ.WeaponChoices = BuidlWeaponChoices();
                CentralHQ.WeaponRawChoices = RawWeaponChoices();
                CentralHQ.CharacterChoices = this.JoinCharacter;
                CentralHQ.WorldTheme = (ETheme)this._levelChoice;
                
                if (CentralHQ.IsOnlineGame)
                {
                    // The host ends the lobby for every client and spawns the game in place; a
                    // client only stops its countdown.
                    if (NetworkHQ.IsHost)
                    {
                        NetworkHQ.instance.SendToClients(ELobbyPacketType.RemoveJoinManager);
                        GameDirector.instance.SpawnGenerator();
                        GameDirector.instance.SpawnPlayers();
                        _bCountdown = false;
                        Destroy(this.gameObject);
                    }
                    else
                    {
                        _bCountdown = false;
                    }
                }
                else
                {
                    Application.LoadLevel("LevelSelect");
                    _bCountdown = false;
                }
            }
        }
    }

 
}
