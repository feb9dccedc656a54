/*
 * Drives one player's card on the character select screen. The card moves from vacant to joined,
 * then through character choice, first weapon, second weapon and thrown weapon, and ends locked
 * in. Each frame, Update reads the card's Rewired player, or one-shot flags set by
 * ConfirmSelection, and handles whichever stage the confirmation flags mark as current. It
 * reserves and releases characters through the scene's PlayerJoinManager. Local choices are
 * reported through NetworkReportChange under string keys, and NetworkSetChoice applies the same
 * keys to a card's remote copy. Init must run before any other entry point, so MarkAsJoined and
 * ReturnFromLevelSelect call it themselves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ManagedSteam;
using Rewired;
public class CharacterSelectPanel : MonoBehaviour
{
    /// <summary>
    /// Shows the title of a workshop character; ShowWorkshopSprite fills it in.
    /// </summary>
    public	tk2dTextMesh		workshopName;

    public	GameObject	JoinedObject;
    public GameObject NotJoinedObject;
    public tk2dTextMesh SelectionDisplayName;

    public tk2dClippedSprite CharSelectionSprite;

    public tk2dSprite WeaponSelectionSprite;

    /// <summary>
    /// One-shot flags set by ConfirmSelection. Whichever input check consumes a flag clears it, so
    /// one request counts as a single button press.
    /// </summary>
    bool bMouseConfirm = false;
    bool bMouseCancel = false;
    bool bNextChoice = false;
    bool bPrevChoice = false;

    public GameObject WeaponDisplay;

    public int PanelIndex;

    /// <summary>
    /// Shown only while the card is locked in.
    /// </summary>
    public GameObject _lockedIn;

    /// <summary>
    /// Cleared when the card changes stage on a button press. The next Update skips the confirm
    /// check once and sets it back, so the same press is not read as a second confirmation.
    /// </summary>
    private bool bCanSelect = false;

    private int inputController;

    public tk2dSprite _weaponASprite;
    public tk2dSprite _weaponBSprite;
    public tk2dSprite _weaponThrownSprite;

    public Renderer _wAArrow;
    public Renderer _wBArrow;
    public Renderer _wThrownArrow;


    private bool bEnabled = false;

    /// <summary>
    /// Set only once the thrown weapon is confirmed. While it is set, character and weapon confirms
    /// are refused until Unlock clears it.
    /// </summary>
    private bool bLockedIn;

    private float prevX;
    /// <summary>
    /// The character index last shown. Update redraws and reports whenever _characterIndex differs
    /// from it.
    /// </summary>
    private int _prevCharIndex;
    private int _characterIndex;

    private List<string> _spritePrefixes;
    private string[] _weaponName;

    private int ActiveInputIndex
    {
        get
        {
            return CentralHQ.IsOnlineGame ? 0 : inputController;
        }
    }

    private HeroConfig _activeConfig;

    private PlayerJoinManager _joinManager;

    /// <summary>
    /// For a locally driven card, these getters map a position in the owned-weapon list to a weapon
    /// id. In an online game, any card other than input slot 0 returns its stored value unchanged,
    /// because NetworkSetChoice writes ids there. Example: with _weaponChoices = {0, 1, 4} and
    /// _weaponA = 2, WeaponA is 4.
    /// </summary>
    public int WeaponA { get { return CentralHQ.IsOnlineGame && inputController != 0 ? _weaponA : _weaponChoices[_weaponA]; } }
    public int WeaponARaw { get { return _weaponA; } }
    public int WeaponB { get { return CentralHQ.IsOnlineGame && inputController != 0 ? _weaponB : _weaponChoices[_weaponB]; } }

    public int WeaponBRaw
    {
        get { return _weaponB; }
    }
    public int WeaponT
    {
        get { return CentralHQ.IsOnlineGame && inputController != 0 ? _weaponT : _thrownChoices[_weaponT]; }
    }

    public int WeaponTRaw
    {
        get { return _weaponT; }
    }

    public tk2dSprite bgSprite;

    private bool bWeaponSelection = false;

    private bool bKeyboardUser;

    private bool _weaponAConfirmed;

    private bool _weaponBConfirmed;

    private bool _weaponTConfirmed;

    /// <summary>
    /// Positions in _weaponChoices (A and B) or _thrownChoices (T) for a card driven locally, but
    /// weapon ids for a card filled in by NetworkSetChoice.
    /// </summary>
    private int _weaponA;
    private int _weaponB;
    private int _weaponT;

    /// <summary>
    /// Values from the last Update. A difference triggers the move sound, the sprite swap and the
    /// network report.
    /// </summary>
    private int _prevWeaponA;
    private int _prevWeaponB;
    private int _prevWeaponT;
    public GameObject JoinButtonIcon;
    public GameObject ConfirmCharButtons;
    public GameObject ConfirmWeaponIcons;
    public GameObject StartGameIcons;
    public SpriteRenderer _customRenderer;

    /// <summary>
    /// Owned non-thrown weapon ids in store order. Each id is also an index into
    /// _weaponSpriteNames.
    /// </summary>
    private List<int> _weaponChoices;

    private bool bInitialized;
    /// <summary>
    /// True from character confirmation until the player backs out of weapon selection.
    /// ForceUpdateOnOtherLock leaves the card alone while it is set.
    /// </summary>
    private bool bCharLockedIn;

    private List<int> _thrownChoices;

    /// <summary>
    /// Indexed by the store item position that Init adds to the choice lists.
    /// </summary>
    private string[] _weaponSpriteNames;

    private int[] _weaponTrueIndexes;

    private string[] _initialFeetNames;

    /// <summary>
    /// The Rewired player whose buttons this card reads. Online, the local card always uses slot 0.
    /// </summary>
    private Player _playerInput;

    public GameObject PressToJoinLabel;
    void Start()
    {
        Init();
    }

    void Init()
    {
        // The guard makes Init idempotent, because Start, MarkAsJoined and ReturnFromLevelSelect
        // may each call it, in any order.
        if (bInitialized) return;
        _joinManager = (PlayerJoinManager)FindObjectOfType(typeof(PlayerJoinManager));
        _spritePrefixes = new List<string>();
        _weaponName = new string[6];
        _spritePrefixes = _joinManager.SpritePrefixes;



        _weaponSpriteNames = new string[25];

        _weaponSpriteNames[0] = "3_TF_WeaponSelect_AriusA1";
        _weaponSpriteNames[1] = "3_TF_WeaponSelect_Oozy9mm";
        _weaponSpriteNames[2] = "3_TF_WeaponSelect_12Gauge";
        _weaponSpriteNames[3] = "3_TF_WeaponSelect_Grenade";
        _weaponSpriteNames[4] = "3_TF_WeaponSelect_SawnOff";
        _weaponSpriteNames[5] = "3_TF_WeaponSelect_Manuel";
        _weaponSpriteNames[6] = "3_TF_WeaponSelect_MacAndCheese";
        _weaponSpriteNames[7] = "3_TF_WeaponSelect_HongKong83";
        _weaponSpriteNames[8] = "3_TF_WeaponSelect_HongKong84";
        _weaponSpriteNames[9] = "3_TF_WeaponSelect_Oozy8mm";
        _weaponSpriteNames[10] = "3_TF_WeaponSelect_ViperCombatRifle";
        _weaponSpriteNames[11] = "3_TF_WeaponSelect_SteelAuger";
        _weaponSpriteNames[12] = "3_TF_WeaponSelect_Matrix80";
        _weaponSpriteNames[13] = "3_TF_WeaponSelect_Woodstock69";
        _weaponSpriteNames[14] = "3_TF_WeaponSelect_CobraCleaner";
        _weaponSpriteNames[15] = "3_TF_WeaponSelect_Molotov";
        _weaponSpriteNames[16] = "3_TF_WeaponSelect_DrFrosty";
        _weaponSpriteNames[17] = "3_TF_WeaponSelect_Shocker";
        _weaponSpriteNames[18] = "3_TF_WeaponSelect_Burner";
        _weaponSpriteNames[19] = "3_TF_WeaponSelect_Chainsaw";
        _weaponSpriteNames[20] = "3_TF_WeaponSelect_GhostTrap";
        _weaponSpriteNames[21] = "3_TF_WeaponSelect_NeutronNapsack";
        _weaponSpriteNames[22] = "3_TF_WeaponSelect_SludgeGrenade";
        _weaponSpriteNames[23] = "3_TF_WeaponSelect_RocketLauncher";
        _weaponSpriteNames[24] = "3_TF_WeaponSelect_MuzzleTightPuppy";

        _thrownChoices = new List<int>();
        _weaponChoices = new List<int>();

        // Fewer than two store entries counts as missing data, so the default store contents are
        // loaded before the split below.
        if (GameSettings.StoreItemData == null || GameSettings.StoreItemData.Count < 2)
        {
            GameSettings.DefaultStoreData();
        }
        Debug.Log("Preparing to iterate through weapon data...");
        // Each purchased item's position i becomes its weapon id. The four thrown types go to
        // _thrownChoices and everything else goes to _weaponChoices, both in store order.
        for (int i = 0; i < GameSettings.StoreItemData.Count; ++i)
        {
            if (GameSettings.StoreItemData[i].Purchased)
            {
                if (i == (int)EWeapons.Grenade || i == (int)EWeapons.Molotov || i == (int)EWeapons.GhostTrap || i == (int)EWeapons.SludgeGrenade)
                {
                    _thrownChoices.Add(i);
                }
                else
                {
                    _weaponChoices.Add(i);
                }
            }
        }

        Debug.Log("Setting initial weapon selections...");
        // Later display code reads _thrownChoices[0] and, after the first confirm, _weaponChoices
        // at position 2 or 0. The owned lists therefore need at least one thrown weapon and three
        // others. B starts at -2 so stepping A never skips over it.
        _weaponA = 0;
        _weaponB = -2;
        _weaponT = 0;

        _prevWeaponA = _weaponA;
        _prevWeaponB = _weaponB;
        bInitialized = true;
        Debug.Log(this.gameObject.name + " has finished initializing");
    }

    /// <summary>
    /// Rebuilds a card that was locked in before level select. It reopens the card at the
    /// thrown-weapon step with both primary weapons confirmed, so one more confirm locks it in
    /// again. It does nothing unless the slot's join state is LockedIn.
    /// </summary>
    public void ReturnFromLevelSelect(int index)
    {
        if (CentralHQ.JoinStates[index] == EJoinState.LockedIn)
        {
            Init();
            bEnabled = true;
            
            bKeyboardUser = index == 0;

            _weaponA = CentralHQ.WeaponRawChoices[index, 0];
            _weaponB = CentralHQ.WeaponRawChoices[index, 1];
            _weaponT = CentralHQ.WeaponRawChoices[index, 2];

            bCanSelect = true;
            inputController = index;
            _playerInput = CentralHQ.AllPlayerInputs[index];
            PanelIndex = index;
            _weaponAConfirmed = true;
            _weaponBConfirmed = true;
            _weaponTConfirmed = false;

            _wAArrow.gameObject.SetActive(false);
            _wBArrow.gameObject.SetActive(false);
            _wThrownArrow.gameObject.SetActive(true);

            _characterIndex = CentralHQ.CharacterChoices[index];

            bWeaponSelection = true;

            bgSprite.SetSprite("3_TF_CharacterSelect_card_active");

            CharSelectionSprite.gameObject.SetActive(false);
            WeaponSelectionSprite.gameObject.SetActive(true);
            // The restored thrown value is used as a position in _thrownChoices to pick the
            // sprite.
            WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_thrownChoices[_weaponT]]);
            JoinedObject.SetActive(true);
            NotJoinedObject.SetActive(false);
            WeaponDisplay.SetActive(true);
        }
    }

    /// <summary>
    /// Activates the card for input slot inputIndex and starts it on whatever character
    /// FirstAvailable(0) returns. bCanSelect starts false, so the press that joined is not also
    /// taken as a character confirm.
    /// </summary>
    public void MarkAsJoined(int inputIndex, bool bKeyboard)
    {
        Init();
        PanelIndex = inputIndex;
		bKeyboardUser = inputIndex == 0;
        inputController = inputIndex;

        _characterIndex = _joinManager.FirstAvailable(0);
        bgSprite.SetSprite("3_TF_CharacterSelect_card_active");

        bEnabled = true;

        JoinedObject.SetActive(true);
        NotJoinedObject.SetActive(false);

        bCanSelect = false;

        _playerInput = CentralHQ.AllPlayerInputs[inputIndex];

        _activeConfig = CentralHQ.HeroBarracks[_characterIndex];
        string truePrefix = _activeConfig.AnimationPrefix.Trim();

        CharSelectionSprite.gameObject.SetActive(true);

        // Online, the card shows the Steam persona name of the lobby member at the same index. It
        // reads input from local slot 0 regardless of inputIndex.
        if (CentralHQ.IsOnlineGame)
        {
            SteamTypes.SteamID lobbyMember = Steam.Instance.Matchmaking.GetLobbyMemberByIndex(CentralHQ.SteamActiveLobby, inputIndex);
            string truePersona = Steam.Instance.Friends.GetFriendPersonaName(lobbyMember);
            SelectionDisplayName.text = truePersona;
            _playerInput = CentralHQ.AllPlayerInputs[0];
            bKeyboardUser = true;
        }
    }

    /// <summary>
    /// Applies a selection message from another machine. weaponSlot holds the key given to
    /// NetworkReportChange and weaponIndex holds its value, which is a weapon id rather than a list
    /// position. Each message plays the move sound first.
    /// </summary>
    public void NetworkSetChoice(string weaponSlot, int weaponIndex)
    {
        MasterAudio.PlaySound("menu_move");
        switch (weaponSlot)
        {
            case "CharConfirm":
                _characterIndex = weaponIndex;
                ConfirmCharacter();
                break;
            case "CancelLNL":
                Unlock();
                break;
            case "CharCancel":
                MarkAsVacant();
                break;
            case "ConfirmWeaponChoices":
                ConfirmThrownAndLockIn();
            break;
            case "ACancel":
            // Mirrors the local cancel from the first weapon back to character choice, releasing
            // the character in PlayerJoinManager.
            _joinManager.ReturnToCharSelection(inputController, _characterIndex);
                bCharLockedIn = false;
                bWeaponSelection = false;
                WeaponSelectionSprite.gameObject.SetActive(false);
                CharSelectionSprite.gameObject.SetActive(true);
                WeaponDisplay.gameObject.SetActive(false);
                UpdateCharDisplay();
                MasterAudio.PlaySound("menu_cancel");
            break;
            case "A":
            // "BCancel" only shows the stored first weapon again, while "A" also stores a new id.
            // The host also records the id in NetworkWeaponChoices for this card's slot: column 0
            // for A, 1 for B and 2 for thrown.
            case "BCancel":
                if (weaponSlot != "BCancel")
                {
                    _prevWeaponA = _weaponA;
                    _weaponA = weaponIndex;
                }
                WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_weaponA]);
                _wAArrow.gameObject.SetActive(true);
                _wBArrow.gameObject.SetActive(false);
                _wThrownArrow.gameObject.SetActive(false);
                if (NetworkHQ.IsHost)
                {
                    _joinManager.NetworkWeaponChoices[inputController, 0] = _weaponA;
                }
                break;
            case "C":
                _prevCharIndex = _characterIndex;
                _characterIndex = weaponIndex;
                UpdateCharDisplay();
                break;
            case "AConfirm":
            // "AConfirm" carries the sender's default second weapon and "B" a newly stepped one.
            // "TCancel" only returns the display to the stored second weapon.
            case "B":
            case "TCancel":
                if (weaponSlot != "TCancel")
                {
                    _prevWeaponB = _weaponB;
                    _weaponB = weaponIndex;
                }
                WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_weaponB]);
                _wAArrow.gameObject.SetActive(false);
                _wBArrow.gameObject.SetActive(true);
                _wThrownArrow.gameObject.SetActive(false);
                if (NetworkHQ.IsHost)
                {
                    _joinManager.NetworkWeaponChoices[inputController, 1] = _weaponB;
                }
                break;
            case "BConfirm":
            case "T":
                _prevWeaponT = _weaponT;
                // A value of 0 maps to the grenade id. The sender's "BConfirm" passes 0, so a
                // remote card entering the thrown step shows the grenade.
                _weaponT = weaponIndex == 0 ? (int)EWeapons.Grenade : weaponIndex;
                WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_weaponT]);
                _wAArrow.gameObject.SetActive(false);
                _wBArrow.gameObject.SetActive(false);
                _wThrownArrow.gameObject.SetActive(true);
                if (NetworkHQ.IsHost)
                {
                    _joinManager.NetworkWeaponChoices[inputController, 2] = _weaponT;
                }
                break;
        }

    }

    /// <summary>
    /// Moves the card into weapon selection and has PlayerJoinManager reserve _characterIndex for
    /// this slot. The character sprite is swapped for the weapon display.
    /// </summary>
    void ConfirmCharacter()
    {
        bWeaponSelection = true;
        _joinManager.SetWeaponChoiceActive(inputController);
        _joinManager.LockCharacter(inputController, _characterIndex);

        WeaponSelectionSprite.gameObject.SetActive(true);
        CharSelectionSprite.gameObject.SetActive(false);
        WeaponDisplay.SetActive(true);
        MasterAudio.PlaySound("menu_apply");
        bCharLockedIn = true;
    }

    void UnlockCharacter()
    {
        Debug.Log("backing out");
        _lockedIn.gameObject.SetActive(false);
        StartGameIcons.SetActive(false);
        ConfirmCharButtons.SetActive(true);
        _weaponTConfirmed = false;
        WeaponDisplay.SetActive(false);


        bCanSelect = true;

        bLockedIn = false;
        MasterAudio.PlaySound("menu_cancel");
    }
    /// <summary>
    /// Loads a workshop character's select image from its local folder and shows it on the custom
    /// renderer. Workshop entries follow the six built-in characters, so character index 7 requests
    /// community item 1.
    /// </summary>
    IEnumerator ShowWorkshopSprite()
    {
        CommunityItem cfg = ResourcesManager.RequestCommunityItem(_characterIndex-6);
        WWW www = new WWW("file://" + cfg.loadingRoot + "CharacterSelect.png");
        // Wait for download to complete
        while (!www.isDone) { yield return null; }
        // The sprite spans the whole texture with a centred pivot. The clipped sprite switches to
        // the generic workshop card with its clip rectangle offset by -0.64 vertically.
        Sprite sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
        _customRenderer.sprite = sprite;
        _customRenderer.gameObject.SetActive(true);
        workshopName.text = cfg.WorkshopTitle;
        CharSelectionSprite.SetSprite("3_TF_CharacterSelect_WORKSHOP");
        CharSelectionSprite.ClipRect = new Rect(0, -0.64f, 1f, 1f);
    }
    void UpdateCharDisplay()
    {
        // Indexes above 5 are workshop characters. Online, only the card belonging to this machine
        // loads the image from disk; other cards show the generic workshop card.
        if (_characterIndex > 5)
        {
            // workshop character
            if (!CentralHQ.IsOnlineGame || (CentralHQ.IsOnlineGame && this.PanelIndex == NetworkHQ.NetworkPlayerIndex))
            {
                StartCoroutine(ShowWorkshopSprite());
            }
            else
            {
                CharSelectionSprite.SetSprite("3_TF_CharacterSelect_WORKSHOP");
            }
            return;
        }
        else
        {
            // Built-in characters hide the custom renderer and restore the full clip rectangle
            // that the workshop path changed.
            _customRenderer.gameObject.SetActive(false);
            CharSelectionSprite.ClipRect = new Rect(0, 0f, 1f, 1f);
            _activeConfig = CentralHQ.HeroBarracks[_characterIndex];
            string truePrefix = _activeConfig.AnimationPrefix.Trim();

            // Prefixes are fetched again if the cached list is missing or holds fewer than the six
            // built-in entries.
            if (_spritePrefixes == null || _spritePrefixes.Count < 6)
            {
                _spritePrefixes = _joinManager.SpritePrefixes;
            }
            CharSelectionSprite.SetSprite("3_TF_CharacterSelect_" + _spritePrefixes[_characterIndex]);
        }
    }

    /// <summary>
    /// Returns the card to its not-joined look and stops Update from handling input. With
    /// doNetworkUpdate set in an online game, the host tells PlayerJoinManager that a remote player
    /// left, but never for its own card.
    /// </summary>
    public void MarkAsVacant(bool doNetworkUpdate = true)
    {
        JoinedObject.SetActive(false);
        NotJoinedObject.SetActive(true);
        _lockedIn.gameObject.SetActive(false);
        bgSprite.SetSprite("3_TF_CharacterSelect_card_inactive");
        bEnabled = false;

        WeaponDisplay.SetActive(false);
        StartGameIcons.SetActive(false);
        if (CentralHQ.IsOnlineGame && doNetworkUpdate && NetworkHQ.IsHost && this.PanelIndex != NetworkHQ.NetworkPlayerIndex)
        {
            _joinManager.NwPlayerLeft(PanelIndex);
        }
    }

    /// <summary>
    /// Used after another card locks a character. A card still choosing and enabled moves to the
    /// index FirstAvailable returns from its current one. Setting _prevCharIndex to -3 makes Update
    /// see a change, so it redraws and reports even when the index stays the same.
    /// </summary>
    public void ForceUpdateOnOtherLock()
    {
        if (!bCharLockedIn && bEnabled)
        {
            _prevCharIndex = -3;
            _characterIndex = _joinManager.FirstAvailable(_characterIndex);
        }
    }
    /// <summary>
    /// Undoes the lock-in but keeps the character. The choice is returned and immediately locked
    /// again in PlayerJoinManager, and the card drops back to the thrown-weapon step. bCanSelect is
    /// cleared so confirm is ignored for one Update.
    /// </summary>
    public void Unlock()
    {
        bLockedIn = false;
        _joinManager.ReturnChoice(inputController, _characterIndex);
        _joinManager.LockCharacter(inputController, _characterIndex);

        JoinedObject.SetActive(true);
        _lockedIn.gameObject.SetActive(false);
        StartGameIcons.SetActive(false);
        ConfirmCharButtons.SetActive(true);
        _weaponTConfirmed = false;
        _wThrownArrow.gameObject.SetActive(true);
        bCanSelect = false;
    }

    public void CanStartGame()
    {
    }

    public void PreventStartGame()
    {
    }

    /// <summary>
    /// Steps changeIndex one place right or left through choices, wrapping at both ends and
    /// skipping counterIndex. Example with 4 choices and counterIndex 3: right from 2 reaches 3,
    /// skips to 4, then wraps to 0. Left from 0 reaches -1, wraps to 3, then skips to 2. Input is
    /// read only while prevX is 0.
    /// </summary>
    void ChangeWeapon(ref int changeIndex, ref int counterIndex, ref List<int> choices)
    {
        if (prevX == 0)
        {
            if (_playerInput.GetButtonDown("NavRight") || bNextChoice)
            {
                bNextChoice = false;
                CentralHQ.hqInstance.lastInputTime = Time.time;
                changeIndex++;
                if (changeIndex == counterIndex)
                {
                    changeIndex++;
                }
                if (changeIndex == choices.Count)
                {
                    changeIndex = 0;
                    if (changeIndex == counterIndex)
                    {
                        changeIndex++;
                    }
                }
            }
            else if (_playerInput.GetButtonDown("NavLeft") || bPrevChoice)
            {
                bPrevChoice = false;
                CentralHQ.hqInstance.lastInputTime = Time.time;
                changeIndex--;
                if (changeIndex == counterIndex)
                {
                    changeIndex--;
                }
                if (changeIndex == -1)
                {
                    changeIndex = choices.Count - 1;
                    if (changeIndex == counterIndex)
                    {
                        changeIndex--;
                        if (changeIndex == -1)
                        {
                            changeIndex = choices.Count - 1;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Final confirmation. It marks all three weapons chosen and tells PlayerJoinManager the slot
    /// is locked in. The locked-in and start-game icons then replace the joined controls.
    /// </summary>
    void ConfirmThrownAndLockIn()
    {
        bLockedIn = true;
        _weaponTConfirmed = true;
        _wThrownArrow.gameObject.SetActive(false);
        MasterAudio.PlaySound("menu_apply");
        _joinManager.LockIn(inputController);
        JoinedObject.SetActive(false);
        _lockedIn.gameObject.SetActive(true);
        StartGameIcons.SetActive(true);
        ConfirmCharButtons.SetActive(false);
    }

    /// <summary>
    /// Sends a key and value tagged with this machine's player index. The host broadcasts to the
    /// clients and a client reports to the host; offline nothing is sent. The keys are the ones
    /// NetworkSetChoice handles.
    /// </summary>
    private void NetworkReportChange(string key, int value)
    {
        if (CentralHQ.IsOnlineGame)
        {
            if (NetworkHQ.IsHost)
            {
                NetworkHQ.instance.SendToClients(ELobbyPacketType.SelectionChoiceChanged, NetworkHQ.NetworkPlayerIndex, key, value);
            }
            else
            {
                NetworkHQ.instance.SendToHost(ELobbyPacketType.ReportSelectionChoiceChanged, NetworkHQ.NetworkPlayerIndex, key, value);
            }
        }
    }

    /// <summary>
    /// Turns a named request into a pending flag that the next matching input check treats as a
    /// button press. Unknown keys are ignored.
    /// </summary>
    void ConfirmSelection(string key)
    {
        switch (key)
        {
            case "confirm":
            bMouseConfirm = true;
            break;
            case "cancel":
            bMouseCancel = true;
            break;
            case "next":
            {
                bNextChoice = true;
                break;
            }
            case "prev":
            {
                bPrevChoice = true;
                break;
            }
        }
    }

    /// <summary>
    /// True on a cancel press this frame or a pending cancel flag. The flag is cleared so it counts
    /// once.
    /// </summary>
    bool UserCancel()
    {
        if (_playerInput.GetButtonDown("GoBackCancel") || (bMouseCancel))
        {
            bMouseCancel = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// True on a confirm press this frame or a pending confirm flag. The flag is cleared so it
    /// counts once.
    /// </summary>
    bool UserConfirm()
    {
        if (_playerInput.GetButtonDown("SelectOption") || (bMouseConfirm))
        {
            bMouseConfirm = false;
            return true;
        }
        return false;
    }
    void Update()
    {
        // Only the card fed by this machine's input runs. Online, that is the card whose slot
        // matches the local network player; offline, it is a card whose panel index equals its
        // input controller.
        if (CentralHQ.IsOnlineGame)
        {
            if (inputController != NetworkHQ.NetworkPlayerIndex)
            {
                return;
            }
        }
        else if (PanelIndex != inputController)
        {
            return;
        }
        if (bEnabled)
        {

            // Weapon selection is a chain of stages chosen by the three confirmation flags: first
            // weapon, second weapon, thrown weapon, then locked in.
            if (bWeaponSelection)
            {
                // While locked in, only cancel is accepted. It unlocks back to the thrown step and
                // tells PlayerJoinManager to unlock the panel.
                if (_weaponAConfirmed && _weaponBConfirmed && _weaponTConfirmed)
                {
                    if (_playerInput.GetButtonDown("GoBackCancel") || (bMouseCancel))
                    {
                        
                        Unlock();
                        _joinManager.UnlockPanel(PanelIndex, true);
                        bMouseCancel = false;
                        if (CentralHQ.IsOnlineGame)
                        {
                            NetworkReportChange("CancelLNL", 0);
                        }
                        
                    }
                }
                else if (!_weaponAConfirmed)
                {
                    // The second slot is passed as the one to skip. It holds -2 until the first
                    // confirm, so nothing is skipped before then.
                    ChangeWeapon(ref _weaponA, ref _weaponB, ref _weaponChoices);
                    if (_prevWeaponA != _weaponA)
                    {
                        _prevWeaponA = _weaponA;

                        MasterAudio.PlaySound("menu_move");
                        WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponA]]);
                        NetworkReportChange("A", _weaponChoices[_weaponA]);
                    }


                    // Cancel from the first weapon returns to character choice and releases the
                    // character reservation.
                    if (bCanSelect && UserCancel())
                    {
                        //cancel
                        _joinManager.ReturnToCharSelection(inputController, _characterIndex);
                        bCharLockedIn = false;
                        bWeaponSelection = false;
                        WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponA]]);
                        WeaponSelectionSprite.gameObject.SetActive(false);
                        CharSelectionSprite.gameObject.SetActive(true);
                        WeaponDisplay.gameObject.SetActive(false);
                        NetworkReportChange("ACancel", 0);
                        MasterAudio.PlaySound("menu_cancel");
                    }

                    // First weapon selection
                    if (bCanSelect && !bLockedIn && UserConfirm())
                    {
                        MasterAudio.PlaySound("menu_apply");
                        _weaponAConfirmed = true;
                        // The second slot starts at position 2, or at 0 when the first weapon
                        // already sits at 2, so the two start apart. Example: first weapon at 2
                        // gives second at 0.
                        _weaponB = 2;
                        if (_weaponA == _weaponB)
                        {
                            _weaponB = 0;
                        }

                        _wAArrow.gameObject.SetActive(false);
                        WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponB]]);
                        _wBArrow.gameObject.SetActive(true);
                        NetworkReportChange("AConfirm", _weaponChoices[_weaponB]);

                    }
                    else
                    {
                        // Reached when confirm was not pressed or was blocked this frame;
                        // selection is enabled again for the next Update.
                        bCanSelect = true;
                    }

                }
                else if (!_weaponBConfirmed)
                {
                    // Second weapon selection
                    ChangeWeapon(ref _weaponB, ref _weaponA, ref _weaponChoices);

                    if (_prevWeaponB != _weaponB)
                    {
                        _prevWeaponB = _weaponB;
                        MasterAudio.PlaySound("menu_move");
                        WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponB]]);
                        NetworkReportChange("B", _weaponChoices[_weaponB]);
                    }

                    // Cancel reopens the first weapon. Clearing bCanSelect makes the confirm check
                    // below skip this frame.
                    if (bCanSelect && UserCancel())
                    {
                        _weaponAConfirmed = false;

                        _wBArrow.gameObject.SetActive(false);
                        _wAArrow.gameObject.SetActive(true);
                        WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponA]]);

                        MasterAudio.PlaySound("menu_cancel");
                        bCanSelect = false;
                        NetworkReportChange("BCancel", 0);
                    }


                    if (bCanSelect && !bLockedIn && UserConfirm())
                    {
                        MasterAudio.PlaySound("menu_apply");
                        _weaponBConfirmed = true;
                        _wBArrow.gameObject.SetActive(false);
                        _wThrownArrow.gameObject.SetActive(true);
                        // The thrown display resumes at whatever position _weaponT already held.
                        WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_thrownChoices[_weaponT]]);
                        NetworkReportChange("BConfirm", 0);
                    }
                    else
                    {
                        bCanSelect = true;
                    }

                }
                else if (!_weaponTConfirmed)
                {
                    // A sentinel that matches no list position, so thrown weapons skip nothing.
                    int noIndex = -2334;

                    ChangeWeapon(ref _weaponT, ref noIndex, ref _thrownChoices);
                    if (_prevWeaponT != _weaponT)
                    {
                        _prevWeaponT = _weaponT;
                        MasterAudio.PlaySound("menu_move");
                        WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_thrownChoices[_weaponT]]);
                        NetworkReportChange("T", _thrownChoices[_weaponT]);
                    }

                    // Cancel goes back to the second weapon and, like the other cancels, blocks
                    // confirm for this frame.
                    if (bCanSelect && UserCancel())
                    {
                        _weaponBConfirmed = false;
                        _wBArrow.gameObject.SetActive(true);
                        _wThrownArrow.gameObject.SetActive(false);
                        WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponB]]);
                        
                        MasterAudio.PlaySound("menu_cancel");
                        bCanSelect = false;
                        NetworkReportChange("TCancel", 0);
                    }


                    if (bCanSelect && !bLockedIn && UserConfirm())
                    {
                        ConfirmThrownAndLockIn();
                        // The receiving side ignores the value for this key and simply locks the
                        // card in.
                        NetworkReportChange("ConfirmWeaponChoices", -1);
                    }
                    else
                    {
                        bCanSelect = true;
                    }
                }
                return;
            }
            else
            {
                // Character selection stage; a locked card ignores all input here.
                if (bLockedIn)
                {
                    return;
                }
                if (bCanSelect && !bLockedIn && UserConfirm())
                {
                    // Character selection
                    ConfirmCharacter();
                    NetworkReportChange("CharConfirm", _characterIndex);
                    
                }
                else
                {
                    bCanSelect = true;
                }

                // Online, cancelling at character choice leaves the Steam lobby, clears the host
                // data and loads the network entry scene.
                if (CentralHQ.IsOnlineGame && UserCancel())
                {
                    NetworkReportChange("CharCancel", 0);
                    Steam.Instance.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
                    CentralHQ.ActiveTFHostData = null;
                    Application.LoadLevel("NetworkEntryPoint");
                    
                }

                // PlayerJoinManager decides which index comes next or before, so stepping stays
                // within what it offers.
                if (bNextChoice || _playerInput.GetButtonDown("NavRight"))
                {
                    bNextChoice = false;
                    CentralHQ.hqInstance.lastInputTime = Time.time;
                    _characterIndex = _joinManager.NextIndex(_characterIndex);

                }
                else if (bPrevChoice || _playerInput.GetButtonDown("NavLeft"))
                {
                    bPrevChoice = false;
                    CentralHQ.hqInstance.lastInputTime = Time.time;
                    _characterIndex = _joinManager.PrevIndex(_characterIndex);
                }


                // Any change, from navigation or from ForceUpdateOnOtherLock, plays the move
                // sound, reports "C" and redraws the card.
                if (_prevCharIndex != _characterIndex)
                {
                    MasterAudio.PlaySound("menu_move");
                    _prevCharIndex = _characterIndex;
                    NetworkReportChange("C", _characterIndex);
                    UpdateCharDisplay();
                }
            }
        }
    }
}
