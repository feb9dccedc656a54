/*
 * Drives enemy and boss spawning for a level. Start registers the component with CentralHQ, builds
 * the stalker list and creates the spawn pools, and LetHerRip then turns spawning on and loads the
 * level's enemy permissions. On the host or offline, LateUpdate counts down a timer and asks the
 * game camera to spawn enemies. SpawnEnemyAtLocation picks a config, either given or drawn from
 * permissions filtered by the live per-type counts in _enemySpawnCaps, then builds the matching
 * prefab, tags some spawns as champions or item carriers and relays the spawn to clients.
 * RemoveEnemy and UpdateEnemyCaps recount those per-type numbers from _enemyList, and a coroutine
 * draws stalker bosses from a shared static list of five names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IntervalManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start. CanSpawnEnemy reads it, so that property needs Start to have run first.
    /// </summary>
    public static IntervalManager instance;
    private bool bSeedSet = false;
    public float MinimumIntervalTime;

    public float MaximumIntervalTime;

    public Enemy BaseEnemyPrefab;
    private bool bLimitToLevel = false;
    private bool _bSpawnStalkers = false;

    private bool bShowEnemySpawnList = false;
    private GameplayManager _gameplayManager;

    private GameplayLevelStructure _levelSettings;

    /// <summary>
    /// Toggles stalker boss generation on/off
    /// </summary>
    public bool EnableStalkerSpawn
    {
        get { return this._bSpawnStalkers; }
        set
        {
            this._bSpawnStalkers = value;
            if (!value)
            {
                // Turning stalker spawning off also stops every coroutine on this component, which
                // ends a running SpawnStalkerBoss loop.
                StopAllCoroutines();
            }
        }
    }

    private bool _bActive;

    private int _bossSession = 0;

    /// <summary>
    /// The ID of the current session of Boss battles, used to spot cases when one was meant to happen
    /// but the player was either a: dying or b: leaving the match.
    /// </summary>
    public int BossSession { get { return this._bossSession; } set { this._bossSession = value; } }
    private float _intervalTimer;
    /// <summary>
    /// Used both by the normal spawn countdown and by the bonus-mode recount in LateUpdate.
    /// </summary>
    internal float _spawnTimer;
    /// <summary>
    /// Holds the list of enemies currently active in the game.
    /// </summary>
    private List<GamePawn> _enemyList;
    public int _activeEnemyCount;
    private int MaxEnemies;

    /// <summary>
    /// Static property that tells us how many stalkers the player has defeated.
    /// </summary>
    public static int StalkersKilled = 0;

    /// <summary>
    /// The number of Stalkers we find ourselves having spawned already.
    /// </summary>
    public static int StalkersSpawned { get { return 5 - _remainingStalkers.Count; } }
    private float _breakTimer;

    private bool _bBreakActive;
    private int _waveCount;
    public Enemy PredatorPrefab;
    public Enemy GhostPrefab;
    public Enemy ZombiePrefab;
    public Enemy DronePrefab;


    public static bool CanSpawnEnemy
    {
        // SpecialOverride lifts the cap entirely; otherwise the live count must stay below
        // GameDirector.CurrentEnemyCap.
        get { return GameDirector.SpecialOverride || instance.ActiveEnemyCount < GameDirector.CurrentEnemyCap; }
    }


    /// <summary>
    /// Holds the count of enemies spawned in the current level.
    /// </summary>
    public int ActiveEnemyCount
    {
        get { return this._activeEnemyCount; }
        set
        {
            this._activeEnemyCount = value;

            // Clamped so that extra decrements never push the count below zero.
            if (this._activeEnemyCount < 0) this._activeEnemyCount = 0;
        }
    }

    /// <summary>
    /// Despite the name, each slot holds the current number of enemies of one config ID, indexed by
    /// EnemyConfigID. The array is 50 long, so config IDs must be below 50.
    /// </summary>
    private static int[] _enemySpawnCaps;
    /// <summary>
    /// Config IDs that passed the per-spawn chance roll in CalculateSpawnPool; the final pick is
    /// made from this list.
    /// </summary>
    private List<int> _enemySpawnPool;
    /// <summary>
    /// Level permissions that are allowed and still under their type cap; rebuilt before each
    /// random spawn.
    /// </summary>
    private List<EnemyPermissionData> _spawnPool;
    private int stalkerCount;
    public static int[] EnemyCaps
    {
        get { return _enemySpawnCaps; }
        set { _enemySpawnCaps = value; }
    }

    /// <summary>
    /// Returns the list of active enemies.
    /// </summary>
    public List<GamePawn> EnemyList { get { return this._enemyList; } }

    /// <summary>
    /// Holds the count of Predator class enemies in the map.
    /// </summary>
    public int ActiveHunterCount { get { return _predatorCount; } set { _predatorCount = value; } }

    private float _enemyUpdateTimer;

    public void RecycleEnemy(Enemy et)
    {
    }

    // Use this for initialization
    private void Start()
    {
        CentralHQ.Director = this;
        this._enemyList = new List<GamePawn>();
        this._intervalTimer = Random.Range(this.MinimumIntervalTime, this.MaximumIntervalTime);
        this._predatorCount = 0;
        // For example, a DifficultyScalar of 0.5 gives 30 + 15 = 45.
        this.MaxEnemies = 30 + (int)(GameDirector.DifficultyScalar * 30f);


        SetupStalkerList();

        this._enemySpawnPool = new List<int>();
        this._spawnPool = new List<EnemyPermissionData>();
        // Assigned only after the lists exist, so nothing that reads instance sees uninitialised
        // pools.
        instance = this;
        IntervalManager._enemySpawnCaps = new int[50];


    }

    /// <summary>
    /// Pre-spawns the specified enemy, to avoid skipped frames later on.
    /// </summary>
    public void ForcePreSpawn(int configChoice)
    {
        // Uses the same config-to-prefab mapping as SpawnEnemyAtLocation but does not add the
        // enemy to _enemyList or touch any counter.
        Enemy enemy = null;

        switch (configChoice)
        {
            case 6:
                enemy = (Enemy)Instantiate(this.PredatorPrefab);
                break;

            case 14:
            case 15:
            case 16:
                enemy = (Enemy)Instantiate(this.GhostPrefab);
                break;

            case 17:
            case 18:
            case 19:
                enemy = (Enemy)Instantiate(this.ZombiePrefab);
                break;

            case 25:
            case 26:
            case 27:
                enemy = (Enemy)Instantiate(this.DronePrefab);
                break;


            default:
                enemy = (Enemy)Instantiate(this.BaseEnemyPrefab);
                break;
        }

        enemy.SetConfigPreLoad(configChoice);
        // Parked at (-500, -500, -500) so the preloaded enemy stays out of the playable area.
        enemy.transform.position = Vector3.one * -500f;



    }

    private void OnGUI()
    {

        // Only draws the debug spawn panel when GameSettings.DebugMode is set.
        if (!GameSettings.DebugMode) return;

        GUI.Box(new Rect(0, Screen.height * 0.7f, Screen.width, Screen.height * 0.2f), string.Empty);
        GUILayout.BeginArea(new Rect(10, Screen.height * 0.71f, Screen.width - 10, Screen.height * 0.29f), string.Empty);

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Remove all enemies"))
        {
            this.WipeAllEnemies();
        }
        if (GUILayout.Button("Toggle Auto Spawning"))
        {
            this._bActive = !this._bActive;
        }
        GUILayout.EndHorizontal();

        GUILayout.Label("Active Enemy Count: " + this._activeEnemyCount);

        // Forced true on every frame, so the spawn list is always shown once level settings exist.
        bShowEnemySpawnList = true;
        int count = 0;

        if (bShowEnemySpawnList && _levelSettings != null)
        {

            bLimitToLevel = GUILayout.Toggle(bLimitToLevel, "Limit to level spawns");

            GUILayout.BeginHorizontal();
            int enemyConfigIndex = 0;
            if (bLimitToLevel)
            {
                foreach (EnemyPermissionData permission in _levelSettings.EnemyPermissions)
                {
                    if (permission.EnemyAllowedInLevel)
                    {
                        if (GUILayout.Button(CentralHQ.EnemyData[permission.EnemyConfigID].EnemyName))
                        {
                            ForceSpawn(permission.EnemyConfigID);
                        }

                    }
                }
            }
            else
            {
                foreach (EnemyConfig ec in CentralHQ.EnemyData)
                {
                    count++;
                    // Wraps the button row. Because count reaches 12 before the twelfth button is
                    // drawn, the first row holds 11 buttons and each later row holds 12.
                    if (count == 12)
                    {
                        count = 0;
                        GUILayout.EndHorizontal();
                        GUILayout.BeginHorizontal();
                    }
                    if (GUILayout.Button(ec.EnemyName, GUILayout.Width(120)))
                    {
                        // The button's position in CentralHQ.EnemyData is used as its config ID.
                        ForceSpawn(enemyConfigIndex);
                    }
                    enemyConfigIndex++;
                }
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndArea();
    }

    /// <summary>
    /// Locks off the interval manager for the co-op boss spawns. For host use only.
    /// </summary>
    public void CancelStalkerCheck()
    {
        this._bSpawnStalkers = false;
    }

    /// <summary>
    /// Spawns at the camera position with an explicit config, which bypasses the pool, the type
    /// caps and CanSpawnEnemy. The camera's z is replaced inside SpawnEnemyAtLocation.
    /// </summary>
    public Enemy ForceSpawn(int config)
    {
        Vector3 position = GameDirector.GameCamera.transform.position;
        Enemy enemy;
        this.SpawnEnemyAtLocation(position, out enemy, config, false);
        return enemy;
    }

    public void LetHerRip()
    {
        this._bActive = true;

        if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
        {
            // Online clients keep _bActive false, so only the host or an offline game runs the
            // LateUpdate spawner.
            this._bActive = false;
        }
        this._gameplayManager = GameDirector.GameplayMgr;
        this._levelSettings = this._gameplayManager.GetStructureForCurrentLevel(false);


        ChopperEnemy[] evilShit = (ChopperEnemy[])FindObjectsOfType(typeof(ChopperEnemy));

        // Live type counts are reset here, before the pool filter below reads them.
        _enemySpawnCaps = new int[50];
        GameDirector.ControlsLocked = false;
        this._spawnTimer = 2f;


        for (int i = 0; i < evilShit.Length; i++)
        {
            evilShit[i].InitialiseChopper();
        }

        _spawnPool.Clear();
        // With every count at zero, the cap test keeps only permissions whose EnemyTypeSpawnCap is
        // above zero, unless SpecialOverride is set.
        _spawnPool = _levelSettings.EnemyPermissions.Where(p => p.EnemyAllowedInLevel && (GameDirector.SpecialOverride || _enemySpawnCaps[p.EnemyConfigID] < p.EnemyTypeSpawnCap)).ToList();

    }

    public void UpdateEnemyCount()
    {
        Enemy[] enemies = FindObjectsOfType(typeof(Enemy)) as Enemy[];
        // Counts every living Enemy in the scene, not only those tracked in _enemyList.
        ActiveEnemyCount = enemies.Where(p => p.PawnState == EPawnState.Alive).Count();

        if (GameDirector.BonusModeActive)
        {
            GameDirector.instance.SetObjectiveCount(ActiveEnemyCount);
        }
    }

    public void StartIntervalManager()
    {
        if (CentralHQ.WorldTheme == ETheme.Gameshow && CentralHQ.WorldStage == EWorldStage.StageBoss)
        {
            return;
        }
        else if (CentralHQ.GameConnectionType == EGameConnection.Online)
        {
            if (NetworkHQ.IsHost)
            {
                // Random.Range with int arguments excludes the maximum, so this gives 25 to 34.
                // That value is then scaled and truncated; for example, 30 * 1.5 gives 45.
                this._waveCount = (int)(Random.Range(25, 35) * GameDirector.DifficultyScalar);
            }
        }
        else
        {
            this._waveCount = (int)(Random.Range(25, 35) * GameDirector.DifficultyScalar);
        }

    }

    #region Boss spawners

    /// <summary>
    /// A list holding the names of all the remaining stalker bosses for this run.
    /// </summary>
    private static List<string> _remainingStalkers;

    /// <summary>
    /// Resets the Stalkers list, allowing a player to spawn all 5 stalkers in a single session.
    /// </summary>
    private void SetupStalkerList()
    {
        // The list is static, so the reset is shared by every instance. It also clears
        // StalkersKilled, so a new session can spawn all five stalkers again.
        stalkerCount = 0;
        if (_remainingStalkers == null)
            _remainingStalkers = new List<string>();

        bSeedSet = false;
        IntervalManager.StalkersKilled = 0;
        _remainingStalkers.Clear();

        _remainingStalkers.Add("_Stalker_Shocker");
        _remainingStalkers.Add("_Stalker_Snowflake");
        _remainingStalkers.Add("_Stalker_Fahrenheit");
        _remainingStalkers.Add("_Stalker_Payne");
        _remainingStalkers.Add("_Stalker_Lockjaw");
    }
    #endregion


    #region Enemy Data Functions

    /// <summary>
    /// Empties the enemies list, cleaning the stage.
    /// </summary>
    public void ResetManager()
    {
        this.ActiveEnemyCount = 0;
        this.specialTickerCount = 0;
        this._predatorCount = 0;
        this.bMinibossEnabled = false;
        IntervalManager._enemySpawnCaps = new int[50];

        SetupStalkerList();
        for (int i = 0; i < this._enemyList.Count; i++)
        {
            if (_enemyList[i] != null)
                Destroy(this._enemyList[i].gameObject);
            }
        if (this._enemyList != null)
        {
            this._enemyList.Clear();
        }
        else
        {
            this._enemyList = new List<GamePawn>();
        }
    }

    public void SpawnGordon()
    {
        EnemyBoss gordon = (EnemyBoss)Instantiate(Resources.Load("Prefabs/Boss/_Gordon", typeof(EnemyBoss)));

        if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BossSpawned, "Gordon");
        }

        Vector3 spawnPos = GameDirector.playerSpawnBase;
        // Depth is taken from height. For example, a spawn base at y = 10 gives z = 0.5 - 0.25 =
        // 0.25.
        spawnPos.z = (spawnPos.y * 0.05f) - 0.25f;
        gordon.transform.position = spawnPos;
    }

    public void SpawnYatcha()
    {
        EnemyBoss yatcha = (EnemyBoss)Instantiate(Resources.Load("Prefabs/Boss/Boss_Yatcha", typeof(EnemyBoss)));

        if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BossSpawned, "Yatcha");
        }

        Vector3 spawnPos = GameDirector.playerSpawnBase;
        spawnPos.z = (spawnPos.y * 0.05f) - 0.25f;
        yatcha.transform.position = spawnPos;
    }

    public void TriggerStalkerCheck()
    {
        StartCoroutine(this.SpawnStalkerBoss());
    }

    /// <summary>
    /// Spawns a named stalker with an ID and position supplied from outside. It registers the boss
    /// in NetworkHQ.BossList but does not remove the name from _remainingStalkers.
    /// </summary>
    public void SpawnStalkerBoss(string forceStalkerName, string id, float x, float y)
    {
        this.stalkerCount++;

        EnemyBoss stalker = (EnemyBoss)Instantiate(Resources.Load("Prefabs/Boss/" + forceStalkerName, typeof(EnemyBoss)));
        stalker.UniqueID = id;
        NetworkHQ.BossList[stalker.UniqueID] = stalker;
        Vector3 spawnPos = new Vector3(x, y, 0f);
        spawnPos.z = (spawnPos.y * 0.05f) - 0.25f;
        stalker.SetNwSpawnPosition(spawnPos);
    }

    /// <summary>
    /// Spawns a random stalker boss, if allowed in the current level.
    /// </summary>
    public IEnumerator SpawnStalkerBoss()
    {
        // Each pass rolls 0 to 99 against a threshold set by how many stalkers remain: 5 gives
        // 100, 4 gives 80, 3 gives 70, 2 gives 30, 1 gives 15, and 0 gives 0. A successful roll
        // spawns one stalker and waits 25 seconds. A failed roll clears _bSpawnStalkers and the
        // loop ends. For example, with three left, rolls 0 to 69 spawn.
        this._bSpawnStalkers = true;

        int cacheSession = this._bossSession;


        while (GameDirector.GameActive && this._bSpawnStalkers && !GameDirector.GameOver)
        {
            while (GameDirector.GamePaused)
            {
                // While paused, the coroutine polls every half second before rolling.
                yield return new WaitForSeconds(0.5f);
            }

            // Reseeds Unity's global generator from the low 16 bits of the clock ticks, which
            // affects every later Random call in the game.
            Random.seed = (int)System.DateTime.Now.Ticks & 0xFFFF;

            this._bActive = true;
            int rand = Random.Range(0, 100);
            int capCheck = 0;

            switch (_remainingStalkers.Count)
            {
                case 5:
                    capCheck = 100;
                    break;

                case 4:
                    capCheck = 80;
                    break;

                case 3:
                    capCheck = 70;
                    break;

                case 2:
                    capCheck = 30;
                    break;

                case 1:
                    capCheck = 15;
                    break;
            }

            if (rand < capCheck)
            {
                // If BossSession changed after the coroutine started, a successful roll spawns
                // nothing, but the loop still waits and rolls again.
                if (cacheSession == this._bossSession && !GameDirector.GameOver)
                {
                    string bossRef = _remainingStalkers[Random.Range(0, _remainingStalkers.Count)];
                    _remainingStalkers.Remove(bossRef);
                    this.stalkerCount++;

                    EnemyBoss bossStalker = (EnemyBoss)Instantiate(Resources.Load("Prefabs/Boss/" + bossRef, typeof(EnemyBoss)));
                    if (CentralHQ.IsOnlineGame)
                    {
                        // Online IDs follow the registry size; for example, with two bosses
                        // already listed the new one becomes "B2".
                        bossStalker.UniqueID = "B" + NetworkHQ.BossList.Count;
                        NetworkHQ.BossList[bossStalker.UniqueID] = bossStalker;
                    }


                    Vector3 spawnPos = GameDirector.playerSpawnBase;
                    spawnPos.z = (spawnPos.y * 0.05f) - 0.25f;
                    bossStalker.transform.position = spawnPos;

                    if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
                    {
                        // The message carries the prefab name, unique ID and x/y position, which
                        // matches the parameters of the four-argument SpawnStalkerBoss overload.
                        NetworkHQ.instance.SendToClients(EGameplayPacketType.BossSpawned, "Stalker", bossRef, bossStalker.UniqueID, spawnPos.x, spawnPos.y);
                    }
                }
            }
            else
            {
                this._bSpawnStalkers = false;
                continue;
            }
            yield return new WaitForSeconds(25f);
        }
    }

    public void SpawnGhostBoss()
    {
        EnemyBoss ramishar = (EnemyBoss)Instantiate(Resources.Load("Prefabs/Boss/Boss_OldRamishar", typeof(EnemyBoss)));

        if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BossSpawned, "OldRamishar");
        }

        Vector3 spawnPos = GameDirector.playerSpawnBase;
        spawnPos.z = (spawnPos.y * 0.05f) - 0.25f;
        ramishar.transform.position = spawnPos;
    }

    public void SpawnArbyter()
    {
        EnemyBoss arby = (EnemyBoss)Instantiate(Resources.Load("Prefabs/Boss/Boss_Arbyter3000", typeof(EnemyBoss)));

        if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BossSpawned, "Arbyter");
        }

        Vector3 spawnPos = GameDirector.playerSpawnBase;
        spawnPos.z = (spawnPos.y * 0.05f) - 0.25f;
        arby.transform.position = spawnPos;
    }
    #endregion





    public void SpawnPredatorBoss()
    {
    }

    #region Enemy Spawn methods

    public void WipeAllEnemies()
    {
        foreach (GamePawn e in this._enemyList)
        {
            if (e != null)
                Destroy(e.gameObject);
        }

        // Choppers are cleared through the camera, since they are not kept in _enemyList.
        GameDirector.GameCamera.WipeChoppers();

        this._enemyList.Clear();
        // The live type counts and the active count are reset together with the list.
        _enemySpawnCaps = new int[50];
        this.ActiveEnemyCount = 0;
    }

    public void TeleportEnemy(int x, int y, bool increaseChampChance, float radius = 3f, int enemyCount = 4, PlayerController target = null, bool bZombies = false)
    {
        if (this._activeEnemyCount < GameDirector.CurrentEnemyCap || GameDirector.SpecialOverride)
        {
            // Grid coordinates are scaled by 0.64. For example, x = 10 and y = 5 give (6.4, 3.2,
            // 3.2 * 0.05 - 0.05 = 0.11).
            Vector3 playerPos = new Vector3(x * (64f / 100), y * (64f / 100), (y * (64f / 100)) * 0.05f - 0.05f);

            Vector2 clipping = new Vector2(1f, 1f);

            Enemy outEnemy;

            List<EnemySpawnLocation> validLocations = GameDirector.GameCamera.GetSpawnLocationsInRadiusFromLocation(playerPos, radius, clipping.x, radius);

            // Each attempt uses up one of the enemyCount tries even when no enemy is produced. The
            // loop also stops early once no locations are left.
            for (int i = 0; i < enemyCount && validLocations.Count > 0; i++)
            {
                int rollSpot = Random.Range(0, validLocations.Count);
                Vector3 spawnPos = new Vector3(validLocations[rollSpot].SpawnLocationX, validLocations[rollSpot].SpawnLocationY);

                // All three codes are negative and so take the random-pool path. A code of -3 also
                // drops configs below 17. The radio flag is false, so config 7 is excluded.
                this.SpawnEnemyAtLocation(spawnPos, out outEnemy, (bZombies) ? -3 : (target == null) ? -1 : -2, increaseChampChance, false);

                if (outEnemy != null)
                {
                    // A used location is removed only on success, so no two enemies from one call
                    // share a spot.
                    validLocations.RemoveAt(rollSpot);
                    Instantiate(ParticleManager.ParticleLibrary["Teleport_A"], spawnPos, Quaternion.identity);

                    if (target != null)
                    {
                        outEnemy.SetActiveAndTarget(target);
                        MasterAudio.PlaySound3DAtVector3AndForget("enemy_spawn", outEnemy.transform.position);
                    }
                }
            }
        }
    }

    public void UpdateEnemyCaps()
    {
        if (_levelSettings == null)
        {
            _levelSettings = GameDirector.GameplayMgr.GetStructureForCurrentLevel(false);
        }

        foreach (EnemyPermissionData permission in _levelSettings.EnemyPermissions)
        {
            if (permission.EnemyAllowedInLevel)
            {
                // Rebuilds each allowed type's live count from the living enemies in _enemyList.
                _enemySpawnCaps[permission.EnemyConfigID] = _enemyList.Where(p => p.PawnState == EPawnState.Alive && p.ConfigIndex == permission.EnemyConfigID).Count();
            }
        }
    }

    public void FillSpawnPool()
    {
        // Copies every pooled ID with no chance roll and no cap check.
        this._enemySpawnPool.Clear();

        foreach (EnemyPermissionData permission in _spawnPool)
        {
            this._enemySpawnPool.Add(permission.EnemyConfigID);
        }
    }

    public void CalculateSpawnPool()
    {
        this._enemySpawnPool.Clear();

        foreach (EnemyPermissionData permission in _spawnPool)
        {
            // Random.Range(0, 100) yields 0 to 99 and the test is <=, so a chance of 25 passes on
            // 26 of 100 rolls, and a chance of 0 still passes on a roll of 0.
            if (Random.Range(0, 100) <= permission.EnemyChanceToAddToPool)
            {
                if (_enemySpawnCaps[permission.EnemyConfigID] < permission.EnemyTypeSpawnCap)
                {
                    this._enemySpawnPool.Add(permission.EnemyConfigID);
                }
            }
        }
    }

    public void SpawnEnemyAtLocation(Vector3 location, out Enemy outEnemy, int enemyConfig = -1, bool incChamp = false, bool bEnableRadio = true)
    {
        int enemyToSpawn = 0;

        // A negative config means pick at random from the level pool. A non-negative config skips
        // all the checks below, including CanSpawnEnemy.
        if (enemyConfig < 0)
        {
            if (_levelSettings == null)
            {
                _levelSettings = GameDirector.GameplayMgr.GetStructureForCurrentLevel(false);
            }

            this._spawnPool.Clear();
            // Config 7 is allowed only when bEnableRadio is true, and types already at their cap
            // are filtered out unless SpecialOverride is set.
            _spawnPool = _levelSettings.EnemyPermissions.Where(p => p.EnemyAllowedInLevel && (p.EnemyConfigID == 7 ? bEnableRadio : true) && (GameDirector.SpecialOverride || _enemySpawnCaps[p.EnemyConfigID] < p.EnemyTypeSpawnCap)).ToList();


            if (enemyConfig == -3)
            {
                // The zombie request keeps only config IDs 17 and above.
                _spawnPool.RemoveAll(x => x.EnemyConfigID < 17);
            }

            CalculateSpawnPool();

            // Returns null with no counter changes when nothing is allowed, when the enemy cap is
            // reached, or when every chance roll failed.
            if (this._spawnPool.Count == 0)
            {
                outEnemy = null;
                return;
            }

            if (!CanSpawnEnemy)
            {
                outEnemy = null;
                return;
            }

            if (this._enemySpawnPool.Count == 0)
            {
                outEnemy = null;
                return;
            }

            enemyToSpawn = _enemySpawnPool[Random.Range(0, this._enemySpawnPool.Count)];
        }
        else
        {
            enemyToSpawn = enemyConfig;
        }

        // The type count, active count and spawn serial are raised before the prefab is
        // instantiated.
        _enemySpawnCaps[enemyToSpawn]++;
        this._activeEnemyCount++;
        this.enemySpawnedCount++;

        Enemy enemy;

        switch (enemyToSpawn)
        {
            case 6:
                enemy = (Enemy)Instantiate(this.PredatorPrefab);
                break;
            case 14:
            case 15:
            case 16:
                enemy = (Enemy)Instantiate(this.GhostPrefab);
                break;
            case 17:
            case 18:
            case 19:
                enemy = (Enemy)Instantiate(this.ZombiePrefab);
                break;
            case 25:
            case 26:
            case 27:
                enemy = (Enemy)Instantiate(this.DronePrefab);
                break;

            default:
                enemy = (Enemy)Instantiate(this.BaseEnemyPrefab);
                break;
        }

        this._enemyList.Add(enemy);

        Vector3 spawnPos = location;
        // Depth comes from the bottom of the sprite's renderer bounds times 0.05.
        spawnPos.z = enemy.renderer.bounds.min.y * 0.05f;
        enemy.transform.position = spawnPos;

        int frequencyBoss = 20;
        int transformThreshold = 10;
        int itemInterval = 8;



		if (CentralHQ.IsOnlineGame)
		{
	        // Online games tag specials twice as often and give the champion roll a lower
	        // threshold.
	        frequencyBoss = 10;
	        transformThreshold = 6;
	        itemInterval = 4;
		}

        specialTickerCount++;
        // Offline, every 20th spawn becomes a champion, and incChamp adds a 10-in-20 chance (6 in
        // 20 online). A champion gets no item, so spawn 40 is a champion while spawns 8, 16, 24
        // and 32 carry items.
        if ((specialTickerCount % frequencyBoss == 0) || (incChamp && Random.Range(0, 20) < transformThreshold))
        {
            enemy.FlagAsChampion();
        }
        else if (specialTickerCount % itemInterval == 0)
        {

            // The dice roll 0 to 4 gives cash 1 time in 5, medic 2 in 5 and supply 2 in 5.
            int dice = Random.Range(0, 5);
            switch (dice)
            {

                case 0: //Cash
                {
                    enemy.FlagAsCash();
                    break;
                }


                case 2:
                case 1:
                {
                    enemy.FlagAsMedic();
                    break;
                }

                case 3:
                case 4:
                {
                    enemy.FlagAsSupply();
                    break;
                }
            }
        }

        // The config is applied after the champion or item flag has been set.
        enemy.SetConfig(enemyToSpawn);

        // IDs follow the spawn serial; for example, the twelfth spawn becomes "E12".
        enemy.UniqueID = "E" + this.enemySpawnedCount;
        outEnemy = enemy;

        if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.AddEnemy(enemy, enemy.UniqueID);
            NetworkHQ.instance.SendToClients(EGameplayPacketType.EnemySpawned, spawnPos.x, spawnPos.y, enemyToSpawn, enemy.UniqueID,(int)enemy.EnemySubset,(int)enemy.EnemySpeciality);
        }
    }

    #endregion

    public void RemoveEnemy(Enemy reference)
    {
        if (this._enemyList.Contains(reference))
        {
            this._enemyList.Remove(reference);
        }

        // Entries whose objects were destroyed compare equal to null in Unity and are dropped
        // here.
        _enemyList.RemoveAll(x => x == null);


        // Recounts only the removed enemy's type, which frees one slot under that type's cap.
        _enemySpawnCaps[reference.ConfigIndex] = _enemyList.Where(p => p.PawnState == EPawnState.Alive && p.ConfigIndex == reference.ConfigIndex).Count();
    }

    private int enemySpawnedCount;

    /// <summary>
    /// Slider variable that acts as the enemy cap.
    /// </summary>
    public int EnemyCap;

    private int _predatorCount;
    private int _radioCount;
    private bool bMinibossEnabled = false;
    private float _miniBossTimer = 0f;
    private int specialTickerCount;


    private void LateUpdate()
    {
        // Only the host or an offline game drives spawning.
        if (CentralHQ.GameConnectionType == EGameConnection.Online && !NetworkHQ.IsHost)
        {
            return;
        }

        if (!this._bActive || !GameDirector.GameActive)
        {
            return;
        }

        // Spawning continues while objectives remain, or at any time on a boss stage.
        if (GameDirector.ObjectiveManager.ObjectivesRemaining > 0 || CentralHQ.WorldStage == EWorldStage.StageBoss)
        {
            if (this._spawnTimer <= 0f)
            {
                // Restarting at 1 second gives one spawn request per second.
                this._spawnTimer = 1f;
                if (CentralHQ.GameConnectionType == EGameConnection.Online)
                {
                    for (int i = 0; i < NetworkHQ.NetworkPlayers.Count; i++)
                    {
                        if (NetworkHQ.NetworkPlayers[i] != null)
                        {
                            // Online, enemies are spawned around the position of each connected
                            // player.
                            GameDirector.GameCamera.SpawnEnemiesNetwork(NetworkHQ.NetworkPlayers[i].transform.position);
                        }
                    }
                }
                else
                {
                    GameDirector.GameCamera.SpawnEnemies();
                }
            }
            else
            {
                this._spawnTimer -= Time.deltaTime;
            }
        }

        if (GameDirector.BonusModeActive)
        {
            // Bonus mode reuses _spawnTimer to refresh the enemy count and objective display.
            if (this._spawnTimer < 0)
            {
                this._spawnTimer = 1f;
                this.UpdateEnemyCount();
            }
            else
            {
                this._spawnTimer -= Time.deltaTime;
            }
        }

        if (this.bMinibossEnabled && this._predatorCount < 10)
        {
            // The countdown runs faster at higher difficulty, and it runs only while fewer than 10
            // predators are counted.
            this._miniBossTimer -= Time.deltaTime * GameDirector.DifficultyScalar;

            if (this._miniBossTimer <= 0f)
            {
                this._miniBossTimer = 5f;
                this.SpawnPredatorBoss();
            }
        }
    }
}
