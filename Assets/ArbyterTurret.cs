/*
 * Drives one boss turret. It keeps the turret pointed at a player and, offline or on the online
 * host, fires one of several bullet patterns until the boss's health reaches zero. Start gathers
 * the living players, takes the first as the target and finds the muzzle; it activates the turret
 * at once only if TurretActiveFromStart is set, and otherwise Activate must be called from
 * outside. Activate starts the aiming coroutine and then one firing coroutine chosen by
 * TurretWeaponConfig. The aiming loop writes aimDirection and the firing loops read it, and all of
 * them share _currentTarget, swapping in a random player when it becomes null.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class ArbyterTurret : MonoBehaviour
{
    /// <summary>
    /// Shared by the aiming and firing coroutines; each of them replaces it with a random non-null
    /// entry of GameDirector.PlayerList once it becomes null, without checking whether that player
    /// is alive.
    /// </summary>
    private PlayerController _currentTarget;

    private PlayerController[] _availableTargets;

    /// <summary>
    /// Angle in degrees, written on every unpaused frame by AimTurret and read by the firing
    /// coroutines when they orient their bullets.
    /// </summary>
    private float aimDirection;

    private Bullet _bulletPrefab;

    public EArbyterTurretWeapon TurretWeaponConfig;

    public bool TieTurret;

    private Transform _muzzleLocation;

    private float _flickerTimer;

    public ParticleSystem MuzzleFlashSystem;

    public bool FireLikeChopper;

    public bool TurretActiveFromStart;

    public float MinRotation;

    public float MaxRotation;

    public float MinShotTimer;

    public float MaxShotTimer;

    public float RotationSpeed;

    public Bullet ChopperBulletReference;

    /// <summary>
    /// Set in Start only when FireLikeChopper is true, and in Activate for TieTurret;
    /// FireTurretShoulder and FireTurretTie read their burst, interval and bullet settings from it.
    /// </summary>
    private WeaponConfig _weaponConfig;

    public BossArbyter _bossReference;

    public enum EArbyterTurretWeapon
    {
        ShoulderTurret,
        PitTurret,
        HipTurret,
        TieTurret
    }

    private void Start()
    {
        this._availableTargets = (from p in GameDirector.PlayerList
                                  where p != null && p.PawnState == EPawnState.Alive
                                  select p).ToArray();
        // Assumes at least one living player exists, since indexing element 0 of an empty array
        // throws.
        this._currentTarget = this._availableTargets[0];
        // The muzzle must be the turret's first child transform; every bullet and sound spawns at
        // its position.
        this._muzzleLocation = base.transform.GetChild(0);
        this._bulletPrefab = (Bullet)Resources.Load("Prefabs/Bullet", typeof(Bullet));
        if (this.FireLikeChopper)
        {
            this._weaponConfig = CentralHQ.WeaponData[48];
        }
        if (this.TurretActiveFromStart)
        {
            this.Activate();
        }
    }

    public void Activate()
    {
        // Aiming runs on every peer so the turret visibly tracks its target, while the early
        // return below keeps bullet spawning to an offline game or the online host.
        base.StartCoroutine(this.AimTurret());
        if (!CentralHQ.OfflineOrOnlineAndHost)
        {
            return;
        }
        switch (this.TurretWeaponConfig)
        {
            case EArbyterTurretWeapon.ShoulderTurret:
                {
                    base.StartCoroutine(this.FireTurretShoulder());
                    break;
                }
            case EArbyterTurretWeapon.PitTurret:
                {
                    base.StartCoroutine(this.FireTurret(15));
                    break;
                }
            case EArbyterTurretWeapon.HipTurret:
                {
                    base.StartCoroutine(this.FireTurret(19));
                    break;
                }
            case EArbyterTurretWeapon.TieTurret:
                {
                    this._weaponConfig = CentralHQ.WeaponData[53];
                    base.StartCoroutine(this.FireTurretTie());
                    break;
                }
            default:
                {
                    // An enum value with no case here throws instead of leaving the turret without
                    // a firing loop.
                    throw new ArgumentOutOfRangeException();
                }
        }
    }

    private IEnumerator AimTurret()
    {
        // The loop, and with it the turning, ends once boss health is zero or below; health is
        // checked only at the top of each pass.
        while (this._bossReference.BossHealth > 0f)
        {
            // !!! Check if boss reference is in intro phase
            if (this._bossReference.AttackPhase == EBossAttackPhase.Intro || GameDirector.GamePaused)
            {
                yield return null;
            }
            else
            {
                if (this._currentTarget == null)
                {
                    PlayerController[] players = (from p in GameDirector.PlayerList
                                                where p != null
                                                select p).ToArray();
                    this._currentTarget = players[UnityEngine.Random.Range(0, players.Length)];
                }
                // Example: a target directly to the right gives diff (1,0), an angle of 0 and
                // aimDirection 90; a target directly above gives (0,1), flipped to (0,-1), an
                // angle of -90 and aimDirection 180.
                Vector3 diff = this._currentTarget.transform.position - base.transform.position;
                diff = diff.normalized;
                diff.y = -diff.y;
                float angle = Mathf.Atan2(diff.y, diff.x);
                // Converts radians to degrees.
                angle *= 57.29578f;
                this.aimDirection = -angle + 90f;
                base.transform.rotation = Quaternion.Euler(0f, 0f, -angle + 90f);
                yield return null;
            }
        }
    }

    private IEnumerator FireTurretShoulder()
    {
        while (this._bossReference.BossHealth > 0f)
        {
            if (this._currentTarget == null)
            {
                PlayerController[] players = (from p in GameDirector.PlayerList
                                            where p != null
                                            select p).ToArray();
                this._currentTarget = players[UnityEngine.Random.Range(0, players.Length)];
            }
            PlaySoundResult res = MasterAudio.PlaySound3DAtVector3("choppa_gun_start", this._muzzleLocation.position, 1f, null, 0f, null);
            // A quarter-second wind-up after the start sound before the burst begins.
            yield return new WaitForSeconds(0.25f);
                int i = 0;
                // Fires up to BulletsPerShot rounds, BurstInterval seconds apart, and cuts the
                // burst short if the boss dies or the game ends; before each round it waits out
                // any pause or intro phase.
                while (i < this._weaponConfig.BulletsPerShot && this._bossReference.BossHealth > 0f && !GameDirector.GameOver)
                {
                    while( GameDirector.GamePaused || this._bossReference.AttackPhase == EBossAttackPhase.Intro)
                    {
                        yield return null;
                    }
                    MasterAudio.PlaySound3DAtTransformAndForget("choppa_gun_fire", this._muzzleLocation, 1f, null, 0f, null);
                    Bullet b = (Bullet)UnityEngine.Object.Instantiate(this.ChopperBulletReference, this._muzzleLocation.position, Quaternion.identity);
                    b.InitBullet(this._bossReference, 0, false, 0, 44, this._weaponConfig, 0f, false);
                    b.transform.Translate(new Vector3(0f, 0f, 0.2f));
                    b.ForceDirection(this.aimDirection);
                    this.MuzzleFlashSystem.Play();
                    yield return new WaitForSeconds(this._weaponConfig.BurstInterval);
                    i++;
                }
                // A pause of 6 to 10 seconds separates one burst from the next.
                yield return new WaitForSeconds(UnityEngine.Random.Range(6f, 10f));
            }
    }

    private IEnumerator FireTurretTie()
    {
        while (this._bossReference.BossHealth > 0f)
        {
            if (this._currentTarget == null)
            {
                PlayerController[] players = (from p in GameDirector.PlayerList
                                            where p != null
                                            select p).ToArray();
                this._currentTarget = players[UnityEngine.Random.Range(0, players.Length)];
            }
            while(GameDirector.GamePaused || this._bossReference.AttackPhase == EBossAttackPhase.Intro)
            {
                yield return null;
            }
                // Unlike the shoulder burst, this mode takes bullets from the pool and fires one
                // homing round at the current target every ShotInterval seconds.
                Bullet b = GameDirector.BulletPool.RequestObject();
                b.transform.position = this._muzzleLocation.position;
                b.InitBullet(this._bossReference, 0, false, 0, this._weaponConfig.BulletConfigIndex, this._weaponConfig, 0f, false);
                b.transform.Translate(new Vector3(0f, 0f, 0.2f));
                b.ForceDirection(this.aimDirection);
                b.StartTracking(this._currentTarget);
                this.MuzzleFlashSystem.Play();
                yield return new WaitForSeconds(this._weaponConfig.ShotInterval);
            }
    }

    private IEnumerator FireTurret(int ammoConfigIndex)
    {
        // Waits a random time between MinShotTimer and MaxShotTimer before the first shot.
        yield return new WaitForSeconds(UnityEngine.Random.Range(this.MinShotTimer, this.MaxShotTimer));
        while (this._bossReference.BossHealth > 0f)
        {
            // !!! Check if boss reference is in intro phase
            if(this._bossReference.AttackPhase == EBossAttackPhase.Intro || GameDirector.GamePaused)
            {
                yield return null;
            }
            else { 
                Bullet b = GameDirector.BulletPool.RequestObject();
                // Random.Range(0, 10) returns 0 to 9, so the values 0, 1 and 2 set this flag on 3
                // shots in 10.
                b.InitBullet(this._bossReference, -1, UnityEngine.Random.Range(0, 10) < 3, 0, ammoConfigIndex, null, 0f, false);
                // Bullets use the aim angle minus 90, so a turret aiming at 90 (target to the
                // right) fires along angle 0.
                b.OverrideDirectionAngle(this.aimDirection - 90f);
                b.SetPosition(this._muzzleLocation.position, ammoConfigIndex == 19);
                this.MuzzleFlashSystem.Play();
                if (this.TieTurret)
                {
                    b.StartTracking(this._currentTarget);
                }
                // Dividing by PhaseDeltaTime scales the gap between shots: with timers of 1 to 3
                // and a value of 2, each shot waits 0.5 to 1.5 seconds.
                yield return new WaitForSeconds(UnityEngine.Random.Range(this.MinShotTimer, this.MaxShotTimer) / this._bossReference.PhaseDeltaTime);
            }
        }
    }
}
