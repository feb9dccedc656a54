/*
 * Drives three ghost enemy variants chosen by config index. SetConfig maps the index to a ghost
 * type and binds UpdateAlive to GhostUpdateA, B or C, along with a weapon, death effect and
 * animation prefix. Each frame UpdatePawn scales delta time and clamps overflowing health. On the
 * host or offline it then updates the weapon and runs the bound routine. Type A fires on a
 * 5-second timer; B fires when in range and periodically turns translucent and untouchable; C
 * calls the interval manager's TeleportEnemy at its tile and revives nearby dead zombies. All
 * three steer toward a randomly picked player through Move, and death hides the sprite, spawns a
 * particle and destroys the object half a second later.
 */
#define DEBUG_ENEMY
using System;
using System.Collections;
using System.Linq;
using Spine;

public class GhostEnemy : Enemy
{
    /// <summary>
    /// Last unprefixed name passed to PlayAnimation, so a clip that is already playing is not
    /// restarted.
    /// </summary>
    private string _prevAnimName;
    private float _deltaTime;
    public tk2dSpriteAnimator _spriteAnimator;
    public tk2dSprite _sprite;
    private Weapon _ghostWeapon;
    /// <summary>
    /// Set while an attack is in progress; type A's countdown pauses until GhostAAttack clears it.
    /// </summary>
    private bool bAttackActive;
    private String _deathEffect;

    private float _maxSpeed;
    private float _accelScalar;

    /// <summary>
    /// Seconds until type B fades again; it starts at 0, so a type B ghost fades on its first alive
    /// update.
    /// </summary>
    private float _fadeActivationTimer;
    /// <summary>
    /// True from the start of a fade until InvinciFade restores full alpha; TakeDamage ignores
    /// every hit meanwhile.
    /// </summary>
    private bool bFadeActive;

    private delegate void _update_alive();
    /// <summary>
    /// Per-type behaviour chosen in SetConfig and called every alive frame, offline or on the host.
    /// </summary>
    private _update_alive UpdateAlive;

    private EnemyConfig config;

    private EGhostType _ghostType;

    public override float PointValue { get { return config.XPDropped;}}

    private System.Collections.Generic.List<Enemy> _reviveTargets;

    private String _animationPrefix;

    /// <summary>
    /// Plays prefix plus animName only when the name differs from the last one or forcePlay is set;
    /// e.g. a type B ghost asking for Idle plays Ghost_02_Idle once, and repeated Idle calls do
    /// nothing.
    /// </summary>
    protected override void PlayAnimation(String animName, bool forcePlay = false)
    {
        if (forcePlay || animName != _prevAnimName)
        {
            _spriteAnimator.Play(_animationPrefix + animName);
            _prevAnimName = animName;
        }
    }

    protected override void SetTorsoAnimation(String newAnim)
    {
        PlayAnimation(newAnim);
    }

