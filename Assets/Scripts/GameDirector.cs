/*
 * Runs one play session in a Unity scene. Start builds the object pools and finds the camera,
 * interval manager and conversation manager, and much of the shared state lives in static fields
 * so other scripts can read flags such as GameActive, ControlsLocked, FriendlyFireEnabled and
 * PlayerList directly. Offline, Start calls SpawnGenerator and SpawnPlayers, which schedules
 * PlayTheDragonFlute to build the level. Once FinishGameSpawn is called it places the players and
 * starts the StartGame coroutine. Update then times the mission, watches for completion and steps
 * the outro, and LoadNextWorldStage moves on. Online, the host relays pauses, score, debris,
 * outcomes and transitions to clients through NetworkHQ, and clients mirror them through the Nw-
 * and Network- methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ManagedSteam.SteamTypes;
using ManagedSteam;
using System;
using Rewired;
using System.Linq;

public class GameDirector : MonoBehaviour
{
	/// <summary>
	/// Created and loaded in Start, so it stays null until this director has started.
	/// </summary>
	public static GameplayManager GameplayMgr { get; private set; }

    /// <summary>
    /// Backed by an int that only AddScore changes; the float return type only widens it.
    /// </summary>
    public float CurrentScore { get { return _currentScore; } }
    /// <summary>
    /// Weapon selection manager created in LoadNextWorldStage after an offline boss win and
    /// destroyed in WeaponChoicesConfirmed.
    /// </summary>
    private GameObject _weaponSelect;
    /// <summary>
    /// True only while the StartGame coroutine is running its setup steps.
    /// </summary>
    private bool bStartingGame = false;
    public Bullet BulletPrefab;
    /// <summary>
    /// Starts true and stays true through intro and outro conversations; StartGame clears it once
    /// the intro conversation has finished.
    /// </summary>
    public static bool ControlsLocked = true;
    /// <summary>
    /// Set while a random special event is pending or running. It blocks ShowMissionCompleteDisplay
    /// and is cleared by the win methods or by the end of the outro.
    /// </summary>
    static bool SpecialMode;
    public static GameDirector instance;
    public PathFinder PathFinder { get { return _pathFinder; } }
    /// <summary>
    /// OutdoorArena and IndoorArena are exact opposites, and both depend only on whether the theme
    /// is Gameshow.
    /// </summary>
    public bool OutdoorArena { get { return (CentralHQ.WorldTheme != ETheme.Gameshow); } }
    public bool IndoorArena { get { return (CentralHQ.WorldTheme == ETheme.Gameshow); } }
    /// <summary>
    /// Reads from the level generator, so reading it before SpawnGenerator has created the
    /// generator throws.
    /// </summary>
    public int LevelSeed { get { return levelGen.LevelSeed; } }
    public float TimeTaken { get { return _missionDuration; } }

    /// <summary>
    /// Boss name key last shown by SetBossHPBar. The name text is looked up again only when a
    /// different key arrives. Starts at zero.
    /// </summary>
    int lastBossKeyID;

    public string TimeTakenDisplay
    {
        get
        {
            // Whole minutes, a colon, then whole seconds, both truncated. For example, 754.2
            // seconds gives 12 and 34, shown as "12:34".
            return ((int)(_missionDuration / 60f)).ToString() + ":" + ((int)(_missionDuration % 60f)).ToString();
        }
    }
	
	/// <summary>
	/// Filled in only by CalculateFinalScore, so it reads zero before that call.
	/// </summary>
	public float DecadesOfRelevance
	{
		get { return _decadesOfRelevance; }
	}
    
    /// <summary>
    /// Forwards to the interval manager found in Start, so that manager must exist in the scene.
    /// </summary>
    public static int ActiveEnemyCount
    {
        get
        {
            return intervalManager.ActiveEnemyCount;
        }
        set
        {
            intervalManager.ActiveEnemyCount = value;
        }
    }

    public static IntervalManager intervalManager;
    /// <summary>
    /// Static, so the list outlives this director unless it is cleared elsewhere.
    /// </summary>
    public static List<int> uniqueRoomsUsedInThisWorld = new List<int>();
    public static ELightingMode DayState;
    private MissionStatusSplash _missionSplash;
    /// <summary>
    /// One slot per controller. Update sets a slot when a player joins mid-game, and RemoveJoinLock
    /// clears it. FinishGameSpawn keeps the join prompts of set slots instead of destroying them.
    /// </summary>
    private bool[] _activeJoins;
    public static bool BonusModeActive = false;
    
    /// <summary>
    /// Turned on by TraitorMode and FreeForAll and back off in FinishGameSpawn. While it is on,
    /// Update skips the mission-complete check.
    /// </summary>
    public static bool FriendlyFireEnabled = false;
    /// <summary>
    /// Raised only around the two TeleportEnemy calls in EnemyWipe.
    /// </summary>
    public static bool SpecialOverride;

    /// <summary>
    /// Set by PlayConversation for the whole run of a conversation. Other coroutines poll it to
    /// wait for the conversation to end.
    /// </summary>
    private bool bPlayingConversation = false;

    private static ConversationManager _conversationManager;
    public static ConversationManager ConvManager
    {
        get
        {
            return _conversationManager;
        }
    }

    /// <summary>
    /// Balance structure for the current level, set in CalculateEnemyCap and in the online branch
    /// of FinishGameSpawn.
    /// </summary>
    public static GameplayLevelStructure ActiveLevelSettings;

    public GameObject _bossUI;
    public GameObject _objectiveUI;
    public GameObject _startGameLabel;

    public static bool DoubleCrossMode = false;
    public static bool FreeForAllMode = false;

    /// <summary>
    /// Starts at 1 and rises by 0.2 each time the world cycle lands on Coastal in
    /// LoadNextWorldStage. NetworkRestartGame and QuitFromPauseMenu reset it to 1.
    /// </summary>
    public static float DifficultyScalar = 1.0f;

    GameObject _missionCompleteSplash;
    /// <summary>
    /// Taken from the level balance table by CalculateEnemyCap, indexed by player count.
    /// </summary>
    public static int CurrentEnemyCap = 20;
    /// <summary>
    /// When set, PlayTheDragonFlute calls SpawnGenerator again before building and then clears the
    /// flag.
    /// </summary>
    public static bool NetworkRestart;
    
    /// <summary>
    /// Seconds left until the next ping to pending join clients; Update resets it to 1.5 after each
    /// ping.
    /// </summary>
    float _pingTimer = 1.5f;

    /// <summary>
    /// Steam user IDs kept as decimal strings; PingHotJoinClient parses each one back to a 64-bit
    /// number.
    /// </summary>
    List<string> nwJoinClients = new List<string>();
    private static int BaseEnemyCap = 20;

    /// <summary>
    /// Read from CentralHQ when the component is constructed, which is before Start runs.
    /// </summary>
    EWorldStage _worldStage = CentralHQ.WorldStage;
    public static GameObject MapParentReference;

    public tk2dTextMesh _bossUIName;
    public GameObject _bossUIHP;
    /// <summary>
    /// Step of the mission-complete outro run by Update: 0 is frozen on the last kill, 1 is slow
    /// motion, and 2 is normal speed before MissionComplete.
    /// </summary>
    int _outroStage = 0;

    PlayerController _doubleCrossPlayer;

    GameObject _oceanObject;
    /// <summary>
    /// Set when Update freezes time on the last kill; while it is set, Update advances the outro
    /// steps.
    /// </summary>
    public static bool MissionOutro;
    private bool bSpeedUp = false;

    //UI
    public GameObject _UICameraLink;
    public static GameObject UICamera;

    /// <summary>
    /// Shown next to the boss name only when running in the editor.
    /// </summary>
    public static string BossLevelSeed;

    /// <summary>
    /// Copied from the static DifficultyScalar every frame in Update so it can be seen on the
    /// component.
    /// </summary>
    public float DifficultyScalarPublic;
    public static int PickupSpawnCount;
    public static bool GameOver;
    private GameObject _missionIntroPrompt;
    public GameObject _missionIntroPrefab;
    /// <summary>
    /// True while the mission is in play. Update runs mission timing, join checks and the outro
    /// only while it holds.
    /// </summary>
    public static bool GameActive;
    private float _outroTimer;
    /// <summary>
    /// True when players carry over from the last stage. FinishGameSpawn then reuses the existing
    /// PlayerController objects instead of spawning new ones.
    /// </summary>
    private bool StageTransition;
    public PlayerController PlayerPrefab;
    public GameObject _missionCompletePrefab;
    public GameObject _missionFailedPrefab;
    /// <summary>
    /// Base position for spawning, set from the level through SetSpawnBase. FinishGameSpawn shifts
    /// it by 5.5 tiles on each axis before placing players around it.
    /// </summary>
    public static Vector3 playerSpawnBase;
    public PlayerUIHandler[] PlayerUI;
    public static int[] CashHeld;
    /// <summary>
    /// Number of opponents left to beat in traitor or free-for-all play: everyone but the traitor,
    /// or every player.
    /// </summary>
    public static int FFATargetCount;
    public static ObjectiveManager ObjectiveManager;
    /// <summary>
    /// Per-controller join state, taken from CentralHQ in Start and refreshed in
    /// WeaponChoicesConfirmed.
    /// </summary>
    public static EJoinState[] joinStates;
    public static int[] charChoices;
    /// <summary>
    /// Rows are controller slots and columns are the three weapon choices passed to ApplyConfig.
    /// </summary>
    public static int[,] weaponChoices;
    /// <summary>
    /// Kept in step by hand. FinishGameSpawn and HotJoinNewPlayer count it up, and
    /// RemoveLocalPlayer recounts it from the list.
    /// </summary>
    public static int AlivePlayers;
    private tk2dTextMesh lblObjectivesHeader;
    /// <summary>
    /// Indexed by controller slot 0 to 3; an empty slot holds null.
    /// </summary>
    public static PlayerController[] PlayerList;
    public static CameraScroller GameCamera;
    private bool bMusicLayerB;
    private bool bMusicLayerC;
    public Transform _uiCamera;
    public int DebugCap;
    /// <summary>
    /// Created once by SpawnGenerator and reused for every later stage.
    /// </summary>
    private LevelGeneratorV4 levelGen;
    public PathFinder _pathFinder;
    /// <summary>
    /// Cleared in OnDestroy and in LoadNextWorldStage.
    /// </summary>
    public static bool MissionFinished;


    void Awake()
    {
        // The loading scene already holds this object, so the object is removed at once there and
        // Unity does not go on to run its Start.
        if (Application.loadedLevelName == "GameEntryPointAndLoading")
        {
            DestroyImmediate(this.gameObject);
        }
    }


    #region PoolManagement
    //Pools
    public static PoolManager<Bullet> BulletPool;
    public static PoolManager<BulletCasing> BulletCasingPool;
    public static PoolManager<ExplosionCollider> ExplosionPool;
    public static PoolManager<CloudTrail> CloudTrailPool;
    public static PoolManager<Pickup> PickupPool;
    public static PoolManager<GameObject> DeathHitPool;
    public static PoolManager<Tile> TilePool;
    public static PoolManager<ScoreFloater> ScoreFloaterPoolManager;

    public ExplosionCollider eCollider;
    /// <summary>
    /// Seconds left in the explosion burst. Zero means no burst is running, which is what
    /// TriggerTotalProtonicReversal tests.
    /// </summary>
    float _protonicExplosionTimer = 0.0f;

    //Pool Prefabs
    public BulletCasing BulletCasingPrefab;
    public Pickup PickupPrefab;
    public GameObject DeathHitPrefab;
    public ScoreFloater ScoreFloaterPrefab;
    #endregion

    /// <summary>
    /// Set by other code when the crowd should react; CheerChecker reads it and clears it.
    /// </summary>
    public bool CheerRequest = false;
    //Core game data variables
    public static bool GamePaused = false;
	/// <summary>
	/// Clip name prefix for the three music layers, chosen per theme in StartGame.
	/// </summary>
	string musicPrefix;

    //PAUSE MENU
    public PauseMenu PauseMenuPrefab;
    PlayerController _pauseInstigator;
    PauseMenu _pauseMenu;

    public Enemy LastEnemyKilled;
    
    /// <summary>
    /// Score for the whole run of this director; AddScore adds to it and CalculateFinalScore reads
    /// it.
    /// </summary>
    int _currentScore;

    #region Statistic Variables
    int _enemiesKilled;
    public static int EnemiesKilled;
    int _objectivesRemaining;
    float _missionDuration;
    float _decadesOfRelevance;
    #endregion

    public tk2dTextMesh ScoreText;
    public tk2dTextMesh ObjectiveText;
    /// <summary>
    /// Keyed by tile coordinate, with one entry per tile that received debris.
    /// </summary>
    public Dictionary<Vector2, int> DebrisMap;
    public	tk2dSprite DebrisPrefab;

    /// <summary>
    /// Set once the offline player has dismissed the mission intro banner; until then Update waits
    /// for the start button.
    /// </summary>
    bool bConfirmed = false;
    /// <summary>
    /// Makes the mission-complete check in Update fire only once. EnemyWipe and the stage changes
    /// reset it.
    /// </summary>
    bool bPromptShown = false;
    /// <summary>
    /// Set to true at the end of the intro in StartGame; Update accepts the banner dismiss only
    /// after that.
    /// </summary>
    public static bool CanStartGame;

    public JoinPrompt[] JoinUI;
    /// <summary>
    /// Players in play on this machine. FinishGameSpawn recounts it, and hot join and removal
    /// change it.
    /// </summary>
    public static int PlayerCount;

    Rewired.Player _systemInput;
    Rewired.Player[] _playerInput;

    #region Network Usage
    ManagedSteam.Steam steamSDK;
    SteamID activeLobby;
    #endregion

    /// <summary>
    /// Switches off only these five pools; the other pools are left as they are.
    /// </summary>
    public static void DisableAllPools()
    {
        BulletPool.DisableAll();
        BulletCasingPool.DisableAll();
        PickupPool.DisableAll();
        DeathHitPool.DisableAll();
        ScoreFloaterPoolManager.DisableAll();
    }

    //INIT
    void Start()
    {
        // One flag per controller slot, matching the four-slot player arrays below.
        _activeJoins = new bool[4];

        _systemInput = CentralHQ.SystemInput;
        _playerInput = CentralHQ.AllPlayerInputs;
        
		//Prepare base pool
		BulletPool = new PoolManager<Bullet>(200, BulletPrefab, true);
		
		//Additional Pool
        BulletCasingPool = new PoolManager<BulletCasing>(150, BulletCasingPrefab, true);
		
		//New Pools
        PickupPool = new PoolManager<Pickup>(100, PickupPrefab, true);
        // The pools are rebuilt on every Start and held in static fields, so any script can take
        // objects from them once this director has started.
        DeathHitPool = new PoolManager<GameObject>(25, DeathHitPrefab, true);
        ScoreFloaterPoolManager = new PoolManager<ScoreFloater>(50, ScoreFloaterPrefab, true);

        GameActive = false;
        CanStartGame = false;
		// Set before the systems below so that code they run can reach the director through the
		// static instance.
		instance = this;
		EnemiesKilled = 0;
        // The running total resets whenever a new director starts.
        RunningScoreTotal = 0;
        PlayerList = new PlayerController[4];
        DebrisMap = new Dictionary<Vector2, int>();
        GameOver = false;
        UICamera = _UICameraLink;
        // Loaded here so CalculateEnemyCap and FinishGameSpawn can later ask it for the current
        // level's balance structure.
        GameplayMgr = new GameplayManager();
        GameplayMgr.Load();

        StageTransition = false;
        GameSettings.HideGUI = true;

        JoinUI = new JoinPrompt[4];
        CashHeld = new int[4];
        _oceanObject = GameObject.Find("_Ocean");
        // Loaded now so PauseGame and NetworkPauseGame can instantiate it later.
        PauseMenuPrefab = (PauseMenu)Resources.Load("Prefabs/UI/PauseMenu", typeof(PauseMenu));
        _conversationManager = FindObjectOfType(typeof(ConversationManager)) as ConversationManager;
        intervalManager = (IntervalManager)FindObjectOfType(typeof(IntervalManager));
        playerSpawnBase = new Vector3(0,0,0);
        // These are the same array objects that CentralHQ holds, so writes to them, such as those
        // in HotJoinNewPlayer, are seen there too.
        joinStates = CentralHQ.JoinStates;
        charChoices = CentralHQ.CharacterChoices;
        weaponChoices = CentralHQ.WeaponChoices;

        GameCamera = (CameraScroller)FindObjectOfType(typeof(CameraScroller));
        // The inspector link assigned a few lines above is replaced here by a name lookup.
        UICamera = GameObject.Find("_UICamera");

        //Networking
        if (CentralHQ.IsOnlineGame)
        {
            // Online, nothing is generated or spawned in Start. The host only takes its theme and
            // stage from the host data.
            steamSDK = ManagedSteam.Steam.Instance;
            activeLobby = CentralHQ.SteamActiveLobby;
            Instantiate(Resources.Load("Prefabs/Network/NetworkGPEventHandler", typeof(NetworkGameplayEventHandler)));
            if (NetworkHQ.IsHost)
            {
                CentralHQ.ActiveTFHostData.Update();
                CentralHQ.WorldTheme = (ETheme)CentralHQ.ActiveTFHostData.LevelTheme;
                CentralHQ.WorldStage = (EWorldStage)CentralHQ.ActiveTFHostData.LevelStage;
            }
        }
        else
        {
            // Offline, the generator is created here and SpawnPlayers schedules the level build.
            SpawnGenerator();
            SpawnPlayers();
        }
    }

    public void RemoveMissionSplash()
    {
        // Removes every mission status splash in the scene, not only the one this director
        // created.
        MissionStatusSplash[] objs = FindObjectsOfType<MissionStatusSplash>();

        foreach (MissionStatusSplash ms in objs)
        {
            Destroy(ms.gameObject);
        }
    }

    void OnDestroy()
    {
        // Static, so without this reset the flag would carry into the next scene.
        MissionFinished = false;
    }

    /// <summary>
    /// Runs in 0.25 second ticks while the game is active in the Gameshow theme. On each tick with
    /// no cooldown left, a pending request is rolled: 20 of 100 rolls (0 to 19) play the crowd
    /// sound and start a 7 to 11 second cooldown, and any other roll retries after one tick. The
    /// request is cleared either way, so a missed roll needs a fresh request. The loop ends on the
    /// first tick after GameActive drops.
    /// </summary>
    IEnumerator CheerChecker()
    {
        float cheerTimer = 0.0f;
        while (GameActive && CentralHQ.WorldTheme == ETheme.Gameshow)
        {
            if (cheerTimer <= 0.0f)
            {
                if (CheerRequest)
                {
                    Debug.Log("Cheer Request Found");
                    if (UnityEngine.Random.Range(0, 100) < 20)
                    {
                        Debug.Log("Playing Cheer");
                        MasterAudio.PlaySound("gameshow_audience");
                        cheerTimer = UnityEngine.Random.Range(7.0f, 11.0f);
                    }
                    else
                    {
                        Debug.Log("failed");
                        cheerTimer = 0.25f;
                    }

                    CheerRequest = false;
                }
            }
            if (cheerTimer > 0.0f)
            {
                // For example, a 9 second cooldown takes 36 ticks to reach zero.
                cheerTimer -= 0.25f;
            }

            yield return new WaitForSeconds(0.25f);
        }
    }

    #region Player Management

    /// <summary>
    /// Frees the slot and shows its join prompt again, so the controller can rejoin through Update.
    /// </summary>
    public void RemoveLocalPlayer(PlayerController pc)
    {
        joinStates[pc.ControllerIndex] = EJoinState.Inactive;
        JoinUI[pc.ControllerIndex].gameObject.SetActive(true);
        PlayerUI[pc.ControllerIndex].gameObject.SetActive(false);
        Destroy(pc.gameObject);
        PlayerList[pc.ControllerIndex] = null;
        PlayerCount--;
        // Recounted from the list instead of decremented, because the removed player may already
        // have been dead.
        AlivePlayers = PlayerList.Where(p => p != null && p.PawnState == EPawnState.Alive).Count();
        GameCamera.ResetPlayers();
    }

    /// <summary>
    /// Needs at least one player in PlayerList, because the newcomer spawns on a random existing
    /// player; with an empty list, index 0 is out of range.
    /// </summary>
    public void HotJoinNewPlayer(int i, int character, int weaponA, int weaponB, int weaponT)
    {
        PlayerUI[i].gameObject.SetActive(true);
        PlayerController[] list = PlayerList.Where(p => p != null).ToArray();
        Vector3 spawnPos = list[UnityEngine.Random.Range(0, list.Length)].transform.position;
        PlayerController pc = (PlayerController)Instantiate(PlayerPrefab, spawnPos, Quaternion.identity);
        pc.SetController(i);
        pc.ApplyConfig(character, new int[] { weaponA, weaponB, weaponT }, true);
        PlayerCount++;

        // The choices are written back so the player keeps them through later stages.
        charChoices[i] = character;
        weaponChoices[i, 0] = weaponA;
        weaponChoices[i, 1] = weaponB;
        weaponChoices[i, 2] = weaponT;
        joinStates[i] = EJoinState.LockedIn;
        CentralHQ.WeaponChoices = weaponChoices;
        CentralHQ.CharacterChoices = charChoices;
        Debug.Log("Displaying MP Icon");
        pc.DisplayMPIcon();
        pc.SetVisible(true);
        GameCamera.ResetPlayers();
        PlayerList[i] = pc;
        PlayerUI[i].SetHPWidth(1.0f);
        AlivePlayers++;
    }
    #endregion

    #region Double Cross Mode
    /// <summary>
    /// Both double-cross wins show their banner, leave special mode and call MissionComplete by
    /// name after 3.2 seconds, which gives the banner time to play.
    /// </summary>
    public void DoubleCrossGoodGuyWin()
    {
        DisplayScreenPrompt("GoodWin", "announce_goodwin");
        SpecialMode = false;
        Invoke("MissionComplete", 3.2f);
    }

    public void DoubleCrossTraitorWin()
    {
        DisplayScreenPrompt("SabWin", "announce_badwin");
        SpecialMode = false;
        Invoke("MissionComplete", 3.2f);
    }

    /// <summary>
    /// Started by CalculateBetrayalOrFFA. It waits 4 seconds and clears all enemies under a
    /// slow-motion title. It then eases time back to normal, teleports a fresh wave of champions
    /// and regular enemies around the camera, and rolls the objectives label up to the wave size.
    /// </summary>
    private IEnumerator EnemyWipe()
    {
        yield return new WaitForSeconds(4f);

        GameObject title = DisplayScreenPrompt("LetOffSomeSteam", "announce_survival", 0.5f, false);

        IntervalManager.instance.WipeAllEnemies();
        // WaitForSeconds runs on scaled time, so at 0.25 speed the 0.4 second wait below lasts 1.6
        // real seconds.
        Time.timeScale = 0.25f;

        yield return new WaitForSeconds(0.4f);

        DestroyImmediate(title);

        // Adds 0.05 each frame, so going from 0.25 to 1 takes about 15 frames. The line after the
        // loop pins the scale to exactly 1, whatever value the float sum ended at.
        while (Time.timeScale < 1.0f)
        {
            Time.timeScale += 0.05f;
            yield return null;
        }

        Time.timeScale = 1.0f;

        yield return new WaitForSeconds(0.5f);

        // Converts the camera position to whole tile coordinates; the cast truncates toward zero.
        Vector3 centrePos = GameCamera.transform.position;
        centrePos.x = (int)(centrePos.x / Tile.TILE_SIZE);
        centrePos.y = (int)(centrePos.y / Tile.TILE_SIZE);


        // Clears each player's target count before the new wave arrives.
        for (int i = 0; i < 4; i++)
        {
            if (PlayerList[i] != null)
            {
                PlayerList[i].ActiveEnemyTargetCount = 0;
            }
        }

        BonusModeActive = true;
        // Integer ranges exclude the upper bound, so there are 3 to 6 champions and 6 to 9 regular
        // enemies.
        int champCount = UnityEngine.Random.Range(3, 7);
        int regularCount = UnityEngine.Random.Range(6, 10);

        SpecialOverride = true;
        // Both calls pass player 0 as the reference player.
        IntervalManager.instance.TeleportEnemy((int)centrePos.x, (int)centrePos.y, true, UnityEngine.Random.Range(6, 10), champCount, PlayerList[0], false);
        IntervalManager.instance.TeleportEnemy((int)centrePos.x, (int)centrePos.y, false, UnityEngine.Random.Range(4, 8), regularCount, PlayerList[0], false);
        SpecialOverride = false;

        StartCoroutine(EnemySlamdown(champCount + regularCount));
        // Set to the wave size so that Update's completion check waits until this wave is cleared.
        intervalManager.ActiveEnemyCount = (champCount + regularCount);
        // Lets Update fire the mission-complete check again once the wave is gone.
        bPromptShown = false;
    }

    /// <summary>
    /// Plays a badge slam and rewrites the objectives header twice. It then counts the number up in
    /// 0.05 second steps, with a slam on each step.
    /// </summary>
    private IEnumerator EnemySlamdown(int totalEnemies)
    {
        yield return new WaitForSeconds(0.4f);

        // The header is left empty for one frame before the slams begin.
        lblObjectivesHeader.text = string.Empty;
        yield return 0;

        SetObjectiveCount(0);

        MasterAudio.PlaySound("badge_slam");

        lblObjectivesHeader.text = "Enemies";

        yield return new WaitForSeconds(0.1f);

        MasterAudio.PlaySound("badge_slam");

        lblObjectivesHeader.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 971);

        yield return new WaitForSeconds(0.1f);

        for (int i = 1; i <= totalEnemies + 1; i++)
        {
            SetObjectiveCount(i);
            MasterAudio.PlaySound("badge_slam");
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// This parameterless overload exists because CalculateBetrayalOrFFA calls the method by name
    /// through Invoke, which passes no arguments.
    /// </summary>
    void TraitorMode() { TraitorMode(false); }

    /// <summary>
    /// Needs more than one player unless forced. It clears all enemies, finds the highest melee
    /// cash count, and picks the traitor at random among the players tied at that count. For
    /// example, counts of 3, 7 and 7 give a coin toss between the two players on 7.
    /// </summary>
    void TraitorMode(bool force = false)
    {
        if (PlayerCount > 1 || force)
        {
            intervalManager.WipeAllEnemies();

            PlayerController[] list = PlayerList.Where(p => p != null).ToArray();
            int highestCount = 0;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].MeleeCashCount > highestCount)
                {
                    highestCount = list[i].MeleeCashCount;
                }
            }

            GameCamera.ScreenShake(1.2f);
            // A second pass is needed because the top count is only known after the first loop
            // ends.
            list = PlayerList.Where(p => p != null && p.MeleeCashCount == highestCount).ToArray();

            _doubleCrossPlayer = list[UnityEngine.Random.Range(0, list.Length)];

            FriendlyFireEnabled = true;
            DoubleCrossMode = true;
            DisplayScreenPrompt("DoubleCross", "announce_doublecross");
            _doubleCrossPlayer.MarkAsTraitor();

            // Everyone except the traitor counts as a target.
            FFATargetCount = PlayerCount - 1;
        }
    }

   /// <summary>
   /// Plays the announcer line if one is given, then spawns the prompt's splash prefab in front of
   /// the game camera. The splash is returned only when autoDestroy is false; otherwise it is
   /// destroyed after duration and null is returned. An empty prompt only plays the voice.
   /// </summary>
   public GameObject DisplayScreenPrompt(string prompt, string announcerVoice = "", float duration = 2.0f, bool autoDestroy = true)
    {
        if (announcerVoice.Length > 0)
        {
            MasterAudio.PlaySound(announcerVoice);
        }

        if (prompt != string.Empty)
        {
            GameObject obj = ResourcesManager.RequestAndCreatePrefab("ModeSplash_" + prompt);

            obj.transform.parent = GameCamera.transform;
            // Parented to the camera at depth 20 so it moves with the view.
            obj.transform.localPosition = new Vector3(0, 0, 20);
            if (autoDestroy)
            {
                Destroy(obj.gameObject, duration);
            }
            else
            {
                return obj.gameObject;
            }
        }
        return null;
    }
    #endregion

    #region Free For All

    /// <summary>
    /// winnerIndex is zero-based, so adding 1 picks the splash; for example, index 2 uses
    /// "WinnerP3".
    /// </summary>
    public void FFAWin(int winnerIndex)
    {
        DisplayScreenPrompt("WinnerP" + (winnerIndex + 1), "announce_goodwin");
        SpecialMode = false;
        Invoke("MissionComplete", 3.2f);
    }

    void FreeForAll() { FreeForAll(false); }

    /// <summary>
    /// Needs more than one player unless forced; then every player counts as a target.
    /// </summary>
    void FreeForAll(bool force = false)
    {
        if (PlayerCount > 1 || force)
        {
            intervalManager.WipeAllEnemies();
            FriendlyFireEnabled = true;
            FreeForAllMode = true;
            DisplayScreenPrompt("LetOffSomeSteam", "announce_letoffsomesteam");
            FFATargetCount = PlayerCount;
        }
    }
    #endregion

    #region Evil Events
    /// <summary>
    /// Online games never get a special event. With several local players, traitor and free-for-all
    /// each have a 5 in 100 chance to be added, and the enemy wipe has 50 in 100 at any player
    /// count. One option is then picked evenly from those added. A single player therefore gets a
    /// wipe half the time and nothing otherwise. Returns whether an event was started.
    /// </summary>
    public bool CalculateBetrayalOrFFA()
    {
        List<string> options = new List<string>();

        if (CentralHQ.IsOnlineGame)
        {
            return false;
        }

        if (PlayerCount > 1)
        {
            if (UnityEngine.Random.Range(0, 100) < 5)
            {
                options.Add("TraitorMode");
            }
            if (UnityEngine.Random.Range(0, 100) < 5)
            {
                options.Add("FreeForAll");
            }
        }
        if (UnityEngine.Random.Range(0, 100) < 50)
        {
            options.Add("EnemyWipe");
        }

        if (options.Count > 0)
        {
            SpecialMode = true;
            // For example, if both traitor and wipe were added, each has a one-in-two chance here.
            string result = options[UnityEngine.Random.Range(0, options.Count)];
            if (result == "EnemyWipe")
            {
                StartCoroutine(EnemyWipe());
            }
            else
            {
                // Traitor and free-for-all start after 4 seconds, the same delay EnemyWipe waits
                // at its start.
                Invoke(result, 4.0f);
            }
            // The warning voice plays at once, with no splash.
            DisplayScreenPrompt(string.Empty, "announce_danger");
            return true;
        }
        return false;
    }


    #endregion
    #region Network Functions

    public void BroadcastOnlinePlayerJoin(SteamID changedID)
    {

    }

    /// <summary>
    /// Update calls this every 1.5 seconds while the list is not empty. ulong.Parse throws on a
    /// string that is not a decimal number.
    /// </summary>
    void PingHotJoinClient()
    {
        for (int i = 0; i < nwJoinClients.Count; i++)
        {
            Debug.Log("Pinging " + nwJoinClients[i]);
            NetworkHQ.instance.SendToUser(new SteamID(ulong.Parse(nwJoinClients[i])), ELobbyPacketType.InitialCommunication, true);
        }
    }

    #endregion
    
    #region Level Generation

    /// <summary>
    /// Creates the level generator only on the first call. Later calls only reapply the background
    /// colour and the ocean setting.
    /// </summary>
    public void SpawnGenerator()
    {
        if (levelGen == null)
        {
            levelGen = (LevelGeneratorV4)Instantiate(Resources.Load("Prefabs/LevelGeneration/_LevelGenerator", typeof(LevelGeneratorV4)));
        }
        SetWorldColour();

        if (_oceanObject != null)
        {
            // The ocean object is shown only for the Coastal theme.
            if ((CentralHQ.WorldTheme) == ETheme.Coastal)
            {
                _oceanObject.SetActive(true);
            }
            else
            {
                _oceanObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Themes not listed keep the camera's current background colour.
    /// </summary>
    void SetWorldColour()
    {
        switch (CentralHQ.WorldTheme)
        {
            case ETheme.Jungle: GameCamera.camera.backgroundColor = new Color(66f / 255f, 51f / 255f, 51f / 255f); break;
            case ETheme.Coastal: GameCamera.camera.backgroundColor = new Color(100f / 255f, 223f / 255f, 229f / 255f); break;
            case ETheme.Gameshow: GameCamera.camera.backgroundColor = new Color(40f / 255f, 36f / 255f, 25f / 255f); break;
            case ETheme.Ghosts: GameCamera.camera.backgroundColor = new Color(16f / 255f, 12f / 255f, 32f / 255f); break;
            case ETheme.Foundry: GameCamera.camera.backgroundColor = new Color(55f / 255f, 51f / 255f, 59f / 255f); break;
        }
    }


    #endregion

    #region Spawning Management
    /// <summary>
    /// Converts the given world position to tile coordinates, moves it 3 to 6 tiles in a random
    /// direction on each axis, and respawns every dead player at that tile's world position. For
    /// example, tile (40, 20) with rolls of +4 and -3 respawns players at tile (44, 17).
    /// </summary>
    public void RespawnDeadPlayers(Vector3 centrePos)
    {
        centrePos.x = (int)(centrePos.x / Tile.TILE_SIZE);
        centrePos.y = (int)(centrePos.y / Tile.TILE_SIZE);
        // Range(0, 10) < 5 is true for 0 to 4, so each sign is an even coin flip.
        centrePos.x += UnityEngine.Random.Range(3, 7) * ((UnityEngine.Random.Range(0, 10) < 5) ? -1 : 1);
        centrePos.y += UnityEngine.Random.Range(3, 7) * ((UnityEngine.Random.Range(0, 10) < 5) ? -1 : 1);
        for (int i = 0; i < 4; i++)
        {
            if (PlayerList[i] != null && PlayerList[i].PawnState == EPawnState.Dead)
            {
                Debug.Log("Found dead player, respawning");
                PlayerList[i].Respawn(centrePos * Tile.TILE_SIZE);
            }
        }
    }
    #endregion
    #region Gameplay Functions
    //Network Code



    public void ReceivedNetworkResults(string resultParams)
    {
        // Reuses the splash already on screen if there is one; otherwise it spawns a completion
        // splash to show the host's results.
        if (_missionSplash == null)
        {
            GameObject complete = (GameObject)Instantiate(_missionCompletePrefab);
            _missionSplash = complete.GetComponent<MissionStatusSplash>();
        }
        _missionSplash.DisplayNetworkMissionResults(resultParams);
    }

    public void PauseGame(params object[] pauseParams)
    {
    }

    /// <summary>
    /// Clears the pause and removes the menu. Only a host that resumes on its own tells the
    /// clients, so a resume that came from the network is not sent back.
    /// </summary>
    public void ResumeGame(bool bFromNetwork = false)
    {
        GamePaused = false;
        if (_pauseMenu.gameObject != null)
        {
            Destroy(_pauseMenu.gameObject);
        }
        if (!bFromNetwork && CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.SignalResumeGameplay);
        }
    }

    LevelGeneratorV4.NeighborDirection[,] currentTileMap;
    #endregion
    /// <summary>
    /// Stored for GetPlacedTilesInRadius, which reads it by tile coordinate.
    /// </summary>
    public void SetTileMap(LevelGeneratorV4.NeighborDirection[,] map)
    {
        currentTileMap = map;
    }

    /// <summary>
    /// The splash check stops a second call from running the ending twice, and special mode blocks
    /// the ending while an event runs.
    /// </summary>
    public void ShowMissionCompleteDisplay()
    {
        if (_missionCompleteSplash == null && !SpecialMode)
        {
            StartCoroutine(PlayCompleteDialogue());
        }
    }

    /// <summary>
    /// Locks controls and plays the ending conversation for the stage, waiting on
    /// bPlayingConversation after each one. Boss stages use the BOSSWIN scene, with Foundry also
    /// playing the game outro afterwards; other stages use OUTRO. Then the win sound plays, music
    /// stops and time returns to normal speed. After one second the completion splash is created.
    /// </summary>
    IEnumerator PlayCompleteDialogue()
    {
        ControlsLocked = true;
        if (CentralHQ.WorldStage == EWorldStage.StageBoss)
        {
            // Conversation paths join the enum names; for example, Coastal and StageBoss give
            // "Conversation/Scene/Coastal_StageBoss_BOSSWIN".
            StartCoroutine(PlayConversation("Conversation/Scene/" + CentralHQ.WorldTheme + "_" + CentralHQ.WorldStage + "_BOSSWIN"));
            if (CentralHQ.WorldTheme == ETheme.Foundry)
            {
                // Waits for the first conversation to finish before starting the second, because
                // both use the same flag.
                while (bPlayingConversation) { yield return null; }
                StartCoroutine(PlayConversation("Conversation/Scene/Game_Outro"));
                while (bPlayingConversation) { yield return null; }
            }
        }
        else
        {
            StartCoroutine(PlayConversation("Conversation/Scene/" + CentralHQ.WorldTheme + "_" + CentralHQ.WorldStage + "_OUTRO"));
        }
        while (bPlayingConversation) { yield return null; }
        
        MasterAudio.PlaySound("level_win");

        StopAllMusic();
        // The outro in Update leaves time stopped before calling MissionComplete, and the scaled
        // wait below would never end at speed 0.
        Time.timeScale = 1;
        yield return new WaitForSeconds(1.0f);
        
        _missionCompleteSplash = (GameObject)Instantiate(_missionCompletePrefab);
        _missionSplash = _missionCompleteSplash.GetComponent<MissionStatusSplash>();
    }

    /// <summary>
    /// Shows the large completion text. It shrinks from scale 7 while fading in, snaps to scale 1
    /// with an explosion sound once it drops to 2, holds for 2 seconds, then fades out.
    /// </summary>
    IEnumerator MissionCompleteSlam()
    {
        tk2dTextMesh _slamObject = GameObject.Find("objSlam").GetComponent<tk2dTextMesh>();
        _slamObject.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1200);
        Color fadeColour = _slamObject.color;
        Color fadeColour2 = _slamObject.color2;
        Vector3 slamSize = Vector3.one * 4;

        fadeColour.a = 0;
        _slamObject.gameObject.SetActive(true);
        _slamObject.color = fadeColour;
        float scale = 7f;
        while (scale > 2f)
        {
            // Each frame closes deltaTime × 24 of the gap to 0.5, so the shrink speed follows the
            // current time scale.
            scale = Mathf.Lerp(scale, 0.5f, Time.deltaTime * 4f * 6f);
            // Aiming the alpha above 1 keeps the fade from slowing down near full opacity; after
            // the loop it is set to exactly 1.
            fadeColour.a = Mathf.Lerp(fadeColour.a, 1.25f, Time.deltaTime * 4f * 3f);
            fadeColour2.a = fadeColour.a;

            if (scale <= 2f)
            {
                MasterAudio.PlaySound("rpg_explode");
                scale = 1;
            }

            slamSize.x = scale;
            slamSize.y = scale;

            _slamObject.transform.localScale = slamSize;
            _slamObject.color = fadeColour;
            _slamObject.color2 = fadeColour2;
            yield return null;
        }
        fadeColour.a = 1;
        _slamObject.color = fadeColour;
        _slamObject.color2 = fadeColour2;

        MasterAudio.PlaySound("announce_mission_complete");
        yield return new WaitForSeconds(2.0f);

        while (fadeColour.a > 0)
        {
            // Fades at 8 units per second, so a full fade takes 0.125 seconds of scaled time.
            fadeColour.a -= Time.deltaTime * 4f * 2f;
            fadeColour2.a = fadeColour.a;
            if (fadeColour.a <= 0)
            {
                fadeColour.a = 0;
            }
            fadeColour2.a = fadeColour.a;

            _slamObject.color = fadeColour;
            _slamObject.color2 = fadeColour2;
            yield return null;
        }
    }

    public void NetworkWeaponSelection()
    {
    }

    /// <summary>
    /// Offline, the completion display runs here. Online, only the host runs it and tells the
    /// clients; a client calling this does nothing.
    /// </summary>
    public void MissionComplete()
    {
        int pl = CentralHQ.IsOnlineGame ? NetworkHQ.PlayerCount : PlayerCount;

        MissionOutro = false;

        if (CentralHQ.GameConnectionType != EGameConnection.Online)
        {
            ShowMissionCompleteDisplay();
        }
        else
        {
            if (NetworkHQ.IsHost)
            {
                ShowMissionCompleteDisplay();
                NetworkHQ.instance.SendToClients(EGameplayPacketType.MissionComplete);
            }
        }
    }

    /// <summary>
    /// Only x and y are copied, so z keeps its value.
    /// </summary>
    public static void SetSpawnBase(Vector2 basePos)
    {
        playerSpawnBase.x = basePos.x;
        playerSpawnBase.y = basePos.y;
    }

    public void PrepareGame(EJoinState[] states, int[] chars, string worldTheme)
    {
        joinStates = states;
        charChoices = chars;
    }

	/// <summary>
	/// GameOver is set at once, so MissionFailed ignores further calls while the routine runs.
	/// </summary>
	public void ShowMissionFailedDisplay()
    {
        StartCoroutine(MissionFailedRoutine());
        GameOver = true;
    }

    /// <summary>
    /// Boss stages play a failure conversation first; other stages go straight to the lose sound
    /// and the failure splash.
    /// </summary>
    IEnumerator MissionFailedRoutine()
    {
        ControlsLocked = true;
        if (CentralHQ.WorldStage == EWorldStage.StageBoss)
        {
            StartCoroutine(PlayConversation("Conversation/Scene/" + CentralHQ.WorldTheme + "_" + CentralHQ.WorldStage + "_BOSSFAILED"));
        }
        while (bPlayingConversation) { yield return null; }
        
        MasterAudio.PlaySound("level_lose");
        StopAllMusic();
        GameObject failed = (GameObject)Instantiate(_missionFailedPrefab);
        _missionSplash = failed.GetComponent<MissionStatusSplash>();
    }

    /// <summary>
    /// Runs once per game over. Online, only the host shows the failure and tells the clients.
    /// </summary>
    public void MissionFailed()
    {
        if (!GameOver)
        {
            if (CentralHQ.GameConnectionType != EGameConnection.Online)
            {
                ShowMissionFailedDisplay();
            }
            else
            {
                if (NetworkHQ.IsHost)
                {
                    ShowMissionFailedDisplay();
                    NetworkHQ.instance.SendToClients(EGameplayPacketType.MissionFailed);
                }
            }
        }
    }

    /// <summary>
    /// Lets a controller place itself in its slot; the array is created in Start.
    /// </summary>
    public static void RegisterPlayerController(PlayerController reference, int controllerIndex)
    {
        PlayerList[controllerIndex] = reference;
    }

    /// <summary>
    /// Offline with no join states, slot 0 is forced in as the only player. The level build is then
    /// delayed by 0.3 seconds through PlayTheDragonFlute.
    /// </summary>
    public void SpawnPlayers()
    {
        if (joinStates == null && CentralHQ.GameConnectionType != EGameConnection.Online)
        {
            Debug.Log("No joinstates LOL - Forcing Single Player with PlayerConfig [0]");
            joinStates = new EJoinState[4];
            charChoices = new int[4];
            joinStates[0] = EJoinState.LockedIn;
        }
        StageTransition = false;
        Invoke("PlayTheDragonFlute", 0.3f);
    }

    /// <summary>
    /// Online, the theme and stage are refreshed from the host data first so the generator uses the
    /// host's settings. The level is then built from the data string.
    /// </summary>
    public void GenerateClientLevel(string data)
    {
        Debug.Log("Received call to generate client level");
        if (CentralHQ.GameConnectionType == EGameConnection.Online)
        {
            CentralHQ.ActiveTFHostData.Update();
            CentralHQ.WorldTheme = (ETheme)CentralHQ.ActiveTFHostData.LevelTheme;
            CentralHQ.WorldStage = (EWorldStage)CentralHQ.ActiveTFHostData.LevelStage;

            
        }
        SpawnGenerator();
        levelGen.EverybodyDoTheDinosaur(data);
    }

    /// <summary>
    /// Online, refreshes the theme and stage from the host data. The generator is created if
    /// missing, or spawned again after a network restart, and is then asked to build the level for
    /// the current stage and theme.
    /// </summary>
    void PlayTheDragonFlute()
    {
        if (CentralHQ.GameConnectionType == EGameConnection.Online)
        {
            CentralHQ.ActiveTFHostData.Update();
            CentralHQ.WorldTheme = (ETheme)CentralHQ.ActiveTFHostData.LevelTheme;
            CentralHQ.WorldStage = (EWorldStage)CentralHQ.ActiveTFHostData.LevelStage;
        }
        if (NetworkRestart)
        {
            SpawnGenerator();
            NetworkRestart = false;
        }
        if (levelGen == null)
        {
            SpawnGenerator();
        }
        levelGen.LetsGoPowerRangersDooDooDooDooDoo(CentralHQ.WorldStage, CentralHQ.WorldTheme);
    }

    /// <summary>
    /// The first call starts a 3 second burst. A call during a burst only resets the timer to 3, so
    /// the running coroutine lasts longer and no second one starts.
    /// </summary>
    public void TriggerTotalProtonicReversal()
    {
        // The exact comparison works because counting 3.0 down by 0.25 lands on 0 with no float
        // error.
        if (_protonicExplosionTimer == 0)
        {
            MasterAudio.PlaySound("napsack_crossed");
           
            _protonicExplosionTimer = 3.0f;
            StartCoroutine(SomeTitCrossedTheBeams());
        }
        else
        {
            _protonicExplosionTimer = 3.0f;
        }
        
    }

    /// <summary>
    /// On each 0.25 second tick, an even roll from 0 to 9 (5 of 10 values) sets off an explosion at
    /// a random point on screen. An odd roll teleports one enemy next to the camera's tile. A burst
    /// that is not extended runs for 12 ticks.
    /// </summary>
    IEnumerator SomeTitCrossedTheBeams()
    {
        while (_protonicExplosionTimer > 0.0f)
        {

            _protonicExplosionTimer -= 0.25f;

            if (UnityEngine.Random.Range(0, 10) % 2 == 0)
            {
                Vector3 pos = GameCamera.RandomOnScreenPosition();
                MasterAudio.PlaySound3DAtVector3AndForget("rpg_explode", pos);
                ExplosionCollider eC = (ExplosionCollider)Instantiate(eCollider, pos, Quaternion.identity);
                eC.DoExplosion();
            }
            else
            {

                // Adding half a tile before dividing rounds to the nearest tile for positive
                // positions; for example, 2.6 tiles becomes tile 3.
                int x = (int)((GameCamera.transform.position.x + (Tile.TILE_SIZE / 2)) / Tile.TILE_SIZE);
                int y = (int)((GameCamera.transform.position.y + (Tile.TILE_SIZE / 2)) / Tile.TILE_SIZE);
                intervalManager.TeleportEnemy(x, y, false, 8, 1);
            }

            yield return new WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Stops the main playlist, the ambient playlist and all three music layers.
    /// </summary>
    public static void StopAllMusic()
    {
        MasterAudio.StopPlaylist("_TangoMusicPlaylistController");
        MasterAudio.StopPlaylist("_AmbientMusicController");
        MasterAudio.StopPlaylist("CommandoA");
        MasterAudio.StopPlaylist("CommandoB");
        MasterAudio.StopPlaylist("CommandoC");
    }

    /// <summary>
    /// Also stores the structure as ActiveLevelSettings. The cap table is indexed by player count
    /// minus one, with lobby players counted online, so 3 players read entry 2. At least one player
    /// is required.
    /// </summary>
    void CalculateEnemyCap()
    {
        GameplayLevelStructure enemyBalance = GameplayMgr.GetStructureForCurrentLevel(false);
        ActiveLevelSettings = enemyBalance;

        CurrentEnemyCap = enemyBalance.EnemyCaps[(CentralHQ.IsOnlineGame ? NetworkHQ.PlayerCount : PlayerCount) - 1];
        DebugCap = CurrentEnemyCap;
    }

    /// <summary>
    /// Runs offline only, so online games leave JoinUI empty. Slots 0 and 1 sit at the top and
    /// slots 2 and 3 at the bottom, with even slots on the left.
    /// </summary>
    void CreateJoinPrompt(int i)
    {
        if (!CentralHQ.IsOnlineGame)
        {
            JoinPrompt jp = (JoinPrompt)Instantiate(Resources.Load("Prefabs/UI/JoinPrompt", typeof(JoinPrompt)));
            jp.transform.parent = GameCamera._uiObject.transform;
            JoinUI[i] = jp;
            switch (i)
            {
                case 0:
                    {
                        jp.transform.localPosition = new Vector3(-8.35f, 5.99f, -0.02f);
                        break;
                    }
                case 1:
                    {
                        jp.transform.localPosition = new Vector3(6.16f, 5.99f, -0.02f);
                        break;
                    }
                case 2:
                    {
                        jp.transform.localPosition = new Vector3(-8.35f, -3.81f, -0.02f);
                        break;
                    }
                case 3:
                    {
                        jp.transform.localPosition = new Vector3(6.16f, -3.81f, -0.02f);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Runs once the level is in place. It offsets the spawn base, attaches the HQ object to the
    /// camera, places the camera and resets the special modes. Online, it only tells the network
    /// the map is ready. Offline, it places players, either carrying existing ones over in a stage
    /// transition or spawning new ones from the join states. It then resets the camera's players,
    /// sets the enemy cap and starts StartGame.
    /// </summary>
    public void FinishGameSpawn()
    {
        if (CentralHQ.WorldStage == EWorldStage.StageOne)
        {
            // Starting a new world resets tracking for that achievement.
            GameSettings.Achievements.bTrackingForCheevo12Healing = false;
        }
        Debug.Log("Generating Spawn Positions");
        // Moves the base 5.5 tiles along each axis from the position set by SetSpawnBase.
        playerSpawnBase.x += Tile.TILE_SIZE * 5.5f;
        playerSpawnBase.y += Tile.TILE_SIZE * 5.5f;
        
        // The HQ object becomes a child of the camera so it follows the view.
        CentralHQ.hqInstance.transform.parent = GameCamera.transform;
        CentralHQ.hqInstance.transform.localPosition = new Vector3(0, 0, 59.99998f);

        GameCamera.StartingPosition(playerSpawnBase);

        // The enemy count starts from zero for the new level.
        intervalManager.ActiveEnemyCount = 0;


        Debug.Log("Resetting toggles");
        DoubleCrossMode = false;
        FreeForAllMode = false;
        FriendlyFireEnabled = false;
        GameActive = false;
        Debug.Log("Preparing Music");
        MasterAudio.StopPlaylist("_TangoMusicPlaylistController");

        // The online branch returns here and skips the player placement, camera reset, enemy cap
        // and StartGame below; NWStartGame provides another way to start StartGame.
        if (CentralHQ.GameConnectionType == EGameConnection.Online)
        {
            NetworkHQ.instance.MapLoadedAndReady(steamSDK.User.GetSteamID());
            GameplayLevelStructure enemyBalance = GameplayMgr.GetStructureForCurrentLevel(false);
            ActiveLevelSettings = enemyBalance;
            return;
        }
        else
        {
            Debug.Log("Cleaning up previous Join Prompts");
            // Prompts for slots that joined mid-game are kept; all others are destroyed and
            // recreated below.
            for (int i = 0; i < 4; i++)
            {
                if (JoinUI[i] != null && !_activeJoins[i])
                {
                    Destroy(JoinUI[i].gameObject);
                }
            }

            // Recounted below from the players actually placed.
            PlayerCount = 0;

            if (StageTransition) //Continue on with our weapons
            {
                Debug.Log("Finishing Stage Transition");
                // Carried-over players stand 3.75 tiles from the base: slot 0 below it, 1 above, 2
                // to the left and 3 to the right.
                for (int i = 0; i < PlayerList.Length; i++)
                {
                    CreateJoinPrompt(i);
                    if (PlayerList[i] != null)
                    {
                        Vector3 targetPos = playerSpawnBase;
                        switch (i)
                        {
                            case 0:
                                {
                                    targetPos.y -= Tile.TILE_SIZE * 3.75f;
                                    break;
                                }
                            case 1:
                                {
                                    targetPos.y += Tile.TILE_SIZE * 3.75f;
                                    break;
                                }
                            case 2:
                                {
                                    targetPos.x -= Tile.TILE_SIZE * 3.75f;
                                    break;
                                }
                            case 3:
                                {
                                    targetPos.x += Tile.TILE_SIZE * 3.75f;
                                    break;
                                }
                        }
                        Debug.Log("Activating Player [" + i + "]");
                        PlayerUI[i].gameObject.SetActive(true);
                        PlayerCount++;
                        // NewRound moves the existing player to its spot instead of spawning a new
                        // one.
                        PlayerList[i].NewRound(targetPos);
                        if (!CentralHQ.IsOnlineGame)
                        {
                            JoinUI[i].gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        PlayerUI[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                Debug.Log("Not a stage transition - Spawning players");
                AlivePlayers = 0;
                // Counts the locked-in slots; for example, LockedIn, Inactive, LockedIn, Inactive
                // gives 2.
                PlayerCount = joinStates.Where(p => p == EJoinState.LockedIn).ToArray().Length;
                for (int i = 0; i < 4; i++)
                {
                    CreateJoinPrompt(i);
                    if (joinStates[i] == EJoinState.LockedIn)
                    {
                        Debug.Log("--- player " + i + " ---");
                        Vector3 targetPos = playerSpawnBase;
                        // New players stand 1.5 tiles from the base, with the same direction per
                        // slot as above.
                        switch (i)
                        {
                            case 0:
                                {
                                    targetPos.y -= Tile.TILE_SIZE * 1.5f;
                                    break;
                                }
                            case 1:
                                {
                                    targetPos.y += Tile.TILE_SIZE * 1.5f;
                                    break;
                                }
                            case 2:
                                {
                                    targetPos.x -= Tile.TILE_SIZE * 1.5f;
                                    break;
                                }
                            case 3:
                                {
                                    targetPos.x += Tile.TILE_SIZE * 1.5f;
                                    break;
                                }
                        }
                        Debug.Log("Activating Player UI...");
                        PlayerUI[i].gameObject.SetActive(true);
                        Debug.Log("Creating Player...");
                        PlayerController pc = (PlayerController)Instantiate(PlayerPrefab, targetPos, Quaternion.identity);
                        pc.SetController(i);
                        Debug.Log("Applying Config...");
                        
                        // The three weapon choices are copied into a new array in slot order.
                        pc.ApplyConfig(
                            charChoices[i],
                            new int[]
                                    {
                                        weaponChoices[i, 0],
                                        weaponChoices[i, 1],
                                        weaponChoices[i, 2]
                                    }, charChoices[i] > 5);

                        PlayerList[i] = pc;

                        AlivePlayers++;
                        // Kept hidden until ShowAllPlayers or EnablePlayersAndGameplay makes them
                        // visible.
                        pc.SetVisible(false);
                        if (!CentralHQ.IsOnlineGame)
                        {
                            JoinUI[i].gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        PlayerUI[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        Debug.Log("Preparing Camera...");
        GameCamera.ResetPlayers();

        Debug.Log("Preparing Enemy Caps...");
        // Needs the PlayerCount set above, because the cap table is indexed by it.
        CalculateEnemyCap();
        
        Debug.Log("Ready to go. Triggering StartGame...");
        StartCoroutine(StartGame());
    }

    /// <summary>
    /// Shows every player that has a slot.
    /// </summary>
    void ShowAllPlayers()
    {
        for (int i = 0; i < 4; i++)
        {
            if (PlayerList[i] != null)
            {
                PlayerList[i].SetVisible(true);
            }
        }
    }

    /// <summary>
    /// Starts the same StartGame coroutine for callers outside this script.
    /// </summary>
    public void NWStartGame()
    {
        StartCoroutine(StartGame());
    }

    /// <summary>
    /// Stopping the manager and clearing the flag ends any wait on the conversation. Setting
    /// _bSkipSequence also stops the three-part intro loop in StartGame.
    /// </summary>
    public void NwSkipConversation()
    {
        _conversationManager.ForceStop();
        _bSkipSequence = true;
        bPlayingConversation = false;
    }

    /// <summary>
    /// Passes completion of the current conversation on to the manager.
    /// </summary>
    public void NwConversationComplete()
    {
        _conversationManager.ConversationComplete();
    }

    /// <summary>
    /// Loads the conversation and hides the game UI, then waits one frame before polling the
    /// manager's flag every frame. Offline or on the host, the skip button ends the whole
    /// conversation, and a host also tells the clients. bPlayingConversation is cleared when the
    /// manager stops.
    /// </summary>
    IEnumerator PlayConversation(string dialogue, bool preventEndBlur = false)
    {
        bPlayingConversation = true;
        _conversationManager.ExtLoadConversation(dialogue, preventEndBlur);
        GameCamera._uiObject.SetActive(false);
        yield return 0;
        while (_conversationManager.bPlayingConversation)
        {
            if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost || !CentralHQ.IsOnlineGame)
            {
                if (CentralHQ.SystemInput.GetButtonDown("SkipEntireConversation"))
                {
                    if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
                    {
                        NetworkHQ.instance.SendToClients(EGameplayPacketType.SkipEntireConversation, "intro");
                    }
                    NwSkipConversation();
                }
            }
            yield return 0;
        }
        bPlayingConversation = false;
    }

    /// <summary>
    /// Stops the ambient loop of every theme before StartGame plays the new one.
    /// </summary>
    void StopAllEnvironment()
    {
        MasterAudio.StopAllOfSound("island_enviroment");
        MasterAudio.StopAllOfSound("jungle_enviroment");
        MasterAudio.StopAllOfSound("ghost_enviroment");
        MasterAudio.StopAllOfSound("gameshow_environment");
        MasterAudio.StopAllOfSound("robo_environment");
    }

    /// <summary>
    /// Prepares and opens a stage. It waits for a key press offline, plays the intro conversations,
    /// unlocks controls, and sets the music, the boss or objective display and the ambient sound.
    /// Offline non-boss stages then freeze time under an intro banner that Update dismisses; online
    /// play starts at once.
    /// </summary>
    public IEnumerator StartGame()
    {
        bStartingGame = true;
        Debug.Log("Hiding Prompt and preparing for start game");
        if (lblObjectivesHeader == null)
        {
            lblObjectivesHeader = GameObject.Find("lblObjectivesHeader").GetComponent<tk2dTextMesh>();
        }
        ControlsLocked = true;
        _bSkipSequence = false;
        // Number of frames between toggles of the flashing start label.
        int flashTicker = 30;
        SetWorldColour();

        if (CentralHQ.WorldTheme == ETheme.Ghosts && CentralHQ.WorldStage == EWorldStage.StageBoss)
        {
            // On the ghost boss stage, the boss is spawned here, before the start prompt, and only
            // offline or on the host. The label shows a wait message for 1.5 seconds and is then
            // restored.
            if (CentralHQ.OfflineOrOnlineAndHost) intervalManager.SpawnGhostBoss();
            _startGameLabel.renderer.enabled = true;
            string previousLabel = _startGameLabel.GetComponent<tk2dTextMesh>().text;
            _startGameLabel.GetComponent<tk2dTextMesh>().text = "Preparing...";
            yield return new WaitForSeconds(1.5f);
            _startGameLabel.GetComponent<tk2dTextMesh>().text = previousLabel;
        }

        //Flash the start label until any key is pressed
        while (!Input.anyKey && !CentralHQ.IsOnlineGame)
        {
            // The label toggles every 30 frames until any key is down; online play skips this
            // wait.
            flashTicker--;
            if (flashTicker == 0)
            {
                _startGameLabel.renderer.enabled = !_startGameLabel.renderer.enabled;
                flashTicker = 30;
            }
            yield return 0;
        }

        MasterAudio.StopPlaylist("_TangoMusicPlaylistController");
        // The start label is hidden and the loading prompt cleared before any conversation plays.
        _startGameLabel.renderer.enabled = false;
        GameCamera.HideLoadingPrompt();

        if (CentralHQ.WorldTheme == ETheme.Ghosts && CentralHQ.WorldStage == EWorldStage.StageBoss)
        {
            ((BossOldRamishar)FindObjectOfType(typeof(BossOldRamishar))).ActivateBoss();
        }

        // Coastal stage one plays three intro parts in turn, with all but the last passing
        // preventEndBlur as true. Setting _bSkipSequence through NwSkipConversation ends the
        // remaining parts.
        if (CentralHQ.WorldTheme == ETheme.Coastal && CentralHQ.WorldStage == EWorldStage.StageOne)
        {
            for (int i = 1; i <= 3 && !_bSkipSequence; i++)
            {
                // For the first part the path is "Conversation/Scene/Coastal_StageOne_INTRO1".
                StartCoroutine(PlayConversation("Conversation/Scene/" + CentralHQ.WorldTheme + "_" + CentralHQ.WorldStage + "_INTRO" + i, i < 3));
                while (bPlayingConversation)
                {
                    // This check stops only the current part, so the loop still moves on to the
                    // next part.
                    if (CentralHQ.SystemInput.GetButtonDown("SkipEntireConversation"))
                    {
                        _conversationManager.ForceStop();
                        bPlayingConversation = false;
                    }
                    yield return null;
                }
            }
        }
        else
        {
            StartCoroutine(PlayConversation("Conversation/Scene/" + CentralHQ.WorldTheme + "_" + CentralHQ.WorldStage + "_INTRO"));
            // Online, if the first lobby member is no longer the recorded host, the player leaves
            // the lobby and returns to the search scene.
            while (bPlayingConversation)
            {
                //Host has left the lobby - return to the search screen
                if (CentralHQ.IsOnlineGame && steamSDK.Matchmaking.GetLobbyMemberByIndex(NetworkHQ.ActiveLobbyRef, 0) != NetworkHQ.instance.GetHost() && !Application.isLoadingLevel)
                {
                    NetworkHQ.CurrentGameID = string.Empty;
                    NetworkHQ.InLobby = false;
                    steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
                    Application.LoadLevel("NetworkSearchGame");
                }
                yield return null;
            }
        }

        _conversationManager.HideBGFade();
        // Controls unlock only after the intro, and from here Update can accept the banner
        // dismiss.
        ControlsLocked = false;
        CanStartGame = true;
        ObjectiveManager.Reset();
        GameCamera._uiObject.SetActive(true);
        Time.timeScale = 1;
        bConfirmed = false;

        // Themes not listed keep the prefix from the previous stage.
        switch (CentralHQ.WorldTheme)
        {
            case ETheme.Coastal: musicPrefix = "commando"; break;
            case ETheme.Jungle: musicPrefix = "predator"; break;
            case ETheme.Gameshow: musicPrefix = "running_man"; break;
            case ETheme.Ghosts: musicPrefix = "ghoul_squad"; break;
            case ETheme.Foundry: musicPrefix = "robo"; break;
        }

        // Read once here so that the jungle ambient sound can match the weather.
        string effect = GameCamera.WeatherEffects();

        if (CentralHQ.WorldStage == EWorldStage.StageBoss)
        {
            bConfirmed = true;
            GameActive = true;
            ShowAllPlayers();
            // The current random seed is passed to the interval manager as the boss session.
            IntervalManager.instance.BossSession = UnityEngine.Random.seed;
            // Bosses are spawned here only offline or on the host.
            if (CentralHQ.OfflineOrOnlineAndHost)
            {
                switch (CentralHQ.WorldTheme)
                {
                    case ETheme.Coastal:
                        {
                            intervalManager.SpawnGordon();
                            break;
                        }
                    case ETheme.Jungle:
                        {
                            intervalManager.SpawnYatcha();
                            break;
                        }
                    case ETheme.Gameshow:
                        {
                            intervalManager.SpawnStalkerBoss();
                            intervalManager.LetHerRip();
                            intervalManager.TriggerStalkerCheck();
                            break;
                        }
                    case ETheme.Foundry:
                        {
                            intervalManager.SpawnArbyter();
                            break;
                        }
                }
            }
            MasterAudio.PlaySound("announce_boss_fight");
            SetBossDisplay();
            StartBossMusic();
        }
        else
        {
            SetObejctiveDisplay();
            StartAllLayers();
        }

        // Old loops are stopped first so only one ambient sound plays.
        StopAllEnvironment();
        switch (CentralHQ.WorldTheme)
        {
            case ETheme.Jungle:
                {
                    if (effect == "rain")
                    {
                        MasterAudio.PlaySound("jungle_enviroment_rain");
                    }
                    else
                    {
                        MasterAudio.PlaySound("jungle_enviroment");
                    }
                    break;
                }
            case ETheme.Coastal: MasterAudio.PlaySound("island_enviroment"); break;
            case ETheme.Gameshow: MasterAudio.PlaySound("gameshow_environment"); break;
            case ETheme.Ghosts: MasterAudio.PlaySound("ghost_enviroment"); break;
            case ETheme.Foundry: MasterAudio.PlaySound("robo_environment"); break;
        }

        // Shows the current objective count, with mode-specific text during special events.
        SetObjectiveCount(ObjectiveManager.ObjectivesRemaining);

        if (CentralHQ.GameConnectionType != EGameConnection.Online)
        {
            if (CentralHQ.WorldStage != EWorldStage.StageBoss)
            {
                // The banner sits 2 units above the camera centre at z -5. Time then stops until
                // Update sees the start or select button.
                GameObject banner = (GameObject)Instantiate(Resources.Load("Prefabs/UI/MissionIntroBanner", typeof(GameObject)));
                Vector3 newPos = GameCamera.transform.position;
                newPos.z = -5f;
                newPos.y += 2f;
                banner.transform.position = newPos;
                _missionIntroPrompt = banner.gameObject;
                PlayAnnounce();
                Time.timeScale = 0;
            }
        }
        else
        {
            // Online there is no banner; the enemy spawner and gameplay start straight away.
            intervalManager.StartIntervalManager();
            intervalManager.LetHerRip();
            GameActive = true;
            ShowAllPlayers();
            Time.timeScale = 1;
            PlayAnnounce();
        }

        bStartingGame = false;
        // Reset at the start of each stage for achievement tracking.
        GameSettings.Achievements.firstWeaponUsedInLevel = string.Empty;
    }

    void PlayAnnounce()
    {
        switch (CentralHQ.WorldTheme)
        {
            case ETheme.Jungle: MasterAudio.PlaySound("announce_op_dutch_courage"); break;
            case ETheme.Coastal: MasterAudio.PlaySound("announce_op_sea_shell"); break;
            case ETheme.Gameshow: MasterAudio.PlaySound("announce_killionaire"); break;
            case ETheme.Ghosts: MasterAudio.PlaySound("announce_ghoul_squad"); break;
            case ETheme.Foundry: MasterAudio.PlaySound("announce_getready"); break;
        }
    }

    /// <summary>
    /// Each frame, offline play first waits for the intro banner to be dismissed. Otherwise, while
    /// the game is active, it times the mission, checks for completion, handles joins or network
    /// pings, and steps the completion outro.
    /// </summary>
    void Update()
    {
        DifficultyScalarPublic = DifficultyScalar;
       
        if (CentralHQ.GameConnectionType != EGameConnection.Online && !bConfirmed && CanStartGame)
        {
            //Wait for button, dismiss, start.
            if (_systemInput.GetButtonDown("StartGame") || _systemInput.GetButtonDown("SelectOption"))
            {
                // Dismissing the banner removes it, tells the camera to track objectives and
                // restarts time.
                bConfirmed = true;
                Destroy(_missionIntroPrompt.gameObject);
                GameCamera.TrackObjectives();
                Time.timeScale = 1;
            }
        }
        else if (GameActive)
        {
            _missionDuration += Time.deltaTime;

            // Debug shortcut: in debug mode, F5 ends the stage and reloads it through
            // LoadNextWorldStage in restart mode.
            if (GameSettings.DebugMode && Input.GetKeyDown(KeyCode.F5))
            {
                GameOver = true;
                GameActive = false;
                CentralHQ.hqInstance.transform.parent = null;
                Time.timeScale = 1.0f;
                UICamera.SetActive(true);
                LoadNextWorldStage(true);
                return;
            }

            // A non-boss stage is done once no enemies are active and all objectives are complete,
            // outside friendly-fire modes; the flag makes this fire only once.
            if (CentralHQ.WorldStage != EWorldStage.StageBoss && !bPromptShown && !FriendlyFireEnabled && (intervalManager.ActiveEnemyCount <= 0 && ObjectiveManager.ObjectivesComplete))
            {
                bPromptShown = true;

                // Online, or with no recorded last kill, the mission completes at once. Otherwise
                // time freezes with the camera zoomed on the last enemy killed, and the outro
                // begins.
                if (CentralHQ.GameConnectionType == EGameConnection.Online || LastEnemyKilled == null)
                {
                    MissionComplete();
                    return;
                }
                else
                {
                    bSpeedUp = false;
                    Time.timeScale = 0;
                    GameCamera.SetCameraZoom(1.3f);
                    GameCamera.ScreenShake(0);
                    GameCamera.FocusOnObject(LastEnemyKilled.gameObject, true);
                    MissionOutro = true;

                    if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
                    {
                        NetworkHQ.instance.SendToClients(EGameplayPacketType.FocusOutroOnObject, LastEnemyKilled.UniqueID);
                    }
                }

            }

            if (!CentralHQ.IsOnlineGame)
            {
                //Can people still join?
                for (int i = 0; i < 4; i++)
                {
                    // A controller whose slot is not locked in joins by pressing select. The slot
                    // is locked, its join prompt hidden, and a join handler placed in that slot's
                    // corner.
                    if (joinStates[i] != EJoinState.LockedIn)
                    {
                        if (CentralHQ.AllPlayerInputs[i].GetButtonDown("SelectOption"))
                        {
                            joinStates[i] = EJoinState.LockedIn;
                            JoinUIHandler jui = (JoinUIHandler)Instantiate(Resources.Load("Prefabs/UI/JoinUIObject", typeof(JoinUIHandler)));
                            _activeJoins[i] = true;
                            jui.transform.parent = GameCamera._uiObject.transform;
                            JoinUI[i].gameObject.SetActive(false);
                            switch (i)
                            {
                                case 0:
                                    {
                                        jui.transform.localPosition = new Vector3(-7.68f, 4.966f, -0.02f);
                                        break;
                                    }
                                case 1:
                                    {
                                        jui.transform.localPosition = new Vector3(7.568f, 4.966f, -0.02f);
                                        break;
                                    }
                                case 2:
                                    {
                                        jui.transform.localPosition = new Vector3(-7.68f, -3.7146f, -0.02f);
                                        break;
                                    }
                                case 3:
                                    {
                                        jui.transform.localPosition = new Vector3(7.568f, -3.7146f, -0.02f);
                                        break;
                                    }
                            }
                            jui.InitJoinHandler(i);
                        }
                    }
                }
            }
            else
            {
                // Pings go out only while clients are waiting to hot join.
                if (nwJoinClients.Count > 0)
                {
                    _pingTimer -= Time.deltaTime;
                    if (_pingTimer <= 0f)
                    {
                        _pingTimer = 1.5f;
                        PingHotJoinClient();
                    }
                }
            }
  
            if (MissionOutro)
            {
                switch (_outroStage)
                {
                    // Time is stopped here, so deltaTime is zero and this step counts frames
                    // instead. After 45 frames the slam text starts and time runs at quarter
                    // speed.
                    case 0:
                        {
                            _outroTimer += 1;
                            if (_outroTimer == 45)
                            {
                                _outroTimer = 0.0f;
                                _outroStage++;
                                StartCoroutine(MissionCompleteSlam());

                                Time.timeScale = 0.25f;
                            }
                            break;
                        }
                    // At quarter speed, 0.5 seconds of scaled time is 2 real seconds. After that,
                    // zoom and speed return to normal and the camera releases its focus.
                    case 1:
                        {
                            _outroTimer += Time.deltaTime;

                            if (_outroTimer >= 0.5f)
                            {
                                _outroTimer = 0;

                                GameCamera.SetCameraZoom(1.0f);

                                _outroStage++;
                                Time.timeScale = 1.0f;
                                GameCamera.BreakFocus();
                            }
                            break;
                        }
                    // After 2 more seconds time stops again, any special mode ends,
                    // MissionComplete runs and the outro resets for next time.
                    case 2:
                        {
                            _outroTimer += Time.deltaTime;
                            if (_outroTimer >= 2.0f)
                            {
                                Time.timeScale = 0f;

                                if (SpecialMode)
                                {
                                    SpecialMode = false;
                                   
                                    BonusModeActive = false;
                                }

                                MissionComplete();
                                _outroTimer = 0;
                                _outroStage = 0;
                                MissionOutro = false;
                            }
                            break;
						}
                }
            }
           
        }
    }


    /// <summary>
    /// Skips 40 in 100 calls (rolls 0 to 39). Otherwise it records the tile and places a debris
    /// sprite there with one of three alpha levels. On the host it also sends the tile, type and
    /// alpha step to clients, so NwCreateDebris can make a matching sprite. Dictionary.Add throws
    /// if the tile already has debris.
    /// </summary>
    public void AddDebris(Vector2 keyPos, int type, float zPos)
    {
        if (UnityEngine.Random.Range(0, 100) < 40)
        {
            return;
        }

        if (DebrisMap == null)
        {
            DebrisMap = new Dictionary<Vector2, int>();
        }

        DebrisMap.Add(keyPos, type);

        //normalise
        zPos = (keyPos.y * Tile.TILE_SIZE - Tile.TILE_SIZE) * 0.05f + 0.27f;

        // The integer Range gives 1, 2 or 3, so alpha is 0.33, 0.66 or 0.99.
        float alphaKey = UnityEngine.Random.Range(1, 4);

        tk2dSprite debris = (tk2dSprite)Instantiate(DebrisPrefab, new Vector3(keyPos.x * Tile.TILE_SIZE, keyPos.y * Tile.TILE_SIZE, zPos), Quaternion.identity);

        debris.color = new Color(1f, 1f, 1f, alphaKey * 0.33f);

        debris.transform.parent = GameObject.Find("MapParent").transform;
       
        if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.DebrisCreated, keyPos.x, keyPos.y, type, alphaKey);
        }
    }

    /// <summary>
    /// Client copy of AddDebris without the random skip, using the host's alpha step.
    /// </summary>
    public void NwCreateDebris(Vector2 keyPos, int type, int alphaKey)
    {
        if (DebrisMap == null)
        {
            DebrisMap = new Dictionary<Vector2, int>();
        }

        DebrisMap.Add(keyPos, type);
        float zPos = (keyPos.y * Tile.TILE_SIZE - Tile.TILE_SIZE) * 0.05f + 0.27f;
        tk2dSprite debris = (tk2dSprite)Instantiate(DebrisPrefab, new Vector3(keyPos.x * Tile.TILE_SIZE, keyPos.y * Tile.TILE_SIZE, zPos), Quaternion.identity);

        debris.color = new Color(1f, 1f, 1f, alphaKey * 0.33f);

        debris.transform.parent = GameObject.Find("MapParent").transform;
    }

    /// <summary>
    /// Removes, in place, every tile in the list that is not walkable or is a wall, and returns the
    /// same list. Coordinates are truncated to ints and must lie inside the path map.
    /// </summary>
    public List<Vector2> GetSolidTiles(List<Vector2> input)
    {
        input.RemoveAll(x => (_pathFinder.parentPathMap[(int)x.x, (int)x.y] & PathFinderFlag.Walkable) == 0 || ((_pathFinder.parentPathMap[(int)x.x, (int)x.y] & PathFinderFlag.Wall) != 0));
        return input;
    }

    /// <summary>
    /// Scans a square that runs from x - radius to x + radius - 1 on each axis; for x = 10 and
    /// radius 2 that is columns 8 to 11. Tiles outside 0 to 567 are skipped. A tile counts if it is
    /// TilePlaced, or any value other than None without the Wall flag. SetTileMap must have been
    /// called first.
    /// </summary>
    public List<Vector2> GetPlacedTilesInRadius(int x, int y, int radius)
    {
        List<Vector2> targetKeys = new List<Vector2>();

        for (int i = x - radius; i < x + radius; i++)
        {
            for (int j = y - radius; j < y + radius; j++)
            {
                if (i < 0 || j < 0 || j >= 568 || i >= 568)
                    continue;

                if (currentTileMap[i, j] == LevelGeneratorV4.NeighborDirection.TilePlaced || ((currentTileMap[i, j] != LevelGeneratorV4.NeighborDirection.None) && ((currentTileMap[i, j] & LevelGeneratorV4.NeighborDirection.Wall) == 0)))
                {
                    targetKeys.Add(new Vector2(i, j));
                }
            }
        }
        return targetKeys;
    }

    /// <summary>
    /// Plays the theme's boss track on the main playlist and records boss music as active.
    /// </summary>
    public void StartBossMusic()
    {
        switch (CentralHQ.WorldTheme)
        {
            case ETheme.Coastal: MasterAudio.TriggerPlaylistClip("_TangoMusicPlaylistController", "commando_boss"); break;
            case ETheme.Jungle: MasterAudio.TriggerPlaylistClip("_TangoMusicPlaylistController", "predator_boss"); break;
            case ETheme.Gameshow: MasterAudio.TriggerPlaylistClip("_TangoMusicPlaylistController", "running_man_boss"); break;
            case ETheme.Ghosts: MasterAudio.TriggerPlaylistClip("_TangoMusicPlaylistController", "ghoul_squad_boss"); break;
            case ETheme.Foundry: MasterAudio.TriggerPlaylistClip("_TangoMusicPlaylistController", "robo_boss"); break;
        }
        CentralHQ.ActiveBGMusic = "BossMusic";
    }

    /// <summary>
    /// Stops all music, then starts layer A and adds layers by objectives left: 2 left adds B, and
    /// 1 left adds B and C. With 3 or more objectives, or none, only A plays.
    /// </summary>
    public void StartAllLayers()
    {
        StopAllMusic();
        CentralHQ.ActiveBGMusic = "GameMusic";
        MasterAudio.TriggerPlaylistClip("CommandoA", musicPrefix + "_a");
        if (ObjectiveManager.ObjectivesRemaining < 3)
        {
            switch (ObjectiveManager.ObjectivesRemaining)
            {
                case 1:
                    {
                        MasterAudio.TriggerPlaylistClip("CommandoB", musicPrefix + "_b");
                        MasterAudio.TriggerPlaylistClip("CommandoC", musicPrefix + "_c");
                        break;
                    }
                case 2:
                    {
                        MasterAudio.TriggerPlaylistClip("CommandoB", musicPrefix + "_b");
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Adds one layer per call: B when 3 objectives remain and C when 2 remain; other counts change
    /// nothing.
    /// </summary>
    public void PlayNextLayer()
    {
        switch (ObjectiveManager.ObjectivesRemaining)
        {
            case 3:
                {
                    MasterAudio.TriggerPlaylistClip("CommandoB", musicPrefix + "_b");
                    break;
                }
            case 2:
                {
                    MasterAudio.TriggerPlaylistClip("CommandoC", musicPrefix + "_c");
                    break;
                }
        }
    }

    #region Scores
    /// <summary>
    /// The label shows the running total, but the host sends only the added amount to clients.
    /// </summary>
    public void AddScore(int score)
    {
        _currentScore += score;

        ScoreText.text = _currentScore.ToString();
        // Commit applies the new text to the tk2d mesh.
        ScoreText.Commit();
        if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.GameScoreUpdate, score);
        }
    }

    public void ResetObjLabel()
    {
        if (lblObjectivesHeader != null)
        {
            lblObjectivesHeader.text = "Objectives Remaining";
        }
    }

    private bool _bSkipSequence = false;
	public static int RunningScoreTotal;
    public static int LevelsComplete;

    /// <summary>
    /// Special modes replace the header and hide the number. Otherwise the header text comes from
    /// the language table with the count appended, using a different entry once no objectives
    /// remain, and the count is stored.
    /// </summary>
    public void SetObjectiveCount(int newCount)
    {
        if (lblObjectivesHeader == null)
        {
            lblObjectivesHeader = GameObject.Find("lblObjectivesHeader").GetComponent<tk2dTextMesh>();
        }

        if (DoubleCrossMode)
        {
            lblObjectivesHeader.text = "Double Cross! Kill the traitor amongst you!";
            ObjectiveText.renderer.enabled = false;
        }
        else if (FreeForAllMode)
        {
            lblObjectivesHeader.text = "Let off some steam! Last man standing!";
            ObjectiveText.renderer.enabled = false;
        }
        else
        {
            if (ObjectiveManager.ObjectivesRemaining == 0)
            {
                lblObjectivesHeader.text = GameSettings.Languages.GetLanguageForKey(971) + " ^cff3f " + newCount;
                _objectivesRemaining = newCount;
            }
            else
            {
                lblObjectivesHeader.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 970) + " ^cf33f " + newCount;
                _objectivesRemaining = newCount;
            }
        }
    }
    #endregion

    /// <summary>
    /// Takes off 25 points per whole second and divides by a thousand. For example, 50000 points in
    /// 125.7 seconds gives (50000 - 3125) / 1000 = 46.875. The subtraction is done in integers and
    /// the division in floats.
    /// </summary>
    public float CalculateFinalScore()
    {
        _decadesOfRelevance = (_currentScore - (25 * (int)_missionDuration)) / 1000.0f;
        Debug.Log("FINAL SCORE: " + _decadesOfRelevance + " DECADES OF RELEVANCE");
        return _decadesOfRelevance;
    }


    public void SaveLog()
    {

    }

    /// <summary>
    /// Resets the run state for a restart with the level count at zero. Only the online host then
    /// signals clients, soft-resets the network, removes the map and rebuilds the level for the
    /// current stage.
    /// </summary>
    public void NetworkRestartGame()
    {
        GameCamera.ResetTracking();
        bPromptShown = false;
        GameCamera.ShowLoadingPrompt("N/A");
        LevelsComplete = 0;
        GameActive = false;
        DifficultyScalar = 1.0f;
        Time.timeScale = 1;
        GameCamera.ShowLoadingPrompt("N/A");
        ObjectiveManager.Reset();
        if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.SignalWorldTransition, (int)CentralHQ.WorldTheme, (int)CentralHQ.WorldStage);
            NetworkHQ.instance.SoftReset();
            StageTransition = true;
            Destroy(GameObject.Find("MapParent"));
            
            levelGen.LetsGoPowerRangersDooDooDooDooDoo(CentralHQ.WorldStage, CentralHQ.WorldTheme);
        }
    }

    /// <summary>
    /// Resets and saves achievement tracking and returns time, difficulty and audio to normal. It
    /// undoes the HQ parenting from FinishGameSpawn, then leaves the online game or loads the main
    /// menu.
    /// </summary>
    public void QuitFromPauseMenu()
    {
        GameSettings.Achievements.Reset();
        GameSettings.Achievements.Save();
        MasterAudio.PlaySound("menu_cancel");
        Time.timeScale = 1;
        CentralHQ.hqInstance.transform.parent = null;
        DifficultyScalar = 1.0f;
        StopAllMusic();
        GamePaused = false;
        MasterAudio.StopAllOfSound("radioguy_call");
        MasterAudio.StopAllOfSound("radiomast_alarm");
        MasterAudio.StopAllOfSound("king_predator_move");
        if (CentralHQ.GameConnectionType == EGameConnection.Online)
        {
            NetworkLeaveGame();
        }
        else
        {
            Application.LoadLevel("MainMenu");
        }
    }

    /// <summary>
    /// Leaves the lobby, marks no lobby as active, stops music, clears the network lobby state and
    /// loads the search scene.
    /// </summary>
    public void NetworkLeaveGame()
    {
        steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
        CentralHQ.SteamActiveLobby = SteamID.Invalid;

        CentralHQ.KillAllBGM();

        NetworkHQ.InLobby = false;
        NetworkHQ.CurrentGameID = string.Empty;

        Application.LoadLevel("NetworkSearchGame");
    }

    /// <summary>
    /// Shows the boss bar at full width in place of the objective panel.
    /// </summary>
    public void SetBossDisplay()
    {
        _bossUI.SetActive(true);
        _objectiveUI.SetActive(false);
        _bossUIHP.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Picks the boss name for the theme from the language table; the Gameshow theme shows no name.
    /// </summary>
    public void SetBossNameAndSeed(int seed)
    {
        switch (CentralHQ.WorldTheme)
        {
            case ETheme.Coastal: _bossUIName.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2270); break;
            case ETheme.Jungle: _bossUIName.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2280); break;
            case ETheme.Gameshow: _bossUIName.text = string.Empty; break;
            case ETheme.Ghosts: _bossUIName.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2340); break;
            case ETheme.Foundry: _bossUIName.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2350); break;
        }
    }

    /// <summary>
    /// The bar width is the health fraction; for example, 250 of 1000 gives 0.25. The name is
    /// looked up only when the key differs from the last one.
    /// </summary>
    public void SetBossHPBar(float newHealth, float maxHealth, int bossKeyID = -1)
    {
        Vector3 localScale = Vector3.one;

        localScale.x = newHealth / maxHealth;

        _bossUIHP.transform.localScale = localScale;

        if (bossKeyID != lastBossKeyID)
        {
            _bossUIName.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, bossKeyID);
        }

        if (Application.isEditor)
        {
            _bossUIName.text += " (Seed: " + BossLevelSeed + ")";
        }

        lastBossKeyID = bossKeyID;
    }

    public void HideBossDisplay()
    {
        _bossUI.SetActive(false);
    }

    public void SetObejctiveDisplay()
    {
        _objectiveUI.SetActive(true);
        _bossUI.SetActive(false);
    }

    /// <summary>
    /// Called after the weapon select screen. Clearing StageTransition and destroying the old
    /// players makes the next FinishGameSpawn spawn new players from the updated choices. The level
    /// for the new world is then built.
    /// </summary>
    public void WeaponChoicesConfirmed()
    {
        StageTransition = false;
        Debug.Log("Weapon Choices confirmed, preparing next theme?");

        for (int i = 0; i < 4; i++)
        {
            if (PlayerList[i] != null)
            {
                Destroy(PlayerList[i].gameObject);
            }
        }
        Destroy(_weaponSelect);
        //Update weapon choices
        weaponChoices = CentralHQ.WeaponChoices;
        joinStates = CentralHQ.JoinStates;


        SpawnGenerator();

        levelGen.LetsGoPowerRangersDooDooDooDooDoo(CentralHQ.WorldStage, CentralHQ.WorldTheme);
    }


    /// <summary>
    /// Ends the current stage and loads the next one, or with bRestart loads the same one again. A
    /// boss win moves to the next world: offline that goes through weapon select first, and online
    /// the host sets the lobby data, signals clients and builds the level at once. Other stages
    /// move to the next stage and rebuild.
    /// </summary>
    public void LoadNextWorldStage(bool bRestart = false)
    {
        ETheme restrictedTheme = ETheme.Foundry;

        intervalManager.EnableStalkerSpawn = false;
        ConvManager.ForceStop();

        if (!bRestart)
        {
            // Finishing a Foundry stage while difficulty is above its starting value grants that
            // achievement once.
            if (CentralHQ.WorldTheme == restrictedTheme && DifficultyScalar > 1.0f && !GameSettings.Achievements.GetAchievement(eAchievementID.ONLY_IN_RERUN))
            {
                GameSettings.Achievements.SetAchievement(eAchievementID.ONLY_IN_RERUN);
            }
        }
        MissionFinished = false;
        GameCamera.ResetTracking();
        bPromptShown = false;
        GameCamera.ShowLoadingPrompt("N/A");
        if (!bRestart)
        {
            LevelsComplete += 1;
        }
        GameActive = false;
        GameOver = false;
        // Enemies, objectives and the enemy cap are reset before the map is destroyed.
        intervalManager.ResetManager();
        ObjectiveManager.Reset();
        CalculateEnemyCap();

        StageTransition = true;
        Destroy(GameObject.Find("MapParent"));

        // Every boss in the scene is destroyed as well.
        EnemyBoss[] boss = FindObjectsOfType<EnemyBoss>();
        foreach (EnemyBoss eb in boss)
        {
            Destroy(eb.gameObject);
        }

        if (!bRestart)
        {
            if (CentralHQ.WorldStage == EWorldStage.StageBoss)
            //Loading next world
            {
                // The next theme is the next enum value modulo 5, except Foundry, which always
                // goes to Coastal. For example, a theme with value 1 becomes 2, and the modulo
                // wraps 4 to 0.
                int newTheme = (int)CentralHQ.WorldTheme;

                if (CentralHQ.WorldTheme == restrictedTheme)
                {
                    CentralHQ.WorldTheme = ETheme.Coastal;
                }
                else
                {
                    newTheme += 1;
                    newTheme %= 5;

                    CentralHQ.WorldTheme = (ETheme)newTheme;
                }
                CentralHQ.WorldStage = EWorldStage.StageOne;
                if (CentralHQ.WorldTheme == ETheme.Coastal)
                {
                    // Each arrival at Coastal adds 0.2, so the second loop runs at 1.2 and the
                    // third at 1.4.
                    DifficultyScalar += 0.2f;
                }

                if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
                {
                    // Lobby data is written as decimal strings of the enum values.
                    steamSDK.Matchmaking.SetLobbyData(activeLobby, "LevelTheme", string.Empty + (int)CentralHQ.WorldTheme);
                    steamSDK.Matchmaking.SetLobbyData(activeLobby, "LevelStage", string.Empty + (int)CentralHQ.WorldStage);
                    NetworkHQ.instance.SendToClients(EGameplayPacketType.SignalWorldTransition);
                    NetworkHQ.instance.SoftReset();
                    SpawnGenerator();
                    levelGen.LetsGoPowerRangersDooDooDooDooDoo(CentralHQ.WorldStage, CentralHQ.WorldTheme);
                    return;
                }
                else
                {
                    // Offline, the weapon select screen takes over, and WeaponChoicesConfirmed
                    // continues the load.
                    HideBossDisplay(); //release existing display - recreate later
                    _weaponSelect = (GameObject)Instantiate((GameObject)Resources.Load("Prefabs/UI/_weaponSelectManager", typeof(GameObject)));
                    return;
                }
            }
            else
            {
                // Moves to the next stage value within the same theme.
                CentralHQ.WorldStage = (EWorldStage)((int)CentralHQ.WorldStage + 1);
            }
        }

        StageTransition = true;

        Time.timeScale = 1;


        GameCamera.ShowLoadingPrompt("N/A");

        if (CentralHQ.IsOnlineGame)
        {
            if (NetworkHQ.IsHost)
            {
                steamSDK.Matchmaking.SetLobbyData(activeLobby, "LevelTheme", string.Empty + (int)CentralHQ.WorldTheme);
                steamSDK.Matchmaking.SetLobbyData(activeLobby, "LevelStage", string.Empty + (int)CentralHQ.WorldStage);
                NetworkHQ.instance.SendToClients(EGameplayPacketType.SignalWorldTransition);
                NetworkHQ.instance.SoftReset();
                SpawnGenerator();
                levelGen.LetsGoPowerRangersDooDooDooDooDoo(CentralHQ.WorldStage, CentralHQ.WorldTheme);
            }
        }
        else
        {
            SpawnGenerator();
            levelGen.LetsGoPowerRangersDooDooDooDooDoo(CentralHQ.WorldStage, CentralHQ.WorldTheme);
        }
    }

    //PAUSE
    public void PauseGame(PlayerController instigator)
    {
        // Only one pause menu can be open at a time. The host pauses the game and tells clients, a
        // client opens its menu without setting GamePaused, and offline play simply pauses.
        if (_pauseMenu == null)
        {
            if (CentralHQ.IsOnlineGame)
            {
                if (NetworkHQ.IsHost)
                {
                    NetworkHQ.instance.SendToClients(EGameplayPacketType.SignalPauseGameplay);
                    GamePaused = true;
                    _pauseInstigator = instigator;
                    _pauseMenu = (PauseMenu)Instantiate(PauseMenuPrefab);
                    _pauseMenu.SetupPause(instigator);
                }
                else
                {
                    _pauseInstigator = instigator;
                    _pauseMenu = (PauseMenu)Instantiate(PauseMenuPrefab);
                    _pauseMenu.SetupPause(instigator);
                }
            }
            else
            {
                GamePaused = true;
                _pauseInstigator = instigator;
                _pauseMenu = (PauseMenu)Instantiate(PauseMenuPrefab);
                _pauseMenu.SetupPause(instigator);
            }
        }
    }

    /// <summary>
    /// A pause requested over the network is ignored if a menu is already open.
    /// </summary>
    public void NetworkPauseGame(SteamID instigator)
    {
        if (_pauseMenu == null)
        {
            GamePaused = true;
            _pauseMenu = (PauseMenu)Instantiate(PauseMenuPrefab);
            _pauseMenu.SetupPause(instigator);
        }
    }

    /// <summary>
    /// Makes the game active, starts the crowd checker, shows all players and releases enemies.
    /// Boss stages do not start the interval spawner.
    /// </summary>
    public void EnablePlayersAndGameplay()
    {
        if (CentralHQ.WorldStage != EWorldStage.StageBoss)
        {
            intervalManager.StartIntervalManager();
        }
        GameActive = true;
        StartCoroutine(CheerChecker());
        for (int i = 0; i < PlayerList.Length; i++)
        {
            if (PlayerList[i] != null)
            {
                PlayerList[i].SetVisible(true);
            }
        }

        intervalManager.LetHerRip();
        MasterAudio.PlaySound("announce_mission_start");
    }

    /// <summary>
    /// Network outro focus on the given enemy. This method and the next differ only in the numbers
    /// passed to FocusOnObject: 0.25 and 1.3 here, 1 and 1 below.
    /// </summary>
    public void NetworkMissionOutro(Enemy focus)
    {
        GameCamera.FocusOnObject(focus.gameObject, 0.25f, 1.3f);
    }

    public void NetworkMissioOutroSpeedUp(Enemy focus)
    {
        GameCamera.FocusOnObject(focus.gameObject, 1f, 1f);
    }

    /// <summary>
    /// Frees a slot that joined mid-game: it becomes inactive, its join prompt is shown again, and
    /// FinishGameSpawn no longer keeps that prompt.
    /// </summary>
    public void RemoveJoinLock(int i)
    {
        joinStates[i] = EJoinState.Inactive;
        JoinUI[i].gameObject.SetActive(true);
        _activeJoins[i] = false;
    }
}
