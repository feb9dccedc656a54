/*
 * Runs one joining player through picking a hero and then a first, second and thrown weapon, and
 * finally hands the picks to the game or the online host. Start builds the hero and weapon lists
 * from the players already in the scene, the workshop characters and the purchased store items.
 * InitJoinHandler must then bind a player's input before the first Update reads it. Each frame
 * Update moves through the states of EHotJoinState: it lets the player scroll the current list,
 * refreshes the portrait or weapon display when the choice changes, and steps forward or back on
 * confirm or cancel.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the player character and weapon selection during hot-joining.
/// </summary>
public class JoinUIHandler : MonoBehaviour
{
    /// <summary>
    /// Update moves between these states with ++ and --, so the order of the members is the order
    /// of the screens.
    /// </summary>
    private enum EHotJoinState
    {
        CharSelect,
        WeaponA,
        WeaponB,
        WeaponT,
        Confirmation
    }

    /// <summary>
    /// Starts at CharSelect, the enum's default value.
    /// </summary>
    private EHotJoinState m_CurrentJoinState;

    /// <summary>
    /// Index into CentralHQ.AllPlayerInputs, set by InitJoinHandler and passed on when joining or
    /// cancelling offline.
    /// </summary>
    private int m_inputController;
    public SpriteRenderer WorkshopSpriteRenderer;
    /// <summary>
    /// Purchased non-thrown weapon ids. _weaponA and _weaponB are positions in this list, not
    /// weapon ids.
    /// </summary>
    private List<int> _weaponChoices;
    private int _weaponA;
    private int _weaponB;
    private int _weaponT;
    /// <summary>
    /// The _prev fields hold the last shown position, so display updates and the move sound happen
    /// only when navigation actually changed something.
    /// </summary>
    private int _prevWeaponA;
    private int _prevWeaponB;
    private int _prevWeaponT;
    private bool bCharLockedIn;
    private bool bKeyboardUser;
    /// <summary>
    /// Purchased thrown weapon ids, indexed by _weaponT.
    /// </summary>
    private List<int> _thrownChoices;
    /// <summary>
    /// Indexed by weapon id, the value read out of a choices list, not by list position.
    /// </summary>
    private string[] _weaponSpriteNames;
    private int[] _weaponTrueIndexes;
    /// <summary>
    /// Number of free core heroes. Positions in _availableHeros below it are core heroes and
    /// positions from it on are workshop characters.
    /// </summary>
    private int _coreHeroCount;
    public TFLabel weaponNameLabel;
    /// <summary>
    /// Menu language keys indexed by weapon id, parallel to _weaponSpriteNames.
    /// </summary>
    private int[] _languageKeys;
    /// <summary>
    /// The sprite component for the weapon image
    /// </summary>
    public tk2dSprite _weaponSprite;
    /// <summary>
    /// The sprite component for the character image
    /// </summary>
    public tk2dSprite _charSprite;
 
    /// <summary>
    /// The sprite component for the characters stats
    /// </summary>
    public tk2dSprite statsSprite;
    public GameObject CharSelectObject;
    public GameObject WeaponSelectObject;
    public tk2dTextMesh PlayerChoiceName;
    public tk2dTextMesh WeaponHeaderLabel;
    /// <summary>
    /// Hero ids the player can pick. Free core ids come first, then workshop ids starting at 6.
    /// </summary>
    private List<int> _availableHeros;
    private int _characterIndex;
    private int _prevCharIndex;
    private string[] _heroSprites;
    private Rewired.Player _playerInput;
    /// <summary>
    /// Core prefixes followed by workshop character names, so a workshop character at workshop
    /// index k sits at position 6 + k.
    /// </summary>
    private List<string> SpritePrefixes;
    private float prevX;
    /// <summary>
    /// Workshop item for the currently highlighted workshop character. LoadWorkshopPic checks it to
    /// drop images that arrive late.
    /// </summary>
    private CommunityItem _activeCommunityItem;
    /// <summary>
    /// Returns actual input index, even when online it returns 0
    /// </summary>
    private int ActiveInputIndex
    {
        get
        {
            // Online games use input slot 0 regardless of which controller started the join.
            return CentralHQ.IsOnlineGame ? 0 : m_inputController;
        }
    }

    /// <summary>
    /// Returns the ID of the FIRST weapon selected, the buy this
    /// use Instance.WeaponA.
    /// </summary>
    public int WeaponA
    {
        // Converts the stored list position into a weapon id, e.g. position 2 in a list [0, 1, 3]
        // gives weapon id 3.
        get { return _weaponChoices[_weaponA]; }
    }
    /// <summary>
    /// Returns current place holder index.
    /// </summary>
    public int WeaponARaw
    {
        get { return _weaponA; }
    }
    /// <summary>
    /// Returns the ID of the SECOND weapon selected, the buy this
    /// use Instance.WeaponB.
    /// </summary>
    public int WeaponB
    {
        get { return _weaponChoices[_weaponB]; }
    }
    /// <summary>
    /// Returns current place holder index.
    /// </summary>
    public int WeaponBRaw
    {
        get { return _weaponB; }
    }
    /// <summary>
    /// Returns the ID of the THROWN weapon selected, the buy this
    /// use Instance.WeaponT.
    /// </summary>
    public int WeaponT
    {
        get { return _thrownChoices[_weaponT]; }
    }
    /// <summary>
    /// Returns current place holder index.
    /// </summary>
    public int WeaponTRaw
    {
        get { return _weaponT; }
    }

    /// <summary>
    /// Converts the selection position into a hero id, which is what the join calls receive.
    /// </summary>
    private int CharacterIndex
    {
        get { return _availableHeros[_characterIndex]; }
    }

    void Start()
    {
        _availableHeros = new List<int>();

        // Indexed by hero id and covers only the core ids 0 to 5. Workshop ids are shown through
        // LoadWorkshopPic instead.
        _heroSprites = new string[]
        {
            "CHARACTERS_JOHNSTRONG_portrait",
            "CHARACTERS_MACMILLON_portrait",
            "CHARACTERS_MILLER_portrait",
            "CHARACTERS_BIONICCOP_portrait",
            "CHARACTERS_CONCHITA_portrait",
            "CHARACTERS_DRHENK_portrait"
        };
        SpritePrefixes = new List<string>()
            {
                 "JOHNSTRONG",
                "MACMILLON",
                 "MILLER",
                 "BIONICCOP",
                 "CONCHITA",
                "DRHENK"
            };

        var wCI = ResourcesManager.GetWorkshopCharacterNames();

        SpritePrefixes.AddRange(wCI);

        _weaponSpriteNames = new string[]
        {
        "TF_rig_AriusA1",
        "TF_rig_Oozy9mm",
        "TF_rig_Shotgun12Gauge",
        "TF_slot_Grenade",
        "TF_rig_SawnOff",
        "TF_rig_Manuel",
        "TF_rig_MacNCheese",
        "TF_rig_HongKong83",
        "TF_rig_HongKong84",
        "TF_rig_Oozy8mm",
        "TF_rig_VCR",
        "TF_rig_SteelAuger",
        "TF_rig_Matrix80",
        "TF_rig_Woodstock69",
        "TF_rig_CobraCleaner",
        "TF_slot_Molotov",
        "TF_rig_DrFrosty",
        "TF_rig_Shocker",
        "TF_rig_Burner",
        "TF_rig_Chainsaw",
        "TF_slot_GhostTrap",
        "TF_rig_NeutronNapsack",
        null,
        null,
        null,
        };

        // Sixteen entries, not read by any method shown.
        _weaponTrueIndexes = new int[16]
    {
        0,
        5,
        1,
        3,
        12,
        19,
        20,
        22,
        23,
        18,
        13,
        21,
        24,
        25,
        26,
        18
    };

        _languageKeys = new int[]
    {
        2370,
        2360,
        2390,
        2400,
        2380,
        2420,
        2440,
        2470,
        2460,
        2430,
        2410,
        2450,
        2480,
        2490,
        2500,
        2510,
        2540,
        2530,
        2520,
        2550,
        2560,
        2570,
        0,
        0,
        0,
    };


        // Core heroes already held by a PlayerController in the scene are left out, so two players
        // cannot join as the same core hero.
        var playersInScene =
            GameObject.FindObjectsOfType(typeof(PlayerController)) as
                PlayerController[];

        var existingHeroChoices = playersInScene.Select(i => i.HeroIndex).ToArray();

        // Only the core ids 0 to 5 are filtered. Workshop characters are always offered.
        for (var i = 0; i < 6; i++)
        {
            if (!existingHeroChoices.Contains(i))
            {
                _availableHeros.Add(i);
            }
        }

        _coreHeroCount = _availableHeros.Count;

        // Workshop character i gets hero id 6 + i. Update subtracts 6 again to request its
        // community item.
        for (var i = 0; i < wCI.Length; i++)
        {
            _availableHeros.Add(6 + i);
        }


        _characterIndex = 0;
        // Shows the first available hero through the core portrait table, which expects a hero id
        // from 0 to 5.
        _charSprite.SetSprite(_heroSprites[_availableHeros[_characterIndex]]);
        PlayerChoiceName.text = GetHeroName(_availableHeros[_characterIndex]);

        _thrownChoices = new List<int>();
        _weaponChoices = new List<int>();

        // Falls back to the default store data when none is loaded or it has fewer than two
        // entries.
        if (GameSettings.StoreItemData == null || GameSettings.StoreItemData.Count < 2)
        {
            GameSettings.DefaultStoreData();
        }

        // The list position i is the weapon id, so a purchased item at position i is offered as
        // weapon i.
        for (int i = 0; i < GameSettings.StoreItemData.Count; i++)
        {
            if (GameSettings.StoreItemData[i].Purchased)
            {
                // Grenade, Molotov and GhostTrap go to the thrown list. Every other purchased item
                // goes to the weapon list.
                if (i == (int)EWeapons.Grenade || i == (int)EWeapons.Molotov || i == (int)EWeapons.GhostTrap)
                {
                    _thrownChoices.Add(i);
                }
                else
                {
                    _weaponChoices.Add(i);
                }
            }

        }
        // Slots A and B start on different positions so the skip rule in ChangeWeapon holds from
        // the start. This needs at least three purchased weapons for position 2 to exist.
        _weaponA = 0;
        _weaponB = 2;
        _weaponT = 0;

        // Primes the change detection so the first frame plays no move sound. _prevWeaponT and
        // _prevCharIndex already match by their default of 0.
        _prevWeaponA = _weaponA;
        _prevWeaponB = _weaponB;
    }

    /// <summary>
    /// Loads the workshop character's HUD.png from its loading folder and shows it in place of the
    /// portrait sprite.
    /// </summary>
    private IEnumerator LoadWorkshopPic(CommunityItem item)
    {
        var path = item.loadingRoot+ "HUD.png";

        var www = new WWW("file://" + path);

        // Yields one frame at a time until the load finishes, so Update keeps running while the
        // file loads.
        while (!www.isDone)
        {
            yield return null;
        }

        // Throws the image away if the player has scrolled to another item or back to a core hero
        // while it loaded. Otherwise a slow load could overwrite the current display.
        if (item != _activeCommunityItem || _characterIndex < _coreHeroCount)
        {
            yield break;
        }
        // Builds a sprite from the whole texture with a centred pivot.
        WorkshopSpriteRenderer.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(.5f, .5f));
        // Hides the portrait sprite so only the workshop image is visible. Update reverses this
        // when a core hero is chosen again.
        _charSprite.renderer.enabled = false;
        WorkshopSpriteRenderer.enabled = true;
    }

    /// <summary>
    /// This sets the input management of the join logic
    /// this is required to control input and handle the navigation logic.
    /// </summary>
    /// <param name="input"></param>
    public void InitJoinHandler(int input)
    {
        // Must run before the first Update, which reads _playerInput every frame.
        m_inputController = input;
        // Input 0 counts as the keyboard. Debug mode forces the flag on for every input.
        bKeyboardUser = input == 0;
        _playerInput = CentralHQ.AllPlayerInputs[input];

        if (GameSettings.DebugMode)
        {
            bKeyboardUser = true;
        }
    }

    /// <summary>
    /// Moves changeIndex one step with wraparound and jumps over the position held in counterIndex,
    /// so both weapon slots never land on the same position. Example with 4 choices and
    /// counterIndex 2: pressing right from 1 lands on 2, which matches, so the result is 3.
    /// Pressing right again from 3 reaches 4, wraps to 0, and if 0 were the counter it would become
    /// 1.
    /// </summary>
    void ChangeWeapon(ref int changeIndex, ref int counterIndex, ref List<int> choices)
    {
        if (_playerInput.GetButtonDown("NavRight"))
        {
            changeIndex += 1;
            if (changeIndex == counterIndex)
            {
                changeIndex += 1;
            }
            if (changeIndex == choices.Count)
            {
                changeIndex = 0;
                if (changeIndex == counterIndex)
                {
                    changeIndex += 1;
                }
            }
        }
        else if (_playerInput.GetButtonDown("NavLeft"))
        {
            // Mirror of the right case. With 4 choices, counterIndex 3 and changeIndex 0, pressing
            // left gives -1, which wraps to 3, which matches, so the result is 2.
            changeIndex -= 1;
            if (changeIndex == counterIndex)
            {
                changeIndex -= 1;
            }
            if (changeIndex == -1)
            {
                changeIndex = choices.Count - 1;
                if (changeIndex == counterIndex)
                {
                    changeIndex -= 1;
                }
            }
        }
    }

    /// <summary>
    /// Same wraparound stepping as ChangeWeapon but with nothing to skip. With 5 choices, pressing
    /// left from 0 gives 4.
    /// </summary>
    void ChangeCharacter(ref int changeIndex, ref List<int> choices)
    {
        if (_playerInput.GetButtonDown("NavRight"))
        {
            changeIndex += 1;
            if (changeIndex == choices.Count)
            {
                changeIndex = 0;
            }
        }
        else if (_playerInput.GetButtonDown("NavLeft"))
        {
            changeIndex -= 1;

            if (changeIndex == -1)
            {
                changeIndex = choices.Count - 1;
            }
        }
    }

    /// <summary>
    /// Takes a hero id, not a list position. Every id above 5 returns the title of
    /// _activeCommunityItem, so that field must already be set.
    /// </summary>
    string GetHeroName(int i)
    {
        switch (i)
        {
            case 0:
                {
                    return "John Strong";
                }
            case 1:
                {
                    return "MacMillan";
                }
            case 2:
                {
                    return "Miller";
                }
            case 3:
                {
                    return "Bionic Cop";
                }
            case 4:
                {
                    return "Conchita";
                }
            case 5:
                {
                    return "Dr Henk";
                }
            default:
                {
                    //WorkShop
                    return _activeCommunityItem.WorkshopTitle;
                }
        }
    }

    /// <summary>
    /// With a workshop item, its CharacterBase decides the stats shown. Without one, the selected
    /// hero id does.
    /// </summary>
    void SetStatsSprite(CommunityItem item = null)
    {
        var characterID = _availableHeros[_characterIndex];

        if (item != null)
        {
            characterID = (int)item.CharacterBase;
        }



        switch (characterID)
        {
            case 0:
                {
                    statsSprite.SetSprite("TF_HUD_slot_Matrix");
                    break;
                }
            case 1:
                {
                    break;
                }
            case 2:
                {
                    break;
                }
            case 3:
                {
                    break;
                }
            case 4:
                {
                    break;
                }
            case 5:
                {
                    break;
                }
        }
    }

    void Update()
    {
        switch (m_CurrentJoinState)
        {
            case EHotJoinState.CharSelect:
                {
                    // The selection can be changed only while this state is active. A confirm
                    // pressed in the same frame moves on after the navigation has run.
                    ChangeCharacter(ref _characterIndex, ref _availableHeros);
                    if (_characterIndex != _prevCharIndex)
                    {
                        _prevCharIndex = _characterIndex;
                        MasterAudio.PlaySound("menu_move");

                        // Positions at or above _coreHeroCount are workshop characters.
                        if (_characterIndex > _coreHeroCount - 1)
                        {
                            // Turns the hero id back into a workshop index, e.g. id 7 requests
                            // workshop item 1.
                            _activeCommunityItem = ResourcesManager.RequestCommunityItem(_availableHeros[_characterIndex] - 6);

                            // The image arrives in a later frame. The title and stats update at
                            // once.
                            StartCoroutine(LoadWorkshopPic(_activeCommunityItem));
                            PlayerChoiceName.text = _activeCommunityItem.WorkshopTitle;
                            SetStatsSprite(_activeCommunityItem);
                        }
                        else
                        {
                            // Switches back from a workshop image to the portrait sprite.
                            _charSprite.renderer.enabled = true;
                            WorkshopSpriteRenderer.enabled = false;
                            _charSprite.SetSprite(_heroSprites[_availableHeros[_characterIndex]]);
                            PlayerChoiceName.text = GetHeroName(_availableHeros[_characterIndex]);
                            SetStatsSprite(null);
                        }
                    }
                    break;
                }
            case EHotJoinState.WeaponA:
                {
                    // Slot A skips the position held by slot B. The WeaponB case passes them the
                    // other way round.
                    ChangeWeapon(ref _weaponA, ref _weaponB, ref _weaponChoices);
                    if (_weaponA != _prevWeaponA)
                    {
                        _prevWeaponA = _weaponA;
                        // The label and sprite look up by weapon id, via the choices list, not by
                        // list position.
                        weaponNameLabel.SetText(
                          GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, _languageKeys[_weaponChoices[_weaponA]]),
                          true);
                        _weaponSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponA]]);
                        MasterAudio.PlaySound("menu_move");
                    }
                    break;
                }
            case EHotJoinState.WeaponB:
                {
                    ChangeWeapon(ref _weaponB, ref _weaponA, ref _weaponChoices);
                    if (_weaponB != _prevWeaponB)
                    {
                        _prevWeaponB = _weaponB;

                        weaponNameLabel.SetText(
                            GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, _languageKeys[_weaponChoices[_weaponB]]),
                            true);

                        _weaponSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponB]]);
                        MasterAudio.PlaySound("menu_move");
                    }
                    break;
                }
            case EHotJoinState.WeaponT:
                {
                    // No reachable index equals -24, so thrown weapons are stepped without
                    // skipping any entry.
                    int counter = -24;
                    ChangeWeapon(ref _weaponT, ref counter, ref _thrownChoices);
                    if (_weaponT != _prevWeaponT)
                    {
                        _prevWeaponT = _weaponT;
                        weaponNameLabel.SetText(
                          GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, _languageKeys[_thrownChoices[_weaponT]]),
                          true);
                        _weaponSprite.SetSprite(_weaponSpriteNames[_thrownChoices[_weaponT]]);
                        MasterAudio.PlaySound("menu_move");
                    }
                    // Confirming here ends the join. The picks go to the host when online and to
                    // GameDirector with this controller when offline.
                    if (_playerInput.GetButtonDown("SelectOption"))
                    {
                        if (CentralHQ.IsOnlineGame)
                        {
                            NetworkHQ.instance.SendToHost(EGameplayPacketType.NewPlayerHotJoin, CharacterIndex,
                                WeaponA, WeaponB, WeaponT);
                        }
                        else
                        {
                            GameDirector.instance.HotJoinNewPlayer(m_inputController, CharacterIndex,
                                WeaponA, WeaponB, WeaponT);
                        }

                        // The return stops this frame's generic confirm handling below from also
                        // advancing the state.
                        Destroy(gameObject);
                        return;

                    }

                    break;
                }
            case EHotJoinState.Confirmation:
                {
                    break;
                }
        }

        // Generic forward step. On entering a state it refreshes the header and weapon display to
        // show the slot's current pick.
        if (_playerInput.GetButtonDown("SelectOption"))
        {
            m_CurrentJoinState++;
            MasterAudio.PlaySound("menu_confirm");
            switch (m_CurrentJoinState)
            {
                case EHotJoinState.CharSelect:
                    {
                        break;
                    }
                case EHotJoinState.WeaponA:
                    {
                        // Leaving character select swaps the character panel for the weapon panel.
                        CharSelectObject.SetActive(false);
                        WeaponSelectObject.SetActive(true);
                        WeaponHeaderLabel.text = GameSettings.Languages.GetLanguageForKey(250);
                        _weaponSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponA]]);

                        weaponNameLabel.SetText(
                         GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, _languageKeys[_weaponChoices[_weaponA]]),
                         true);
                        break;
                    }
                case EHotJoinState.WeaponB:
                    {
                        WeaponHeaderLabel.text = GameSettings.Languages.GetLanguageForKey(251);
                        _weaponSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponB]]);
                        weaponNameLabel.SetText(
                          GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, _languageKeys[_weaponChoices[_weaponB]]),
                          true);
                        break;
                    }
                case EHotJoinState.WeaponT:
                    {
                        WeaponHeaderLabel.text = GameSettings.Languages.GetLanguageForKey(260);
                        _weaponSprite.SetSprite(_weaponSpriteNames[_thrownChoices[_weaponT]]);
                        weaponNameLabel.SetText(
                          GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, _languageKeys[_thrownChoices[_weaponT]]),
                          true);
                        break;
                    }
            }
        }
        // Cancel in character select releases this controller's join lock and removes the menu,
        // but only in offline games. In any later state it steps back one screen.
        if (_playerInput.GetButtonDown("GoBackCancel"))
        {
            if (m_CurrentJoinState == EHotJoinState.CharSelect)
            {
                //Cancel join state stuff.
                if (!CentralHQ.IsOnlineGame)
                {
                    MasterAudio.PlaySound("menu_cancel");

                    GameDirector.instance.RemoveJoinLock(m_inputController);
                    Destroy(gameObject);
                }
            }
            else
            {
                // Stepping back refreshes the header and weapon sprite for the state being
                // re-entered. Returning to CharSelect swaps the panels back.
                m_CurrentJoinState--;
                MasterAudio.PlaySound("menu_confirm");
                switch (m_CurrentJoinState)
                {
                    case EHotJoinState.CharSelect:
                        {
                            CharSelectObject.SetActive(true);
                            WeaponSelectObject.SetActive(false);

                            break;
                        }
                    case EHotJoinState.WeaponA:
                        {
                            WeaponHeaderLabel.text = GameSettings.Languages.GetLanguageForKey(250);
                            _weaponSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponA]]);

                            break;
                        }
                    case EHotJoinState.WeaponB:
                        {
                            WeaponHeaderLabel.text = GameSettings.Languages.GetLanguageForKey(251);
                            _weaponSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponB]]);

                            break;
                        }
                    case EHotJoinState.WeaponT:
                        {
                            WeaponHeaderLabel.text = GameSettings.Languages.GetLanguageForKey(260);
                            _weaponSprite.SetSprite(_weaponSpriteNames[_thrownChoices[_weaponT]]);

                            break;
                        }
                }
            }
        }
    }
}
