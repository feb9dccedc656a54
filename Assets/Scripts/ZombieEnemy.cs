/*
 * Controls a melee zombie drawn with a Spine skeleton. SetConfig maps the config index to a zombie
 * type, equips the melee weapon as a child and loads one skeleton asset for every direction. It
 * then starts the walk loop and, in online games, registers the zombie by UniqueID. Offline or on
 * the host, each alive frame runs ZombieUpdate, which chases a random living player, counts down
 * and swings when in range. Death stops motion and plays the death clip; half a second later the
 * body becomes resurrectable, the state that Revive, called by type C ghosts, requires.
 */
#define DEBUG_ENEMY
using System.Linq;
using UnityEngine;
using Spine;

public class ZombieEnemy : Enemy
{
    /// <summary>
    /// Spine time scale for the walk loop; attacks and revivals play at 1.0.
    /// </summary>
    public float _zombieAnimationSpeed;
    private EZombieType _zombieType;

    public override float PointValue { get { return config.XPDropped;}}

    delegate void _internal_update();
    private _internal_update UpdateAlive;
    
    private float _pathTimer = 3.0f;

    protected override void SetTorsoAnimation(string newAnim)
    {
        PlayAnimation(newAnim);
    }

    public override void SetConfig(int configIndex)
    {
        _pawnConfigIndex = configIndex;
        config = CentralHQ.EnemyData[configIndex];
        // Zombie entries begin at enemy index 17, so index 17 becomes type value 0.
        configIndex -= 17;

        bTorsoAnimOnly = true;
        _renderer = renderer;
        _damagePrefix = "zombie_damage";

        GPTransform = transform;

        PlaySound("zombie_spawn");

        MovementSpeed = config.MaxSpeed;

        _leftScale = new Vector3(-_displayScale, _displayScale, -0.01f);
        _rightScale = new Vector3(_displayScale, _displayScale, -0.01f);

        _zombieType = (EZombieType)configIndex;

        switch (_zombieType)
        {
            case EZombieType.A:
                _activeWeapon = CentralHQ.AssignWeapon("ZombieMelee");
                UpdateAlive = ZombieUpdate;
                break;
            case EZombieType.B:
                _activeWeapon = CentralHQ.AssignWeapon("ZombieMelee");
                UpdateAlive = ZombieUpdate;
                _damagePrefix = "bloat_damage";
                break;
            case EZombieType.C:
                _activeWeapon = CentralHQ.AssignWeapon("ZombieMelee");
                UpdateAlive = ZombieUpdate;
                _damagePrefix = "ghoul_damage";
                break;
            default:
                _activeWeapon = CentralHQ.AssignWeapon("ZombieMelee");
                UpdateAlive = ZombieUpdate;
                break;
        }

        bZombie = true;

        _activeWeapon.Init(this);

        _activeWeapon.transform.parent = transform;
        _activeWeapon.transform.localPosition = Vector3.zero;

        var animations = ResourcesManager.RequestDataAssetsForEnemy(config.AnimationPrefix.Trim());
        _initialSkinName = config.AnimationPrefix.Trim();

        // All three direction slots share the first asset, so the zombie uses one skeleton
        // whatever its facing.
        DirectionAnimations[0] = animations[0];
        DirectionAnimations[1] = animations[0];
        DirectionAnimations[2] = animations[0];

        skelAnimator.initialSkinName = _initialSkinName;
        skelAnimator.skeletonDataAsset = DirectionAnimations[2];
        skelAnimator.Initialize();
        skelAnimator.state.SetAnimation(0, "walk", true);
        skelAnimator.timeScale = _zombieAnimationSpeed;
        torsoAnim = "walk";

        _health = config.Health * GameDirector.DifficultyScalar * (_enemySubsetType == EEnemySubset.Champion ? 4 : 1);
        IsChampion = _enemySubsetType == EEnemySubset.Champion;

        var players = GameDirector.PlayerList.Where(p => p != null).ToArray();

        _targetPlayer = players[Random.Range(0, players.Length)];

        _accelScalar = config.AccelerationScalar * Random.Range(0.8f, 1.2f);
        _maxSpeed = config.MaxSpeed * Random.Range(0.9f, 1.1f);
        
        // Registers the zombie under UniqueID in a shared map that is created on first use with
        // capacity 30; a repeated ID overwrites the earlier entry.
        if(CentralHQ.IsOnlineGame)
        {
            if(NetworkHQ.NetworkZombies == null)
            {
                NetworkHQ.NetworkZombies = new System.Collections.Generic.Dictionary<string, ZombieEnemy>(30);
            }
            NetworkHQ.NetworkZombies[UniqueID] = this;
        }
        
        StartCoroutine(CheckRecycleRoutine());
    }

