/*
 * A weapon component that keeps a clip and a reserve of ammo and gates shots behind an interval
 * timer, a reload timer and a burst state. It either drives a beam or spawns pooled bullets. Awake
 * loads config from CentralHQ.WeaponData using ConfigID, and SetConfig can replace it; Init must
 * run after that, because InitWeapon reads config to build any beam and to split the starting
 * ammo. The owner calls FireWeapon to spend ammo and shoot, and StartReload to begin a reload.
 * UpdateWeapon must run every frame: it counts down the reload and calls ReloadWeapon when it
 * ends, animates the ejected clip, fires the queued burst shots and counts down the shot interval.
 * The _intervalTimer, _bBurstFire and _bReloading fields are shared by these paths and together
 * decide whether another shot may start.
 */
using UnityEngine;
using System;

public class Weapon : MonoBehaviour
{
    [HideInInspector]
    public GamePawn WeaponOwner;

    /// <summary>
    /// True only for the four listed config IDs.
    /// </summary>
    public bool IsSpecialWeapon
    {
        get { return (ConfigID == EWeaponConfig.BurnerMini || ConfigID == EWeaponConfig.MarkandHamillMini
                || ConfigID == EWeaponConfig.TheShockerMini || ConfigID == EWeaponConfig.DrFrostyMini); }
    }

    public bool IsMeleeWeapon
    {
        get { return (config.FiringStyle == EFiringStyle.Melee); }
    }

    public string DisplayName { get { return config.WeaponName.Trim(); } }

    public int ClipSize { get { return config.ClipSize; } }

    public WeaponConfig PublicConfig { get { return config; } }

    public bool IsBeamWeapon { get { return bBeamWeapon; } }

    public BeamDamager Beam { get { return weaponBeam; } }

    /// <summary>
    /// The enum's integer value, which is also the index into CentralHQ.WeaponData.
    /// </summary>
    public int WeaponID { get { return (int)ConfigID; } }

    public int AmmoConfigIndex { get { return config.BulletConfigIndex; } }

    public float ReloadTime { get { return config.ReloadTime; } }

    public int ReloadableAmmo { get { return _reloadableAmmo; } }

    public int CurrentClipCount { get { return _currentClipCount; } }

    public int CurrentAmmo { get { return _currentAmmoCount; } }

    public float ShotInterval { get { return _intervalTimer; } }

    /// <summary>
    /// Requires every gate at once: no burst in progress, the interval back at exactly zero
    /// (UpdateWeapon clamps it there), no reload running and at least one round in the clip.
    /// </summary>
    public bool CanFire { get { return (!_bBurstFire && _intervalTimer == 0.0f && !_bReloading && _currentClipCount > 0); } }

    public bool Reloading { get { return _bReloading; } }

    public string SoundGroup
    {
        get { return config.WeaponSoundGroup.Trim(); }
    }

