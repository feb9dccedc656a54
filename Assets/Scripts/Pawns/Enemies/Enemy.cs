/*
 * Runs one enemy pawn: it loads the enemy's settings from a data table, picks and chases targets,
 * strafes and fires, can call in reinforcements, takes hits and burn damage over time, and plays
 * out death, drops and corpse clean-up. SetConfig (or SetConfigPreLoad, which only warms up
 * animations and then removes the component) must run first, because it chooses the per-state
 * handler through SwitchState and starts the scanning, weapon-tracking and recycle coroutines.
 * Each frame UpdatePawn calls the UpdateAlive delegate for the current combat state, or
 * UpdateDeath once OnEnemyDeath has set the pawn to Dying. ScanForTargets fills _knownTargets,
 * ChangeTarget picks _targetPlayer from that list, and UpdateAlert moves toward and shoots at that
 * target. In online games, only the host runs the alive-state updates, firing, drops and
 * recycling.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

public class Enemy : GamePawn {

    /// <summary>
    /// Signature of the per-state routine stored in UpdateAlive; SwitchState assigns UpdateIdle,
    /// UpdateAlert or UpdateSearching to it.
    /// </summary>
    private delegate void internal_update_alive();

    /// <summary>
    /// Prefix for the death sound ("&lt;prefix&gt;_die") in StartDeathSequence; SetConfig copies it
    /// from config.SoundGroupPrefix.
    /// </summary>
    protected string _enemySoundPrefix;

    private Vector3 _movementDirection;

    /// <summary>
    /// Becomes true after a successful shot and is cleared by Disengage; FireWeapon treats its
    /// false-to-true change as the start of a new engagement.
    /// </summary>
    protected bool bWasShooting;
    private int enemyConfigIndex;
    /// <summary>
    /// Together with _engagedTarget, this records which pawn's ActiveEnemyTargetCount this enemy
    /// raised, so Disengage lowers that same pawn's count even if _targetPlayer has changed since.
    /// </summary>
    protected bool bEngagedWithTarget;
    private GamePawn _engagedTarget;
    /// <summary>
    /// Created by ShowObjectiveMarker and destroyed in StartDeathSequence.
    /// </summary>
    protected tk2dSprite objMarker;
    /// <summary>
    /// One bar serves two uses: the armour recharge in RechargeArmour and the radio call in
    /// UpdateAlert.
    /// </summary>
    public ActionProgressBar _actionProgressBar;

    /// <summary>
    /// Set by StartFlash; it switches UpdateDeath from spawning blood to blinking the sprite before
    /// clean-up.
    /// </summary>
    private bool bDoFlash;
    /// <summary>
    /// Seconds spent heading for the current path node; past 4 seconds UpdatePathingMovement
    /// requests a new path.
    /// </summary>
    private float _nodeTimer;

    /// <summary>
    /// True while the strafe coroutine runs, so UpdateAlert never starts a second copy of it.
    /// </summary>
    private bool bStarTrekking;

    /// <summary>
    /// Spawned once at the enemy's position at the end of SetConfig.
    /// </summary>
    public GameObject bushBurstPrefab;

    /// <summary>
    /// Cleared by FindPathCallback when a path result arrives.
    /// </summary>
    protected bool _bGeneratingPath;

    protected bool bUsePathfinding;

    protected GameObject specialBadge;
    protected GameObject objectiveMarker;

    /// <summary>
    /// When true, StartDeathSequence does not schedule StartFlash.
    /// </summary>
    protected bool bZombie;

    /// <summary>
    /// Guards SetToDeathAnimation, which both UpdateDeath and StartFlash start, so the death
    /// animation is applied only once.
    /// </summary>
    private bool bPlayedDeathAnim;

    protected EEnemySubset _enemySubsetType;
    protected EEnemySpeciality _enemySpeciality;

    public EnemyConfig config;

    private GameObject _radioSpawnFX;

    /// <summary>
    /// Prefab that ExplosionDeath instantiates and configures from the ammo table.
    /// </summary>
    public ExplosionCollider eCollider;

    public int BaseEnemyScore;

    private int targetIndex;

    private GamePawn _dotInstigator;
    /// <summary>
    /// Burn-over-time state, filled by ApplyDOT and used up by TakeDOTDamage: the interval between
    /// ticks, the ticks left, the damage per tick and an optional growth factor applied after each
    /// tick.
    /// </summary>
    private float DOTTickDuration;
    private float DOTTickCount;
    private float DOTDamagePerTick;
    /// <summary>
    /// Normalized direction from this enemy to its target, recomputed while aiming in UpdateAlert.
    /// </summary>
    protected Vector3 diff;
    private bool DOTIncreasePerTick;
    private float DOTIncreaseScalar;
    private bool DOTSpeedIncreasePerTick;
    private float DOTSpeedIncreaseScalar;

    public PathEnabler _pathSweeperPrefab;

    protected bool _bHasPath;
    /// <summary>
    /// Path nodes from FindPathCallback; _pathNodeIndex indexes the node currently being walked to.
    /// </summary>
    protected List<GridSpace> _path;
    protected bool _bPathActive;
    /// <summary>
    /// Countdown before UpdateAlert starts another strafe; the strafe coroutine pins it while
    /// charging and resets it to 0.5–1.5 s when done.
    /// </summary>
    protected float _pathWaitTimer;
    /// <summary>
    /// Countdown to the next shot, or for radio enemies to the next support call; champions count
    /// it down twice as fast while aiming.
    /// </summary>
    protected float _attackTimer;

    private bool bReachedPathTarget;
    private ECombatState _prevCombatState;
    private ECombatState _combatState;

    public EEnemySubset EnemySubset
    {
        get
        {
            return _enemySubsetType;
        }
    }

    /// <summary>
    /// Points for this enemy come from the XP value of its config row.
    /// </summary>
    public override float PointValue
    {
        get
        {
            return config.XPDropped;
        }
    }

    public EEnemySpeciality EnemySpeciality
    {
        get
        {
            return _enemySpeciality;
        }
    }

     /// <summary>
     /// InvokeRepeating re-runs ChangeTarget once a second after a 2.5 s delay. ChangeTarget
     /// returns at once while _knownTargets is empty, so nothing is picked until ScanForTargets
     /// finds someone.
     /// </summary>
     void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _knownTargets = new List<GamePawn>();
        ChangeTarget();
        InvokeRepeating("ChangeTarget",  2.5f, 1);
        newPos = transform.position; lastPosition = newPos;
        combatState = string.Empty;
        // A roaming idle enemy waits these 5 seconds before asking for its first random path.
        _stationaryTimer = 5f;
    }

    /// <summary>
    /// Cleared by SetActiveAndTarget so that the periodic ChangeTarget calls leave the assigned
    /// target in place.
    /// </summary>
    private bool bCanChangeTargets = true;

    /// <summary>
    /// Casts the raw ints to the subset and speciality enums; each special subset then shows its
    /// badge through its Flag method, and Normal gets no badge. The Radio speciality set here can
    /// still be forced by SetConfig for config index 7.
    /// </summary>
    public void SetSubsetSpeciality(int subset, int speciality)
    {
        _enemySubsetType = (EEnemySubset)subset;
        _enemySpeciality = (EEnemySpeciality)speciality;
        switch(_enemySubsetType)
        {   
            case EEnemySubset.Champion:
                FlagAsChampion();
                break;
            case EEnemySubset.Medic:
                FlagAsMedic();
                break;
            case EEnemySubset.Supply:
                FlagAsSupply();
                break;
            case EEnemySubset.Cash:
                FlagAsCash();
                break;
        }
    }
    
    /// <summary>
    /// Full set-up for a live enemy. Init runs first, then the config row is loaded, followed by
    /// weapon, speed, sounds, skins, health, the initial combat state and the coroutines.
    /// SwitchState must run here because UpdatePawn calls UpdateAlive without checking it.
    /// </summary>
    public virtual void SetConfig(int configIndex)
    {
        Init();
        _pawnConfigIndex = configIndex;
        enemyConfigIndex = configIndex;
        config = CentralHQ.EnemyData[configIndex];

        // The returned array holds three body assets followed by three feet assets; index 2 of
        // each set is the one shown at start, and index 1 is swapped in for the death animation.
        SkeletonDataAsset[] assets = ResourcesManager.RequestDataAssetsForEnemy(config.AnimationPrefix.Trim());

        if(configIndex == 24)
        {
            _pawnConfigIndex = configIndex;
        }

        if(configIndex == 24)
        {
            // Config index 24 starts with 100 armour; ChildRemoveArmour and SwitchArmour then
            // cycle it between the normal and damaged skins.
            _bWearsArmour = true;
            _armourValue = 100;
        }


        _activeWeapon = CentralHQ.FindWeaponByIndex(config.StartingWeapon);
        _activeWeapon.Init(this, config.StartingWeapon, -1);
        
        _idleMovementStyle = config.IdleMovementStyle;

        MovementSpeed = config.MaxSpeed;
        BaseMaxSpeed = config.MaxSpeed;

        BackPedallingModifier = 0.4f;

        _damagePrefix = "enemy_take_damage";
        // The GameObject's name, not the config, picks the alien damage sound here; a config with
        // SoundGroupIndex above 0 overrides it further down.
        if(name.IndexOf("Pred") != -1)
        {
            _damagePrefix = "alien_take_damage";
        }

        if(bUsesAnimator)
        {

        }
        else
        {
            _initialSkinName = config.AnimationPrefix.Trim();
            // Skin names containing "STALKER" drop their last character before being used as the
            // skeleton skin.
            if(_initialSkinName.IndexOf("STALKER") != -1)
            {
                _initialSkinName = _initialSkinName.Substring(0, _initialSkinName.Length-1);
            }

            // Target scanning starts only on the non-Animator path.
            StartCoroutine(ScanForTargets());

            DirectionAnimations[0] = assets[0];
            DirectionAnimations[1] = assets[1];
            DirectionAnimations[2] = assets[2];

            FeetAnimations[0] = assets[3];
            FeetAnimations[1] = assets[4];
            FeetAnimations[2] = assets[5];


            skelAnimator.initialSkinName = _initialSkinName;
            feetAnimator.initialSkinName = _initialSkinName;

            skelAnimator.skeletonDataAsset = DirectionAnimations[2];
            feetAnimator.skeletonDataAsset = FeetAnimations[2];
        }

        // Example: config Health 100 with DifficultyScalar 1.5 gives 150, or 600 for a champion.
        // UpdatePawn later clamps non-champions back to config Health times DifficultyScalar.
        _health = config.Health * GameDirector.DifficultyScalar * (_enemySubsetType == EEnemySubset.Champion ? 4:1);
        _baseHealth = _health;

        if(_enemySubsetType == EEnemySubset.Champion) 
        {
            // Champions also fire faster through the weapon's rate-of-fire modifier.
            _activeWeapon.ROFModifier = 1.75f;
            IsChampion = true;
        }

        // Picks the UpdateAlive handler for the config's starting state.
        SwitchState(config.InitialCombatState);

        bIsPredator = name.IndexOf("Predator") != -1;

        // Config index 7 is always a radio enemy, whatever SetSubsetSpeciality passed.
        if(configIndex == 7)
        {
            _enemySpeciality = EEnemySpeciality.Radio;
        }
        if(bIsPredator)
        {
            _damagePrefix = "alien_take_damage";
        }


        _path = new List<GridSpace>();

        // The weapon tracks a different bone on config index 24 than on the shared enemy rig.
        _boneToTrack = configIndex == 24 ? "_WEAPON" : "TangoFiesta_rig_gun_";
        StartCoroutine(Track());
        _activeWeapon.OnWeaponActivated();
        newPos.z = -4f;

        Instantiate(bushBurstPrefab, transform.position, transform.rotation);


         _enemySoundPrefix = config.SoundGroupPrefix;

        // A config-specific sound group takes priority over both the default and the alien damage
        // prefixes.
        if(config.SoundGroupIndex > 0)
        {
            _damagePrefix = config.SoundGroupPrefix + "_damage";
        }

        // Recycling checks start 3 seconds later and run while the pawn is alive.
        StartCoroutine(CheckRecycleRoutine());
    }

    /// <summary>
    /// Waits one frame after SetConfig before binding the weapon to the tracked bone; UpdatePawn
    /// repeats this binding if the weapon later loses its owner.
    /// </summary>
    private IEnumerator Track()
    {
        yield return null;
        _activeWeapon.InitialiseTracking(skelAnimator, _boneToTrack, 2, false);
    }
    
    /// <summary>
    /// Does the skin and animation asset set-up of SetConfig, but no weapon, health, combat state
    /// or gameplay coroutines. Setting bPreLoad makes UpdatePawn destroy the component on its first
    /// update, and PreLoadDance destroys it after cycling a few aim directions.
    /// </summary>
    public virtual void SetConfigPreLoad(int configIndex)
    {
        Init();
        _pawnConfigIndex = configIndex;
        enemyConfigIndex = configIndex;
        bPreLoad = true;
        config = CentralHQ.EnemyData[configIndex];

        SkeletonDataAsset[] assets = ResourcesManager.RequestDataAssetsForEnemy(config.AnimationPrefix.Trim());
    
        if(configIndex == 24)
        {
            _pawnConfigIndex = configIndex;
        }

        if(configIndex == 24)
        {
            _bWearsArmour = true;
            _armourValue = 100;
        }

        _idleMovementStyle = config.IdleMovementStyle;

        MovementSpeed = config.MaxSpeed;
        BaseMaxSpeed = config.MaxSpeed;

        BackPedallingModifier = 0.4f;


        if(bUsesAnimator)
        {

        }
        else
        {
            _initialSkinName = config.AnimationPrefix.Trim();
            if(_initialSkinName.IndexOf("STALKER") != -1)
            {
                _initialSkinName = _initialSkinName.Substring(0, _initialSkinName.Length-1);
            }


            DirectionAnimations[0] = assets[0];
            DirectionAnimations[1] = assets[1];
            DirectionAnimations[2] = assets[2];

            FeetAnimations[0] = assets[3];
            FeetAnimations[1] = assets[4];
            FeetAnimations[2] = assets[5];


            skelAnimator.initialSkinName = _initialSkinName;
            feetAnimator.initialSkinName = _initialSkinName;

            skelAnimator.skeletonDataAsset = DirectionAnimations[2];
            feetAnimator.skeletonDataAsset = FeetAnimations[2];
        }

        bIsPredator = name.IndexOf("Predator") != -1;

        if(configIndex == 7)
        {
            _enemySpeciality = EEnemySpeciality.Radio;
        }
        if(bIsPredator)
        {
            _damagePrefix = "alien_take_damage";
        }

        skelAnimator.Initialize();

        StartCoroutine(PreLoadDance());
    }

    /// <summary>
    /// Plays the aim animation for directions 0, 2 and 4 with a frame between each, then removes
    /// this component and leaves the GameObject in place.
    /// </summary>
    private IEnumerator PreLoadDance()
    {
        yield return StartCoroutine(SetAnimIter(0, "aim"));
        yield return null;
        yield return StartCoroutine(SetAnimIter(2, "aim"));
        yield return null;
        yield return StartCoroutine(SetAnimIter(4, "aim"));
        yield return null;

        Destroy(this);
    }

    public override void UpdateWeaponKillCount(DamageData damageData)
    {
    }

    public void CallbackFindPath(Dictionary<Vector3, GridSpace> nodes)
    {
    }

    protected void FindPath()
    {
    }

    protected void FindPathRandom(Enemy eCallback)
    {
    }
    
    
    /// <summary>
    /// Keeps the previous state and assigns the matching update routine; a state with no case
    /// leaves UpdateAlive as it was. Entering Alert starts another CheckForIdle coroutine each
    /// time, and ScanForTargets enters Alert for every newly found target.
    /// </summary>
    private void SwitchState(ECombatState newState)
    {
        _prevCombatState = _combatState;
        _combatState = newState;
        
        switch(_combatState)
        {
            case ECombatState.Idle:
                UpdateAlive = new internal_update_alive(UpdateIdle);
                break;
            case ECombatState.Alert:
                StartCoroutine(CheckForIdle());
                UpdateAlive = new internal_update_alive(UpdateAlert);
                break;
            case ECombatState.Searching:
                UpdateAlive = new internal_update_alive(UpdateSearching);
                break;
        }
    }


    /// <summary>
    /// Runs only while the enemy still has health: it drops the enemy into the damaged skin and
    /// starts the 5 s armour recharge.
    /// </summary>
    protected override void ChildRemoveArmour()
    {
        if(_health > 0)
        {
            StartCoroutine(SwitchArmour(true));
        }
    }

    /// <summary>
    /// Fills the progress bar by elapsed over duration; with duration 5, the bar shows 0.5 after
    /// 2.5 s. When full, it restores armour through SwitchArmour.
    /// </summary>
    private IEnumerator RechargeArmour(float duration)
    {
        _actionProgressBar.gameObject.SetActive(true);

        while(_armourRechargeTime < duration)
        {
            _actionProgressBar.SetProgress(_armourRechargeTime / duration);
            _armourRechargeTime += Time.deltaTime;
            yield return null;
        }

        StartCoroutine(SwitchArmour());
    }

    /// <summary>
    /// With bNaked, this zeroes armour and starts the recharge. Otherwise it restores 100 armour,
    /// hides the bar and heals half of config Health (times 4 for champions); for example, Health
    /// 200 heals 100.
    /// </summary>
    private IEnumerator SwitchArmour(bool bNaked = false)
    {
        if(bNaked)
        {
            _armourRechargeTime = 0f;
            _armourValue = 0f;
            StartCoroutine(RechargeArmour(5f));    
        }
        else
        {
            _armourValue = 100;
            _health += config.Health * 0.5f * (IsChampion ? 4:1);
            _actionProgressBar.gameObject.SetActive(false);
        }

        // The asset key and the skin name are written in different formats and must each match
        // their own resource names.
        string skin = "HEAVY SEC" + (bNaked ? " DAMAGED" : string.Empty);
        _initialSkinName = "HEAVY SEC" + (bNaked ? " - Damaged" : string.Empty);
        SkeletonDataAsset[] assets = ResourcesManager.RequestDataAssetsForEnemy(skin);
        skelAnimator.initialSkinName = _initialSkinName;
        feetAnimator.initialSkinName = _initialSkinName;
        DirectionAnimations[0] = assets[0];
        DirectionAnimations[1] = assets[1];
        DirectionAnimations[2] = assets[2];

        // The new assets are applied over several frames, and the skeletons switch to them only at
        // the end.
        yield return null;        

        FeetAnimations[0] = assets[3];
        FeetAnimations[1] = assets[4];
        FeetAnimations[2] = assets[5];

        yield return null;
        
        skelAnimator.skeletonDataAsset = DirectionAnimations[2];
        feetAnimator.skeletonDataAsset = FeetAnimations[2];

        oldSpriteDirectionIndex = -15;

        yield return null;
    }

    /// <summary>
    /// Gives a new spawn 3 seconds of grace, then checks every 0.2 s until the pawn stops being
    /// alive.
    /// </summary>
    protected IEnumerator CheckRecycleRoutine()
    {
        yield return new WaitForSeconds(3.0f);
        while(_pawnState == EPawnState.Alive)
        {
            yield return new WaitForSeconds(0.2f);
            CheckRecycle();
        }
    }

    private IEnumerator CheckForIdle()
    {
        yield return new WaitForSeconds(2f);
        while(_pawnState == EPawnState.Alive && _combatState == ECombatState.Alert)
        {
            if(_targetPlayer == null || Vector3.Distance(_targetPlayer.transform.position, transform.position) > 12)
            {
                yield return null;
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
            }
        }
    }

    /// <summary>
    /// Does nothing for dead enemies, or outside the boss stage once no objectives remain. Online,
    /// only the host recycles, and only when no network player is within 12 units. Offline, the
    /// camera is flattened to the enemy's z first: camera (0,0,-10) and enemy (13,0,-4) are 13
    /// apart, which exceeds 12, so the spawn is recycled.
    /// </summary>
    protected void CheckRecycle()
    {
        if(_pawnState != EPawnState.Alive || (CentralHQ.WorldStage != EWorldStage.StageBoss && GameDirector.ObjectiveManager.ObjectivesRemaining == 0))
        {
            return;
        }

        if(CentralHQ.GameConnectionType == EGameConnection.Online)
        {
            if(NetworkHQ.IsHost)
            {
                bool bShouldRecycle = true;
                for(int i =0; i < NetworkHQ.NetworkPlayers.Count; i++)
                {
                    if(NetworkHQ.NetworkPlayers[i] != null)
                    {
                        Vector3 pos = NetworkHQ.NetworkPlayers[i].transform.position;
                        if(Vector3.Distance(pos, transform.position) < 12)
                        {
                            bShouldRecycle = false;
                        }
                    }
                }

                if(bShouldRecycle)
                {
                    GameDirector.GameCamera.RecycleEnemySpawnLocation(this);
                }
            }
        }
        else
        {
            Vector3 camPos = GameDirector.GameCamera.transform.position;
            camPos.z = transform.position.z;
            if(Vector3.Distance(camPos, transform.position) > 12)
            {
                GameDirector.GameCamera.RecycleEnemySpawnLocation(this);
            }
        }
    }

    /// <summary>
    /// Alive enemies get a marker one unit above them at 0.75 scale, parented so it follows them.
    /// </summary>
    public void ShowObjectiveMarker()
    {
        if(_pawnState == EPawnState.Alive)
        {
            objMarker = ResourcesManager.RequestAndCreatePrefab("EnemyObjMarker").GetComponent<tk2dSprite>();
            objMarker.transform.parent = transform;
            objMarker.transform.localPosition = new Vector3(0, 1, 0);
            objMarker.transform.localScale = Vector3.one * 0.75f;
        }
    }

    /// <summary>
    /// A pre-load instance removes itself before touching the weapon.
    /// </summary>
    protected override void UpdatePawn()
    {
        if(bPreLoad)
        {
            Destroy(this);
            return;
        }

        if(_activeWeapon.WeaponOwner == null)
        {
            _activeWeapon.WeaponOwner = this;
            _activeWeapon.InitialiseTracking(skelAnimator, _boneToTrack, 2, false);
        }

        // Per-frame damping that depends on frame rate: after 10 frames, 0.96^10 ≈ 0.66 of the
        // speed remains.
        _rigidbody.velocity *= 0.96f;
        curSpeed *= 0.96f;
        targetSpeed *= 0.96f;
        
        switch(_pawnState)
        {
            case EPawnState.Alive:
            
                if(CentralHQ.DebugZombie)
                {
                    break;
                }
                
                // Online clients skip all alive-state logic; the host drives these enemies.
                if(CentralHQ.GameConnectionType == EGameConnection.Online && !NetworkHQ.IsHost)
                {
                    return;
                }
            
                // A jammed weapon keeps force-firing every frame and skips normal behaviour.
                if(_bWeaponJammed)
                {
                    FireWeapon();
                    return;
                }

                UpdateAlive();            

                // Caps healing, such as the armour-recharge bonus, at the spawn health for
                // non-champions.
                if(_health > config.Health * GameDirector.DifficultyScalar && _enemySubsetType != EEnemySubset.Champion)
                {
                    _health = config.Health * GameDirector.DifficultyScalar;
                }
                break;
            case EPawnState.Dying:
                UpdateDeath();
                break;
        }
    }
    
    protected int _pathDirection = 1;

    /// <summary>
    /// Both overloads place the 2D point at the 3D point's z, so only the x/y gap between a grid
    /// position and a transform counts.
    /// </summary>
    private float Distance( Vector2 a, Vector3 b)
    {
        Vector3 newA = new Vector3(a.x, a.y, b.z);
        return Vector3.Distance(newA, b);    
    }
    
    private float Distance( Vector3 a, Vector2 b)
    {
        Vector3 newA = new Vector3(b.x, b.y, a.z);
        return Vector3.Distance(a, newA);    
    }
    private EIdleMovementStyle _idleMovementStyle;

    public Transform visionCone;

    /// <summary>
    /// Re-picks _targetPlayer from the known targets that are still alive, using the config's
    /// targeting method. Nearest, LeastHealth, MostHealth and Furthest use strict comparisons, so
    /// the earliest of equal candidates wins; ShootingMost and HurtingMost use &gt;=, so the last
    /// one wins. Example: Nearest with targets 5 and 3 units away picks the one at 3.
    /// </summary>
    protected void ChangeTarget()
    {
        if(!bCanChangeTargets)
        {
            return;
        }

        if(_knownTargets == null || _knownTargets.Count == 0)
        {
            return;
        }
        
        GamePawn[] visibleTargets = _knownTargets.ToArray();
        visibleTargets = visibleTargets.Where(p => p != null && p.PawnState == EPawnState.Alive).ToArray();

        _targetPlayer = null;

        switch(config.TargettingMethod)
        {
            case ETargetMethod.Nearest:
                float bestValue = float.MaxValue;
                for(int i = 0; i < visibleTargets.Length; i++)
                {
                    if(Vector3.Distance(transform.position, visibleTargets[i].transform.position) < bestValue)
                    {
                        bestValue = Vector3.Distance(transform.position, visibleTargets[i].transform.position);
                        _targetPlayer = visibleTargets[i];
                    }
                }
                break;
                case ETargetMethod.LeastHealth:
                    bestValue = float.MaxValue;
                    for(int i = 0; i < visibleTargets.Length; i++)
                    {
                        if(visibleTargets[i].Health < bestValue)
                        {
                            bestValue = visibleTargets[i].Health;
                            _targetPlayer = visibleTargets[i];
                        }
                    }
                break;
            case ETargetMethod.MostHealth:
                bestValue = 0;
                for(int i = 0; i < visibleTargets.Length; i++)
                {
                    if(visibleTargets[i].Health > bestValue)
                    {
                        bestValue = visibleTargets[i].Health;
                        _targetPlayer = visibleTargets[i];
                    }
                }
                break;
            case ETargetMethod.ShootingMost:
                bestValue = 0;
                for(int i = 0; i < visibleTargets.Length; i++)
                {
                    if(visibleTargets[i].TargetShotsFired >= bestValue)
                    {
                        bestValue = visibleTargets[i].TargetShotsFired;
                        _targetPlayer = visibleTargets[i];
                    }
                }
                break;
            case ETargetMethod.HurtingMost:
                bestValue = 0;
                for(int i = 0; i < visibleTargets.Length; i++)
                {
                    if(visibleTargets[i].TargetDamageDealt >= bestValue)
                    {
                        bestValue = visibleTargets[i].TargetDamageDealt;
                        _targetPlayer = visibleTargets[i];
                    }
                }
                break;
            case ETargetMethod.Furthest:
                bestValue = 0;
                for(int i = 0; i < visibleTargets.Length; i++)
                {
                    if(Vector3.Distance(transform.position, visibleTargets[i].transform.position) > bestValue)
                    {
                        bestValue = Vector3.Distance(transform.position, visibleTargets[i].transform.position);
                        _targetPlayer = visibleTargets[i];
                    }
                }
                break;
        }

        // When targets were known but none qualified, for example because all are dead, a random
        // non-null player is chosen instead.
        if(_knownTargets.Count > 0 && _targetPlayer == null)
        {
            List<PlayerController> validPlayers = GameDirector.PlayerList.Where(p => p != null).ToList();
            _targetPlayer = validPlayers[Random.Range(0, validPlayers.Count)];
        }
    }


    private float _changeDirTimer;
    private float _stationaryTimer;
    private bool _bLookingAround;
    
    /// <summary>
    /// Every 1.2–2 s, faces one of the four even aim directions 0, 2, 4 or 6; the integer
    /// Random.Range excludes 4, so it yields 0–3.
    /// </summary>
    private void LookAround()
    {
        _changeDirTimer -= Time.deltaTime;
        if(_changeDirTimer <= 0)
        {
            spriteAimDirection = Random.Range(0, 4) * 2;
            _changeDirTimer = Random.Range(1.2f, 2f);
        }
    }

    /// <summary>
    /// Stationary enemies only look around. Roaming ones follow an active path, or otherwise look
    /// around and request a random path every 2–4 s. The Patrol style has no behaviour.
    /// </summary>
    private void UpdateIdle()
    {
        switch(config.IdleMovementStyle)
        {
            case EIdleMovementStyle.Stationary:            
                LookAround();
                break;
            case EIdleMovementStyle.Roam:

                if(_bPathActive)
                {
                    UpdatePathingMovement();
                    MovePawn();
                }
                else
                {
                    _stationaryTimer -= Time.deltaTime;
                    LookAround();
                    if(_stationaryTimer <= 0)
                    {
                        FindPathRandom(this);
                        _stationaryTimer = Random.Range(2f,4f);
                    }
                }
                break;

            case EIdleMovementStyle.Patrol:
                break;
        }
    }

    private bool _bInCover;
    private bool _bSeekingCover;

    private List<GamePawn> _knownTargets;

    /// <summary>
    /// Once a second while alive, and skipped while the game is paused, adds any player within 1.3
    /// times VisionRange (13 units for a range of 10) and switches to Alert and re-targets for each
    /// new find. Predators also pick up non-boss enemies. Targets are never removed here;
    /// ChangeTarget filters out the dead ones.
    /// </summary>
    protected IEnumerator ScanForTargets()
    {
        bool bFoundPlayer = false;
        _knownTargets = new List<GamePawn>();

        while(_pawnState == EPawnState.Alive)
        {
            if(!GameDirector.GamePaused)
            {
                for(int i = 0; i < GameDirector.PlayerList.Length; i++)
                {
                    if(GameDirector.PlayerList[i] != null)
                        if(!_knownTargets.Contains(GameDirector.PlayerList[i]))
                            if(Vector3.Distance(GameDirector.PlayerList[i].transform.position, transform.position) < config.VisionRange * 1.3f)
                            {
                                SwitchState(ECombatState.Alert);
                                _knownTargets.Add(GameDirector.PlayerList[i]);
                                ChangeTarget();
                                bFoundPlayer = true;
                            }
                }

                if(bIsPredator)
                {
                    for(int i = 0; i < CentralHQ.Director.EnemyList.Count; i++)
                    {
                        if(CentralHQ.Director.EnemyList[i] != null)
                        if(!CentralHQ.Director.EnemyList[i].IsBoss)
                        if(!_knownTargets.Contains(CentralHQ.Director.EnemyList[i]))
                            if(Vector3.Distance(CentralHQ.Director.EnemyList[i].transform.position, transform.position) < config.VisionRange * 1.3f)
                            {
                                SwitchState(ECombatState.Alert);
                                _knownTargets.Add(CentralHQ.Director.EnemyList[i]);
                                ChangeTarget();
                                bFoundPlayer = true;
                            }
                    }
                }
            }

            yield return new WaitForSeconds(1f);
        }
    }

    private void UpdateSearching()
    {
    }


    /// <summary>
    /// Walks _path node by node. A node counts as reached within 0.24 units, and the heading is
    /// recomputed toward the next node. At the end of the path, movement stops, another FindPath is
    /// scheduled after 1 s, and an idle enemy pauses for 1.5 s. Drifting more than 8 units from a
    /// node drops the path.
    /// </summary>
    protected void UpdatePathingMovement()
    {
        if (_path.Count > 0 && _bPathActive)
        {
            if (targetSpeed == Vector2.zero)
            {
                targetSpeed.x = _path[_pathNodeIndex].Position.x - transform.position.x;
                targetSpeed.y = _path[_pathNodeIndex].Position.y - transform.position.y;
                targetSpeed = targetSpeed.normalized;
            }

            _nodeTimer += Time.deltaTime;

            if(Distance(_path[_pathNodeIndex].Position, this.transform.position) < 0.24f)
            {
                _pathNodeIndex++;
                _nodeTimer = 0f;

                if(_pathNodeIndex == _path.Count)
                {
                    targetSpeed = Vector2.zero;

                    _bPathActive = false;

                    Invoke("FindPath", 1f);

                    if(_combatState == ECombatState.Idle)
                    {
                        _stationaryTimer = 1.5f;
                        _bLookingAround = true;
                    }

                    return;
                }

                targetSpeed.x = _path[_pathNodeIndex].Position.x - transform.position.x;
                targetSpeed.y = _path[_pathNodeIndex].Position.y - transform.position.y;
                targetSpeed = targetSpeed.normalized;
            }
            else if(Distance(_path[_pathNodeIndex].Position, this.transform.position) > 8)
            {
                _bPathActive = false;
            }

            // After the first node, being more than 2 units off the current node or taking over 4
            // s on it triggers a new path; for example, being 2.5 units from the node repaths.
            if(_pathNodeIndex > 0)
            {
                if(Distance(_path[_pathNodeIndex].Position, this.transform.position) > 2 || _nodeTimer > 4)
                {
                    FindPath();
                    _bPathActive = false;
                }
            }
        }
    }

    /// <summary>
    /// Debug mode drives speed straight from the keyboard. Otherwise speed eases toward targetSpeed
    /// by a factor of AccelerationScalar times friction times Mass times deltaTime times
    /// DifficultyScalar; 2 × 1 × 1 × 0.016 × 1 closes 3.2% of the gap per frame.
    /// </summary>
    private void MovePawn()
    {
        if(CentralHQ.ShowDebug)
        {
            curSpeed.x = Input.GetKey(KeyCode.A) ? -1 : ( Input.GetKey(KeyCode.F) ? 1 : 0 );
            curSpeed.y = Input.GetKey(KeyCode.S) ? -1 : ( Input.GetKey(KeyCode.W) ? 1 : 0 );
        }
        else
        {
            curSpeed.x = Mathf.Lerp(curSpeed.x, targetSpeed.x, config.AccelerationScalar * _frictionScalar * config.Mass * Time.deltaTime * GameDirector.DifficultyScalar);
            curSpeed.y = Mathf.Lerp(curSpeed.y, targetSpeed.y, config.AccelerationScalar * _frictionScalar * config.Mass * Time.deltaTime * GameDirector.DifficultyScalar);
        }

        // Converts the heading to one of eight 45° sectors and then adds half a sector. Moving
        // right (0°) gives 180/45 − 2 + 0.5 = 2.5, moving up gives 4.5, moving left gives 6.5 and
        // moving down gives 0.5.
        spriteMoveDir = Mathf.Atan2(curSpeed.y, curSpeed.x);
        spriteMoveDir *= Mathf.Rad2Deg;
        spriteMoveDir += 180;
        spriteMoveDir /= 45.0f;
        spriteMoveDir -= 2;

        if (spriteMoveDir < 0)
            spriteMoveDir += 8;

        spriteMoveDir += 0.5f;
    }

    private void FindNearestCoverNode()
    {

    }

    /// <summary>
    /// A destroyed component compares equal to null, so a late path result for a removed enemy is
    /// ignored. A null or empty path leaves the enemy idle; otherwise walking starts at node 0 with
    /// the heading already set.
    /// </summary>
    public void FindPathCallback(List<GridSpace> pathCallback)
    {
        if(this == null) return;

        _path = pathCallback;
        _bGeneratingPath = false;

        if(_path == null)
        {
            _bPathActive = false;
            return;
        }

        if(_path.Count == 0)
        {
            _bPathActive = false;
            return;
        }

        _bPathActive = true;
        _pathNodeIndex = 0;

        targetSpeed.x = _path[_pathNodeIndex].Position.x - transform.position.x;
        targetSpeed.y = _path[_pathNodeIndex].Position.y - transform.position.y;
        targetSpeed = targetSpeed.normalized;
    }

    protected void FindStandoffNode()
    {
    }

    /// <summary>
    /// Pins the target so ChangeTarget stops replacing it. The state field is written directly, so
    /// the UpdateAlive handler is not changed.
    /// </summary>
    public void SetActiveAndTarget(PlayerController target)
    {
        _targetPlayer = target;
        _combatState = ECombatState.Alert;
        bCanChangeTargets = false;
    }

    private bool CanSee(GamePawn target)
    {
        RaycastHit hit;
        Physics.Linecast(renderer.bounds.center, target.renderer.bounds.center, out hit);
        return false;
    }

    /// <summary>
    /// If the target is further than 0.6 times StandoffRange (6 units for a range of 10), charges
    /// straight at it along the heading taken at the start for 2.5 s. Otherwise it circles sideways
    /// for 1.8–2.2 s, re-aiming each frame. An odd roll out of 0–9 picks −90° (clockwise), an even
    /// roll +90°; with the target due east and +90°, the enemy moves north.
    /// </summary>
    private IEnumerator DuDaDahDahDahDahDahDuhDaDaaa()
    {
        bStarTrekking = true;
        float curAngle = Mathf.Atan2(_targetPlayer.transform.position.y - transform.position.y, _targetPlayer.transform.position.x - transform.position.x) * Mathf.Rad2Deg;
        _pathWaitTimer = 1.5f;
        float direction = Random.Range(0, 10) % 2 == 1 ? -1 : 1;
        float tempAngle = curAngle;
        float distance = Vector3.Distance(transform.position, _targetPlayer.transform.position);
        float timer = Random.Range(1.8f, 2.2f);

        if(distance > config.StandoffRange * 0.6f)
        {
            targetSpeed = ((Vector2)(_targetPlayer.transform.position - transform.position)).normalized;
            timer = 2.5f;
            while(timer > 0)
            {
                // Keeps UpdateAlert's strafe countdown from running out during the charge.
                _pathWaitTimer = 1.5f;
                timer -= Time.deltaTime;
                yield return null;
            }
            curSpeed = Vector2.zero;
        }
        else
        {
            while(timer > 0 && _pawnState == EPawnState.Alive)
            {
                timer -= Time.deltaTime;
                tempAngle = curAngle;
                tempAngle += 90f * direction;
                tempAngle %= 360f;
                if(tempAngle < 0)
                {
                    tempAngle += 360f;
                }

                targetSpeed = new Vector2(Mathf.Cos(tempAngle * Mathf.Deg2Rad), Mathf.Sin(tempAngle * Mathf.Deg2Rad));

                if(_targetPlayer != null)
                {
                    curAngle = Mathf.Atan2(_targetPlayer.transform.position.y - transform.position.y, _targetPlayer.transform.position.x - transform.position.x) * Mathf.Rad2Deg;
                }
                yield return null;
            }
        }

        // Sets a short random wait before UpdateAlert may start the next strafe.
        _pathWaitTimer = Random.Range(0.5f, 1.5f);
        bStarTrekking = false;
        targetSpeed = Vector2.zero;
        yield return null;
    }

    #region RADIO GUY

    private bool bCallingInSupport;
    private float _supportTimer;

    private internal_update_alive UpdateAlive;

    #endregion

    /// <summary>
    /// Melee enemies head straight for the target at full speed. Ranged enemies with Attack
    /// behaviour strafe after each wait. Burn ticks advance only inside this handler.
    /// </summary>
    protected void UpdateAlert()
    {
        if(_targetPlayer == null)
        {
            return;
        }
        
        
        if(config.AttackType == EEnemyAttackType.Melee)
        {
            targetSpeed = (Vector2)(_targetPlayer.transform.position - transform.position).normalized;
            curSpeed = targetSpeed;
        }
        //MOVEMENT LOGIC
        else
        {
            switch(config.AlertBehaviour)
            {
                case EBehaviour.Attack:
                    if(_pathWaitTimer <= 0)
                    {
                        if(!bStarTrekking)
                        {
                            StartCoroutine(DuDaDahDahDahDahDahDuhDaDaaa());
                        }
                    }
                    else
                    {
                        _pathWaitTimer -= Time.deltaTime;
                    }
                    break;
                case EBehaviour.Defend:
                    break;
                case EBehaviour.StandOff:
                    break;
                case EBehaviour.FindCover:
                    break;
            }
        }

        MovePawn();

        if(_bTakeDOTDamage)
        {
            TakeDOTDamage();
        }

        // Radio enemies call in support instead of shooting and return before the aiming code
        // below. A call needs the attack timer expired, the enemy count under the cap, no call
        // already running and the target more than 6 units away.
        if(_enemySpeciality == EEnemySpeciality.Radio)
        {
            if(_attackTimer <= 0)
            {
                if(CentralHQ.Director.ActiveEnemyCount < GameDirector.CurrentEnemyCap && !bCallingInSupport && Vector3.Distance(_targetPlayer.transform.position, transform.position) > 6)
                {
                    bCallingInSupport = true;
                    MasterAudio.PlaySound3DAtVector3AndForget("radioguy_call", transform.position);
                    _actionProgressBar.gameObject.SetActive(true);
                    skelAnimator.state.SetAnimation(0 , "crouch", false);
                    feetAnimator.state.SetAnimation(0, "crouch", false);
                    _radioSpawnFX = Instantiate(ParticleManager.ParticleLibrary["RadioSignal_A"], transform.position, Quaternion.identity) as GameObject;
                    _radioSpawnFX.transform.parent = transform;
                }

                // During a call the enemy stands still. After 4 s of calling, it plays the success
                // effect, resets the cooldown to a whole 4–8 s, and asks the interval manager to
                // bring in enemies at its tile.
                if(bCallingInSupport)
                {
                    curSpeed = Vector3.zero;
                    targetSpeed= Vector3.zero;
                    _supportTimer += Time.deltaTime;

                    _actionProgressBar.SetProgress(_supportTimer / 4f);

                    if(_supportTimer > 4f)
                    {
                        MasterAudio.StopAllOfSound("radioguy_call");
                        Destroy(_radioSpawnFX);
                        _radioSpawnFX = Instantiate(ParticleManager.ParticleLibrary["RadioSuccess_A"], transform.position, Quaternion.identity) as GameObject;
                        _radioSpawnFX.transform.parent = transform;

                        bCallingInSupport = false;
                        _supportTimer = 0f;
                        skelAnimator.state.SetAnimation(0, "idle", false);
                        feetAnimator.state.SetAnimation(0, "idle", false);
                        _actionProgressBar.gameObject.SetActive(false);
                        _attackTimer = Random.Range(4, 9);
                        
                        // Adding half a tile before the integer cast rounds a positive world
                        // coordinate to the nearest tile index.
                        int tileX = (int)((transform.position.x + (Tile.TILE_SIZE / 2)) / Tile.TILE_SIZE), tileY = (int)((transform.position.y + (Tile.TILE_SIZE / 2))/Tile.TILE_SIZE);
                        GameDirector.intervalManager.TeleportEnemy(
                            tileX,
                            tileY,
                            _enemySubsetType == EEnemySubset.Champion,
                            3f,
                            4,
                            null
                        );
                    }
                }
            }
            else
            {
                _attackTimer -= Time.deltaTime;
            }
            return;
        }

        aimVector.x = 0;
        aimVector.y = 0;
        combatState = "idle";
        bAiming = false;

        // Only ranged enemies within AttackRange aim. Their cooldown runs twice as fast for
        // champions and is scaled by _deltaTimeModifier.
        if(config.AttackType == EEnemyAttackType.Ranged && Vector3.Distance(_targetPlayer.transform.position, transform.position) < config.AttackRange)
        {
            diff = _targetPlayer.transform.position - transform.position;
            diff = diff.normalized;

            _attackTimer -= Time.deltaTime * (_enemySubsetType == EEnemySubset.Champion ? 2:1) * _deltaTimeModifier;

            bAiming = true;
            combatState = "aim";
            oldSpriteAimDirection = 10f;
            aimVector.x = diff.x;
            aimVector.y = diff.y;
            // Uses −diff.y in the sector mapping: a target straight above gives 0.5, and one to
            // the right gives 2.5. The result also overwrites the movement sector so the body
            // faces the aim.
            spriteAimDirection = Mathf.Atan2(-diff.y, diff.x);
            spriteAimDirection *= Mathf.Rad2Deg;
            spriteAimDirection += 180f;
            spriteAimDirection /= 45.0f;
            spriteAimDirection -= 2;
            if (spriteAimDirection < 0)
                spriteAimDirection += 8f;
            spriteAimDirection += 0.5f;
            spriteDirectionIndex = spriteAimDirection;
            spriteMoveDir = spriteAimDirection;
            SetDirectionData((int)spriteAimDirection, "aim");

            // Fires only while the target has fewer shooters than MaxEnemyLockons, which limits
            // how many enemies can engage one player at once.
            if(_attackTimer <= 0 && _targetPlayer != null && _targetPlayer.ActiveEnemyTargetCount < GameDirector.ActiveLevelSettings.MaxEnemyLockons)
            {
                FireWeapon();
            }
            else
            {
                if(!bEngagedWithTarget)
                {
                    oldSpriteDirectionIndex = -1;
                }
                if(combatState != "idle" && !bAiming)
                {
                    combatState = "idle";
                    bShooting = false;
                }
            }
        }

        if(_activeWeapon != null)
        {
            _activeWeapon.UpdateWeapon(_deltaTimeModifier);
        }
    }
    
    private float _dotTimer;
    private float _baseDotTimer;
    
    
    /// <summary>
    /// Gives back the lock-on slot taken in FireWeapon. It is invoked after the weapon's combat
    /// duration and from StartDeathSequence; the flag makes any later call do nothing.
    /// </summary>
    private void Disengage()
    {
        if(bEngagedWithTarget)
        {
            _engagedTarget.ActiveEnemyTargetCount--;
            bWasShooting = false;
            bEngagedWithTarget = false;
        }
    }

    /// <summary>
    /// Clients never fire. A jammed weapon force-fires. On the first successful shot of an
    /// engagement, the target's lock-on count goes up, the attack sound plays, and Disengage is
    /// scheduled after CombatDuration. The attack timer is set 0.25 s past that (2.25 s for a
    /// duration of 2), so UpdateAlert does not fire again until after the disengage.
    /// </summary>
    protected override void FireWeapon()
    {
        if(CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
        {
            return;
        }

        if(_activeWeapon == null || config == null )
        {
            return;
        }

        if(_bWeaponJammed)
        {
            _activeWeapon.ForceFireWeapon((int)spriteDirectionIndex, transform.position + bulletOffset);
            return;
        }

        bShooting = _activeWeapon.FireWeapon((int)spriteDirectionIndex, transform.position + bulletOffset);
        if(bShooting)
        {
            if(!bWasShooting)
            {
                _engagedTarget = _targetPlayer;
                _engagedTarget.ActiveEnemyTargetCount++;
                bEngagedWithTarget = true;
                if(config.SoundGroupIndex > 0)
                {
                    MasterAudio.PlaySound3DFollowTransformAndForget(config.SoundGroupPrefix + "_attack", transform);
                }
                _attackTimer= _activeWeapon.CombatDuration() + 0.25f;
                Invoke("Disengage", _activeWeapon.CombatDuration());
                
            }

            bWasShooting = true;
            combatState = "shoot";


            // Starts a reload as soon as the clip is empty.
            if(_activeWeapon.CurrentClipCount <= 0)
            {
                _activeWeapon.StartReload();                    
            }
        }
        else
        {
            combatState = "aim";

            bShooting = false;
        }
    }

    private DamageData _dotDamageData;
    private bool _bTakeDOTDamage;

    /// <summary>
    /// The first tick comes after the shortened interval set by ApplyDOT, then one every
    /// DOTTickDuration. Damage goes through base.TakeDamage, which skips this class's knockback,
    /// boss and ignite handling, and it is truncated to an int. With growth 1.5, ticks of 10 become
    /// 10, 15 and then 22.
    /// </summary>
    private void TakeDOTDamage()
    {
        _dotTimer -= Time.deltaTime;
        if(_dotTimer <= 0)
        {
            _dotDamageData.Damage = (int)DOTDamagePerTick;
            base.TakeDamage(_dotDamageData);
            _dotTimer = DOTTickDuration;

            if(DOTIncreasePerTick)
            {
                DOTDamagePerTick *= DOTIncreaseScalar;
            }

            DOTTickCount--;
            if(DOTTickCount == 0)
            {
                _bTakeDOTDamage = false;
            }
        }
    }

    protected virtual void PlayAnimation(string anim, bool forcePlay = false)
    {

    }

    /// <summary>
    /// Animator-based enemies play "death" through PlayAnimation. Others switch to the death asset
    /// set, wait one frame so it loads, then play "death"; config 24 uses a "*"-prefixed feet
    /// animation.
    /// </summary>
    private IEnumerator SetToDeathAnimation()
    {
        if(!bPlayedDeathAnim)
        {
            if(bUsesAnimator)
            {
                PlayAnimation("death");
                
            }
            else
            {
                bPlayedDeathAnim = true;
                skelAnimator.skeletonDataAsset = DirectionAnimations[1];
                feetAnimator.skeletonDataAsset = FeetAnimations[1];

                yield return null;

                skelAnimator.state.SetAnimation(0, "death", false);
                feetAnimator.state.SetAnimation(0, (ConfigIndex == 24 ? "*" : string.Empty) + "death", false);
                skelAnimator.skeleton.SetToSetupPose();
            }
        }
        yield return null;
    }

    /// <summary>
    /// While the corpse still slides, speed eases toward zero by AccelerationScalar times (0.25 +
    /// Mass) times 0.6 per second; 2 × 1.25 × 0.6 = 1.5 per second. Once the speed falls to 0.1 or
    /// below, it snaps to zero, plays the death animation and schedules the flash after 3 s.
    /// </summary>
    private void UpdateDeath()
    {
        _flashTimer -= Time.deltaTime;
        if(Mathf.Abs(curSpeed.magnitude) > 0)
        {
            curSpeed.x = Mathf.Lerp(curSpeed.x, targetSpeed.x, config.AccelerationScalar *(0.25f + config.Mass) * 0.6f * Time.deltaTime);
            curSpeed.y = Mathf.Lerp(curSpeed.y, targetSpeed.y, config.AccelerationScalar *(0.25f + config.Mass) * 0.6f * Time.deltaTime);

            if(Mathf.Abs(curSpeed.magnitude) <= 0.1f)
            {
                curSpeed = Vector3.zero;
                targetSpeed = Vector3.zero;

                StartCoroutine(SetToDeathAnimation());
                
                Invoke("StartFlash", 3f);
            }
        }

        if(bDoFlash)
        {
            // There are 16 toggles 0.025 s apart, about 0.4 s in all, and an even count leaves the
            // sprite visible. At the last toggle the corpse is reparented to the map and loses its
            // collider, rigidbody and this component, unless the mission outro is running.
            if(_flashTimer <= 0)
            {
                _flashCount--;
                _flashTimer = 0.025f;
                
                
                renderer.enabled = !renderer.enabled;
                feetAnimator.renderer.enabled = !feetAnimator.renderer.enabled;
                
                if(_flashCount == 0 && !GameDirector.MissionOutro)
                {
                    if(CentralHQ.IsOnlineGame)
                    {
                        transform.parent = NetworkHQ.MapParentReference.transform;
                    }
                    else
                    {
                        transform.parent = GameObject.Find("MapParent").transform;
                    }

                    Destroy(this.collider); 
                    Destroy(this.rigidbody); 
                    Destroy(this);
                }
            }
        }
        else
        {
            // Before flashing, blood spawns every 0.145 s, offset up and left, with its depth
            // taken from the sprite's lowest y.
            _bloodTimer -= Time.deltaTime;
            if(_bloodTimer <= 0)
            {
                _bloodTimer = 0.145f;
                Vector3 effectPos = renderer.bounds.center;
                effectPos.x -= 0.32f;
                effectPos.y += 0.32f;
                effectPos.z = ((renderer.bounds.min.y * 0.05f) + 0.03f);
                Instantiate( _bloodPrefab, effectPos, transform.rotation );    
            }
        }
    }

    /// <summary>
    /// Loads the badge prefab, picks its sprite by name and places it 1.25 units above the enemy;
    /// specialBadge keeps only the latest one.
    /// </summary>
    private void DisplayBadge(string badge)
    {
        tk2dSprite objectiveBadge = Instantiate(Resources.Load("Prefabs/UI/EnemyBadge", typeof(tk2dSprite))) as tk2dSprite;
        objectiveBadge.SetSprite("enemy_badge_" + badge);
        objectiveBadge.transform.parent = transform;
        objectiveBadge.transform.localPosition = new Vector3(0, 1.25f, 0);
        objectiveBadge.transform.localScale = Vector3.one;

        specialBadge = objectiveBadge.gameObject;
    }

    /// <summary>
    /// Also multiplies the current health by 4 and shows the champion badge.
    /// </summary>
    public void FlagAsChampion()
    {
        _enemySubsetType = EEnemySubset.Champion;
        _health *= 4;

        DisplayBadge("champ");
    }

    public void FlagAsMedic()
    {
        _enemySubsetType = EEnemySubset.Medic;
        DisplayBadge("health");
    }

    public void FlagAsSupply()
    {
        _enemySubsetType = EEnemySubset.Supply;
        DisplayBadge("ammo");
    }

    public void FlagAsCash()
    {
        _enemySubsetType = EEnemySubset.Cash;
        DisplayBadge("cash");    
    }

    /// <summary>
    /// Runs whenever this component is destroyed, including the pre-load self-destroy and the
    /// corpse clean-up, so the weapon and the interval manager always hear about it.
    /// </summary>
    private void OnDestroy()
    {
        if(_activeWeapon != null)
        {
            _activeWeapon.OnWeaponOwnerDeath();
        }

        if(GameDirector.intervalManager != null)
        {
            GameDirector.intervalManager.RemoveEnemy(this);
        }
    }

    /// <summary>
    /// Disabling the collider lets shots pass through the corpse while it blinks.
    /// </summary>
    private void StartFlash()
    {
        bDoFlash = true;
        collider.enabled = false;
        StartCoroutine(SetToDeathAnimation());
    }


    /// <summary>
    /// Laughs twice 1.124 s apart, then explodes at 2.248 s. With the 1.5 s delay set in
    /// StartDeathSequence, the blast comes about 3.75 s after death.
    /// </summary>
    private void PreExplosion()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("alien_die_laugh", transform.position);
        Invoke("LaughAgain", 1.124f);
        Invoke("ExplosionDeath", 2.248f);
    }

    private void LaughAgain()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("alien_die_laugh", transform.position);
    }

    private void ExplosionDeath()
    {
        ExplosionDeath(22);
    }

    /// <summary>
    /// Spawns an explosion using the given ammo config and removes the enemy, except for the
    /// ZombieA radius effect, which leaves the GameObject in place.
    /// </summary>
    protected void ExplosionDeath(int configIndex = 22)
    {
        ExplosionCollider eCol = Instantiate(eCollider, transform.position, Quaternion.identity) as ExplosionCollider;
        eCol.PassConfig(this, CentralHQ.AmmoData[configIndex], configIndex, false);
        MasterAudio.PlaySound3DAtVector3AndForget("rpg_explode", transform.position);
        
        if(configIndex != (int)ERadiusEffects.ZombieA)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Online, the host broadcasts the kill, and a client ignores deaths it detects itself until
    /// the host's message arrives with bFromNetwork set. Drops are rolled only on the host or
    /// offline. The pawn then becomes Dying, so UpdatePawn switches to UpdateDeath.
    /// </summary>
    protected void OnEnemyDeath(bool bFromNetwork)
    {
        MasterAudio.StopAllOfSound("radioguy_call");

        if(CentralHQ.GameConnectionType == EGameConnection.Online)
        {
            if(NetworkHQ.IsHost)
            {
                NetworkHQ.instance.SendToClients(EGameplayPacketType.EnemyKilled, UniqueID, _comboScore);
            }
            else if(!bFromNetwork)
            {
                return;
            }
        }

        if(CentralHQ.IsOnlineGame)
        {
            if(NetworkHQ.IsHost)
            {
                ProcessDrops();
            }
        }
        else
        {
            ProcessDrops();
        }


        GameDirector.instance.LastEnemyKilled = this;
        GameDirector.EnemiesKilled++;

        _pawnState = EPawnState.Dying;

        CentralHQ.Director.ActiveEnemyCount--;

        GameDirector.GameCamera.ScreenShake(0.5f);

        targetSpeed = Vector2.zero;

        GameDirector.instance.CheerRequest = true;

        // After the objectives are done, the objective counter shows the live enemy count instead.
        if(GameDirector.ObjectiveManager.ObjectivesRemaining == 0)
        {
            GameDirector.instance.SetObjectiveCount(CentralHQ.Director.ActiveEnemyCount);
        }

        bAppendAnim = true;
        appendAnim = "flinch";

        if(!bUsesAnimator)
        {
            skelAnimator.skeletonDataAsset = DirectionAnimations[2];
        }
    }

    //INITIALISES THE DEATH PROCESS
    private int _flashCount;
    private float _flashTimer;
    private float _bloodTimer;
    public GameObject _bloodPrefab;

    /// <summary>
    /// Sets up the 16-toggle flash and releases any lock-on. Predators explode after laughing;
    /// other enemies start flashing after 2.5 s unless zombies. Random.Range(0, 100) &lt; 7 gives a
    /// 7-in-100 chance of the alternate scream.
    /// </summary>
    public override void StartDeathSequence(bool bFromNetwork = false)
    {
        _flashCount = 16;
        _flashTimer = 0.025f;
        Instantiate(ParticleManager.ParticleLibrary["EnemyBloodDeath_A"], transform.position, Quaternion.identity);

        Disengage();
        if(bIsPredator)
        {
            Invoke("PreExplosion", 1.5f);
            MasterAudio.PlaySound3DAtVector3AndForget("alien_die", transform.position);
        }
        else
        {
            if(bZombie == false)
            {
                Invoke("StartFlash", 2.5f);
            }

            if(Random.Range(0, 100) < 7)
            {
                MasterAudio.PlaySound3DAtVector3AndForget("wilhelm_scream", transform.position);
            }
            else
            {
                MasterAudio.PlaySound3DAtVector3AndForget(_enemySoundPrefix + "_die", transform.position);
            }            
        }
        
        OnEnemyDeath(bFromNetwork);

        if(objMarker != null) { Destroy(objMarker.gameObject); }
        if(specialBadge != null) { Destroy(specialBadge); }

        if(_activeWeapon != null && _activeWeapon.gameObject != null)
        {
            Destroy(_activeWeapon.gameObject);
        }

        if(_actionProgressBar != null)
        {
            Destroy(_actionProgressBar.gameObject);
        }

        base.StartDeathSequence(false);
    }

    /// <summary>
    /// Normal enemies drop one cash pickup and Cash enemies drop 8. Medic and Supply drop health
    /// and ammo. Champions drop both, plus 2–4 cash pickups, since the integer Random.Range
    /// excludes 5.
    /// </summary>
    private void ProcessDrops()
    {
        switch(_enemySubsetType)
        {
            case EEnemySubset.Normal:
                DropPickup(true, false, EPickupType.PickupCash);
                break;
            case EEnemySubset.Cash:
                int dropCount = 8;
                for(int i = 0; i < dropCount; i++)
                {
                    DropPickup(true, false, EPickupType.PickupCash);
                }
                break;
            case EEnemySubset.Medic:
                DropPickup(false, false, EPickupType.PickupHealth);
                break;
            case EEnemySubset.Supply:
                DropPickup(false, false, EPickupType.PickupAmmo);
                break;
            case EEnemySubset.Champion:
                DropPickup(false, true, EPickupType.PickupAmmo);
                DropPickup(false, true, EPickupType.PickupHealth);
                int rand = Random.Range(2, 5);
                for(int i = 0; i < rand; i++)
                {
                    DropPickup(true, false, EPickupType.PickupCash);
                }
                break;
        }
    }
    
    /// <summary>
    /// A burn already running blocks new ones, so hits neither stack nor refresh it. The first tick
    /// is due after DOTTickDuration divided by DOTTickCount; a duration of 1 with 4 ticks gives
    /// 0.25 s.
    /// </summary>
    private void ApplyDOT(DamageData dData, AmmoConfig dConfig)
    {
        if(_bTakeDOTDamage)
        {
            return;
        }

        _dotDamageData = dData;
        _bTakeDOTDamage = true;
        
        _dotInstigator = dData.DamageInstigator;

        DOTTickDuration = dConfig.DOTTickDuration;
        DOTTickCount = dConfig.DOTTickCount;
        DOTDamagePerTick = dConfig.DOTDamagePerTick;

        DOTIncreasePerTick = dConfig.DOTIncreasePerTick;
        DOTIncreaseScalar = dConfig.DOTIncreaseScalar;

        _baseDotTimer = DOTTickDuration / DOTTickCount;
        _dotTimer = _baseDotTimer;
    }



    /// <summary>
    /// Shows a pooled hit effect at a fixed position for 0.24 s, then deactivates it.
    /// </summary>
    private IEnumerator ShowDeathHit()
    {
        GameObject dHitGo = GameDirector.DeathHitPool.RequestObject();
        dHitGo.SetActive(true);
        dHitGo.transform.position = new Vector3(0, 0, 0.2f);
        yield return new WaitForSeconds(0.24f);
        dHitGo.SetActive(false);
    }


    /// <summary>
    /// Ignored once health is gone. A hit from a boss becomes 50000 damage, and igniting ammo
    /// starts a burn. With a locked direction, knockback pushes opposite the eight-way
    /// ForceDirection (1 becomes 5, 6 becomes 2) and is doubled on the killing blow. Otherwise it
    /// follows the bullet's velocity.
    /// </summary>
    protected override void TakeDamage(DamageData damageData)
    {
        if(_health > 0)
        {
            if(damageData.DamageInstigator != null && damageData.DamageInstigator.IsBoss)
            {
                damageData.Damage = 50000f;
            }

            base.TakeDamage(damageData);

            AmmoConfig dConfig = CentralHQ.AmmoData[damageData.BulletConfig];
            
            if(dConfig.AmmoBehaviour == EAmmoBehaviour.Ignite || dConfig.SecondaryAmmoBehaviour == EAmmoBehaviour.Ignite)
            {
                ApplyDOT(damageData, dConfig);
            }

            if(_health <= 0)
            {
                StartCoroutine(ShowDeathHit());
            }

            if(damageData.UseLockDir)
            {
                int forceDir = (damageData.ForceDirection + 4) % 8;
                
                if(_health <= 0)
                {
                    Knockback(dConfig.EnemyKnockbackStrength * 2f, forceDir);
                }
                else
                {
                    Knockback(dConfig.EnemyKnockbackStrength, forceDir);
                }
            }
            else
            {
                Knockback(dConfig.EnemyKnockbackStrength, damageData.DamageVelocity.normalized);
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Only when melee
        if(config != null && config.AttackType == EEnemyAttackType.Melee)
        {
            // Touching a Player-tagged object makes it the target and fires at once; this is how
            // melee enemies attack, since UpdateAlert aims only for ranged ones.
            if(collision.gameObject.tag == "Player")
            {
                _targetPlayer = collision.gameObject.GetComponent<PlayerController>();
                FireWeapon();
            }
        }
    }
}