    /// <summary>
    /// Only type B explodes. Every type then stops moving, hides its marker, destroys its badge,
    /// loses its collider and plays the death clip, becoming revivable after 0.5 s.
    /// </summary>
    public override void StartDeathSequence(bool bFromNetwork = false)
    {
        switch (_zombieType)
        {
            case EZombieType.B:
                ExplosionDeath((int)ERadiusEffects.ZombieA);
                break;
        }

        rigidbody.velocity = Vector3.zero;

        OnEnemyDeath(bFromNetwork);

        if (objMarker != null)
        {
            objMarker.renderer.enabled = false;
        }

        if (specialBadge != null)
        {
            Destroy(specialBadge);
        }

        rigidbody.velocity = Vector3.zero;

        curSpeed = Vector3.zero;
        targetSpeed = Vector3.zero;

        collider.enabled = false;

        skelAnimator.state.SetAnimation(0, "death", false);

        // Until this fires, Revive does nothing.
        Invoke("SetResurrectable", 0.5f);
    }

    private void SetResurrectable()
    {
        bResurrectable = true;
    }

    public override void SetConfigPreLoad(int configIndex)
    {
        bPreLoad = true;
    }

    Vector3 _targetDir;
    bool bResurrectable;

    void UpdateDead()
    {
    }

    float _accelScalar;
    float _maxSpeed;
    float _deltaTime;
    float prevMovementSpeed;
    float movementSpeed;

    protected override void UpdatePawn()
    {
        _deltaTime = Time.deltaTime * _deltaTimeModifier;

        switch (_pawnState)
        {
            case EPawnState.Dying:
                UpdateDead();
                break;
            case EPawnState.Alive:
                if (CentralHQ.DebugZombie)
                {
                }
                else
                {
                    // Online guests skip the AI entirely.
                    if (CentralHQ.GameConnectionType == EGameConnection.Online && !NetworkHQ.IsHost) return;

                    UpdateAlive();
                }
                break;
        }
    }

    protected override void TakeDamage(DamageData damageData)
    {
        base.TakeDamage(damageData);
    }

    public override void MuzzleFlash(string state = "shoot")
    {
    }

    protected override void SetDirectionData(int direction, string prefix = "aim")
    {
        //Do nothing. here.
    }
    

    /// <summary>
    /// Plays a one-shot clip at normal speed and subscribes to completion so that state_Complete
    /// can return the zombie to walking.
    /// </summary>
    void AppendAnimation(string animation)
    {
        skelAnimator.timeScale = 1.0f;
        skelAnimator.state.SetAnimation(0, animation, false);
        skelAnimator.state.Complete += state_Complete;
    }
    
    /// <summary>
    /// Restores the walk loop at zombie speed unless the zombie is dead, then unsubscribes so the
    /// handler runs once per AppendAnimation.
    /// </summary>
    private void state_Complete(Spine.AnimationState state, int trackIndex, int loopCount)     
    {
        if (_health > 0)
        {
            skelAnimator.state.SetAnimation(0, "walk", true);
            skelAnimator.timeScale = _zombieAnimationSpeed;
        }
        skelAnimator.state.Complete -= state_Complete;
    }