    public bool EmptyClip
    {
        // True while reloading with no interval pending, or when both the clip and the reserve are
        // empty.
        get { return (_bReloading && _intervalTimer == 0.0f) || (_currentClipCount == 0 && _reloadableAmmo == 0); }
    }
    private int _currentAmmoCount;
    /// <summary>
    /// Rounds left in the clip; FireWeapon spends these.
    /// </summary>
    private int _currentClipCount;
    /// <summary>
    /// Reserve rounds outside the clip, moved into the clip by ReloadWeapon and AddAmmo.
    /// </summary>
    private int _reloadableAmmo;
    private EnemyBoss enemyBossOwner;
    /// <summary>
    /// Cooldown for ForceFireWeapon, reset to 0.2 seconds after each forced shot.
    /// </summary>
    private float _forceTimer;
    private WeaponConfig config;
    public EWeaponConfig ConfigID;
    private TieObjectToBone _boneTracker;
    private bool _bBurstFire;
    /// <summary>
    /// Burst state: _burstTicker counts the burst shots still to fire, and _burstTimer counts down
    /// to the next one.
    /// </summary>
    private int _burstDirection;
    private int _burstTicker;
    private bool _bClipChanged;
    private float _burstTimer;
    /// <summary>
    /// Fractional ammo carried between frames, so that a beam draining less than one round per
    /// frame still uses up the clip.
    /// </summary>
    private float _beamClipFraction;
    private Vector3 burstSpawnPos;
    private bool _bReloading;
    public Bullet BulletPrefab;
    private EWeaponEffect _weaponEffect;
    [HideInInspector]
    public float ROFModifier = 1.0f;
    /// <summary>
    /// Seconds until the next shot may start; zero means ready.
    /// </summary>
    private float _intervalTimer;
    private float _reloadTimer;
    public Transform muzzleLocation;
    /// <summary>
    /// Ejected clip object, its active flag and its animation clock, driven by UpdateWeapon after
    /// StartReload spawns it.
    /// </summary>
    private GameObject _ammoClip;
    private bool _bClipActive;
    private float _clipLifetime;
    /// <summary>
    /// Rolled once per FireWeapon call and reused by every queued burst shot in UpdateWeapon.
    /// </summary>
    private bool bIsCritical;
    private bool bBossWeapon;
    private bool bBeamWeapon;           // Set if this weapon is the Beam type beam weapon.
    private BeamDamager weaponBeamPrefab;   // Beam emitter which will trigger appropriate collidors.
    private BeamDamager weaponBeam;
    public EWeapons WeaponEnumGroup;
    public EWeapons WeaponSprite;
    private string _weaponSpriteName;
    public tk2dSprite _weaponSprite;
    /// <summary>
    /// Half-width of the random angle added to each bullet.
    /// </summary>
    private float modifiedAccuracy;

    /// <summary>
    /// Sets the sprite by name from WeaponSprite, loads config and hides the renderer until
    /// OnWeaponActivated.
    /// </summary>
    private void Awake()
    {
        _weaponSpriteName = "TF_rig_" + WeaponSprite.ToString();
        if (_weaponSprite != null)
        {
            _weaponSprite.SetSprite(_weaponSpriteName);
        }
        config = CentralHQ.WeaponData[WeaponID];
        renderer.enabled = false;
    }

    /// <summary>
    /// The owner is stored before InitWeapon, because beam setup passes WeaponOwner. A startingAmmo
    /// of -1 gives the default full load.
    /// </summary>
    public void Init(GamePawn owner, int weaponConfig = 0, int startingAmmo = -1)
    {
        WeaponOwner = owner;
        InitWeapon(startingAmmo);
    }

    /// <summary>
    /// Looks up the TieObjectToBone component once, caches it, then forwards the tracking setup to
    /// it.
    /// </summary>
    public void InitialiseTracking(SkeletonAnimation anim, string boneName, int dir = 2, bool bAiming = false)
    {
        if (gameObject != null)
        {
            if (_boneTracker == null)
            {
                _boneTracker = GetComponent<TieObjectToBone>();
            }
            if (_boneTracker != null)
            {
                _boneTracker.InitialiseTracking(anim, boneName, dir, bAiming);
            }
        }
    }

    public void UpdateTracking()
    {
        if (_boneTracker != null)
        {
            _boneTracker.UpdateTracking();
        }
    }