    public override void SetConfig(int configID)
    {
        _pawnConfigIndex = configID;
        config = CentralHQ.EnemyData[configID];
        // Ghost entries begin at enemy index 14, so index 14 becomes ghost type value 0, 15
        // becomes 1, and so on.
        configID -= 14;
        
        bUsesAnimator = true;
        _renderer = renderer;
        _ghostType = (EGhostType)configID;
        _collisionEnabled = false;

        MovementSpeed = config.MaxSpeed;

        _damagePrefix = "ghoul_damage";

        switch(_ghostType)
        {
            case EGhostType.A:
                _activeWeapon = CentralHQ.AssignWeapon("GhostWeaponA");
                UpdateAlive = GhostUpdateA;
                _deathEffect = "EnemyDeathGhost_A";
                _animationPrefix = "Ghost_01_";
                break;

            case EGhostType.B:
                _activeWeapon = CentralHQ.AssignWeapon("GhostWeaponB");
                UpdateAlive = GhostUpdateB;
                _deathEffect = "EnemyDeathGhost_B";
                 _animationPrefix = "Ghost_02_";
                break;

            case EGhostType.C:
                // No weapon is assigned for type C; the _activeWeapon null checks here, in
                // UpdatePawn and in Move cover that case.
                UpdateAlive = GhostUpdateC;
                _deathEffect = "EnemyDeathGhost_C";
                 _animationPrefix = "Ghost_03_";
                break;

            default:
                _activeWeapon = CentralHQ.AssignWeapon("GhostWeaponA");
                UpdateAlive = GhostUpdateA;
                _deathEffect = "EnemyDeathGhost_B";
                 _animationPrefix = "Ghost_01_";
                break;
        }

        _leftScale = new UnityEngine.Vector3(-_displayScale, _displayScale, 0.01f);
        _rightScale = new UnityEngine.Vector3(_displayScale, _displayScale, 0.1f);

        if(_activeWeapon != null)
        {
            _activeWeapon.Init(this);
            _activeWeapon.transform.localPosition = UnityEngine.Vector3.zero;
        }
        PlayAnimation("Idle", true);

        // Champions get four times the difficulty-scaled health; e.g. config Health 50 at
        // DifficultyScalar 1.5 gives 75, or 300 for a champion.
        _health = config.Health * GameDirector.DifficultyScalar * (_enemySubsetType == EEnemySubset.Champion ? 4 : 1);
        IsChampion = _enemySubsetType == EEnemySubset.Champion;

        var players = FindObjectsOfType(typeof(PlayerController)) as PlayerController[];
        _targetPlayer = players[UnityEngine.Random.Range(0, players.Length)];

        // Per-instance jitter keeps ghosts spawned together from moving in lockstep: acceleration
        // is 80–120% of config and top speed 90–110%.
        _accelScalar = config.AccelerationScalar * UnityEngine.Random.Range(0.8f, 1.2f);
        _maxSpeed = config.MaxSpeed * UnityEngine.Random.Range(0.9f, 1.1f);

        StartCoroutine(CheckRecycleRoutine());
    }

    public override void SetConfigPreLoad(int configIndex)
    {
        bPreLoad = true;
    }

    private void UpdateDead()
    {
    }

    protected override void UpdatePawn()
    {
        // Scaled frame time used by Move and GhostUpdateA; GhostUpdateB, GhostUpdateC and
        // InvinciFade use raw Time.deltaTime instead.
        _deltaTime = UnityEngine.Time.deltaTime * _deltaTimeModifier;

        // Non-champion health above its difficulty-scaled maximum collapses to 5% of base health;
        // e.g. base 100 at scalar 1 with 150 health drops to 5.
        if (_health > config.Health * GameDirector.DifficultyScalar && _enemySubsetType != EEnemySubset.Champion)
        {
            _health = config.Health * 0.05f;
        }

        switch (_pawnState)
        {
            case EPawnState.Dying:
                UpdateDead();
                break;
            case EPawnState.Alive:
                if (!CentralHQ.DebugZombie)
                {
                    // Online guests stop here, so the weapon update and the per-type AI run only
                    // offline or on the host.
                    if (CentralHQ.GameConnectionType == EGameConnection.Online && !NetworkHQ.IsHost) return;

                    if(_activeWeapon != null)
                    {
                        _activeWeapon.UpdateWeapon(_deltaTimeModifier);
                    }

                    UpdateAlive();
                }
                break;
        }
    }

    /// <summary>
    /// Does nothing during a type B fade; otherwise it plays the hit sound before the shared damage
    /// handling.
    /// </summary>
    protected override void TakeDamage(DamageData damageData)
    {
        //Avoid damage while fading.
        if(bFadeActive)
        {
            return;
        }

        PlaySound("ghoul_damage");
        base.TakeDamage(damageData);
    }