    void Move()
    {
        if(CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
        {
            //Online Guests don't control the zombies.
            return;
        }

        // The direction is flattened onto the x–y plane before normalising, so a depth difference
        // doesn't shorten it.
        _targetDir = _targetPlayer.transform.position - transform.position;
        _targetDir.z = 0;
        _targetDir.Normalize();

        prevMovementSpeed = movementSpeed;
        movementSpeed = curSpeed.magnitude;

        // Beyond 0.64 units the zombie heads straight at the player; closer in, curSpeed keeps its
        // last value.
        if (Vector3.Distance(transform.position, _targetPlayer.transform.position) > 0.64f)
        {
            curSpeed = _targetDir;
        }

        targetSpeed = _targetDir;

        // Faces right when heading right unless its velocity already points right, and the mirror
        // case for left; an x of exactly zero leaves the scale unchanged.
        if (targetSpeed.x > 0)
        {
            if (rigidbody.velocity.x <= 0)
            {
                transform.localScale = _rightScale;
            }
        }

        if (targetSpeed.x < 0)
        {
            if (rigidbody.velocity.x >= 0)
            {
                transform.localScale = _leftScale;

            }
        }
    }

    /// <summary>
    /// Only bodies past the 0.5 s death delay respond. Revival restores full scaled health, the
    /// collider and the time modifier, and counts the zombie as active again. It also resets the
    /// skeleton and restarts the recycle check. The flag is cleared, so a second call does nothing.
    /// </summary>
    public void Revive()
    {
        if (bResurrectable)
        {
            _pawnState = EPawnState.Alive;
            PlaySound("zombie_revive");
            _health = config.Health * GameDirector.DifficultyScalar *
                      (_enemySubsetType == EEnemySubset.Champion ? 4 : 1);
            collider.enabled = true;
            _deltaTimeModifier = 1.0f;

            GameDirector.ActiveEnemyCount++;

            bResurrectable = false;

            skelAnimator.timeScale = 1.0f;
            skelAnimator.state.SetAnimation(0, "walk", false);
            skelAnimator.Initialize();
            skelAnimator.skeleton.SetToSetupPose();


            if (objMarker != null)
            {
                objMarker.renderer.enabled = true;
            }

            StartCoroutine(CheckRecycleRoutine());
        }
    }

    public override void Knockback(float knockBack, Vector3 direction)
    {
        //No Knockback!
    }

    public override void Knockback(float knockBack, int impulseDir = 0)
    {
        //No Knockback!
    }

    void ZombieUpdate()
    {
        // Non-champion health above the scaled maximum drops to 5% of base; e.g. base 60 at scalar
        // 1 with 80 health becomes 3.
        if (_health > config.Health * GameDirector.DifficultyScalar && _enemySubsetType != EEnemySubset.Champion)
        {
            _health = config.Health * 0.05f;
        }

        if (_targetPlayer == null)
        {
            var players = GameDirector.PlayerList.Where(p => p != null).ToArray();
            _targetPlayer = players[Random.Range(0, players.Length)];
        }

        Move();

        // Champions count down twice as fast, so their 2-second cooldown lasts 1 second.
        _attackTimer -= Time.deltaTime * (_enemySubsetType == EEnemySubset.Champion ? 2 : 1) * _deltaTimeModifier;

        if(CentralHQ.OfflineOrOnlineAndHost)
        {
            // An attack needs the player within AttackRange and an expired timer. It rearms for 2
            // s, aims, plays the attack clip and fires.
            if (Vector3.Distance(_targetPlayer.transform.position, transform.position) < config.AttackRange && _attackTimer <= 0)
            {
                _attackTimer = 2.0f;
                GetAimDirection(_targetPlayer);
                AppendAnimation("attack");
                FireWeapon();
            }
        }


        // The weapon is updated with the scaled frame time.
        if(_activeWeapon != null)
        {
            _activeWeapon.UpdateWeapon(Time.deltaTime * _deltaTimeModifier);
        }
    }
}
