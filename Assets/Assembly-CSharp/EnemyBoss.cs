/*
 * Runs a data-driven boss enemy: Start loads a BossConfig by name, fills a table that maps each
 * phase and attack name to a BossAttack_ method found by reflection, and picks a spawn point.
 * Update then moves the boss through stages (Intro, Movement, Attacking, Death), picks attacks by
 * timer or by player proximity, and checks phase triggers on health. Damage flows through
 * TakeDamage into weapon effects (freeze, fire, shock) and CheckDeath. In online games the host
 * runs the logic and sends packets, while clients interpolate position and apply state from
 * HandleNetworkPacket. Subclasses hook in through the virtual Child* methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class EnemyBoss : MonoBehaviour
{
    /// <summary>
    /// Signature of every attack routine: no arguments, called once per Update while the boss is in
    /// the Attacking stage.
    /// </summary>
    protected delegate void _internal_AttackDelegate();

    /// <summary>
    /// Key under which the boss is registered in NetworkHQ.BossList and sent as the first field of
    /// each boss packet, so host and clients must agree on it.
    /// </summary>
    public string UniqueID = "B0";
    public string bossConfigName;
    /// <summary>
    /// Index into config.BossPhases of the phase now running; CheckPhaseTrigger reads the entry
    /// after it to decide when to advance.
    /// </summary>
    protected int _phaseIndex;
    public string _conversationFile;
    protected Material _damageMaterial;
    /// <summary>
    /// Position restored when the boss hits a Boundary or while it is held still; Update overwrites
    /// it several times per frame.
    /// </summary>
    private Vector3 lastPosition;
    public SkeletonAnimation _torsoAnim;
    public SkeletonAnimation _feetAnim;
    public SkeletonAnimation _bespokeAnim;
    /// <summary>
    /// Local position of the feet animation at start, put back every physics step so the feet stay
    /// attached to the body.
    /// </summary>
    private Vector3 _footOffset;
    public tk2dSprite freezeEffect;
    private FireSpreader _fireSpreader;
    private FireSpreader _fireSpreaderPrefab;
    private GameObject shockEffect;
    private int shockCounter;
    private Vector3 startPos;
    public int BossNameKeyID;
    private float _damageFlashTimer;
    protected bool _bFrozen;
    protected bool _bOnFire;
    protected bool _bShocked;
    protected bool bForceStop;
    protected string _damagePrefix;
    public SkeletonDataAsset[] TorsoDataAssets;
    public SkeletonDataAsset[] FeetDataAssets;
    public SkeletonDataAsset BespokeAnimDataAsset;
    /// <summary>
    /// Seconds since the host last sent a position packet.
    /// </summary>
    private float _sendTimer;
    protected Vector3 newPos;
    /// <summary>
    /// Latest networked position from the host; together with lastPacketPos it gives the two ends
    /// that clients interpolate between.
    /// </summary>
    protected Vector3 packetPos;
    protected Vector3 lastPacketPos;
    protected string _aimPrefix = "aim_2";
    protected bool bPlayFootSounds = true;
    protected Vector3 _moveDirection;
    protected Vector3 _targetDirection;
    protected Vector3 _leftScale;
    protected Vector3 _rightScale;
    protected Weapon _bossWeapon;
    private float _proximityAttackCooldown;
    /// <summary>
    /// Muzzle offsets for the eight aim directions, filled in Start in direction order 0 to 7 (up,
    /// then clockwise).
    /// </summary>
    private List<Vector2> _bulletOffsets = new List<Vector2>();
    public int BossScoreValue = 10000;
    protected ConversationManager _conversationManager;
    protected Type bossType = null;
    protected BossConfig config = null;
    /// <summary>
    /// Countdown in the Movement stage; when it reaches zero a Timer-triggered attack is chosen.
    /// </summary>
    public float _timeUntilAttack;
    public EBossAttackPhase _currentBossAttackStage;
    public EBossAttackPhase _oldAttackStage;
    private float _footSoundTimer;
    private int _footSoundIndex;
    public float _recoveryTimer;
    public int _currentAttackPhase;
    public float _currentAttackTimer;
    /// <summary>
    /// Last attack sub-phase sent to clients; starting at -1 means the first sub-phase value is
    /// always sent.
    /// </summary>
    protected int _oldAttackPhase = -1;
    protected BossAttack _activeBossAttack;
    protected bool bInvincible;
    protected BossPhase _activeBossPhase;
    protected _internal_AttackDelegate AttackDelegate = null;
    /// <summary>
    /// Maps "PhaseIndex-AttackReferenceName" to the bound attack method; filled once in Start and
    /// read by PrepareAttack.
    /// </summary>
    protected Dictionary<string, _internal_AttackDelegate> _functionTable = null;
    private float _introTimer;
    public virtual Weapon Weapon
    {
        get
        {
            return null;
        }
    }

    public float BossHealth
    {
        get
        {
            return this._bossHealth;
        }
    }

    public EBossAttackPhase AttackPhase
    {
        get
        {
            return this._currentBossAttackStage;
        }
    }

    protected bool ForceCancelFiring
    {
        get
        {
            return this._bShocked;
        }
    }

    public int BossAimDirection
    {
        get
        {
            return (int)this.spriteAimDirection;
        }
    }

    /// <summary>
    /// Muzzle offset for the current aim. The % 8 folds a direction of 8 back onto slot 0; the
    /// rounding in the aim maths gives 8 for aims just left of straight up. The Vector2 becomes a
    /// Vector3 with z 0.
    /// </summary>
    public Vector3 MuzzleOffset
    {
        get
        {
            return this._bulletOffsets[this.BossAimDirection % 8];
        }
    }

    /// <summary>
    /// Sets up config, effects, targets and the attack table. Needs at least one PlayerController
    /// in the scene (index 0 is read) and, on host or offline, a non-empty spawn list.
    /// </summary>
    private void Start()
    {
        Debug.Log("Loading Boss - " + this.bossConfigName);
        this._conversationManager = GameDirector.ConvManager;
        // Throws KeyNotFoundException if bossConfigName has no entry in CentralHQ.BossList.
        this.config = CentralHQ.BossList[this.bossConfigName];
        this.newPos = base.transform.position;
        this._damagePrefix = "gordon_take_damage";
        this._leftScale = new Vector3(-1f, 1f, 0.1f);
        this._rightScale = new Vector3(1f, 1f, 0.1f);
        this._fireSpreaderPrefab = (FireSpreader)Resources.Load("Prefabs/Combat/FireSpreader", typeof(FireSpreader));
        // The freeze overlay is a child of the boss at its origin, drawn 70% opaque and hidden
        // until needed.
        this.freezeEffect = (tk2dSprite)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Combat/FreezeEffect", typeof(tk2dSprite)));
        this.freezeEffect.transform.parent = base.transform;
        this.freezeEffect.transform.localPosition = Vector3.zero;
        this.freezeEffect.color = new Color(1f, 1f, 1f, 0.7f);
        this.freezeEffect.gameObject.SetActive(false);
        // Offsets run clockwise from straight up: index 0 up, 2 right, 4 down, 6 left, with the
        // odd indices on the diagonals; left-side entries mirror the right side's x.
        this._bulletOffsets.Add(new Vector2(0f, 0.89f));
        this._bulletOffsets.Add(new Vector2(0.42f, 0.79f));
        this._bulletOffsets.Add(new Vector2(0.61f, 0.37f));
        this._bulletOffsets.Add(new Vector2(0.46f, 0.09f));
        this._bulletOffsets.Add(new Vector2(0f, 0.03f));
        this._bulletOffsets.Add(new Vector2(-0.46f, 0.09f));
        this._bulletOffsets.Add(new Vector2(-0.61f, 0.37f));
        this._bulletOffsets.Add(new Vector2(-0.42f, 0.79f));
        this.LeftScale = new Vector3(-1f, 1f, 0.1f);
        this.RightScale = new Vector3(1f, 1f, 0.1f);
        if (this._feetAnim)
        {
            this._footOffset = this._feetAnim.transform.localPosition;
        }
        // ChildInit runs before health and the function table are set, and FindMethod reads
        // bossType, so a subclass must have bossType ready by the time the loop below runs.
        this.ChildInit();
        this._bossHealth = this.config.BaseHealth;
        this.localPlayerCache = new List<PlayerController>(FindObjectsOfType(typeof(PlayerController)) as PlayerController[]);
        this._targetPlayer = this.localPlayerCache[0];
        this._functionTable = new Dictionary<string, _internal_AttackDelegate>();
        // Every attack of every phase gets a key such as "1-Slam", bound to a method named
        // "BossAttack_Slam". The key keeps the untrimmed name and the lookup uses the trimmed one.
        // A duplicate key makes Dictionary.Add throw, so each name may appear only once per phase.
        for (int i = 0; i < this.config.BossPhases.Count; i++)
        {
            for (int j = 0; j < this.config.BossPhases[i].BossAttacks.Count; j++)
            {
                this._functionTable.Add(this.config.BossPhases[i].PhaseIndex + "-" + this.config.BossPhases[i].BossAttacks[j].AttackReferenceName, this.FindMethod("BossAttack_" + this.config.BossPhases[i].BossAttacks[j].AttackReferenceName.Trim()));
            }
        }
        // Only the host or an offline game picks the spawn point; clients get the position from
        // SetNwSpawnPosition and position packets.
        if (CentralHQ.OfflineOrOnlineAndHost)
        {
            // Candidate points lie in a ring between 20 and 60 units from the placed position; one
            // is chosen at random.
            List<EnemySpawnLocation> donutSpawnLocations = GameDirector.GameCamera.GetSpawnLocationsInDonut(base.transform.position, 20f, 60f);
            Vector3 realPosition = donutSpawnLocations[UnityEngine.Random.Range(0, donutSpawnLocations.Count)].RealPosition;
            Debug.Log("Spawning Boss at " + donutSpawnLocations);
            // Depth follows screen height: z = y * 0.05 - 0.05, so y = 10 gives z = 0.45 and y =
            // -2 gives z = -0.15. FixedUpdate keeps applying the same rule.
            realPosition.z = realPosition.y * 0.05f - 0.05f;
            base.transform.position = realPosition;
            this.lastPosition = realPosition;
        }
        // Gameshow-themed online games leave the boss out of NetworkHQ.BossList, so packets
        // addressed by UniqueID cannot reach it.
        if (CentralHQ.IsOnlineGame && CentralHQ.WorldTheme != ETheme.Gameshow)
        {
            NetworkHQ.BossList[this.UniqueID] = this;
        }
        // In the Ghosts theme the boss waits in the Dormanet stage, where Update keeps it still,
        // until something calls ActivateBoss.
        if (CentralHQ.WorldTheme != ETheme.Ghosts)
            ActivateBoss();
        else
            _currentBossAttackStage = EBossAttackPhase.Dormanet;
    }

    /// <summary>
    /// Starts the fight at phase 0 in the Intro stage and frames the boss with the camera at 1.35
    /// zoom.
    /// </summary>
    public void ActivateBoss()
    {
        this._currentBossAttackStage = EBossAttackPhase.Intro;
        this._activeBossPhase = this.config.BossPhases[0];
        this._phaseIndex = 0;
        GameDirector.GameCamera.RegisterBoss(this);
        GameDirector.GameCamera.FocusOnObject(base.gameObject, false);
        GameDirector.GameCamera.SetCameraZoom(1.35f);
        Debug.Log("Active boss phase is " + this._activeBossPhase);
    }

    protected virtual void ChildNetworkSpawnObject(EBossNetworkSpawnObject key, string[] spawnParams)
    {
    }

    /// <summary>
    /// Client side: keeps the previous packet as the start of interpolation and resets packetTimer,
    /// so Update lerps from the old position to the new one. The aim argument is not used here.
    /// </summary>
    public void UpdateNetworkPosition(float x, float y, int aimDir)
    {
        this.lastPacketPos = this.packetPos;
        this.packetPos.x = x;
        this.packetPos.y = y;
        this.packetTimer = 0f;
    }

    protected virtual void ChildUnlockWeapon()
    {
    }

    public void StartNetworkDeath()
    {
        this.StartDeath();
    }

    public void UpdateNetworkHealth(int newHealth)
    {
        this._bossHealth = newHealth;
    }

    /// <summary>
    /// Client side: jumps straight to the given phase index with no trigger check, then plays its
    /// intro.
    /// </summary>
    public void ActivateNetworkPhase(int phaseIndex)
    {
        this._phaseIndex = phaseIndex;
        this._activeBossPhase = this.config.BossPhases[phaseIndex];
        this.TriggerAnimationForPhaseIntro(this._phaseIndex);
        this.PauseToCutscene();
    }

    /// <summary>
    /// Putting both packet positions at pos and the timer at 1 makes the client lerp return pos at
    /// once, with no slide from a stale point.
    /// </summary>
    public void SetNwSpawnPosition(Vector3 pos)
    {
        base.transform.position = pos;
        this.packetPos = pos;
        this.lastPacketPos = pos;
        this.packetTimer = 1f;
    }

    public void NetworkKillBoss()
    {
    }

    /// <summary>
    /// Host only: joins the values with '=' and sends them as one Custom packet. For example
    /// ("spin", 3, 1.5) becomes "spin=3=1.5", and clients hand ["spin","3","1.5"] to
    /// CustomNetworkAction. Values must not contain '=' or they split into extra chunks.
    /// </summary>
    protected void ReportCustomNwAction(params object[] p)
    {
        if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
        {
            string text = string.Empty;
            for (int i = 0; i < p.Length; i++)
            {
                text = text + p[i] + ((i >= p.Length - 1) ? string.Empty : "=");
            }
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
            {
                this.UniqueID,
                (int)EBossNetworkAction.Custom,
                text
            });
        }
    }

    /// <summary>
    /// Client side: First throws InvalidOperationException if the active phase has no attack with
    /// that name, so host and client must be in the same phase.
    /// </summary>
    public void SetNetworkAttack(string attackReferenceName)
    {
        this._activeBossAttack = this._activeBossPhase.BossAttacks.First(p => p.AttackReferenceName == attackReferenceName);
        this.PrepareAttack();
        Debug.LogError("Performing attack from network");
    }

    public void SetNetworkAnimation(string animationName, bool bLoop)
    {
        this._torsoAnim.state.SetAnimation(0, animationName, bLoop);
    }

    public void SetNetworkFootAnimation(string animationName, bool bLoop)
    {
        this._feetAnim.state.SetAnimation(0, animationName, bLoop);
    }

    /// <summary>
    /// Throws if targetNetworkIndex is outside NetworkPlayers.
    /// </summary>
    public void SetNetworkTarget(int targetNetworkIndex)
    {
        Debug.LogError("Updating network target index for boss to " + targetNetworkIndex);
        this._targetPlayer = NetworkHQ.NetworkPlayers[targetNetworkIndex];
    }

    protected virtual void ChildInit()
    {
    }

    /// <summary>
    /// Turns the direction to targetPos into one of the eight aim sectors, 0 up and counting
    /// clockwise, and stores the raw value in spriteAimDirection. The y axis is negated so that
    /// angles grow clockwise on screen.
    /// </summary>
    protected int AimDirection(Vector3 targetPos)
    {
        Vector3 vector = targetPos - base.transform.position;
        vector = vector.normalized;
        this.spriteAimDirection = Mathf.Atan2(-vector.y, vector.x);
        // Radians to degrees; adding 180 moves the range to 0..360, dividing by 45 gives sectors,
        // and subtracting 2 moves straight up to 0.
        this.spriteAimDirection *= 57.29578f;
        this.spriteAimDirection += 180f;
        this.spriteAimDirection /= 45f;
        this.spriteAimDirection -= 2f;
        // Angles left of up come out negative and wrap by 8. Then + 0.5 rounds to the nearest
        // sector when cast. Straight right: atan2(0, 1) = 0, so 180 / 45 - 2 = 2, and 2.5
        // truncates to 2.
        if (this.spriteAimDirection < 0f)
        {
            this.spriteAimDirection += 8f;
        }
        this.spriteAimDirection += 0.5f;
        return (int)this.spriteAimDirection;
    }

    /// <summary>
    /// Syncing the old value to the new one means Update's change check fires once per change, not
    /// every frame.
    /// </summary>
    private void OnAimDirectionChanged(int newAimDir)
    {
        this.oldSpriteAimDirection = newAimDir;
    }

    protected List<PlayerController> localPlayerCache;

    protected PlayerController _targetPlayer;

    protected float spriteAimDirection;

    protected float oldSpriteAimDirection;

    protected Vector3 LeftScale;

    protected Vector3 RightScale;

    /// <summary>
    /// Current hit points; set from config.BaseHealth in Start, and overwritten on clients by
    /// health packets.
    /// </summary>
    public float _bossHealth;

    protected float _phaseDeltaTime;

    /// <summary>
    /// Client interpolation progress from lastPacketPos (0) to packetPos (1).
    /// </summary>
    private float packetTimer;

    /// <summary>
    /// Chooses _targetPlayer among the living players by the given rule. If none are alive, it
    /// returns and the old target stays. The host then tells clients the new target's NetworkIndex.
    /// </summary>
    public void FindHero(ETargetMethod targetType)
    {
        List<PlayerController> list = new List<PlayerController>(this.localPlayerCache.Where(p => p.PawnState == EPawnState.Alive));
        if (list.Count == 0)
        {
            return;
        }
        switch (targetType)
        {
            // Strict < keeps the first of two equally near players.
            case ETargetMethod.Nearest:
                {
                    float closestDistance = float.MaxValue;
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (Vector3.Distance(base.transform.position, list[i].transform.position) < closestDistance)
                        {
                            closestDistance = Vector3.Distance(base.transform.position, list[i].transform.position);
                            this._targetPlayer = list[i];
                        }
                    }
                    break;
                }
            case ETargetMethod.LeastHealth:
                {
                    float lowestHealth = float.MaxValue;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (list[j].Health < lowestHealth)
                        {
                            lowestHealth = list[j].Health;
                            this._targetPlayer = list[j];
                        }
                    }
                    break;
                }
            // Starts at 0 with strict >, so if every living player has health 0 or less the target
            // is left unchanged.
            case ETargetMethod.MostHealth:
                {
                    float num = 0f;
                    for (int k = 0; k < list.Count; k++)
                    {
                        if (list[k].Health > num)
                        {
                            num = list[k].Health;
                            this._targetPlayer = list[k];
                        }
                    }
                    break;
                }
            // >= lets a later player win ties, so with all counts at 0 the last living player is
            // chosen.
            case ETargetMethod.ShootingMost:
                {
                    float num = 0f;
                    for (int l = 0; l < list.Count; l++)
                    {
                        if (list[l].TargetShotsFired >= num)
                        {
                            num = list[l].TargetShotsFired;
                            this._targetPlayer = list[l];
                        }
                    }
                    break;
                }
            case ETargetMethod.HurtingMost:
                {
                    float num = 0f;
                    for (int m = 0; m < list.Count; m++)
                    {
                        if (list[m].TargetDamageDealt >= num)
                        {
                            num = list[m].TargetDamageDealt;
                            this._targetPlayer = list[m];
                        }
                    }
                    break;
                }
            // Starts at 0 with strict >, so a player standing exactly on the boss is never picked,
            // and ties keep the first.
            case ETargetMethod.Furthest:
                {
                    float num = 0f;
                    for (int n = 0; n < list.Count; n++)
                    {
                        if (Vector3.Distance(base.transform.position, list[n].transform.position) > num)
                        {
                            num = Vector3.Distance(base.transform.position, list[n].transform.position);
                            this._targetPlayer = list[n];
                        }
                    }
                    break;
                }
            case ETargetMethod.RandomTarget:
                {
                    this._targetPlayer = list[UnityEngine.Random.Range(0, list.Count)];
                    break;
                }
            // Any other method falls back to the first living player in cache order.
            default:
                this._targetPlayer = list[0];
                break;
        }
        if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
            {
                this.UniqueID,
                (int)EBossNetworkAction.BossTargetChanged,
                this._targetPlayer.NetworkIndex
            });
        }
    }

    /// <summary>
    /// Works out the aim sector toward targetObject as AimDirection does, ignoring z. Only when the
    /// sector changes does it swap the torso skeleton, play the matching aim pose, mirror the boss
    /// and re-aim the weapon.
    /// </summary>
    protected void SwitchToDirection(GamePawn targetObject, string combatPrefix, bool bDiagAim = false)
    {
        Vector3 vector = targetObject.transform.position - base.transform.position;
        vector.z = 0f;
        vector = vector.normalized;
        // The old value is saved before recomputing so the comparison below can spot a sector
        // change.
        this.oldSpriteAimDirection = this.spriteAimDirection;
        this.spriteAimDirection = Mathf.Atan2(-vector.y, vector.x);
        this.spriteAimDirection *= 57.29578f;
        this.spriteAimDirection += 180f;
        this.spriteAimDirection /= 45f;
        this.spriteAimDirection -= 2f;
        if (this.spriteAimDirection < 0f)
        {
            this.spriteAimDirection += 8f;
        }
        this.spriteAimDirection += 0.5f;
        // Without the sector check, Initialize and SetAnimation would restart the torso pose every
        // call.
        if (this._torsoAnim != null && (int)this.spriteAimDirection != (int)this.oldSpriteAimDirection)
        {
            int aimDir = (int)this.spriteAimDirection;
            int oldAimDir = (int)this.oldSpriteAimDirection;
            switch (aimDir)
            {
                // Up uses torso asset 0, down uses asset 2, and every side or diagonal sector
                // shares asset 1. This holds only when more than one asset is set; otherwise the
                // current asset stays.
                case 0:
                    if (this.TorsoDataAssets.Length > 1)
                    {
                        this._torsoAnim.skeletonDataAsset = this.TorsoDataAssets[0];
                    }
                    this._torsoAnim.Initialize();
                    if (bDiagAim)
                    {
                        if (this.bossType == typeof(BossGordon))
                        {
                            this._torsoAnim.state.SetAnimation(0, this._aimPrefix + " (1)", false);
                        }
                        else
                        {
                            this._torsoAnim.state.SetAnimation(0, this._aimPrefix, false);
                        }
                    }
                    break;
                case 1:
                    if (this.TorsoDataAssets.Length > 1)
                    {
                        this._torsoAnim.skeletonDataAsset = this.TorsoDataAssets[1];
                    }
                    // Sectors 1 to 3 and 5 to 7 share one skeleton, so it is rebuilt only when
                    // coming from up (0) or down (4). Moving between side sectors just changes the
                    // animation.
                    if (oldAimDir == 0 || oldAimDir == 4)
                    {
                        this._torsoAnim.Initialize();
                    }
                    if (bDiagAim)
                    {
                        // Aim poses pair up across the vertical axis: " (1)" for sectors 1 and 7,
                        // " (2)" for 2 and 6, " (3)" for 3 and 5. The left-hand copies are
                        // mirrored by the scale flip below.
                        this._torsoAnim.state.SetAnimation(0, this._aimPrefix + " (1)", false);
                    }
                    break;
                case 2:
                    if (this.TorsoDataAssets.Length > 1)
                    {
                        this._torsoAnim.skeletonDataAsset = this.TorsoDataAssets[1];
                    }
                    if (oldAimDir == 0 || oldAimDir == 4)
                    {
                        this._torsoAnim.Initialize();
                    }
                    if (bDiagAim)
                    {
                        this._torsoAnim.state.SetAnimation(0, this._aimPrefix + " (2)", false);
                    }
                    break;
                case 3:
                    if (this.TorsoDataAssets.Length > 1)
                    {
                        this._torsoAnim.skeletonDataAsset = this.TorsoDataAssets[1];
                    }
                    if (oldAimDir == 0 || oldAimDir == 4)
                    {
                        this._torsoAnim.Initialize();
                    }
                    if (bDiagAim)
                    {
                        this._torsoAnim.state.SetAnimation(0, this._aimPrefix + " (3)", false);
                    }
                    break;
                // Down plays its aim pose whether or not bDiagAim is set, unlike the other
                // sectors.
                case 4:
                    if (this.TorsoDataAssets.Length > 1)
                    {
                        this._torsoAnim.skeletonDataAsset = this.TorsoDataAssets[2];
                    }
                    this._torsoAnim.Initialize();
                    if (this.bossType == typeof(BossGordon))
                    {
                        this._torsoAnim.state.SetAnimation(0, this._aimPrefix + " (1)", false);
                    }
                    else
                    {
                        this._torsoAnim.state.SetAnimation(0, this._aimPrefix, false);
                    }
                    break;
                case 5:
                    if (this.TorsoDataAssets.Length > 1)
                    {
                        this._torsoAnim.skeletonDataAsset = this.TorsoDataAssets[1];
                    }
                    if (oldAimDir == 0 || oldAimDir == 4)
                    {
                        this._torsoAnim.Initialize();
                    }
                    if (bDiagAim)
                    {
                        this._torsoAnim.state.SetAnimation(0, this._aimPrefix + " (3)", false);
                    }
                    break;
                case 6:
                    if (this.TorsoDataAssets.Length > 1)
                    {
                        this._torsoAnim.skeletonDataAsset = this.TorsoDataAssets[1];
                    }
                    if (oldAimDir == 0 || oldAimDir == 4)
                    {
                        this._torsoAnim.Initialize();
                    }
                    if (bDiagAim)
                    {
                        this._torsoAnim.state.SetAnimation(0, this._aimPrefix + " (2)", false);
                    }
                    break;
                case 7:
                    if (this.TorsoDataAssets.Length > 1)
                    {
                        this._torsoAnim.skeletonDataAsset = this.TorsoDataAssets[1];
                    }
                    if (oldAimDir == 0 || oldAimDir == 4)
                    {
                        this._torsoAnim.Initialize();
                    }
                    if (bDiagAim)
                    {
                        this._torsoAnim.state.SetAnimation(0, this._aimPrefix + " (1)", false);
                    }
                    break;
            }
            // Resets bones to the setup pose so no pose from the old skeleton or animation carries
            // over.
            _torsoAnim.skeleton.SetToSetupPose();
            // Sectors 5, 6 and 7 lie left of vertical and get the mirrored scale; 0 to 4 face
            // right.
            if (aimDir > 4)
            {
                base.transform.localScale = this._leftScale;
            }
            else
            {
                base.transform.localScale = this._rightScale;
            }
            if (this._bossWeapon != null)
            {
                this._bossWeapon.InitialiseTracking(this._torsoAnim, "TangoFiesta_rig_gun_", aimDir, false);
            }
        }
    }

    /// <summary>
    /// Counts down the post-attack pause, then returns to Movement with a new 0.5 to 1 second wait
    /// before the next timer attack.
    /// </summary>
    private void Recovery()
    {
        this._recoveryTimer -= Time.deltaTime;
        if (this._recoveryTimer <= 0f)
        {
            this._currentBossAttackStage = EBossAttackPhase.Movement;
            this._timeUntilAttack = UnityEngine.Random.Range(0.5f, 1f);
        }
    }

    /// <summary>
    /// Picks at random among the active phase's attacks that are off cooldown and match the
    /// trigger. The host announces the choice before PrepareAttack. If none qualify, nothing
    /// changes and the boss stays in its current stage.
    /// </summary>
    private void DetermineAttack(EAttackTrigger trigger)
    {
        BossAttack[] usableAttacks = this._activeBossPhase.BossAttacks.Where(p => p.CanUseAttack && p.AttackTrigger == trigger).ToArray();
        if (usableAttacks.Length > 0)
        {
            this._activeBossAttack = usableAttacks[UnityEngine.Random.Range(0, usableAttacks.Length)];
            if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
            {
                NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
                {
                    this.UniqueID,
                    (int)EBossNetworkAction.BossStartAttack,
                    this._activeBossAttack.AttackReferenceName
                });
            }
            this.PrepareAttack();
        }
    }

    protected void HealDamage(float healDmg)
    {
        this._bossHealth += healDmg;
        GameDirector.instance.SetBossHPBar(this._bossHealth, this.config.BaseHealth, this.BossNameKeyID);
    }

    /// <summary>
    /// Switches to Attacking, resets the attack's sub-phase to 0 and its timer to 1, starts its
    /// cooldown, and fetches the bound method by the same "PhaseIndex-Name" key built in Start. A
    /// missing key throws, while a null entry (no method found) only logs.
    /// </summary>
    private void PrepareAttack()
    {
        this._currentBossAttackStage = EBossAttackPhase.Attacking;
        this._currentAttackTimer = 1f;
        this._currentAttackPhase = 0;
        this._activeBossAttack.StartCooldown();
        this.AttackDelegate = this._functionTable[this._activeBossPhase.PhaseIndex + "-" + this._activeBossAttack.AttackReferenceName];
        if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
            {
                this.UniqueID,
                (int)EBossNetworkAction.BossSetAttackState,
                (int)EBossAttackPhase.Attacking
            });
        }
        if (this.AttackDelegate == null)
        {
            Debug.LogError("Couldn't find attack function - " + this._activeBossAttack.AttackReferenceName);
        }
    }

    /// <summary>
    /// Same eight-sector maths as AimDirection, but it leaves spriteAimDirection untouched, so it
    /// can be used to query any point.
    /// </summary>
    protected int FindDirection(Vector3 targetPos)
    {
        Vector3 vector = targetPos - base.transform.position;
        vector = vector.normalized;
        vector.y = -vector.y;
        float direction = Mathf.Atan2(vector.y, vector.x);
        direction *= 57.29578f;
        direction += 180f;
        direction /= 45f;
        direction -= 2f;
        if (direction < 0f)
        {
            direction += 8f;
        }
        direction += 0.5f;
        return (int)direction;
    }

    /// <summary>
    /// Searches the public methods of bossType for an exact name match and binds the first match to
    /// this instance. Returns null when no name matches or when bossType's name is not one of the
    /// listed boss classes.
    /// </summary>
    private _internal_AttackDelegate FindMethod(string mName)
    {
        MethodInfo[] methods = this.bossType.GetMethods();
        for (int i = 0; i < methods.Length; i++)
        {
            if (methods[i].Name == mName)
            {
                switch (bossType.ToString())
                {
                    case "BossGordon":
                        return (_internal_AttackDelegate)Delegate.CreateDelegate(typeof(_internal_AttackDelegate), this, methods[i]);
                    case "BossYatcha":
                        return (_internal_AttackDelegate)Delegate.CreateDelegate(typeof(_internal_AttackDelegate), this, methods[i]);
                    case "BossStalkerShocker":
                        return (_internal_AttackDelegate)Delegate.CreateDelegate(typeof(_internal_AttackDelegate), this, methods[i]);
                    case "BossStalkerFahrenheit":
                        return (_internal_AttackDelegate)Delegate.CreateDelegate(typeof(_internal_AttackDelegate), this, methods[i]);
                    case "BossStalkerPayne":
                        return (_internal_AttackDelegate)Delegate.CreateDelegate(typeof(_internal_AttackDelegate), this, methods[i]);
                    case "BossStalkerSnowflake":
                        return (_internal_AttackDelegate)Delegate.CreateDelegate(typeof(_internal_AttackDelegate), this, methods[i]);
                    case "BossStalkerLockjaw":
                        return (_internal_AttackDelegate)Delegate.CreateDelegate(typeof(_internal_AttackDelegate), this, methods[i]);
                    case "BossOldRamishar":
                        return (_internal_AttackDelegate)Delegate.CreateDelegate(typeof(_internal_AttackDelegate), this, methods[i]);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Starts the pause after an attack, using the active attack's RecoveryTime.
    /// </summary>
    protected void EnterRecovery()
    {
        this._recoveryTimer = this._activeBossAttack.RecoveryTime;
        this._currentBossAttackStage = EBossAttackPhase.Recovery;
    }

    /// <summary>
    /// Plays a torso animation locally; the host also sends it to clients.
    /// </summary>
    protected void SetTorsoAnim(string animName, bool bLoop)
    {
        this._torsoAnim.state.SetAnimation(0, animName, bLoop);
        if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
            {
                this.UniqueID,
                (int)EBossNetworkAction.BossUpdateAnimTorso,
                animName,
                bLoop
            });
        }
    }

    protected void SetFeetAnim(string animName, bool bLoop)
    {
        this._feetAnim.state.SetAnimation(0, animName, bLoop);
        if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
            {
                this.UniqueID,
                (int)EBossNetworkAction.BossUpdateAnimFeet,
                animName,
                bLoop
            });
        }
    }

    /// <summary>
    /// Moves to the next phase with no intro, conversation or network message; throws if already on
    /// the last phase.
    /// </summary>
    private void TriggerNextPhase()
    {
        this._phaseIndex++;
        this._activeBossPhase = this.config.BossPhases[this._phaseIndex];
    }

    private void NetworkTriggerBossPhase()
    {
        this.ActivateNextPhaseTrigger();
    }

    /// <summary>
    /// Host or offline entry point for a phase change, also reached on clients via
    /// BossTriggerNextPhase. The next phase becomes active in the Intro stage, which blocks damage
    /// in TakeDamage, and the index is raised only after it is read, so the packet and the
    /// conversation both get the new index.
    /// </summary>
    protected void ActivateNextPhaseTrigger()
    {
        GameDirector.GameCamera.FocusOnObject(base.gameObject, false);
        Debug.Log("Phase trigger Activated");
        this._activeBossPhase = this.config.BossPhases[this._phaseIndex + 1];
        this._introTimer = this._activeBossPhase.IntroTransitionTimer;
        this._currentBossAttackStage = EBossAttackPhase.Intro;
        // If a special animation exists, it is shown instead of the torso and feet for the
        // transition.
        if (this._bespokeAnim != null)
        {
            this._bespokeAnim.renderer.enabled = true;
            this._torsoAnim.renderer.enabled = false;
            this._feetAnim.renderer.enabled = false;
            this._feetAnim.state.SetAnimation(0, "idle", true);
        }
        this._phaseIndex++;
        if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
            {
                this.UniqueID,
                (int)EBossNetworkAction.BossTriggerNextPhase,
                this._phaseIndex
            });
        }
        base.StartCoroutine(this.PlayPhaseConversation(this._phaseIndex));
    }

    public void NwSkipConversation()
    {
        this._conversationManager.ForceStop();
    }

    /// <summary>
    /// Freezes the boss and its animations, locks controls and plays the phase conversation. The
    /// host or an offline player may skip it, and a host skip is mirrored to clients. Afterwards it
    /// restores animation speed and starts the phase intro. Example path:
    /// "Conversation/Scene/Ghosts_StageBoss_BOSSPHASE_2".
    /// </summary>
    protected IEnumerator PlayPhaseConversation(int phaseIndex)
    {
        this.rigidbody.velocity = Vector3.zero;
        float oldScalar = 1f;
        if (this._torsoAnim)
        {
            oldScalar = this._torsoAnim.timeScale;
            // Both animations are paused, but only the torso's old speed is saved, so both resume
            // at the torso's speed.
            this._torsoAnim.timeScale = 0f;
            this._feetAnim.timeScale = 0f;
        }
        ConversationManager.NetworkBossRef = this.UniqueID;
        this._conversationManager.ExtLoadConversation("Conversation/Scene/" + CentralHQ.WorldTheme + "_StageBoss_BOSSPHASE_" + phaseIndex, true);
        GameDirector.ControlsLocked = true;
        while (this._conversationManager.bPlayingConversation)
        {
            if ((CentralHQ.IsOnlineGame && NetworkHQ.IsHost) || !CentralHQ.IsOnlineGame)
            {
                if (CentralHQ.SystemInput.GetButtonDown("SkipEntireConversation"))
                {
                    if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
                    {
                        NetworkHQ.instance.SendToClients(EGameplayPacketType.SkipEntireConversation, new object[]
                        {
                            this.UniqueID,
                            "bossphase"
                        });
                    }
                    this.NwSkipConversation();
                }
            }
            yield return null;
        }
        // One more frame passes after the conversation ends before anything resumes.
        yield return null;
        if (this._torsoAnim)
        {
            this._torsoAnim.timeScale = oldScalar;
            this._feetAnim.timeScale = oldScalar;
        }
        this.TriggerAnimationForPhaseIntro(this._phaseIndex);
        this.PauseToCutscene();
        GameDirector.ControlsLocked = false;
    }
    
    /// <summary>
    /// Variant for any conversation file: the boss itself is not frozen, and the given sound plays
    /// at the boss half a second after controls unlock.
    /// </summary>
    protected IEnumerator PlayPhaseConversation(string file, string audioToPlayAtEnd)
    {
        this._conversationManager.ExtLoadConversation("Conversation/Scene/" + file, true);
        GameDirector.ControlsLocked = true;
        ConversationManager.NetworkBossRef = this.UniqueID;
        while (this._conversationManager.bPlayingConversation)
        {
            if ((CentralHQ.IsOnlineGame && NetworkHQ.IsHost) || !CentralHQ.IsOnlineGame)
            {
                if (CentralHQ.SystemInput.GetButtonDown("SkipEntireConversation"))
                {
                    if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
                    {
                        NetworkHQ.instance.SendToClients(EGameplayPacketType.SkipEntireConversation, new object[]
                        {
                            this.UniqueID,
                            "bossphase"
                        });
                    }
                    this.NwSkipConversation();
                }
            }
            yield return null;
        }
        yield return null;
        GameDirector.ControlsLocked = false;
        yield return new WaitForSeconds(0.5f);
        MasterAudio.PlaySound3DAtVector3AndForget(audioToPlayAtEnd, base.transform.position);
    }

    /// <summary>
    /// Client side decoder for boss packets. The fields are split on NetworkHQ.PacketDelimiter and
    /// the first is dropped, so array[0] is the EBossNetworkAction code and array[1] onward are its
    /// arguments. A malformed number makes Parse throw.
    /// </summary>
    public void HandleNetworkPacket(string packetParams)
    {
        string[] array = packetParams.Split(NetworkHQ.PacketDelimiter);
        List<string> list = new List<string>(array);
        list.RemoveAt(0);
        array = list.ToArray();
        switch ((EBossNetworkAction)int.Parse(array[0]))
        {
            case EBossNetworkAction.BossPositionUpdate:
                {
                    this.UpdateNetworkPosition(float.Parse(array[1]), float.Parse(array[2]), int.Parse(array[3]));
                    return;
                }
            case EBossNetworkAction.BossSpawnObject:
                {
                    EBossNetworkSpawnObject key = (EBossNetworkSpawnObject)int.Parse(array[1]);
                    // The whole array is passed on, so the subclass finds its own arguments from
                    // index 2 onward.
                    this.ChildNetworkSpawnObject(key, array);
                    return;
                }
            case EBossNetworkAction.Custom:
                {
                    this.CustomNetworkAction(array[1].Split('='));
                    return;
                }
            case EBossNetworkAction.BossStartAttack:
                {
                    this.SetNetworkAttack(array[1]);
                    return;
                }
            case EBossNetworkAction.BossTriggerNextPhase:
                {
                    this.NetworkTriggerBossPhase();
                    return;
                }
            case EBossNetworkAction.BossHealthUpdate:
                {
                    this._bossHealth = float.Parse(array[1]);
                    GameDirector.instance.SetBossHPBar(this._bossHealth, this.config.BaseHealth, this.BossNameKeyID);
                    return;
                }
            case EBossNetworkAction.BossPlayAnimation:
                {
                    this.ChildPlayAnimation(array[1]);
                    return;
                }
            // Torso and feet animation packets are ignored here.
            case EBossNetworkAction.BossUpdateAnimTorso:
                {
                    return;
                }
            case EBossNetworkAction.BossUpdateAnimFeet:
                {
                    return;
                }
            case EBossNetworkAction.BossDeath:
                {
                    this.StartDeath();
                    return;
                }
            // Applies the host's stage directly; this is how clients enter Attacking or Recovery
            // without running DetermineAttack.
            case EBossNetworkAction.BossSetAttackState:
                {
                    this._currentBossAttackStage = (EBossAttackPhase)int.Parse(array[1]);
                    return;
                }
            case EBossNetworkAction.BossSetAttackStage:
                {
                    this._currentAttackPhase = int.Parse(array[1]);
                    return;
                }
            case EBossNetworkAction.BossTargetChanged:
                {
                    this._targetPlayer = NetworkHQ.NetworkPlayers[int.Parse(array[1])];
                    return;
                }
        }
    }

    protected virtual void CustomNetworkAction(string[] chunks)
    {
    }

    protected virtual void ChildPlayAnimation(string animation)
    {
    }

    private void ProximityAttack()
    {
    }

    /// <summary>
    /// Resets the step timer: every 0.2 s most bosses alternate left and right footsteps by
    /// toggling the index with XOR (0 becomes 1 and plays right, 1 becomes 0 and plays left).
    /// BossYatcha instead plays one sound every 2 s.
    /// </summary>
    private void PlayFootSound()
    {
        this._footSoundTimer = 0.2f;
        if (this.bossType.ToString() == "BossYatcha")
        {
            this._footSoundTimer = 2f;
            MasterAudio.PlaySound3DAtVector3AndForget("king_predator_move", base.transform.position);
            return;
        }
        this._footSoundIndex ^= 1;
        if (this._footSoundIndex == 0)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("gordon_run_left", base.transform.position);
            return;
        }
        MasterAudio.PlaySound3DAtVector3AndForget("gordon_run_right", base.transform.position);
    }

    /// <summary>
    /// Host or offline only. The boss enters the next phase when that phase has a Health trigger
    /// and health has fallen to its TriggerValue or below. For example, health 4000 against a
    /// TriggerValue of 5000 triggers it. BossArbyter never triggers on health, and in debug mode
    /// Space forces a trigger.
    /// </summary>
    private void CheckPhaseTrigger()
    {
        bool bTriggerPhase = false;
        if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
        {
            return;
        }
        if (this.bossType != typeof(BossArbyter) && this._phaseIndex < this.config.BossPhases.Count - 1)
        {
            EBossPhaseTrigger phaseTrigger = this.config.BossPhases[this._phaseIndex + 1].PhaseTrigger;
            if (phaseTrigger == EBossPhaseTrigger.Health && this._bossHealth <= this.config.BossPhases[this._phaseIndex + 1].TriggerValue)
            {
                bTriggerPhase = true;
            }
        }
        if (GameSettings.DebugMode && Input.GetKeyDown(KeyCode.Space))
        {
            bTriggerPhase = true;
        }
        if (bTriggerPhase)
        {
            this.ActivateNextPhaseTrigger();
        }
    }

    private void PauseToCutscene()
    {
        GameDirector.GameCamera.FocusOnObject(base.gameObject, false);
    }

    /// <summary>
    /// Sets the boss alight at most once at a time: a second fire hit while burning does nothing
    /// until FireTreatment clears _bOnFire.
    /// </summary>
    private void Ignite(DamageData damageData)
    {
        if (!this._bOnFire)
        {
            this._bOnFire = true;
            base.StartCoroutine(this.FireTreatment(damageData));
            this._fireSpreader = (UnityEngine.Object.Instantiate(this._fireSpreaderPrefab, base.transform.position, Quaternion.identity) as FireSpreader);
            this._fireSpreader.HookToObject(base.transform, damageData);
        }
    }

    /// <summary>
    /// Undoes freezing: animations back to full speed and the damage material back to no flash and
    /// white.
    /// </summary>
    protected void Thaw()
    {
        this._bFrozen = false;
        if (this._torsoAnim != null)
        {
            this._torsoAnim.timeScale = 1f;
            this._feetAnim.timeScale = 1f;
        }
        if (this._damageMaterial)
        {
            this._damageMaterial.SetFloat("_FlashStrength", 0f);
            this._damageMaterial.SetVector("_MainColour", new Vector4(1f, 1f, 1f, 1f));
        }
    }

    /// <summary>
    /// Applies status effects from the bullet's ammo config. A BulletConfig of -1 means no config
    /// and no effects. One bullet can carry several behaviours, and each is checked on its own.
    /// </summary>
    protected virtual void CheckWeaponEffects(DamageData damageData)
    {
        if (damageData != null && damageData.BulletConfig != -1)
        {
            AmmoConfig ammoConfig = CentralHQ.AmmoData[damageData.BulletConfig];
            if (ammoConfig.ContainsBehaviour(EAmmoBehaviour.Freeze))
            {
                ParticleManager.SpawnParticle("IceBall_Hit_A").transform.position = damageData.DamagePosition;
                // Freezing slows animation to half speed and halves ChildMove's speed.
                // CancelInvoke followed by Invoke restarts the 5-second thaw on each new freeze
                // hit, not stacking them.
                this._bFrozen = true;
                this.startPos = this.newPos;
                this.ChildStopFiring();
                if (this._torsoAnim != null)
                {
                    this._torsoAnim.timeScale = 0.5f;
                    this._feetAnim.timeScale = 0.5f;
                }
                base.CancelInvoke("Thaw");
                base.Invoke("Thaw", 5f);
            }
            if (ammoConfig.ContainsBehaviour(EAmmoBehaviour.Ignite))
            {
                ParticleManager.SpawnParticle("FireballGun_Hit_A").transform.position = damageData.DamagePosition;
                this.Ignite(damageData);
            }
            if (ammoConfig.ContainsBehaviour(EAmmoBehaviour.Electricity))
            {
                ParticleManager.SpawnParticle("ElectricGun_Hit_A").transform.position = damageData.DamagePosition;
                // A shock already running is not restarted or extended; a new one needs the
                // previous ShockTreatment to finish.
                if (!this._bShocked)
                {
                    this.shockEffect = ParticleManager.SpawnParticle("ElectricGun_Hit_A");
                    this.shockEffect.transform.parent = base.transform;
                    this.shockEffect.transform.localPosition = Vector3.zero;
                    this._bShocked = true;
                    this.ChildStopFiring();
                    this.shockCounter = 0;
                    this.startPos = this.newPos;
                    base.StartCoroutine(this.ShockTreatment());
                }
            }
        }
    }

    protected virtual void ChildStopFiring()
    {
    }

    private void UnlockJam()
    {
    }

    /// <summary>
    /// Called after any health loss; returns false while health is above 0. On death it awards the
    /// matching achievements, removes the feet's collider and body, tells clients, scores the kill
    /// unless another boss dealt it, then runs StartDeath.
    /// </summary>
    private bool CheckDeath(DamageData damageData)
    {
        if (this._bossHealth <= 0f)
        {
            // This achievement needs a non-boss, non-melee killing hit from a shooter whose clip
            // is empty.
            if (!damageData.IsBoss && damageData.DamageInstigator && damageData.DamageInstigator.ActiveWeapon && damageData.DamageInstigator.ActiveWeapon.CurrentClipCount < 1 && !damageData.IsMelee && !GameSettings.Achievements.GetAchievement(eAchievementID.DIE_HARD))
            {
                GameSettings.Achievements.SetAchievement(eAchievementID.DIE_HARD);
            }
            // The no-gun achievements depend on flags that TakeDamage sets on the first non-melee
            // hit against that boss.
            if (this.bossType.ToString() == "BossGordon" && !GameSettings.Achievements.bHasUsedNonMeleeOnGordonBennet && !GameSettings.Achievements.GetAchievement(eAchievementID.DONT_NEED_A_GUN))
            {
                GameSettings.Achievements.SetAchievement(eAchievementID.DONT_NEED_A_GUN);
            }
            if (this.bossType.ToString() == "BossOldRamishar" && !GameSettings.Achievements.bHasUsedNonMeleeOnOldRashimer && !GameSettings.Achievements.GetAchievement(eAchievementID.TO_HELL_WITH_YOU))
            {
                GameSettings.Achievements.SetAchievement(eAchievementID.TO_HELL_WITH_YOU);
            }
            if (this.bossType.ToString() == "BossYatcha" && !GameSettings.Achievements.bHasUsedNonMeleeOnQueenYatcha && !GameSettings.Achievements.GetAchievement(eAchievementID.DO_IT_NOW) && !CentralHQ.IsOnlineGame)
            {
                GameSettings.Achievements.SetAchievement(eAchievementID.DO_IT_NOW);
            }
            MasterAudio.PlaySound("objective_complete");
            if (this._feetAnim)
            {
                UnityEngine.Object.Destroy(this._feetAnim.collider);
                UnityEngine.Object.Destroy(this._feetAnim.rigidbody);
            }
            if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
            {
                NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
                {
                    this.UniqueID,
                    (int)EBossNetworkAction.BossDeath
                });
            }
            if (!damageData.IsBoss)
            {
                GameDirector.instance.AddScore(this.BossScoreValue);
                if (damageData.DamageInstigator != null && damageData.DamageInstigator.IsPlayer)
                {
                    damageData.DamageInstigator.PersonalScore += this.BossScoreValue;
                }
                this.ChildUnlockWeapon();
            }
            this.StartDeath();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Burns the boss once per tick for up to DOTTickCount ticks, DOTTickDuration apart. With
    /// DOTIncreasePerTick the damage grows after each tick: 10 per tick with a 1.5 scalar over 3
    /// ticks deals 10 + 15 + 22.5 = 47.5.
    /// </summary>
    private IEnumerator FireTreatment(DamageData dData)
    {
        int i = 0;
        AmmoConfig data = CentralHQ.AmmoData[dData.BulletConfig];
        float damage = data.DOTDamagePerTick;
        GameObject go = null;
        while (i < data.DOTTickCount && this._bossHealth > 0f)
        {
            this._bossHealth -= damage;
            if (this.CheckDeath(dData))
            {
                // Pushing i past the count ends the loop once the boss dies, skipping the wait.
                i = data.DOTTickCount + 10;
                this._bOnFire = false;
                if (this._fireSpreader != null)
                {
                    UnityEngine.Object.Destroy(this._fireSpreader.gameObject);
                }
            }
            else
            {
                if (data.DOTIncreasePerTick)
                {
                    damage *= data.DOTIncreaseScalar;
                }
                go = ParticleManager.SpawnParticle("FireballGun_Hit_A");
                go.transform.position = base.transform.position;
                MasterAudio.PlaySound3DAtVector3AndForget(this._damagePrefix, this.newPos, 1f, null, 0f, null);
                yield return new WaitForSeconds(data.DOTTickDuration);
            }
            i++;
        }
        // Runs on both normal and death exit, so the boss can be ignited again and the spreader
        // object goes away.
        this._bOnFire = false;
        if (this._fireSpreader != null)
        {
            UnityEngine.Object.Destroy(this._fireSpreader.gameObject);
        }
    }

    /// <summary>
    /// Runs 48 steps of 0.0625 s, about 3 seconds. Every odd step flashes and plays the damage
    /// sound, so 24 flashes 0.125 s apart. While _bShocked holds, Update forces the weapon to fire.
    /// </summary>
    private IEnumerator ShockTreatment()
    {
        this.shockCounter = 0;
        while (this.shockCounter < 48)
        {
            if (this.shockCounter % 2 == 1)
            {
                this._damageFlashTimer = 0.03125f;
                MasterAudio.PlaySound3DAtVector3AndForget(this._damagePrefix, this.newPos, 1f, null, 0f, null);
            }
            yield return new WaitForSeconds(0.0625f);
            this.shockCounter++;
        }
        this._bShocked = false;
        UnityEngine.Object.Destroy(this.shockEffect);
    }

    protected virtual void UpdateBossPhaseIntro()
    {
    }

    protected virtual void TriggerAnimationForPhaseIntro(int index)
    {
    }

    /// <summary>
    /// Main damage entry. A boss's own hits are ignored. Any non-melee hit clears that boss's
    /// melee-only achievement. No health is lost during the Intro stage or once health is 0 or
    /// less. Each hit is clamped to 0..250: a 400 hit counts as 250 and a negative hit as 0.
    /// </summary>
    public void TakeDamage(DamageData data)
    {
        if (data.IsBoss && data.BossInstigator == this)
        {
            return;
        }
        if (this.bossType.ToString() == "BossGordon" && !data.IsMelee)
        {
            GameSettings.Achievements.bHasUsedNonMeleeOnGordonBennet = true;
        }
        if (this.bossType.ToString() == "BossYatcha" && !data.IsMelee)
        {
            GameSettings.Achievements.bHasUsedNonMeleeOnQueenYatcha = true;
        }
        if (this.bossType.ToString() == "BossOldRamishar" && !data.IsMelee)
        {
            GameSettings.Achievements.bHasUsedNonMeleeOnOldRashimer = true;
        }
        if (this._currentBossAttackStage != EBossAttackPhase.Intro && this._bossHealth > 0f)
        {
            data.Damage = Mathf.Clamp(data.Damage, 0f, 250f);
            this._bossHealth -= data.Damage;
            if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
            {
                NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
                {
                    this.UniqueID,
                    (int)EBossNetworkAction.BossHealthUpdate,
                    this._bossHealth
                });
            }
            GameDirector.instance.SetBossHPBar(this._bossHealth, this.config.BaseHealth, this.BossNameKeyID);
            this.CheckWeaponEffects(data);
            // The clamped damage is cast to int for the effects callback, so 12.7 is passed as 12.
            this.ChildDamageEffects((int)data.Damage, data.DamagePosition, data);
            this.CheckDeath(data);
        }
    }

    protected virtual void ChildDeath()
    {
    }

    protected virtual void ChildDamageEffects(int damageDelta, Vector3 damagePos, DamageData damageData)
    {
        UnityEngine.Object.Instantiate(ParticleManager.ParticleLibrary["EnemyBlood_Hit_A"], damagePos, Quaternion.identity);
        MasterAudio.PlaySound3DAtVector3AndForget("gordon_take_damage", base.transform.position);
    }

    /// <summary>
    /// Stops the boss and removes its rigidbody and collider. From the next frame Update sees no
    /// rigidbody and only runs ChildDeathSequence.
    /// </summary>
    private void StartDeath()
    {
        this._moveDirection = Vector2.zero;
        this.rigidbody.velocity = Vector3.zero;
        this._currentBossAttackStage = EBossAttackPhase.Death;
        UnityEngine.Object.Destroy(this.rigidbody);
        UnityEngine.Object.Destroy(base.collider);
        this.ChildDeath();
    }

    /// <summary>
    /// Only the host or an offline game ends the mission, 2 to 3 seconds later at random; the
    /// duration argument is not read.
    /// </summary>
    protected void TriggerFanfare(float duration = 5f)
    {
        if ((CentralHQ.IsOnlineGame && NetworkHQ.IsHost) || !CentralHQ.IsOnlineGame)
        {
            base.Invoke("Fanfare", UnityEngine.Random.Range(2f, 3f));
        }
    }

    private void Fanfare()
    {
        UnityEngine.Object.Destroy(base.gameObject);
        GameDirector.instance.MissionComplete();
    }

    /// <summary>
    /// Hitting a Boundary puts the boss back where Update last recorded it, but only for bosses
    /// with a torso animation. Other collisions go to ChildTouchProp.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Boundary")
        {
            if (this._torsoAnim != null)
            {
                base.transform.position = this.lastPosition;
            }
        }
        else
        {
            this.ChildTouchProp(collision);
        }
    }

    protected virtual void ChildTouchProp(Collision collision)
    {
    }

    /// <summary>
    /// Default chase: the move direction eases toward the target by a fraction deltaTime of the gap
    /// each frame, 2% at 0.02 s. It is not renormalised, so speed dips while turning, and it is
    /// halved while frozen. Held at zero during conversations or pauses.
    /// </summary>
    protected virtual void ChildMove()
    {
        if (this._conversationManager.bPlayingConversation || GameDirector.GamePaused)
        {
            this.rigidbody.velocity = Vector3.zero;
            return;
        }
        this._moveDirection = Vector3.Lerp(this._moveDirection, (this._targetPlayer.transform.position - base.transform.position).normalized, Time.deltaTime);
        this.rigidbody.velocity = this._moveDirection * this.config.BaseSpeed * (this._bFrozen ? 0.5f : 1f);
        this.newPos = base.transform.position;
    }

    /// <summary>
    /// Each physics step sets depth from the lowest visible point of the feet, or of the body if
    /// there are no feet, using the same y * 0.05 - 0.05 rule as the spawn code.
    /// </summary>
    private void FixedUpdate()
    {
        Vector3 position = base.transform.position;
        float z;
        if (this._feetAnim != null)
        {
            z = this._feetAnim.renderer.bounds.min.y * 0.05f - 0.05f;
        }
        else
        {
            z = base.renderer.bounds.min.y * 0.05f - 0.05f;
        }
        position.z = z;
        base.transform.position = position;
        if (this._feetAnim != null)
        {
            this._feetAnim.transform.localPosition = this._footOffset;
        }
    }

    protected virtual void ChildMovementEffects()
    {
    }

    protected virtual void ChildDeathSequence()
    {
    }

    /// <summary>
    /// Per-frame driver. It stops early when dead, paused, finished, talking, dormant or unstarted.
    /// Otherwise it updates the weapon and cooldowns. A client then interpolates and returns, while
    /// the host or an offline game runs the stage logic, the phase check and sprite facing.
    /// </summary>
    private void Update()
    {
        // StartDeath destroys the rigidbody, so its absence marks a dead boss here.
        if (this.rigidbody == null)
        {
            if (this._currentBossAttackStage == EBossAttackPhase.Death) this.ChildDeathSequence();
            return;
        }
        this.lastPosition = base.transform.position;
        if (GameDirector.GamePaused || GameDirector.MissionFinished)
        {
            this.rigidbody.velocity = Vector3.zero;
            base.transform.position = this.lastPosition;
        }
        else if (this._conversationManager.bPlayingConversation || this._currentBossAttackStage == EBossAttackPhase.None || this._currentBossAttackStage == EBossAttackPhase.Dormanet)
        {
            this.rigidbody.velocity = Vector3.zero;
            base.transform.position = this.lastPosition;
        }
        else
        {
            if (this._bossWeapon != null)
            {
                this._bossWeapon.UpdateWeapon(1f);
                this._bossWeapon.UpdateTracking();
            }
            this.ApplyCooldowns();
            this.lastPosition = base.transform.position;
            if ((int)this.spriteAimDirection != (int)this.oldSpriteAimDirection)
            {
                this.OnAimDirectionChanged((int)this.spriteAimDirection);
            }
            if (GameSettings.DebugMode)
            {
                if (Input.GetKeyDown(KeyCode.P))
                {
                    this._bossHealth = 1f;
                }
                if (Input.GetKeyDown(KeyCode.O))
                {
                    base.transform.position = GameDirector.GameCamera.transform.position;
                }
            }
            if (CentralHQ.GameConnectionType == EGameConnection.Online)
            {
                if (!NetworkHQ.IsHost)
                {
                    // Adds deltaTime * SendRate each frame, so the timer reaches 1 after one send
                    // interval. At SendRate 10 and 0.02 s frames it gains 0.2 per frame and
                    // arrives in 5 frames.
                    this.packetTimer += Time.deltaTime / (1f / NetworkHQ.SendRate);
                    if (this.packetTimer > 1f)
                    {
                        this.packetTimer = 1f;
                    }
                    this.newPos = Vector3.Lerp(this.lastPacketPos, this.packetPos, this.packetTimer);
                    if (this._feetAnim != null)
                    {
                        this.newPos.z = this._feetAnim.renderer.bounds.min.y * 0.05f - 0.05f;
                    }
                    else
                    {
                        this.newPos.z = base.renderer.bounds.min.y * 0.05f - 0.05f;
                    }
                    base.transform.position = this.newPos;
                    this.ChildMovementEffects();
                    if (this._currentBossAttackStage == EBossAttackPhase.Intro)
                    {
                        if (this._conversationManager.bPlayingConversation)
                        {
                            return;
                        }
                        this.TriggerAnimationForPhaseIntro(this._phaseIndex);
                    }
                    // Clients return here, so attack choice, phase triggers and facing below run
                    // only on the host or offline; clients follow the host's packets.
                    return;
                }
                this._sendTimer += Time.deltaTime;
                // The host sends position and aim about SendRate times per second.
                if (this._sendTimer > 1f / NetworkHQ.SendRate)
                {
                    this._sendTimer = 0f;
                    NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
                    {
                        this.UniqueID,
                        (int)EBossNetworkAction.BossPositionUpdate,
                        base.transform.position.x,
                        base.transform.position.y,
                        (int)this.spriteAimDirection
                    });
                }
            }
            if (this._bFrozen && this._damageMaterial)
            {
                base.renderer.material.SetFloat("_FlashStrength", 2.75f);
                base.renderer.material.SetVector("_MainColour", new Vector4(0f, 0f, 1f, 0.5f));
            }
            if (this._bShocked && this._bossWeapon != null)
            {
                this._bossWeapon.ForceFireWeapon((int)this.spriteAimDirection, base.renderer.bounds.center);
            }
            switch (this._currentBossAttackStage)
            {
                // The intro animation hook is called every frame while in Intro; the override
                // decides when the intro ends.
                case EBossAttackPhase.Intro:
                    {
                        this.TriggerAnimationForPhaseIntro(this._phaseIndex);
                        break;
                    }
                case EBossAttackPhase.Movement:
                    {
                        // A dead or missing target is replaced with a random living player before
                        // the chase.
                        if (this._targetPlayer == null || this._targetPlayer.PawnState != EPawnState.Alive)
                        {
                            this.FindHero(ETargetMethod.RandomTarget);
                        }
                        this.lastPosition = base.transform.position;
                        this._moveDirection = Vector3.Lerp(this._moveDirection, this._targetDirection, Time.deltaTime);
                        this._targetDirection = (this._targetPlayer.transform.position - base.transform.position).normalized;
                        this.ChildMove();
                        this.ChildMovementEffects();

                        if (this.bPlayFootSounds)
                        {
                            this._footSoundTimer -= Time.deltaTime;
                            if (this._footSoundTimer <= 0f)
                            {
                                this.PlayFootSound();
                            }
                        }
                        if (this._proximityAttackCooldown <= 0f)
                        {
                            // Any cached player within 1.4 units starts a Proximity attack, then
                            // proximity checks pause for 1 second.
                            for (int i = 0; i < this.localPlayerCache.Count; i++)
                            {
                                if (this.localPlayerCache[i] != null && Vector3.Distance(this.localPlayerCache[i].transform.position, base.transform.position) < 1.4f)
                                {
                                    this.DetermineAttack(EAttackTrigger.Proximity);
                                    this._proximityAttackCooldown = 1f;
                                }
                            }
                        }
                        else
                        {
                            this._proximityAttackCooldown -= Time.deltaTime;
                        }
                        this._timeUntilAttack -= Time.deltaTime;
                        if (this._timeUntilAttack <= 0f)
                        {
                            this.DetermineAttack(EAttackTrigger.Timer);
                        }
                        break;
                    }
                case EBossAttackPhase.Death:
                    {
                        this.ChildDeathSequence();
                        return;
                    }
                case EBossAttackPhase.Attacking:
                    {
                        if (this.AttackDelegate != null)
                        {
                            this.AttackDelegate();
                        }
                        // Only changes to the attack sub-phase are sent to clients, not every
                        // frame.
                        if (this._currentAttackPhase != this._oldAttackPhase)
                        {
                            this._oldAttackPhase = this._currentAttackPhase;
                            if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
                            {
                                NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, new object[]
                                {
                                    this.UniqueID,
                                    (int)EBossNetworkAction.BossSetAttackStage,
                                    this._currentAttackPhase
                                });
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
            this.CheckPhaseTrigger();
            // Faces the sprite by horizontal movement since lastPosition was last recorded, with
            // no change when x has not moved.
            if (this.lastPosition.x > base.transform.position.x)
            {
                base.transform.localScale = this.LeftScale;
                return;
            }
            if (this.lastPosition.x < base.transform.position.x)
            {
                base.transform.localScale = this.RightScale;
            }
        }
    }

    /// <summary>
    /// Advances the cooldown of every attack in the active phase only; other phases' cooldowns stay
    /// where they were.
    /// </summary>
    private void ApplyCooldowns()
    {
        for (int i = 0; i < this._activeBossPhase.BossAttacks.Count; i++)
        {
            this._activeBossPhase.BossAttacks[i].ProceedCooldown(Time.deltaTime);
        }
    }
}