    /// <summary>
    /// Boss weapons parent themselves to the boss and use the config loaded in Awake. A beam is set
    /// up with the boss as its owner and parented to this weapon so it moves with it.
    /// </summary>
    public void Init(EnemyBoss owner, int weaponConfig, int startingAmmo = -1)
    {
        bBossWeapon = true;
        transform.parent = owner.transform;
        enemyBossOwner = owner;
        weaponBeamPrefab = (BeamDamager)Resources.Load("Prefabs/BeamDamager", typeof(BeamDamager));
        if (CentralHQ.AmmoData[config.BulletConfigIndex].AmmoType == EAmmoType.Beam)
        {
            if (CentralHQ.AmmoData[config.BulletConfigIndex].AmmoType == EAmmoType.Beam)
            {
                bBeamWeapon = true;
                // Create the beam object from the prefab.
                weaponBeam = (BeamDamager)GameObject.Instantiate(weaponBeamPrefab);
                // Setup the beam.
                weaponBeam.SetupBeam(config, CentralHQ.AmmoData[config.BulletConfigIndex], config.BulletConfigIndex, owner);
                // Add the weapon to the weapon owner object.
                weaponBeam.transform.parent = transform;
                weaponBeam.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Switches to another config by index and reloads the default ammo split, which may also
    /// create a beam.
    /// </summary>
    public void SetConfig(int configID)
    {
        ConfigID = (EWeaponConfig)configID;
        config = CentralHQ.WeaponData[WeaponID];
        InitWeapon(-1);

        modifiedAccuracy = config.BaseAccuracy;

    }

    /// <summary>
    /// Starts a reload only when none is running, the clip has room and the reserve has rounds. The
    /// ammo itself moves later, in ReloadWeapon, once UpdateWeapon has run the timer down.
    /// </summary>
    public void StartReload()
    {
        if (!_bReloading)
        {
            if (_currentClipCount < config.ClipSize)
            {
                // Is there any ammo to reload?
                if (_reloadableAmmo > 0)
                {
                    _bReloading = true;
                    if (config.IsShotgun)
                    {
                        MasterAudio.PlaySound3DAtVector3AndForget("shotgun_reload", muzzleLocation.position);
                    }
                    else if (config.WeaponEnumGroup == EWeapons.NeutronNapsack)
                    {
                        MasterAudio.PlaySound3DAtVector3AndForget("napsack_reload", muzzleLocation.position);
                    }
                    else
                    {
                        MasterAudio.PlaySound3DAtVector3AndForget("gun_reload", muzzleLocation.position);
                    }
                    // Owner scaling shortens the reload: a ReloadTime of 2 with a ReloadScalar of
                    // 2 gives 1 second.
                    _reloadTimer = config.ReloadTime / WeaponOwner.ReloadScalar;
                    MasterAudio.PlaySound3DAtVector3AndForget("clip_eject", muzzleLocation.position);
                    // Spawns the ejected clip slightly up and toward the camera from the muzzle;
                    // UpdateWeapon animates it and destroys it.
                    _ammoClip = (GameObject)Instantiate(Resources.Load("Prefabs/AmmoClip", typeof(GameObject)), muzzleLocation.position + new Vector3(0.0f, 0.4f, -0.4f), Quaternion.identity);
                    _bClipActive = true;
                    _bClipChanged = false;
                    _clipLifetime = 0.0f;
                    WeaponOwner.ReloadAnim();
                }
            }
        }
    }

    /// <summary>
    /// Shows the weapon, except for objects whose name contains "Alien", and puts any beam in its
    /// idle state.
    /// </summary>
    public void OnWeaponActivated()
    {
        // Enable the weapon sprite, if one exists.
        if (!name.Contains("Alien"))
        {
            renderer.enabled = true;
        }
        // If the weapon is a beam weapon, configure it.
        if (bBeamWeapon)
        {
            weaponBeam.gameObject.SetActive(true);
            weaponBeam.SetState(EBeamState.Idle, true);
        }
    }

    /// <summary>
    /// The beam is destroyed on its own first, because InitWeapon does not parent it to this
    /// object.
    /// </summary>
    public void OnWeaponOwnerDeath()
    {
        if (bBeamWeapon)
        {
            Destroy(weaponBeam.gameObject);
        }
        Destroy(gameObject);
    }

    public void OnWeaponDeActivated()
    {
        // Hides the weapon; a beam has its sounds stopped before it is disabled.
        renderer.enabled = false;
        if (bBeamWeapon)
        {
            weaponBeam.StopAllSounds();
            weaponBeam.gameObject.SetActive(false);
        }
    }

    public void ActivateBeam()
    {
        weaponBeam.SetState(EBeamState.Active);
    }

    public void DisableBeam()
    {
        weaponBeam.SetState(EBeamState.Idle);
    }

    /// <summary>
    /// Builds a beam when the ammo type is Beam, then splits the starting ammo. For ClipSize 10 and
    /// MaxAmmo 50: -1 gives a clip of 10 and a reserve of 40, 6 gives 6 and 0, and 25 gives 10 and
    /// 15.
    /// </summary>
    private void InitWeapon(int startingAmmo)
    {
        // Assign beam specific configuration, if this is a beam weapon.
        // Here's where we can check/assign beam specific stuff.
        weaponBeamPrefab = (BeamDamager)Resources.Load("Prefabs/BeamDamager", typeof(BeamDamager));
        if (CentralHQ.AmmoData[config.BulletConfigIndex].AmmoType == EAmmoType.Beam)
        {
            bBeamWeapon = true;
            // Create the beam object from the prefab.
            weaponBeam = (BeamDamager)GameObject.Instantiate(weaponBeamPrefab);
            // Setup the beam.
            weaponBeam.SetupBeam(config, CentralHQ.AmmoData[config.BulletConfigIndex], config.BulletConfigIndex, WeaponOwner);
            // The beam stays inactive until OnWeaponActivated or FireWeapon turns it on.
            weaponBeam.gameObject.SetActive(false);
        }
        

        // Set starting ammo for this weapon.
        if (startingAmmo == -1)
        {
            _currentClipCount = config.ClipSize;
            _reloadableAmmo = config.MaxAmmo - _currentClipCount;
        }
        else if (startingAmmo <= config.ClipSize)
        {
            // Ammo is less than or equal to clip size, no reloadable ammo is present.
            _currentClipCount = startingAmmo;
            _reloadableAmmo = 0;
        }
        else
        {
            // Current ammo exceeds clip size, determine clip and reloadable ammo.
            _currentClipCount = config.ClipSize;
            _reloadableAmmo = startingAmmo - _currentClipCount;
        }
    }

    private void OnDrawGizmos()
    {
        if (WeaponOwner.IsPlayer)
        {
        }
    }

    /// <summary>
    /// Stops the reload animation and restores the default full ammo split.
    /// </summary>
    public void Reset()
    {
        _boneTracker.StopReloading();
        _bReloading = false;
        InitWeapon(-1);     // Pass -1 to set default ammo amounts.
    }

    /// <summary>
    /// Called when this weapon is switched in, so it can fire at once. Reload progress is dropped
    /// and the ammo counts are kept.
    /// </summary>
    public void Switched()
    {
        _boneTracker.StopReloading();
        _intervalTimer = 0.0f;
        _bReloading = false;
    }

    /// <summary>
    /// Meant to be called every frame. It fires one bullet from the muzzle each time the 0.2 second
    /// cooldown runs out, without checking or spending the clip and without reading the interval or
    /// reload state.
    /// </summary>
    public void ForceFireWeapon(int direction, Vector3 spawnPosition)
    {
        _forceTimer -= Time.deltaTime;
        if (_forceTimer <= 0f)
        {
            _forceTimer = 0.2f;
            Bullet newBullet = GameDirector.BulletPool.RequestObject();
            newBullet.gameObject.SetActive(true);
            newBullet.transform.position = muzzleLocation.position;
            modifiedAccuracy = config.BaseAccuracy;

            // Boss shots use the base accuracy unchanged; pawn shots apply the sprint and accuracy
            // modifiers.
            if (bBossWeapon)
            {
                newBullet.InitBullet(enemyBossOwner, WeaponID, bIsCritical, direction, config.BulletConfigIndex, config, UnityEngine.Random.Range(-modifiedAccuracy, modifiedAccuracy), false);
                MasterAudio.PlaySound3DAtVector3AndForget(config.WeaponSoundGroup.Trim(), enemyBossOwner.transform.position);
            }
            else
            {
                if (WeaponOwner.IsSprinting)
                {
                    modifiedAccuracy = config.BaseAccuracy * WeaponOwner.RunAndGunMod;
                }
                else
                {
                    modifiedAccuracy = config.BaseAccuracy;
                }
                // Example: BaseAccuracy 4, sprinting with RunAndGunMod 1.5 and AccuracyScalar 2
                // gives a spread of ±3.
                modifiedAccuracy /= WeaponOwner.AccuracyScalar;

                newBullet.InitBullet(WeaponOwner, WeaponID, bIsCritical, direction, config.BulletConfigIndex, config, WeaponEnumGroup, UnityEngine.Random.Range(-modifiedAccuracy, modifiedAccuracy));
                WeaponOwner.MuzzleFlash("shoot");
                MasterAudio.PlaySound3DAtVector3AndForget(config.WeaponSoundGroup.Trim(), muzzleLocation.position);
            }
        }
    }

    /// <summary>
    /// Puts a beam back to idle when the trigger is released; bullet weapons need nothing here.
    /// </summary>
    public void OnWeaponStopFiring()
    {
        if (bBeamWeapon)
        {
            weaponBeam.SetState(EBeamState.Idle);
        }
    }


    private void OnValidate()
    {
        _weaponSpriteName = "TF_rig_" + WeaponSprite.ToString();
        if (_weaponSprite != null)
        {
            _weaponSprite.SetSprite(_weaponSpriteName);
        }
    }

    /// <summary>
    /// Time one attack takes: for a burst, the interval times the bullet count (0.1 × 3 = 0.3);
    /// otherwise the shot interval.
    /// </summary>
    public float CombatDuration()
    {
        if (config.BurstFire)
        {
            return (config.BurstInterval * config.BulletsPerShot);
        }
        else
            return (config.ShotInterval);
    }

    /// <summary>
    /// Returns true when a shot was fired or the beam was driven this frame, and false when any
    /// gate blocks the shot.
    /// </summary>
    public bool FireWeapon(int direction, Vector3 spawnPosition)
    {
        // Does this weapon instance exist? Null may occur on weapon swap.
        if (this == null || WeaponOwner == null)
        {
            return (false);
        }
        // If we're currently firing/reloading
        // or we have no ammo left then return
        // off the fire procedure.
        if (WeaponOwner.IsPlayer)
        {
            if (ConfigID != EWeaponConfig.SawnOffShotgun && ConfigID != EWeaponConfig.MarkandHamill)
            {
                GameSettings.Achievements.bHasUsedOnlyTheSawnOffOrChainsaw = false;
            }
            if (ConfigID == EWeaponConfig.Matrix80 && !GameSettings.Achievements.GetAchievement(eAchievementID.THIS_IS_HEAVY))
            {
                GameSettings.Achievements.SetAchievement(eAchievementID.THIS_IS_HEAVY);
            }

            if (!GameSettings.Achievements.bHasSwitchedWeaponOnCurrentLevel)
            {
                if (GameSettings.Achievements.firstWeaponUsedInLevel == string.Empty)
                {
                    GameSettings.Achievements.firstWeaponUsedInLevel = ConfigID.ToString();
                }
                else if (GameSettings.Achievements.firstWeaponUsedInLevel != ConfigID.ToString())
                {
                    GameSettings.Achievements.bHasSwitchedWeaponOnCurrentLevel = true;
                }
            }
        }

        // The caller's position is replaced, so every shot starts at the muzzle.
        spawnPosition = muzzleLocation.position;

        // The gates run in order: interval or burst first, then reload, then an empty clip.
        if (_intervalTimer > 0.0f || _bBurstFire)
        {
            return (false);
        }
        if (Reloading)
        {
            return (false);
        }
        if (_currentClipCount == 0)
        {
            // Reset the interval so we have to wait a bit before the player can press fire again.
            _intervalTimer = 0.2f;

            if (WeaponOwner != null)
            {
                //Play an empty sound
                MasterAudio.PlaySound3DAtVector3AndForget("gun_empty", muzzleLocation.position);
            }
            return (false);
        }
        // Otherwise fire the weapon.
        // Compute whether we will do critical damage or not by chance.
        // Store this info on the bullets so they can do the right thing later on when
        // they collide with pawns or whatever they collide with.
        bIsCritical = WeaponOwner.CriticalShot();

        if (WeaponOwner.IsSprinting)
        {
            modifiedAccuracy = config.BaseAccuracy * WeaponOwner.RunAndGunMod;
        }
        else
        {
            modifiedAccuracy = config.BaseAccuracy;
        }
        modifiedAccuracy /= WeaponOwner.AccuracyScalar;

        // Beam weapon handling.
        if (bBeamWeapon)
        {
            // On the first frame the beam is only switched on and no ammo is used; the frames
            // after that drain the clip.
            if (_currentClipCount > 0)
            {
                // Beam not active - Activate it.
                if (!weaponBeam.gameObject.activeInHierarchy)
                {
                    weaponBeam.gameObject.SetActive(true);
                    weaponBeam.SetActive(direction, WeaponOwner);
                    weaponBeam.SetState(EBeamState.Active);
                }
                else
                {
                    // Drain example: clip 10, fraction 0.3, BeamAmmoPerSecond 6 and deltaTime 0.1
                    // give 9.7, so the clip becomes 9 and 0.7 carries over.
                    float newClip = _currentClipCount + _beamClipFraction;
                    newClip -= (config.BeamAmmoPerSecond * Time.deltaTime);
                    _currentClipCount = (int)newClip;
                    _beamClipFraction = newClip - _currentClipCount;
                    if (_currentClipCount <= 0) _currentClipCount = 0;
                    // Update the current state here, we know we're firing.
                    weaponBeam.SetState((_currentClipCount == 0) ? EBeamState.Idle : EBeamState.Active);
                }
                // Return true as weapon has fired.
                return (true);
            }
            // Return the weapon fire event as false. Weapon did not fire.
            return (false);
        }
        // Shooting a burst of bullets.
        if (config.BurstFire)
        {
            // A burst with a positive interval is only queued here, and UpdateWeapon fires and
            // pays for each shot. The first shot waits for whatever is left on _burstTimer: zero
            // before the first burst, and BurstInterval after any later one.
            if (config.BurstInterval > 0.0f)
            {
                burstSpawnPos = spawnPosition;
                _bBurstFire = true;
                _burstTicker = config.BulletsPerShot;
                _burstDirection = direction;
            }
            else
            {
                // A burst with zero interval fires every pellet at once for a single round, as
                // with a shotgun.
                float spreadAngleOffset = 0.0f;
                _intervalTimer = config.ShotInterval;
                if (config.SpreadShot)
                {
                    // Spread example: a MaximumSpreadAngle of 30 and 6 bullets give a step of 10,
                    // so the angles are -25, -15, -5, 5, 15 and 25 plus the accuracy jitter.
                    spreadAngleOffset = Mathf.Abs(config.MaximumSpreadAngle * 2) / config.BulletsPerShot;
                }
                MasterAudio.PlaySound3DAtVector3AndForget(config.WeaponSoundGroup.Trim(), muzzleLocation.position);
                if (config.PlayerKnockback != 0.0f)
                {
                    WeaponOwner.Knockback(config.PlayerKnockback, direction);
                }
                _currentClipCount--;
                if (config.WeaponName != "Knife" && config.WeaponName != "Knife Light")
                {
                    WeaponOwner.MuzzleFlash("shoot");
                }
                // Camera shake is limited to player weapons whose name contains "Shotgun".
                if (WeaponOwner.IsPlayer && config.WeaponName.IndexOf("Shotgun") != -1)
                {
                    GameDirector.GameCamera.ScreenShake(0.5f);
                }
                for (int i = 0; i < config.BulletsPerShot; i++)
                {
                    Bullet newBullet = GameDirector.BulletPool.RequestObject();
                    newBullet.gameObject.SetActive(true);
                    newBullet.transform.position = spawnPosition;
                    if (config.SpreadShot)
                    {
                        newBullet.InitBullet(WeaponOwner, WeaponID, bIsCritical, direction, config.BulletConfigIndex, config, WeaponEnumGroup, (-config.MaximumSpreadAngle + (spreadAngleOffset * i) + (spreadAngleOffset / 2) + UnityEngine.Random.Range(-modifiedAccuracy, modifiedAccuracy)));
                    }
                    else
                    {
                        newBullet.InitBullet(WeaponOwner, WeaponID, bIsCritical, direction, config.BulletConfigIndex, config, WeaponEnumGroup, UnityEngine.Random.Range(-modifiedAccuracy, modifiedAccuracy));
                    }
                    // A fast fire rate also speeds up each bullet.
                    if (ROFModifier > 1.0f)
                    {
                        newBullet.SetSpeedScalar(1.75f);
                    }
                }

            }

        }
        else
        {
            // A single shot spends one round and then starts the shot interval.
            _currentClipCount--;
            Bullet newBullet = GameDirector.BulletPool.RequestObject();
            newBullet.gameObject.SetActive(true);
            newBullet.transform.position = spawnPosition;
            newBullet.InitBullet(WeaponOwner, WeaponID, bIsCritical, direction, config.BulletConfigIndex, config, WeaponEnumGroup, UnityEngine.Random.Range(-modifiedAccuracy, modifiedAccuracy));
            if (ROFModifier > 1.0f)
            {
                newBullet.SetSpeedScalar(1.75f);
            }
            _intervalTimer = config.ShotInterval;
            // Play weapon fire sound.
            if (config.WeaponName == "FlameThrower")
            {
                // Do nothing
            }
            else
            {
                MasterAudio.PlaySound3DAtVector3AndForget(config.WeaponSoundGroup.Trim(), muzzleLocation.position);
            }
            if (config.WeaponName.IndexOf("Viper") != -1)
            {
                GameDirector.GameCamera.ScreenShake(0.5f);
            }
            if (config.WeaponName != "Knife" && config.WeaponName != "Knife Light")
            {
                WeaponOwner.MuzzleFlash("shoot");
            }
            // Knockback is applied here even when PlayerKnockback is zero.
            WeaponOwner.Knockback(config.PlayerKnockback, direction);
            return (true);
        }
        return (true);

    }

    /// <summary>
    /// Runs when the reload timer expires. Owners that are not players get a reserve of 999999 each
    /// time, so their clip is filled.
    /// </summary>
    public void ReloadWeapon()
    {
        _bReloading = false;

        if (!WeaponOwner.IsPlayer)
        {
            _reloadableAmmo = 999999;
        }
        if (_currentClipCount < config.ClipSize)
        {
            // Example with ClipSize 10, a clip of 3 and a reserve of 5: 5 rounds move, giving a
            // clip of 8 and a reserve of 0.
            if (_reloadableAmmo <= config.ClipSize)
            {
                int rounds = Mathf.Min(_reloadableAmmo, config.ClipSize - _currentClipCount);
                _currentClipCount += rounds;
                _reloadableAmmo -= rounds;
                if (_reloadableAmmo < 0.0f)
                {
                    _reloadableAmmo = 0;
                }
            }
            else
            {
                // Example with a clip of 3 and a reserve of 40: 7 rounds move, giving a clip of 10
                // and a reserve of 33.
                int rounds = (config.ClipSize - _currentClipCount);
                _reloadableAmmo -= rounds;
                _currentClipCount = config.ClipSize;
            }

        }
        MasterAudio.PlaySound3DAtVector3AndForget("gun_reload_end", muzzleLocation.position);
        WeaponOwner.ReloadFinish();
        _boneTracker.StopReloading();
    }

    /// <summary>
    /// If the whole reserve now fits in the clip's free space, it moves into the clip; the reserve
    /// is then capped at MaxAmmo. Example: ClipSize 10, a clip of 4 and 5 added gives a clip of 9
    /// and a reserve of 0.
    /// </summary>
    public void AddAmmo(int ammoCount)
    {
        _reloadableAmmo += ammoCount;
        if ((config.ClipSize - _currentClipCount) >= _reloadableAmmo)
        {
            _currentClipCount += _reloadableAmmo;
            _reloadableAmmo = 0;
        }

        if (_reloadableAmmo >= config.MaxAmmo)
        {
            _reloadableAmmo = config.MaxAmmo;
        }

    }

    /// <summary>
    /// Adds a fraction of MaxAmmo, truncated; 0.25 of 50 adds 12. It then follows the same clip and
    /// cap rules as the int overload.
    /// </summary>
    public void AddAmmo(float ammoCount)
    {

        _reloadableAmmo += (int)(config.MaxAmmo * ammoCount);
        if ((config.ClipSize - _currentClipCount) >= _reloadableAmmo)
        {
            _currentClipCount += _reloadableAmmo;
            _reloadableAmmo = 0;
        }

        if (_reloadableAmmo >= config.MaxAmmo)
        {
            _reloadableAmmo = config.MaxAmmo;
        }

    }
    /// <summary>
    /// A reload returns early, so the clip animation, bursts and interval are paused until it
    /// finishes. timeDilation scales the reload and clip timing, while the burst and interval
    /// timers use ROFModifier.
    /// </summary>
    public void UpdateWeapon(float timeDilation = 1.0f)
    {
        if (_bReloading)
        {
            _reloadTimer -= Time.deltaTime * timeDilation;
            if (_reloadTimer <= 0.0f) ReloadWeapon();
            return;
        }

        if (_bClipActive)
        {
            // The clip clock runs at twice real time. The clip falls until 0.85 (about 0.43
            // seconds), plays its floor sound, then stays still until 1.9 (about 0.95 seconds) and
            // is destroyed.
            _clipLifetime += Time.deltaTime * 2.0f * timeDilation;
            if (_clipLifetime <= 1.9f)
            {
                if (_clipLifetime > 0.85f && !_bClipChanged)
                {
                    _bClipChanged = true;
                    MasterAudio.PlaySound3DAtVector3AndForget("clip_hit_floor", muzzleLocation.position);
                }
                if (!_bClipChanged)
                {
                    // The clip drifts sideways more slowly as its clock rises and falls faster
                    // over time.
                    _ammoClip.transform.Translate(-(1.0f - _clipLifetime) * Time.deltaTime * timeDilation * 0.75f, Time.deltaTime * (-_clipLifetime) * 1.5f, 0.0f);
                }
            }
            else
            {
                _bClipActive = false;
                Destroy(_ammoClip);
            }
        }
        if (_bBurstFire)
        {
            _burstTimer -= Time.deltaTime * ROFModifier;
            if (_burstTimer <= 0.0f)
            {
                WeaponOwner.MuzzleFlash("shoot");
                // Each burst shot follows the owner's current AimDirection, so a burst tracks the
                // aim while it fires.
                WeaponOwner.Knockback(config.PlayerKnockback, WeaponOwner.AimDirection);

                _burstTimer = config.BurstInterval;
                Bullet newBullet = GameDirector.BulletPool.RequestObject();
                newBullet.gameObject.SetActive(true);
                newBullet.transform.position = muzzleLocation.position;
                newBullet.InitBullet(WeaponOwner, WeaponID, bIsCritical, WeaponOwner.AimDirection, config.BulletConfigIndex, config, WeaponEnumGroup, UnityEngine.Random.Range(-modifiedAccuracy, modifiedAccuracy));
                MasterAudio.PlaySound3DAtVector3AndForget(config.WeaponSoundGroup.Trim(), muzzleLocation.position);
                _burstTicker--;
                if (ROFModifier > 1.0f)
                {
                    newBullet.SetSpeedScalar(1.75f);
                }
                // Decrease ammunition, if everything in the clip was discharged then the weapon must stop firing to allow the player to reload.
                _currentClipCount--;
                // An empty clip ends the burst at once without starting the shot interval.
                if (_currentClipCount == 0 && !_bReloading)
                {
                    _bBurstFire = false;
                    return;
                }
                else
                {
                    // All shots fired, reset the burst interval.
                    if (_burstTicker == 0)
                    {
                        _bBurstFire = false;
                        // Only a completed burst starts the shot interval.
                        _intervalTimer = config.ShotInterval;
                    }
                }


            }
        }
        // Add a weapon interval timer, wo we don't just spam off shots infinitely.
        if (_intervalTimer > 0.0f)
        {
            // The timer is clamped to exactly zero when it runs out, because CanFire tests for
            // zero; shotguns play their pump sound at that moment.
            _intervalTimer -= Time.deltaTime * ROFModifier;
            if (_intervalTimer <= 0.0f)
            {
                if (config.IsShotgun)
                {
                    MasterAudio.PlaySound3DAtVector3AndForget("shotgun_reload", muzzleLocation.position);
                }
                _intervalTimer = 0.0f;
            }
        }

    }

    internal void SetBoneTrackerToReload()
    {
        //Plays the reload animation. Whilst trigger in down. Steady state mode.
        _boneTracker.SetReloading();
    }

    internal void SetBoneTrackerStopReload()
    {
        // Plays the end of reload sequence. Single animation.
        _boneTracker.StopReloading();
    }
}