    private void Move()
    {
        if (CentralHQ.OfflineOrOnlineAndHost)
        {
            // Picks a new random player when the current target is gone.
            if (_targetPlayer == null)
            {
                var players = FindObjectsOfType(typeof(PlayerController)) as PlayerController[];
                _targetPlayer = players[UnityEngine.Random.Range(0, players.Length)];
            }

            float playerDist = UnityEngine.Vector3.Distance(_targetPlayer.transform.position, transform.position);

            // The heading is refreshed only beyond 4 units. Inside that range targetSpeed keeps
            // its last value, so the ghost drifts on its old course instead of stopping on the
            // player.
            if (playerDist > 4)
            {
                targetSpeed = (_targetPlayer.transform.position - transform.position).normalized * 1.5f;
            }

            // Eases the current velocity toward the target each frame; the blend factor is frame
            // time times _accelScalar, so a higher scalar turns faster.
            curSpeed.x = UnityEngine.Mathf.Lerp(curSpeed.x, targetSpeed.x, _deltaTime * _accelScalar);
            curSpeed.y = UnityEngine.Mathf.Lerp(curSpeed.y, targetSpeed.y, _deltaTime * _accelScalar);
            
            // The target vector has length 1.5, so once curSpeed has converged the ghost covers
            // 1.5 × _maxSpeed units per second.
            newPos.x += curSpeed.x * (_maxSpeed * _deltaTime);
            newPos.y += curSpeed.y * (_maxSpeed * _deltaTime);
            
            // Depth follows height: y = 2 gives z = 0.07, and y = 0 gives z = -0.03.
            newPos.z = newPos.y * 0.05f - 0.03f;

            rigidbody.MovePosition(newPos);
        }

        // The weapon is moved to newPos even when the host-only block above is skipped and newPos
        // is not advanced.
        if (_activeWeapon != null)
        {
            _activeWeapon.transform.position = newPos;
        }
    }

    /// <summary>
    /// Starts the visual teardown coroutine and runs the shared death handling at once; the object
    /// itself is destroyed 0.5 s later.
    /// </summary>
    public override void StartDeathSequence(bool bFromNetwork = false)
	{
        StartCoroutine(DoDeathEffect());
        OnEnemyDeath(bFromNetwork);
	}

    private IEnumerator DoDeathEffect()
    {
        renderer.enabled = false;
        PlaySound("ghoul_die");

        UnityEngine.GameObject go = ParticleManager.SpawnParticle(_deathEffect);
        go.transform.position = transform.position + new UnityEngine.Vector3(0f, 0f, -0.2f);

        yield return new UnityEngine.WaitForSeconds(0.5f);

        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// Attack shared by types A and B. It aims at the target, fires along the sprite direction
    /// index and holds the Attack clip for 0.5 s. It then returns to Idle and clears bAttackActive.
    /// </summary>
    private IEnumerator GhostAAttack()
    {
        GetAimDirection(_targetPlayer);
        _activeWeapon.FireWeapon((int)spriteDirectionIndex, transform.position);
        _attackTimer = 5.0f;
        PlayAnimation("Attack", true);
        yield return new UnityEngine.WaitForSeconds(0.5f);
        PlayAnimation("Idle", true);
        bAttackActive = false;
    }

    /// <summary>
    /// Counts down only while no attack is running. At zero it flags the attack and rearms the
    /// timer, but only the host or offline starts the coroutine.
    /// </summary>
    private void GhostUpdateA()
    {
        if(!bAttackActive)
        {
            _attackTimer -= _deltaTime;

            if(_attackTimer <= 0)
            {
                bAttackActive = true;
                _attackTimer = 5.0f;
                if (CentralHQ.OfflineOrOnlineAndHost)
                {
                    StartCoroutine(GhostAAttack());
                }
            }
        }

        Move();
    }

    /// <summary>
    /// Fades the sprite to translucent with its collider off and holds for 2 or 3 seconds, because
    /// the integer Random.Range excludes its maximum of 4. It then fades back in and schedules the
    /// next fade 8–11 s out.
    /// </summary>
    private IEnumerator InvinciFade()
    {
        var fadeColour = _sprite.color;

        PlayAnimation("Attack", true);

        collider.enabled = false;

        // Lerping toward 0.3 never quite reaches it, so the loop stops at 0.35. The fade-in below
        // likewise targets 1.0, stops at 0.98 and then snaps alpha to 1.
        while(fadeColour.a > 0.35f)
        {
            fadeColour.a = UnityEngine.Mathf.Lerp(fadeColour.a, 0.3f, UnityEngine.Time.deltaTime);
            _sprite.color = fadeColour;
            yield return 0;
        }
        yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(2, 4));

        while (fadeColour.a < 0.98f)
        {
            fadeColour.a = UnityEngine.Mathf.Lerp(fadeColour.a, 1.0f, UnityEngine.Time.deltaTime);
            _sprite.color = fadeColour;
            yield return 0;
        }

        PlayAnimation("Idle");
        fadeColour.a = 1.0f;
        _sprite.color = fadeColour;

        collider.enabled = true;

        bFadeActive = false;
        _fadeActivationTimer = UnityEngine.Random.Range(8f, 11f);
    }

