/*
 * A pooled projectile that one of two InitBullet overloads reinitialises: one for boss shots, one
 * for pawn shots. SetSprite picks visuals from the ammo config, and each Update then moves the
 * shot in a straight line, toward a seeking target, or along an arc for gravity ammo. On trigger
 * contact it skips owners, other bullets and non-blocking props, plays a hit animation, then
 * applies damage through DestroyedEffects, or on an online non-host plays only local effects.
 * Shots are deactivated rather than destroyed, so every init resets lifespan, ricochets, scalars
 * and tracking.
 */
using System.Linq;
using UnityEngine;
using DarkTonic.MasterAudio;

public class Bullet : MonoBehaviour
{
    public tk2dSpriteCollectionData BaseCollection;

    public tk2dSpriteAnimator _anim;

    /// <summary>
    /// Launch direction for gravity ammo; each bounce scales it by 0.7 and copies it back into
    /// _gravityVector, so every bounce is flatter.
    /// </summary>
    private Vector3 _baseGravity;

    private float _bounceHeight;

    public GameObject _bulletTrail;

    public GameObject _grenadeTrail;

    public GameObject _rpgTrail;

    public BulletCasing _casingPrefab;

    /// <summary>
    /// Seconds in flight for gravity ammo; until it passes 0.3 the collider stays off and
    /// OnTriggerEnter returns early.
    /// </summary>
    private float _fuseTimer;

    private float _gravity;

    /// <summary>
    /// Current travel vector for gravity ammo; UpdateTrajectory lowers its y by config.Mass per
    /// second, and ForceDirection and OverrideDirectionAngle also write it.
    /// </summary>
    private Vector3 _gravityVector;

    /// <summary>
    /// World y at which a lobbed shot lands: the instigator's y plus the direction's height offset,
    /// raised again on each bounce.
    /// </summary>
    private float _groundHeight;

    /// <summary>
    /// Per-direction shift of the landing height, shrunk to 30% on each bounce.
    /// </summary>
    private float _heightOffset;

    /// <summary>
    /// Seconds since init; the shot expires once this exceeds config.Lifetime times _rangeScalar.
    /// </summary>
    private float _lifeSpan;

    private tk2dSprite _mySprite;

    private GameObject _particleEffect;

    /// <summary>
    /// Simulated position of arcing ammo, copied to the transform each frame.
    /// </summary>
    private Vector3 _projPos;

    public Transform _shadow;

    private Vector3 _shadowPos;

    private Vector3 _shadowVector;

    private Vector3 _velocity;

    /// <summary>
    /// Cleared after a hit or expiry so Update stops moving the shot while its hit animation plays.
    /// </summary>
    private bool bActive;

    private bool bBossBullet;

    /// <summary>
    /// Set by SetSprite only for Bullet and Pellet sprites; read afterwards to decide whether a
    /// casing is ejected.
    /// </summary>
    private bool bCanCreateShell;

    private bool bIsCritical;

    public EnemyBoss bossInstigator;

    public int BulletDamage;

    public EWeaponEffect BulletEffect;

    public float BulletSpeed;

    /// <summary>
    /// Set when the bullet name contains "YATCHA"; landing then spawns gloop instead of an
    /// explosion collider.
    /// </summary>
    private bool bYatchaBlob;

    private AmmoConfig config;

    private int configIndex;

    public GameObject DeathHit;

    public ExplosionCollider eCollider;

    private float fireDir;

    public Sprite hitChar;

    public Sprite hitCrit;

    public Sprite hitEnv;

    public GamePawn instigator;

    private Vector3 lastPosition;

    /// <summary>
    /// Firing direction index 0–7, also passed into damage data.
    /// </summary>
    private int lockDirection;

    private Vector3 newPos;

    public EWeapons weaponEnum;

    private int weaponOwnerID;

    /// <summary>
    /// When set, gravity ammo moves through UpdateVelocity instead of UpdateTrajectory.
    /// </summary>
    private bool _bIsFromArbyter;

    private GamePawn _trackingTarget;

    private Vector3 _curHeading;

    private Vector3 _targetHeading;

    private bool _bTracking;

    /// <summary>
    /// Multiplies lifetime, so a value of 1.5 with a 1 second lifetime gives 1.5 seconds of flight.
    /// </summary>
    private float _rangeScalar = 1;

    /// <summary>
    /// Scales straight-line speed and the forward step in UpdateVelocity; seeking and arcing
    /// movement ignore it.
    /// </summary>
    private float _speedScalar = 1;

    /// <summary>
    /// False when the instigator fired from grass; such shots pass through "specialTile" props
    /// instead of stopping.
    /// </summary>
    private bool bCanDestroyGrass = true;