    public override void Knockback(float knockBack, UnityEngine.Vector3 direction)
    {
        //No Knockback!
    }

    public override void Knockback(float knockBack, int impulseDir = 0)
    {
        //No Knockback!
    }

    /// <summary>
    /// Fading and shooting run independently, so type B can fire mid-fade. GhostAAttack sets the
    /// timer to 5 before its first yield, so the 1.5 assigned right after StartCoroutine is the
    /// value that holds.
    /// </summary>
    private void GhostUpdateB()
    {
        if(!bFadeActive)
        {
            if(_fadeActivationTimer <= 0)
            {
                bFadeActive = true;
                StartCoroutine(InvinciFade());
            }
            else
            {
                _fadeActivationTimer -= UnityEngine.Time.deltaTime;
            }
        }

        if (CentralHQ.OfflineOrOnlineAndHost)
        {
            _attackTimer -= UnityEngine.Time.deltaTime;

            var playerDist = UnityEngine.Vector3.Distance(_targetPlayer.transform.position, transform.position);

            if (playerDist < config.AttackRange && _attackTimer <= 0)
            {
                StartCoroutine(GhostAAttack());
                _attackTimer = 1.5f;
            }
        }

        Move();
    }

    /// <summary>
    /// Invoked by name from GhostUpdateC to return from the Attack clip to Idle after 0.4 s.
    /// </summary>
    private void IdleAnim()
    { 
        PlayAnimation("Idle", true);
    }

    /// <summary>
    /// Moves every frame. Offline or on the host, its timer counts down, and at zero it teleports
    /// via its current tile, revives nearby zombies and rearms for 6–12 s.
    /// </summary>
    private void GhostUpdateC()
    {
        Move();

        if (CentralHQ.OfflineOrOnlineAndHost && !bAttackActive)
        {
            if (_attackTimer <= 0)
            {
                PlaySound("ghoul_attack");
                PlayAnimation("Attack", true);

                // Adding half a tile before truncating rounds to the nearest 0.64-unit tile; e.g.
                // x = 1.0 gives 1.32 / 0.64 = 2.06, which is tile 2.
                int tileIndexX = (int)((transform.position.x + 0.32f) / 0.64f);
                int tileIndexY = (int)((transform.position.y + 0.32f) / 0.64f);

                GameDirector.SpecialOverride = false;
                GameDirector.intervalManager.TeleportEnemy(tileIndexX, tileIndexY, false, 8f, UnityEngine.Random.Range(2, 5));

                //Also Resurrect!
                //Revive zombies close by while the enemy cap allows it.

                var allZombies = FindObjectsOfType(typeof(ZombieEnemy)) as ZombieEnemy[];

                // Only zombies within 5 units are candidates for revival.
                allZombies = allZombies.Where(z => UnityEngine.Vector3.Distance(z.transform.position, transform.position) < 5.0f).ToArray();

                // Stops once the active enemy count reaches the cap. Revive raises that count only
                // for resurrectable zombies, so the others don't use up the cap.
                for(int i = 0; i < allZombies.Length && GameDirector.ActiveEnemyCount < GameDirector.CurrentEnemyCap; ++i)
                {
                    allZombies[i].Revive();
                }

                //Hacky, but responsive.
                Invoke("IdleAnim", 0.4f);

                _attackTimer = UnityEngine.Random.Range(6f, 12f);
            }
            else
            {
                _attackTimer -= UnityEngine.Time.deltaTime;
            }
        }
    }
}