    /// <summary>
    /// Remaining ricochets, reset to 5 on every init; targets must lie within ricochetRadius.
    /// </summary>
    private int ricochetCount = 5;
    private float ricochetRadius = 8;

    public bool IsNeutronBeam
    {
        get
        {
            return config.AmmoSprite == EAmmoSprite.NeutronBall;
        }
    }

    private bool IsDroneShot
    {
        get
        {
            // Case-insensitive name match, used in OnTriggerEnter so drone shots pass through
            // other drones.
            return instigator != null && instigator.name.ToLower().Contains("drone");
        }
    }

    /// <summary>
    /// The -90 converts an up-based angle into the sprite's right-facing axis: 90 gives rotation 0,
    /// so _gravityVector becomes (1,0,0).
    /// </summary>
    public void ForceDirection(float angle)
    {
        transform.rotation = Quaternion.Euler(0, 0, angle - 90);
        _gravityVector = transform.TransformDirection(Vector3.right).normalized;
    }

    public void InitBullet(EnemyBoss instigator, int weaponID, bool bCritical, int direction, int aConfig, WeaponConfig wConfig = null, float angleSpread = 0, bool bNetworkSpawn = false)
    {
        // Boss variant: instigator is cleared, so HitOwner, explosions and damage attribution use
        // bossInstigator instead.
        bActive = true;
        collider.enabled = true;
        bBossBullet = true;
        bIsCritical = bCritical;
        bossInstigator = instigator;
        this.instigator = null;
        _lifeSpan = 0;
        ricochetCount = 5;
        _speedScalar = 1;
        _rangeScalar = 1;
        config = CentralHQ.AmmoData[aConfig];

        transform.rotation = Quaternion.identity;
        _shadow.rotation = Quaternion.identity;

        _mySprite = GetComponent<tk2dSprite>();
        lockDirection = direction;
        _bTracking = false;
        _trackingTarget = null;

        gameObject.SetActive(true);

        // Removes the particle effect left from this object's previous use before SetSprite may
        // attach a new one.
        if (_particleEffect != null)
            DestroyImmediate(_particleEffect);

        configIndex = aConfig;

        _groundHeight = bossInstigator.transform.position.y;
        // The shadow is parented before rotating so it moves with the bullet, then counter-rotated
        // to stay upright.
        _shadow.transform.parent = transform;
        // Direction maps to an angle of 90 - 45·direction: 0 points up (90°), 2 right (0°), 4 down
        // (-90°), stepping clockwise.
        transform.RotateAround(transform.position, Vector3.forward, 90 + direction * -45);
        if (angleSpread != 0)
        {
            transform.RotateAround(transform.position, Vector3.forward, angleSpread);
        }

        _shadow.RotateAround(transform.position, Vector3.forward, (90 + direction * -45 + angleSpread) * -1);
        // The shadow sits 0.11 below the bullet, except for directions 5–7 where the offset is 0;
        // z of 1 places it behind.
        _shadow.transform.localPosition = new Vector3(0, -0.11f + (direction > 4 ? 0.11f : 0), 1);

        if (config.ApplyGravity)
        {
            SetupGravity(direction);

            _gravity = 0.9f;
            _velocity = _gravityVector * config.Speed;
            _projPos = transform.position;
            _baseGravity = _gravityVector;
        }

        SetSprite();

        // Only a host broadcasts a locally created shot; bNetworkSpawn marks shots rebuilt from a
        // packet so they are not re-sent. Owner kind 2 here, against 0 or 1 in the pawn overload.
        if (!bNetworkSpawn && CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.BulletSpawned, 2, bossInstigator.UniqueID, transform.position.x, transform.position.y, bCritical, direction, aConfig, angleSpread, 0, -1);
        }
    }

    /// <summary>
    /// Also resets _projPos, so arcing motion starts from the new point rather than the position
    /// used at init.
    /// </summary>
    public void SetPosition(Vector3 position, bool bFromArbyter = false)
    {
        transform.position = position;
        _projPos = position;
        _bIsFromArbyter = bFromArbyter;

        // Ground is placed relative to five steps of whatever _gravityVector holds at call time:
        // at y 10 with (0,1.5,0) it becomes 17.5 - 0.32 = 17.18.
        if (bFromArbyter)
        {
            Vector3 alternateGroundPos = position + _gravityVector * 5;
            _groundHeight = alternateGroundPos.y - 0.32f;
        }
    }

    public void SetSpeedScalar(float scalar)
    {
        _speedScalar = scalar;
    }

    /// <summary>
    /// Takes an absolute angle with no -90 shift, unlike ForceDirection: 0 faces right.
    /// </summary>
    public void OverrideDirectionAngle(float newAngle)
    {
        transform.rotation = Quaternion.identity;
        transform.RotateAround(transform.position, Vector3.forward, newAngle);
        _gravityVector = transform.TransformDirection(Vector3.right).normalized;
    }

    public void NetworkEndObject()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Picks a launch vector and landing offset per direction. Every vector has positive y, so
    /// lobbed shots rise first. Upward directions (0, 1, 7) land 2–2.5 higher, sideways ones (2, 6)
    /// land level, and downward ones (3, 4, 5) land lower.
    /// </summary>
    private void SetupGravity(int direction)
    {
        switch (direction)
        {
            case 0:
                _gravityVector = new Vector3(-0f, 1.5f, 0f);
                _shadowVector = _gravityVector;
                _heightOffset = 2.5f;
                break;
            case 1:
                _gravityVector = new Vector3(0.25f, 1f, 0f);
                _shadowVector = new Vector3(0.25f, 0.25f, 0f);
                _heightOffset = 2.0f;
                break;
            case 2:
                _gravityVector = new Vector3(0.5f, 1f, 0f);
                _shadowVector = _gravityVector;
                _heightOffset = 0.0f;
                break;
            case 3:
                _gravityVector = new Vector3(0.25f, 1f, 0f);
                _shadowVector = _gravityVector;
                _heightOffset = -2.0f;
                break;
            case 4:
                _gravityVector = new Vector3(0f, 0.5f, 0f);
                _shadowVector = _gravityVector;
                _heightOffset = -2.5f;
                break;
            case 5:
                _gravityVector = new Vector3(-0.25f, 1f, 0f);
                _shadowVector = _gravityVector;
                _heightOffset = -2.0f;
                break;
            case 6:
                _gravityVector = new Vector3(-0.5f, 1f, 0f);
                _shadowVector = _gravityVector;
                _heightOffset = 0.0f;
                break;
            case 7:
                _gravityVector = new Vector3(-0.25f, 1f, 0f);
                _shadowVector = _gravityVector;
                _heightOffset = 2.0f;
                break;
        }

        // Example: instigator y 3 and direction 4 give a landing height of 0.5.
        _groundHeight += _heightOffset;
        _gravity = 0.9f;
        _velocity = _gravityVector * config.Speed;
        _projPos = transform.position;
        _baseGravity = _gravityVector;
    }

    public void InitBullet(GamePawn instigator, int weaponID, bool bCritical, int direction, int aConfig, WeaponConfig wConfig, EWeapons wEnum, float angleSpread = 0, bool bNetworkSpawn = false)
    {
        bActive = true;
        bIsCritical = bCritical;
        this.instigator = instigator;
        config = CentralHQ.AmmoData[aConfig];
        _lifeSpan = 0;
        ricochetCount = 5;

        _mySprite = GetComponent<tk2dSprite>();

        transform.rotation = Quaternion.identity;
        _shadow.rotation = Quaternion.identity;
        _bTracking = false;
        _trackingTarget = null;
        bBossBullet = false;
        _bIsFromArbyter = false;

        gameObject.SetActive(true);
        collider.enabled = true;

        if (_particleEffect != null)
            Destroy(_particleEffect);

        _speedScalar = 1;
        _rangeScalar = 1;

        // Only player shots count toward weapon statistics.
        if (instigator.IsPlayer)
        {
            GameStats.UpdateStatistic(EGameStat.Weapon, wEnum, EWeaponStat.ShotsFired, 1);
        }

        lockDirection = direction;
        weaponOwnerID = weaponID;
        weaponEnum = wEnum;
        configIndex = aConfig;

        _groundHeight = instigator.transform.position.y;

        if (wConfig != null)
            _rangeScalar = wConfig.WeaponRange;

        _shadow.transform.parent = null;

        // Sampled at fire time, so leaving grass mid-flight does not change it.
        bCanDestroyGrass = !instigator.InGrass;

        if (config.ApplyGravity)
        {
            SetupGravity(direction);
        }

        SetSprite();

        // Seeking ammo registers with its instigator; Update steers only once StartTracking has
        // supplied a target.
        if (config.ContainsBehaviour(EAmmoBehaviour.Seeking))
        {
            instigator.DoTracking(this);
        }

        // SetSprite has already run, so only Bullet and Pellet sprites eject a casing from the
        // pool; only players hear the eject sound.
        if (bCanCreateShell)
        {
            if (instigator.IsPlayer)
            {
                MasterAudio.PlaySound3DAtVector3AndForget("casing_eject", transform.position);
            }

            BulletCasing casing = GameDirector.BulletCasingPool.RequestObject();
            casing.gameObject.SetActive(true);
            casing.Reset(transform.position, Quaternion.identity);
        }

        _shadow.transform.parent = transform;
        transform.RotateAround(transform.position, Vector3.forward, 90 + direction * -45);
        if (angleSpread != 0)
        {
            transform.RotateAround(transform.position, Vector3.forward, angleSpread);
        }

        _shadow.RotateAround(transform.position, Vector3.forward, (90 + direction * -45 + angleSpread) * -1);
        _shadow.transform.localPosition = new Vector3(0, -0.11f + (direction > 4 ? 0.11f : 0), 1);

        // A freshly fired shot is reported to clients by the host or to the host by a client.
        // Players are identified by ActiveIndex and other pawns by UniqueID.
        if (CentralHQ.GameConnectionType == EGameConnection.Online)
        {
            if (!bNetworkSpawn)
            {
                if (NetworkHQ.IsHost)
                {
                    NetworkHQ.instance.SendToClients(EGameplayPacketType.BulletSpawned, instigator.IsPlayer ? 0 : 1, instigator.IsPlayer ? instigator.ActiveIndex.ToString() : instigator.UniqueID, transform.position.x, transform.position.y, bCritical, direction, aConfig, angleSpread, weaponID, (int)wEnum);
                }
                else
                {
                    NetworkHQ.instance.SendToHost(EGameplayPacketType.ClientBulletSpawned, instigator.IsPlayer ? 0 : 1, instigator.IsPlayer ? instigator.ActiveIndex.ToString() : instigator.UniqueID, transform.position.x, transform.position.y, bCritical, direction, aConfig, angleSpread, weaponID, (int)wEnum);
                }
            }
            else
            {
                // A shot rebuilt from a packet is not re-sent; it only plays the weapon's fire
                // sound, or the throw sound for the four listed ammo indices. Nothing plays when
                // weaponID is -1.
                if (weaponID != -1)
                {
                    if (aConfig != 3 && aConfig != 18 && aConfig != 37 && aConfig != 49)
                    {
                        WeaponConfig wBase = CentralHQ.WeaponData[weaponID];
                        MasterAudio.PlaySound3DAtVector3AndForget(wBase.WeaponSoundGroup.Trim(), transform.position);
                    }
                    else
                    {
                        MasterAudio.PlaySound3DAtVector3AndForget("throw_grenade", transform.position);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Enables the seeking branch of Update; the current heading is not reset here, so turning
    /// eases from whatever _curHeading holds.
    /// </summary>
    public void StartTracking(GamePawn target)
    {
        _bTracking = true;
        _trackingTarget = target;
    }

    /// <summary>
    /// Parents the effect so it travels with the shot; keeping it in _particleEffect lets the next
    /// init remove it.
    /// </summary>
    public void AttachParticleEffect(string effectName, float offsetX = 0, float offsetY = 0, float offsetZ = 0)
    {
        _particleEffect = ParticleManager.SpawnParticle(effectName);
        _particleEffect.transform.parent = transform;

        Vector3 particleOffset = new Vector3(offsetX, offsetY, offsetZ);
        _particleEffect.transform.localPosition = particleOffset;
    }

    /// <summary>
    /// Resets shell and blob flags, renderer and scale left from the previous use, then chooses the
    /// animation, sprite or particle effect for the ammo sprite type.
    /// </summary>
    private void SetSprite()
    {
        bCanCreateShell = false;
        bYatchaBlob = false;

        if (renderer != null)
            renderer.enabled = true;

        transform.localScale = Vector3.one;

        switch (config.AmmoSprite)
        {
            case EAmmoSprite.Bullet:
                bCanCreateShell = true;

                if (!bBossBullet && !instigator.IsPlayer)
                {
                    _anim.Play("EnemyBullet");
                }
                else
                {
                    _anim.Play("PlayerBullet");
                }
                break;
            case EAmmoSprite.Plasma:
                _anim.Play("PlasmaShot");
                break;
            case EAmmoSprite.NeutronBall:
                _mySprite.renderer.enabled = false;
                AttachParticleEffect("NeutronBall_B");
                break;
            case EAmmoSprite.GhostTrap:
                _mySprite.SetSprite(BaseCollection, "TF_global_ghostTrap_A");
                break;
            case EAmmoSprite.Pellet:
                bCanCreateShell = true;

                // Boss shots and non-player pawns get the enemy pellet animation.
                if (bBossBullet || !instigator.IsPlayer)
                {
                    _anim.Play("EnemyPellet");
                }
                else
                {
                    _anim.Play("PlayerPellet");
                }

                break;
            case EAmmoSprite.SludgeGrenade:
                _mySprite.SetSprite(BaseCollection, "TF_global_sludge_A");
                break;
            case EAmmoSprite.Grenade:
                _mySprite.SetSprite(BaseCollection, "TF_global_grenade_A");
                _shadow.renderer.enabled = false;
                break;
            case EAmmoSprite.Molotov:
                _mySprite.SetSprite(BaseCollection, "TF_global_molotov_A");
                _shadow.renderer.enabled = false;
                break;
            case EAmmoSprite.RPG:
                _anim.Play("Rocket");
                break;
            case EAmmoSprite.Fire:
                AttachParticleEffect("Fireball_A");
                _mySprite.renderer.enabled = false;
                // Fireballs vary in size between 0.4 and 0.8 of normal.
                transform.localScale = Vector3.one * UnityEngine.Random.Range(0.4f, 0.8f);
                break;
            case EAmmoSprite.Snowball:
            case EAmmoSprite.Ice:
                AttachParticleEffect("IceBall_A");
                _mySprite.renderer.enabled = false;
                break;
            case EAmmoSprite.Electric:
                AttachParticleEffect("ElectricBall_A");
                _mySprite.renderer.enabled = false;
                break;
            case EAmmoSprite.Invisible:
                _mySprite.renderer.enabled = false;
                bCanCreateShell = false;
                break;
        }

        collider.enabled = true;
        collider.isTrigger = true;

        // The blob scale multiplies any scale set above by a random factor from 1 to 2.
        if (config.BulletName.IndexOf("YATCHA") != -1)
        {
            bYatchaBlob = true;
            _mySprite.SetSprite(BaseCollection, "YatchaQueen_bullet");
            _shadow.renderer.enabled = false;
            transform.localScale *= Random.Range(1f, 2f);
        }

        // Melee uses the bullet machinery but draws neither sprite nor shadow.
        if (config.BulletName.IndexOf("Melee") != -1)
        {
            _anim.renderer.enabled = false;
            _shadow.renderer.enabled = false;
        }
    }

    /// <summary>
    /// The pause check comes before the lifespan update, so paused or conversation time never
    /// counts toward expiry.
    /// </summary>
    private void Update()
    {
        if (GameDirector.GamePaused || GameDirector.ControlsLocked || GameDirector.ConvManager.bPlayingConversation)
            return;

        lastPosition = transform.position;
        _lifeSpan += Time.deltaTime;

        if (!bActive)
            return;

        // Gravity ammo arcs, through UpdateVelocity for arbyter shots and UpdateTrajectory
        // otherwise. Other ammo either steers toward a tracked target or moves straight along its
        // local right axis.
        if (config.ApplyGravity)
        {
            if (_bIsFromArbyter)
            {
                UpdateVelocity();
            }
            else
            {
                UpdateTrajectory();
            }
        }
        else
        {
            if (_bTracking)
            {
                // Aims at the target renderer's bounds centre; Lerp by SeekingTurnSpeed·dt turns
                // gradually rather than snapping.
                _targetHeading = (_trackingTarget.renderer.bounds.center - transform.position).normalized;

                _curHeading = Vector3.Lerp(_curHeading, _targetHeading, Time.deltaTime * config.SeekingTurnSpeed);
                Vector3 hPos = _curHeading.normalized;
                // Negating y, then negating the angle, gives the ordinary atan2 angle: heading
                // (0,1) yields atan2(-1,0) = -90°, negated to 90°, facing up.
                hPos.y = -hPos.y;
                float angle = Mathf.Atan2(hPos.y, hPos.x);
                angle = angle * (180 / Mathf.PI);
                angle = -angle;
                transform.rotation = Quaternion.Euler(0, 0, angle);

                // Seeking speed uses config.Speed without _speedScalar and moves through rigidbody
                // velocity, not MovePosition.
                rigidbody.velocity = _curHeading.normalized * config.Speed;
            }
            else
            {
                newPos = transform.position + (transform.TransformDirection(Vector3.right) * config.Speed * Time.deltaTime * _speedScalar);
                rigidbody.MovePosition(newPos);
            }
        }

        // Explosion-type ammo detonates on timeout, while Cluster and None do not. Disabling waits
        // 0.3 s so the hit animation can show.
        if (_lifeSpan > config.Lifetime * _rangeScalar)
        {
            if (config.DestroyedEffect == EDestroyedEffect.Explosion)
            {
                SpawnExplosionAndDamage();
            }

            _anim.Play("BulletHitEnv");
            bActive = false;

            Invoke("DisableMe", 0.3f);
        }
    }

    /// <summary>
    /// Example: vector (0.5,1,0) with Mass 2 reaches zero vertical speed after 0.5 s, then falls;
    /// each frame moves by vector·Speed·dt.
    /// </summary>
    private void UpdateTrajectory()
    {
        _gravityVector.y -= (Time.deltaTime * config.Mass);
        _projPos += (_gravityVector * config.Speed) * Time.deltaTime;

        _fuseTimer += Time.deltaTime;

        // After the 0.3 s fuse the collider is live only while descending within 1 unit above the
        // landing height, so lobbed shots hit only near landing.
        if (_fuseTimer > 0.3f)
            collider.enabled = (_projPos.y - _groundHeight < 1 && _gravityVector.y < 0);
        else
            collider.enabled = false;

        // Impact-detonated and blob shots explode on landing. Others bounce: direction shrinks to
        // 70% and height offset to 30%, so an offset of 2 adds only 0.6 next time.
        if (_projPos.y < _groundHeight && _gravityVector.y < 0)
        {
            if (bYatchaBlob || config.ExplosionActivationMethod == EDetonationType.Impact)
            {
                SpawnExplosionAndDamage();
                gameObject.SetActive(false);
                return;
            }

            _baseGravity *= 0.7f;
            _gravityVector = _baseGravity;
            MasterAudio.PlaySound3DAtVector3AndForget("grenade_bounce", transform.position);
            _heightOffset *= 0.3f;
            _projPos.y = _groundHeight;
            _groundHeight += _heightOffset;
            _shadowPos.y = _groundHeight;
        }

        _shadowPos = _projPos;

        transform.position = _projPos;
        _shadow.position = _shadowPos;
    }

    /// <summary>
    /// Arbyter arc: straight travel plus a downward drift whose rate starts at 0.9 and grows by
    /// 0.98 per second. Crossing the ground height always explodes the shot, whatever its
    /// detonation type.
    /// </summary>
    private void UpdateVelocity()
    {
        newPos = transform.position + (transform.TransformDirection(Vector3.right) * config.Speed * Time.deltaTime * _speedScalar);
        _gravity += Time.deltaTime * 0.98f;
        newPos.y -= _gravity * Time.deltaTime;

        rigidbody.MovePosition(newPos);

        if (newPos.y < _groundHeight)
        {
            SpawnExplosionAndDamage();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Invoked by name after lifetime expiry; clears bActive as well as deactivating.
    /// </summary>
    private void DisableMe()
    {
        bActive = false;
        gameObject.SetActive(false);
    }



    /// <summary>
    /// Returns the heading's angle measured from up: delta (1,0) gives atan2(0,1) = 0, minus 90, so
    /// -90.
    /// </summary>
    private float AngleFromTo(Vector3 delta)
    {
        Vector3 heading = delta;
        heading.z = 0;
        heading = heading.normalized;

        float ang = Mathf.Atan2(-heading.y, heading.x);
        ang = ang * (180 / Mathf.PI);
        return ang - 90;
    }

    /// <summary>
    /// Faces the next target and restarts the lifespan, so each ricochet gets the full range again.
    /// </summary>
    private void RicochetTo(GamePawn targetPawn)
    {
        ricochetCount--;
        Vector3 heading = targetPawn.transform.position - transform.position;
        transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg);
        _lifeSpan = 0;
        bActive = true;
    }

    /// <summary>
    /// Only Ricochet has an effect; the other listed behaviours return false. Candidates come from
    /// the target's own side (players or enemies), must be alive, not the target, and within
    /// ricochetRadius; the nearest wins.
    /// </summary>
    private bool CheckBehaviour(GamePawn target, DamageData core, EAmmoBehaviour behaviour)
    {
        bool bHasBehaviour = false;
        switch (behaviour)
        {
            case EAmmoBehaviour.Ricochet:
                GamePawn[] pawns = target.IsPlayer ? GameDirector.PlayerList : GameDirector.intervalManager.EnemyList.ToArray();
                GamePawn next = pawns.Where(p => p != null && p != target && p.PawnState == EPawnState.Alive && Vector3.Distance(p.transform.position, transform.position) < ricochetRadius).OrderBy(p => Vector3.Distance(p.transform.position, transform.position)).FirstOrDefault();
                if (ricochetCount > 0 && next != null)
                {
                    RicochetTo(next);
                    bHasBehaviour = true;
                }
                break;
            case EAmmoBehaviour.Ignite:
                break;
            case EAmmoBehaviour.Freeze:
                break;
            case EAmmoBehaviour.Electricity:
                break;
            case EAmmoBehaviour.WeaponTriggerJam:
                break;
        }

        return bHasBehaviour;
    }

    public void ForceStep(float step)
    {
        transform.position += transform.TransformDirection(Vector3.right) * step;
    }

    /// <summary>
    /// Builds the damage data, then tries the primary and secondary behaviours. None sends
    /// TakeDamage directly to the hit object, while Explosion and Cluster deal damage through
    /// explosion colliders. A successful ricochet keeps the collider on and the shot alive;
    /// otherwise it is deactivated after 0.3 s.
    /// </summary>
    private void DestroyedEffects(GameObject target, GamePawn pawnTarget)
    {
        DamageData core = new DamageData(config.Damage, configIndex, 0, instigator, transform.position, lockDirection, bIsCritical);
        core.SetWeapon(weaponEnum);
        core.IsBoss = bBossBullet;
        core.BossInstigator = bBossBullet ? bossInstigator : null;

        bool bHasBehaviour = false;

        if (pawnTarget != null)
        {
            if (CheckBehaviour(pawnTarget, core, config.AmmoBehaviour))
            {
                bHasBehaviour = true;
            }

            if (CheckBehaviour(pawnTarget, core, config.SecondaryAmmoBehaviour))
            {
                bHasBehaviour = true;
            }
        }

        switch (config.DestroyedEffect)
        {
            case EDestroyedEffect.None:
                target.SendMessage("TakeDamage", core, SendMessageOptions.DontRequireReceiver);
                break;
            case EDestroyedEffect.Explosion:
                SpawnExplosionAndDamage();
                break;
            case EDestroyedEffect.Cluster:
                SpawnExplosionAndDamage();
                SpawnCluster();
                break;
        }

        collider.enabled = bHasBehaviour;

        if (bHasBehaviour)
            return;

        Invoke("Terminate", 0.3f);
    }

    private void Terminate()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// On an online non-host, blob shots spawn nothing here. Other shots create an explosion
    /// collider carrying the owner, ammo and critical data, which terminates after 0.1 s; only
    /// gravity ammo plays the explosion sound.
    /// </summary>
    private void SpawnExplosionAndDamage()
    {
        if (bYatchaBlob)
        {
            if (CentralHQ.IsOnlineGame)
            {
                if (!NetworkHQ.IsHost)
                {
                    return;
                }
            }

            SpawnToxicShit();
        }
        else
        {
            ExplosionCollider exp = (ExplosionCollider)Instantiate(eCollider, transform.position, Quaternion.identity);
            exp.PassConfig(instigator, config, configIndex, bIsCritical, (int)weaponEnum, false);
            exp.PassBossConfig(bBossBullet, bossInstigator);
            exp.Invoke("Terminate", 0.1f);

            if (config.ApplyGravity)
                MasterAudio.PlaySound3DAtVector3AndForget(config.ExplosionActivateSound.Trim(), transform.position);  
        }
    }

    private void SpawnToxicShit()
    {
        YatchaGloop gloop = (YatchaGloop)Resources.Load("Prefabs/Boss/YatchaGloop", typeof(YatchaGloop));
        Vector3 offset = Vector3.zero;

        // Integer Random.Range excludes its upper bound, so 15 to 33 gloops are spawned, each
        // timing out after 10 seconds.
        int gloopCount = Random.Range(15, 34);

        for (int i = 0; i < gloopCount; i++)
        {
            offset.x = Random.Range(-1f, 1f);
            offset.y = Random.Range(-1f, 1f);
            offset.z = 0;

            YatchaGloop gloopObj = (YatchaGloop)Instantiate(gloop, transform.position + offset, Quaternion.identity);
            gloopObj.Init();
            offset = gloopObj.transform.position;
            offset.z = (offset.y * 0.05f) - 0.05f;
            transform.position = offset;
            gloopObj.SetTimeout(10f);

            // The host mirrors each gloop to clients with its position and scale.
            if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
                NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, bossInstigator.UniqueID, (int)EBossNetworkAction.BossSpawnObject, (int)EBossNetworkSpawnObject.YatchaGloopHazardous, gloopObj.transform.position.x, gloopObj.transform.position.y, gloopObj.transform.localScale.x, 10);
        }

        MasterAudio.PlaySound3DAtVector3AndForget("king_predator_land", transform.position);
    }

    /// <summary>
    /// Adds four explosions within ±1 of the shot, on top of the one DestroyedEffects already
    /// spawns. Position is restored because SpawnExplosionAndDamage reads transform.position.
    /// </summary>
    private void SpawnCluster()
    {
        Vector3 origin = transform.position;

        for (int i = 0; i < 4; i++)
        {
            transform.position = origin + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
            SpawnExplosionAndDamage();
        }

        transform.position = origin;
    }

    /// <summary>
    /// Boss shots ignore every Enemy-tagged object and the boss itself; pawn shots ignore only
    /// their instigator.
    /// </summary>
    private bool HitOwner(Collider collider)
    {
        if (bBossBullet)
        {
            return collider.gameObject.tag == "Enemy" || collider.gameObject == bossInstigator.gameObject;
        }
        else
        {
            return collider.gameObject == instigator.gameObject;
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider == null || collider.gameObject == null)
            return;

        // Gravity ammo cannot hit anything until the same 0.3 s fuse used in UpdateTrajectory has
        // passed.
        if (config == null || (config.ApplyGravity && _fuseTimer < 0.3f))
            return;

        if (!bBossBullet && instigator == null)
            return;

        if (IsDroneShot && collider.gameObject.name.ToLower().Contains("drone"))
            return;

        string tag = collider.gameObject.tag;

        // Two neutron shots from different instigators touching each other trigger the total
        // protonic reversal.
        if (IsNeutronBeam && tag == "Bullet")
        {
            Bullet b = collider.gameObject.GetComponent<Bullet>();
            if (instigator && b && b.instigator && IsNeutronBeam && b.IsNeutronBeam && b.instigator != instigator)
                GameDirector.instance.TriggerTotalProtonicReversal();
        }

        // Shootable enemy or boss projectiles are removed at once when touched by any bullet,
        // exploding first if explosion-type.
        if (config.CanBeShotDown && tag == "Bullet")
        {
            if (bBossBullet || instigator != null && !instigator.IsPlayer)
            {
                if (config.DestroyedEffect == EDestroyedEffect.Explosion)
                {
                    SpawnExplosionAndDamage();
                }

                Terminate();
            }
        }

        GamePawn hitPawn = null;

        // Bullets, revive zones, explosions and pickups never stop a shot. The collider and
        // bActive are cleared first so overlapping contacts cannot hit twice; every pass-through
        // path restores both.
        if (!HitOwner(collider) && tag != "Bullet" && tag != "Revive" && tag != "Explosion" && tag != "Pickup")
        {
            this.collider.enabled = false;
            bActive = false;

            if (tag == "Prop" || tag == "Boundary")
            {
                if (tag == "Prop")
                {
                    // Walls, cover and destructible props stop the shot, except "specialTile"
                    // objects when it was fired from grass; other props are passed through.
                    PropConfig prop = collider.gameObject.GetComponent<Tile>().PropConfig;

                    if (prop.bWall || prop.bCover || prop.bDestructable)
                    {
                        if (collider.gameObject.name.IndexOf("specialTile") != -1 && !bCanDestroyGrass)
                        {
                            this.collider.enabled = true;
                            bActive = true;
                            return;
                        }
                    }
                    else
                    {
                        this.collider.enabled = true;
                        bActive = true;
                        return;
                    }
                }

                // Jungle boundaries do not stop shots.
                if (CentralHQ.WorldTheme == ETheme.Jungle && tag == "Boundary")
                {
                    this.collider.enabled = true;
                    bActive = true;
                    return;
                }

                if (config.BulletName == "Melee")
                {
                    GameObject hit = (GameObject)Instantiate(ParticleManager.ParticleLibrary["Environment_Hit_A"]);
                    hit.transform.position = transform.position;
                    _anim.Play("MeleeHitEnv");
                }
                else
                {
                    GameObject hit = (GameObject)Instantiate(ParticleManager.ParticleLibrary["Environment_Hit_A"]);
                    hit.transform.position = transform.position;
                    _anim.Play("BulletHitEnv");
                }
            }
            else
            {
                // Contacts with non-alive pawns are ignored so shots pass through corpses.
                hitPawn = collider.gameObject.GetComponent<GamePawn>();

                if (hitPawn != null && hitPawn.PawnState != EPawnState.Alive)
                {
                    this.collider.enabled = true;
                    bActive = true;
                    return;
                }

                // Critical hits show the critical particle and animation except for melee;
                // choppers get the metal animation.
                if (bIsCritical)
                {
                    if (config.BulletName != "Melee")
                    {
                        Instantiate(ParticleManager.ParticleLibrary["Critical_Hit_A"], transform.position, Quaternion.Euler(60, 0, 0));
                        _anim.Play("BulletHitCrit");
                    }
                }
                else if (hitPawn != null && hitPawn.IsChopper)
                {
                    _anim.Play("BulletHitMetal");
                }
                else
                {
                    if (config.BulletName == "Melee")
                    {
                        _anim.Play("MeleeHitChar");
                    }
                    else
                    {
                        _anim.Play("BulletHitChar");
                    }
                }
            }

            // An online client applies no damage. It sends DamageEffect to the hit object for
            // local effects and, for explosion ammo, plays the sound and spawns an explosion
            // collider without passing config. Host and offline play go through DestroyedEffects.
            if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
            {
                this.collider.enabled = false;
                bActive = false;

                DamageData d = new DamageData(config.Damage, configIndex, 0, instigator, transform.position, lockDirection, bIsCritical);
                d.SetWeapon(weaponEnum);
                d.IsBoss = bBossBullet;
                d.BossInstigator = bBossBullet ? bossInstigator : null;
                collider.gameObject.SendMessage("DamageEffect", d, SendMessageOptions.DontRequireReceiver);

                if (config.DestroyedEffect == EDestroyedEffect.Explosion)
                {
                    MasterAudio.PlaySound3DAtVector3AndForget(config.ExplosionActivateSound.Trim(), transform.position);
                    Instantiate(eCollider, transform.position, Quaternion.identity);
                }

                Invoke("Terminate", 0.3f);
            }
            else
                DestroyedEffects(collider.gameObject, hitPawn);
        }
    }
}
