/*
 * Runs one placed level prop. SetConfig applies a PropConfig to choose a tk2d sprite or a Spine
 * animation, and sets health, trigger colliders and depth. When the tile name contains "Objective"
 * or "Foundry_brain" and the level caps allow it, SetConfig also turns the tile into a chopper,
 * radio tower or spawn hut objective. Hits go from TakeDamage, which scales the damage, may ignite
 * the tile and swaps in damaged sprites, to ApplyDamage; at zero health ApplyDamage explodes the
 * tile, destroys it through DestroyMe and SetDestroyed, or hides it and schedules Respawn, after
 * which LateUpdate regrows it. In online games only the host changes health and broadcasts tile
 * and objective state; clients only play sounds and visuals. Radio towers run a charge and
 * cooldown cycle in LateUpdate, driven by ActivateRadio, DisableRadio, StartCharging and
 * StopCharging.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Spine;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Random = UnityEngine.Random;

/// <summary>
/// Tile look-up-table.  Each referenced Tile and it's data / behaviour
/// </summary>
public class Tile : MonoBehaviour
{
    /// <summary>
    /// World width of one grid cell. LateUpdate and SetDestroyed divide positions by this value to
    /// get grid coordinates.
    /// </summary>
    public const float TILE_SIZE = 0.64f;
    // Inspector assigned
    public bool bImmune;
    public bool bIgnoreBullets;
    /// <summary>
    /// The default is replaced by config.Health in SetConfig. ApplyDamage clamps each hit to 0..250
    /// before subtracting it.
    /// </summary>
    private float _health = 50;
    /// <summary>
    /// _bOnFire stops Ignite from starting a second fire coroutine and spreader while one is
    /// running. _bObjAlive starts true on every tile and gates the objective branch of LateUpdate.
    /// </summary>
    private bool _bOnFire, _bObjAlive = true;

    // Privates
    private PropConfig config;
    /// <summary>
    /// Set only in SetConfig, for an objective-named tile that fits under the level's objective
    /// cap. It sends death through DestroyObjective and CompleteObjective instead of an explosion
    /// or respawn.
    /// </summary>
    private bool bObjectiveTile;
    /// <summary>
    /// Ammo config of the last hit with an Ignite behaviour. TakeFireDamage reads its per-tick
    /// damage.
    /// </summary>
    private AmmoConfig aConfig;
    /// <summary>
    /// Explosion prefab used by explosive props, by the chain of blasts on a destroyed objective,
    /// and by landmines.
    /// </summary>
    public ExplosionCollider eCollider;
    private ParticleSystem _deathSmoke;

    /// <summary>
    /// Latched by SetDamaged, so TakeDamage swaps to the damaged sprite only once.
    /// </summary>
    private bool bDamaged;
    /// <summary>
    /// True from a respawnable tile's death until Respawn runs. While it is set, CheckVisibility
    /// will not switch the renderer back on.
    /// </summary>
    private bool bRespawning;
    /// <summary>
    /// Set when the lower-cased name contains "specialtile". It adds bush hit and bush destroy
    /// effects.
    /// </summary>
    private bool bIsBush;

    /// <summary>
    /// Loaded in Start. Ignite spawns an instance into _fireSpreader, and FireTreatment destroys
    /// that instance when the burn ends.
    /// </summary>
    private FireSpreader _fireSpreaderPrefab;
    private FireSpreader _fireSpreader;

    /// <summary>
    /// Handle of the looping hack sound that ActivateRadio starts.
    /// </summary>
    private PlaySoundResult _hackSound;
    /// <summary>
    /// Updated only when the instigator is a player. It is passed to spawned explosions as their
    /// instigator.
    /// </summary>
    private GamePawn _lastPlayerDamager;

    /// <summary>
    /// Landmine fuse length. _bTriggered stops TakeDamage from arming the same mine twice.
    /// </summary>
    private float _activationTimer;
    private bool _bTriggered;
    /// <summary>
    /// Built by SetupSpawnHut and SetupRadioTower. It shows health for spawn huts and charge
    /// progress for radio towers.
    /// </summary>
    private ActionProgressBar _healthBar;
    /// <summary>
    /// Kept so SetDamaged can reassign the animator library on Server tiles.
    /// </summary>
    private tk2dSpriteAnimation _animLibrary;
    private ETileType _tileType;
    private ETileDamageType _damageType;
    /// <summary>
    /// Only SetupRadioTower changes this from None. A None value together with a health bar
    /// therefore means a spawn hut.
    /// </summary>
    private ETileObjectiveType _objectiveType;
    private GameObject _radioBeacon;
    /// <summary>
    /// Network key. Objectives use "Objective&lt;x&gt;_&lt;y&gt;" in whole world units; other tiles
    /// use "T&lt;x&gt;_&lt;y&gt;" in 0.32-unit steps.
    /// </summary>
    public string UniqueID;
    public GameObject SmasherPrefab;
    /// <summary>
    /// Scale that LateUpdate grows each frame while the tile regrows after Respawn.
    /// </summary>
    private Vector3 newScale;
    private float _fireTimer;
    private Vector3 _deathPosition = Vector3.zero;
    /// <summary>
    /// Position captured in Start. Respawn and DestroyObjective move the tile back to it.
    /// </summary>
    private Vector3 _basePosition;

    /// <summary>
    /// Set by Respawn and cleared by LateUpdate once the scale reaches 1.
    /// </summary>
    private bool bRegrow;

    //List of enemies that casted constraints onto this tile.
    //Necessary for releasing them when the constraints are relieved (onDeath)
    private List<GamePawn> _activeColliders; 

    /// <summary>
    /// The tk2d sprite, fetched in SetConfig when checkAnim is true. SetDamaged, SetDestroyed and
    /// the objective setups call it directly.
    /// </summary>
    private tk2dSprite _mySprite;

    /// <summary>
    /// Marker child created for spawn huts and radio towers. It is destroyed when the objective
    /// ends.
    /// </summary>
    private GameObject objMarker;
    public GameObject _objMarkerPrefab;
    private SkeletonDataAsset sData;

    private SkeletonAnimation skelAnimator;
    private tk2dSpriteAnimator spriteAnimator;
    /// <summary>
    /// True while a local player holds the tower's use action. ActivateRadio sets it; DisableRadio
    /// or a full charge clears it.
    /// </summary>
    private bool _bRadioCharging;
    /// <summary>
    /// _radioSpawnTimer counts down to the next enemy spawn. _radioChargeProgress builds up in
    /// seconds toward 5 and is never reset, so partial charges add together.
    /// </summary>
    private float _radioSpawnTimer, _radioChargeProgress;
    private PlayerController _radioActivator;
    private Vector3 _controlPanelPos;
    /// <summary>
    /// _bRadioActivated starts enemy spawns from the first activation until CompleteRadio.
    /// _bRadioCooldown marks the 5-second wait after a full charge. _bRadioDisabled blocks
    /// ActivateRadio once the objective is done.
    /// </summary>
    private bool _bRadioDisabled, _bRadioActivated, _bRadioCooldown;
    private float _radioCooldownTimer = 0.0f;
    /// <summary>
    /// Set when the host orders a charge through StartCharging. Charge then builds without a local
    /// activator.
    /// </summary>
    private bool _bForceRadioCharge;

    /// <summary>
    /// Counter and limit for the chain of blasts that DestroyObjective starts.
    /// </summary>
    private int exploCount, exploMax;
    private bool bAnimated;

    //	Accessors:
    public PlayerController ActiveUser
    {
        get
        {
            // Player currently charging the radio tower, or null when nobody is.
            return _radioActivator;
        }
    }

    public bool ObjectiveActive { get { return _bObjAlive; } }
    /// <summary>
    /// Centre of the tower's bounds, taken before the tower is moved up. LateUpdate measures player
    /// distance from this point.
    /// </summary>
    public Vector3 ControlPanelPos { get { return _controlPanelPos; } }

    public PropConfig PropConfig { get { return config; } }
    /// <summary>
    /// Add a collider that is casting constraints on this tile.
    /// </summary>
    /// <param name="obj"></param>
    public void AddCollider(GamePawn obj)
    {
        // The Contains check keeps each pawn in the list at most once, so ReleaseConstraints runs
        // once per pawn when the tile dies.
        if(!_activeColliders.Contains(obj))
        {
            _activeColliders.Add(obj);
        }
    }

    /// <summary>
    /// The tile will no longer be affected by this collider's constraints onDeath, so
    /// stop tracking them.
    /// </summary>
    /// <param name="obj"></param>
    public void RemoveCollider(GamePawn obj)
    {
        if(_activeColliders.Contains(obj))
        {
            _activeColliders.Remove(obj);
        }
    }

    public void Start()
    {
        
        // If SetConfig ran before Start, the base position already includes the depth and theme
        // offsets applied there.
        _basePosition = this.transform.position;
        _deathPosition = _basePosition; 
        _deathPosition.z = 400;
        // Created here, so AddCollider, RemoveCollider or a death before Start would hit a null
        // list.
        _activeColliders = new List<GamePawn>();
        gameObject.layer = 11;

        _fireSpreaderPrefab = Resources.Load("Prefabs/Combat/FireSpreader", typeof(FireSpreader)) as FireSpreader;
    }

    private void Ignite(DamageData damageData)
    {
        // Only flammable props burn, and only one burn runs at a time.
        if (config.bFlammable && !_bOnFire)
        {
            _bOnFire = true;
            // Two damage sources run together: the coroutine's own ticks and the spreader hooked
            // to this transform.
            StartCoroutine(FireTreatment(damageData));

            _fireSpreader = Instantiate(_fireSpreaderPrefab, transform.position, Quaternion.identity) as FireSpreader;
            _fireSpreader.HookToObject(transform, damageData);
        }
    }

    private IEnumerator FireTreatment(DamageData dData)
    {
        // Each tick deals a quarter of the current tick damage. With DOTIncreasePerTick set, the
        // damage grows after each tick; for example 20 per tick with scalar 1.5 deals 5, then 7.5,
        // then 11.25. The loop stops early once health reaches zero.
        AmmoConfig data = CentralHQ.AmmoData[dData.BulletConfig];
        float damage = data.DOTDamagePerTick;
        for (int i = 0; i < data.DOTTickCount && _health > 0; i++)
        {
            ApplyDamage(damage * 0.25f);
            if (_health <= 0)
            {
                // Pushes the counter past the limit so the loop exits without waiting again.
                i = data.DOTTickCount + 10;
                _bOnFire = false;
                if (_fireSpreader != null)
                {
                    Destroy(_fireSpreader.gameObject);
                }
            }
            else
            {
                if (data.DOTIncreasePerTick)
                {
                    damage *= data.DOTIncreaseScalar;
                }
                GameObject go = ParticleManager.SpawnParticle("FireballGun_Hit_A");
                go.transform.position = transform.position;
                // Waits only between ticks that leave the tile alive.
                yield return new WaitForSeconds(data.DOTTickDuration);
            }
        }

        // Clears the burn once the tick limit is reached, so a later igniting hit can ignite the
        // tile again.
        _bOnFire = false;
        if (_fireSpreader != null)
        {
            Destroy(_fireSpreader.gameObject);
        }
    }


    #region ANIMS

    /// <summary>
    /// Plays "idle" once and re-invokes itself 3 to 10 seconds later. The loop keeps going until
    /// CancelInvoke stops it.
    /// </summary>
    private void RustleAnimation()
    {
        if(skelAnimator == null)
        {
            skelAnimator = GetComponent<SkeletonAnimation>();
        }

        Invoke("RustleAnimation", Random.Range(3f, 10f));
        skelAnimator.state.SetAnimation(0, "idle", false);
    }


    /// <summary>
    /// Gets the animator lazily and plays the rustle sound. LateUpdate calls this with false after
    /// regrowth, which keeps that call silent.
    /// </summary>
    public void RustleGrass(bool bPlaySound = true)
    {
        if (spriteAnimator == null)
        {
            spriteAnimator = GetComponent<tk2dSpriteAnimator>();
        }
        if (bPlaySound)
        {
            MasterAudio.PlaySound3DAtTransformAndForget("bush_rustle_loop", transform);
        }
    }

    #endregion

    /// <summary>
    /// Spawns the beacon particle as a child at a fixed offset. Callers destroy the old beacon
    /// first when switching from off to on.
    /// </summary>
    private void SetBeacon(string beaconName)
    {
        _radioBeacon = ParticleManager.SpawnParticle(beaconName);
        _radioBeacon.transform.parent = transform;
        _radioBeacon.transform.localPosition = new Vector3(1.32f,-0.67f, -2f);
    }

    private void SetupChopper()
    {
        // Spawns a chopper enemy at the tile. SetConfig then hides the tile's own sprite.
        ChopperEnemy c = (ChopperEnemy)Instantiate(Resources.Load("Prefabs/Enemies/_ChopperEnemy", typeof(ChopperEnemy)));
        c.ForcePosition(transform.position);
        c.SetConfig(2424);
    }

    private void SetupRadioTower()
    {
        // Renames the tile, so later name checks such as "Server" or "brain" see the radio tower
        // name.
        _mySprite.SetSprite("TF_" + CentralHQ.WorldTheme + "_Objective_Radio");
        name = "TF_" + CentralHQ.WorldTheme + "_Objective_Radio";
        objMarker = (GameObject)Instantiate(_objMarkerPrefab);
        objMarker.transform.parent = this.transform;
        objMarker.transform.localPosition = new Vector3(1.27f, -2f, -4f);

        _objectiveType = ETileObjectiveType.RadioTower;
        // Taken before the Translate below, so the panel stays at the tower's original centre.
        _controlPanelPos = renderer.bounds.center;

        // Lifts the tower sprite by one world unit.
        transform.Translate(0f, 1f, 0f);

        SetBeacon("RadioObj_Off_A");

        // The bar is parented to the marker and stays hidden until charging begins.
        _healthBar = (ActionProgressBar)Instantiate(Resources.Load("Prefabs/UI/ActionProgressBar", typeof(ActionProgressBar)));
        _healthBar.transform.parent = objMarker.transform;
        _healthBar.transform.localPosition = new Vector3(0f, -.75f, -5.1f);
        _healthBar.gameObject.SetActive(false);
    }

    private void SetupSpawnHut()
    {
        // Same marker and hidden bar as the radio tower. Here the bar shows remaining health.
        objMarker = (GameObject)Instantiate(_objMarkerPrefab);
        objMarker.transform.parent = this.transform;
        objMarker.transform.localPosition = new Vector3(1.27f, 0f, -4f);
        objMarker.GetComponent<tk2dSprite>().SetSprite("ATK_marker");

        _healthBar = (ActionProgressBar)Instantiate(Resources.Load("Prefabs/UI/ActionProgressBar", typeof(ActionProgressBar)));
        _healthBar.transform.parent = objMarker.transform;
        _healthBar.transform.localPosition = new Vector3(0f, -.75f, -5.1f);
        _healthBar.gameObject.SetActive(false);

        if (CentralHQ.WorldTheme == ETheme.Foundry)
        {
            transform.Translate(0f, 0f, 0f);
        }
    }

    /// <summary>
    /// Setup the tile sprite and behaviour according to the config given
    /// </summary>
    public void SetConfig(PropConfig inConfig, tk2dSpriteAnimation collection, bool bToggleChance, bool bRoomIsUnique, bool checkAnim = true)
    {
        // Must run before any damage, because ApplyDamage and TakeDamage read config.
        config = inConfig;
        name = config.PropTexture.name;
        _animLibrary = collection;
        
        // Random.Range over ints gives 0..99, and the tile is removed when the roll is above
        // ChanceOfBeingPlaced. With a chance of 70, rolls 71..99 remove it, which is 29 of every
        // 100. Destroy takes effect later, so the return stops the rest of setup.
        if (bToggleChance && config.bChanceOfAppearing && Random.Range(0, 100) > config.ChanceOfBeingPlaced)
        {
            Destroy(gameObject);
            return;
        }

        // Ooze should not trigger this, since they are all animated
        // they will give a polite warning to the console that they have no sprite.  irritating
        if(!name.ToLower().Contains("ooze"))
        {
            StartCoroutine(CheckVisibility());
        }

        // checkAnim true uses the tk2d sprite. False uses a Spine skeleton with the idle rustle
        // loop.
        if (checkAnim)
        {
            _mySprite = GetComponent<tk2dSprite>();
            _mySprite.SetSprite(config.PropTexture.name);
            _mySprite.ForceBuild();
        }
        else
        {

            Invoke("RustleAnimation", Random.Range(3f, 10f));

            bAnimated = true;
            skelAnimator = GetComponent<SkeletonAnimation>();
            if(skelAnimator == null)
            {
                // With no Spine component there is nothing to animate, so the scheduled rustle is
                // cancelled.
                CancelInvoke("RustleAnimation");
            }
            else
            {
                // Shifts the skeleton by one hundredth of the texture size. A 128x64 texture moves
                // 1.28 right and 0.64 down.
                transform.Translate(new Vector3(inConfig.PropTexture.width * 0.01f, -inConfig.PropTexture.height * 0.01f, 0f));
            }
        }

        _health = config.Health;

        if (name.IndexOf("Objective") != -1 || name.IndexOf("Foundry_brain") != -1)
        {
            GameplayLevelStructure objectiveMembers = GameDirector.GameplayMgr.GetStructureForCurrentLevel(false);
            // Once ObjectivesRemaining has reached the level's MaxObjectives, the extra objective
            // is removed at once, and none of the setup below runs.
            if(ObjectiveManager.instance.ObjectivesRemaining >= objectiveMembers.MaxObjectives)
            {
                // Already met objective size
                DestroyImmediate(gameObject);
                return;
            }

            bObjectiveTile = true;


            // Collects the kinds still under their caps. Cap indices used here are 0 for spawn
            // hut, 1 for radio tower and 2 for chopper.
            List<string> typesAvailable = new List<string>();
            ObjectiveManager om = ObjectiveManager.instance;
            if (objectiveMembers.ObjectiveChopper && om.ObjectiveTally["SetupChopper"] < objectiveMembers.ObjectiveCaps[2])
            {
                typesAvailable.Add("SetupChopper");
            }
            if (objectiveMembers.ObjectiveRadioTower && om.ObjectiveTally["SetupRadioTower"] < objectiveMembers.ObjectiveCaps[1])
            {
                typesAvailable.Add("SetupRadioTower");
            }
            if (objectiveMembers.ObjectiveSpawnHut && om.ObjectiveTally["SetupSpawnHut"] < objectiveMembers.ObjectiveCaps[0])
            {
                typesAvailable.Add("SetupSpawnHut");
            }
            string newObjective = string.Empty;
            if (typesAvailable.Count > 0)
            {
                newObjective = typesAvailable[Random.Range(0, typesAvailable.Count)];
            }
            else
            {
                // If no kind is open, an even roll from 0..9 picks a spawn hut and an odd roll
                // picks a radio tower, each 5 times in 10.
                newObjective = (Random.Range(0,10) % 2 == 0 ? "SetupSpawnHut" : "SetupRadioTower");
            }

            // The objective is counted before it is built.
            ObjectiveManager.instance.AddObjective(newObjective);
            switch(newObjective)
            {
                // A chopper objective hides this tile and returns early. It skips camera
                // registration, the UniqueID, animators, depth and network registration.
                case "SetupChopper":
                    SetupChopper();
                    _mySprite.gameObject.SetActive(false);
                    return;
                case "SetupSpawnHut":
                    SetupSpawnHut();
                    break;
                case "SetupRadioTower":
                    SetupRadioTower();
                    break;
                default:
                    SetupSpawnHut();
                    break;
            }
                
            
            GameDirector.GameCamera.RegisterObjective(this);

            // Coordinates are truncated toward zero. A position of (12.8, -3.84) gives
            // "Objective12_-3".
            UniqueID = "Objective" + (int)transform.position.x + "_" + (int)transform.position.y;

            if (CentralHQ.GameConnectionType == EGameConnection.Online)
            {
                NetworkHQ.instance.RegisterObjective(this, UniqueID);
            }
        }

        // Animators
        tk2dSpriteAnimationClip[] clips = collection.clips.Where(p => p.name == name).ToArray();
        if (clips.Length > 0)
        {
            tk2dSpriteAnimator wonkyMonkey = this.gameObject.AddComponent<tk2dSpriteAnimator>();
            wonkyMonkey.Library = collection;
            wonkyMonkey.Play(clips[0]);
            spriteAnimator = wonkyMonkey;
        }

        if (name.ToLower().Contains("specialtile"))
        {
            bIsBush = true;
        }
        if (name.ToLower().IndexOf("landmine") != -1)
        {
            _damageType = ETileDamageType.Explosive;
            _tileType = ETileType.Landmine;
            // Landmines become triggers so pawns pass over them.
            collider.isTrigger = true;
        }

        // Sets the cols by default.  This might might change.  Fun!
        // These are aplied to all player, enemy and pickups - unless there is the 'not interactive' flag
        if (!config.bObstacle && !config.bWall)
        {
            if (collider != null)
            {
                collider.isTrigger = true;
            }
        }

        // Arrange depth - sorting layers will order the rest of the visual order
        Vector3 pos = transform.position;
        string faststringlower = name.ToLower();
        // Depth comes from the bottom of the bounds, so tiles lower on screen get a smaller z. For
        // example, min.y 10 gives 0.5, or 0.7 for a background tile.
        pos.z = (((renderer.bounds.min.y * 0.05f) + (inConfig.bBackgroundTile ? 0.2f: 0f)));
        if (faststringlower.Contains("banner"))
        {
            // Banners sit 0.04 nearer in z than their row.
            pos.z = pos.z - 0.04f;
        }

        // Over-ride this for Gameshow
        if (CentralHQ.WorldTheme == ETheme.Gameshow)
        {
            // Moves by half a grid cell right and down.
            pos.x += 0.32f;
            pos.y -= 0.32f;
        }

        transform.position = pos;

        if (CentralHQ.IsOnlineGame && !bObjectiveTile)
        {
            // Register this tile as an online unique object
            UniqueID = "T" + (int)(pos.x / 0.320f) + "_" + (int)(pos.y / 0.320f);

            // A later tile with the same key replaces this entry.
            NetworkHQ.NetworkTiles[UniqueID] = this;
        }

        // Gives the control panel the tile's final depth.
        _controlPanelPos.z = transform.position.z;
    }

    /// <summary>
    /// Runs for as long as the object lives. Beyond 20 units from the camera in the XY plane it
    /// hides the renderer and pauses the animator; back within 20 units it restores both unless the
    /// tile is respawning. It checks every 0.2 seconds, or on the next frame after a change.
    /// </summary>
    private IEnumerator CheckVisibility()
    {
        var cam = GameDirector.GameCamera.transform;
        var checkPosB = transform.position;
        checkPosB.z = 0f;
        while (true)
        {
            var checkPos = cam.position;
            checkPos.z = 0f;
            if (renderer.enabled && Vector3.Distance(checkPos, checkPosB) > 20f)
            {
                renderer.enabled = false;
                if (spriteAnimator != null)
                {
                    spriteAnimator.Pause();
                }
                yield return null; // Wait a single tick to recheck visibility after removal
                continue;
            }

            if (!renderer.enabled && Vector3.Distance(checkPos, checkPosB) <= 20f)
            {
                if (!bRespawning)
                {
                    renderer.enabled = true;
                    if (spriteAnimator != null)
                    {
                        spriteAnimator.Resume();
                    }
                }
                yield return null; // Wait a single tick to recheck visibility after restore
                continue;
            }

            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Sets health directly, for example from a network update. Only tiles with a health bar and no
    /// objective type, which means spawn huts, show it, and the bar does not animate.
    /// </summary>
    public void SetHealthBar(float newHealth)
    {
        _health = newHealth;
        if(_objectiveType == ETileObjectiveType.None && _healthBar != null)
        {
            _healthBar.gameObject.SetActive(true);
            _healthBar.SetProgress(_health / config.Health, false);
        }
    }

    private void ApplyDamage(float damage)
    {
        // The hit sound plays on every machine, before the network check.
        if (config.HitSound.Length > 0)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(config.HitSound, this.transform);
        }

        // Any processing will be handled by the server if this is an online game
        if (CentralHQ.GameConnectionType == EGameConnection.Online && !NetworkHQ.IsHost)
        {
            return;
        }

        // Stops a dead tile from running its death handling again.
        if (_health <= 0f)
        {
            return;
        }

        // A hit of 400 is cut to 250, and a negative hit to 0.
        damage = Mathf.Clamp(damage, 0f, 250f);
        _health -= damage;

        if (CentralHQ.IsOnlineGame)
        {
            // Inform everyone of damage dealt to this tile
            if (NetworkHQ.IsHost)
            {
                // The host sends the new health to clients after each hit.
                NetworkHQ.instance.SendToClients(EGameplayPacketType.ObjectiveHealthUpdate, new object[] { UniqueID, _health});
            }
            else
            {
                // Only the host calculates health pool //
                return;
            }
        }

        if (bObjectiveTile)
        {
            if ((_objectiveType == ETileObjectiveType.None) && (_healthBar != null))
            {
                _healthBar.gameObject.SetActive(true);
                // Spawn hut bar, shown with animation.
                _healthBar.SetProgress(_health / config.Health, true);
            }

            // All other objective tiles are damaged, but activated
            // the fire effect will make it blow up being on fire
            // so ignore that test

            if (_objectiveType == ETileObjectiveType.RadioTower)
            {
                // Radio towers never die from damage; they end only through the charge cycle.
                // Their health still goes down.
                return;
            }
        }
        if (_health <= 0f)
        {
            // Burning down an objective unlocks this achievement once.
            if (bObjectiveTile && _bOnFire && !GameSettings.Achievements.GetAchievement(eAchievementID.ORDINARY_GUY))
            {
                GameSettings.Achievements.SetAchievement(eAchievementID.ORDINARY_GUY);
            }

            if (config.DestroyedSoundIndex != 0)
            {
                MasterAudio.PlaySound3DAtVector3AndForget(config.DestroyedSound, transform.position);
            }

            // Explosive props that are not objectives blow up and are removed. This path skips
            // constraint release and respawn.
            if (!bObjectiveTile && config.bExplosive)
            {
                ExplosionCollider exp = Instantiate(eCollider, transform.position, Quaternion.identity) as ExplosionCollider;
                exp.PassConfigEnvironment(this, config, _lastPlayerDamager, false);
                Destroy(gameObject);
            }
            else
            {
                if (!config.bRespawn)
                {
                    CancelInvoke("TakeFireDamage");
                    _bOnFire = false;
                    collider.enabled = false;
                    // Destruction is delayed by about two frames, and DestroyMe decides between
                    // the objective and plain tile paths.
                    Invoke("DestroyMe", Time.deltaTime * 2f);
                }
                else
                {
                    CancelInvoke("TakeFireDamage");
                    MasterAudio.PlaySound3DAtVector3AndForget(config.DestroyedSound, transform.position);
                    bRespawning = true;
                    _bOnFire = false;
                    collider.enabled = false;

                    if (bIsBush)
                    {
                        GameObject smashGO = (GameObject)Instantiate(ParticleManager.ParticleLibrary["BushDestroy_A"]);
                        smashGO.transform.position = renderer.bounds.center;
                        MasterAudio.PlaySound("bush_death");
                    }

                    renderer.enabled = false;
                    // Respawn follows after RespawnTimer plus 0.5 to 1.5 seconds; a timer of 10
                    // gives 10.5 to 11.5 seconds.
                    Invoke("Respawn", config.RespawnTimer + Random.Range(0.5f, 1.5f));
                }

                // Pawns that placed constraints on this tile are released because the tile no
                // longer blocks them, and the list is emptied.
                for (int i = 0; i < _activeColliders.Count; i++)
                {
                    _activeColliders[i].ReleaseConstraints(config);
                }

                _activeColliders.Clear();
            }
        }
    }



    private void SpawnPredator()
    {
        CentralHQ.Director.SpawnPredatorBoss();
    }

    /// <summary>
    /// Visual end of an objective. A radio tower switches its beacon to on and drops its marker.
    /// Other objectives stop animating, take a destroyed sprite, return to their base position,
    /// smoke, and start a chain of blasts.
    /// </summary>
    public void DestroyObjective()
    {
        if (_objectiveType == ETileObjectiveType.RadioTower)
        {
            _bRadioDisabled = true;
            _bObjAlive = false;

            Destroy(_radioBeacon);
            SetBeacon("RadioObj_On_A");
            Destroy(objMarker.gameObject);

        }
        else
        {
            if (spriteAnimator != null)
            {
                spriteAnimator.Stop();
            }

            // Scruffy workaround
            if (CentralHQ.WorldTheme == ETheme.Gameshow)
            {
                _mySprite.SetSprite("TF_Gameshow_Objective_Uplink_Destroyed");
            }
            else
            {
                if (name.Contains("Server"))
                {
                    _mySprite.SetSprite("TF_Foundry_Objective_Server_destroyed");
                }
                else
                {
                    // A sprite named "X_dmg" becomes "X_destroyed".
                    _mySprite.SetSprite(_mySprite.CurrentSprite.name.Replace("_dmg", string.Empty) + "_destroyed");
                }
            }

            Destroy(objMarker.gameObject);
            transform.position = _basePosition;

            // Uses "Smoke_Wind_Black_A" in outdoor arenas and "Smoke_Black_A" elsewhere, rotated
            // to rise from the centre.
            GameObject explosionGO = (GameObject)Instantiate(ParticleManager.ParticleLibrary["Smoke" + 
                (GameDirector.instance.OutdoorArena? "_Wind_" : "_") + "Black_A"],
                    renderer.bounds.center, Quaternion.Euler(-90f, 0f, 0f));

            explosionGO.transform.parent = transform;
            _bObjAlive = false;
            // exploMax is set before the first blast fires 0.3 seconds later. With Random.Range(3,
            // 6) giving 3 to 5, the chain fires 4 to 6 blasts.
            Invoke("Explosion", 0.3f);

            exploCount = 0;
            exploMax = Random.Range(3, 6);
        }
    }


    /// <summary>
    /// Host or offline only. It records this object, reports one target building destroyed and
    /// respawns dead players at the tile.
    /// </summary>
    private void CompleteObjective()
    {
        // Permission check - also always true for offline games
        if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
        {
            return;
        }
        ObjectiveManager.instance.LastObjectiveDestroyed = this.gameObject;
        GameDirector.ObjectiveManager.UpdateObjectives(EObjectiveType.TargetBuilding, 1);
        GameDirector.instance.RespawnDeadPlayers(renderer.bounds.center);
        _bObjAlive = false;

        if (_objectiveType == ETileObjectiveType.RadioTower)
        {
            // _bRadioDisabled and _bObjAlive are set only here on the host or offline, which stops
            // further activation and LateUpdate processing.
            _bRadioDisabled = true;

            Destroy(_radioBeacon);
            SetBeacon("RadioObj_On_A");
            Destroy(objMarker.gameObject);

            if (CentralHQ.GameConnectionType == EGameConnection.Online)
            {
                // Inform clients objective complete - offline this updates objective manager directly
                NetworkHQ.instance.SendToClients(EGameplayPacketType.ObjectiveDestroyed, new object[] { UniqueID });
            }
        }
        else if (_objectiveType == ETileObjectiveType.None && CentralHQ.GameConnectionType == EGameConnection.Online)
        {
            // SpawnHut - inform the clients
            NetworkHQ.instance.SendToClients(EGameplayPacketType.ObjectiveDestroyed, new object[] { UniqueID });
        }

        // Read after UpdateObjectives has been told of this objective. A value of 1 brings the
        // predator boss 3.5 seconds later.
        if (GameDirector.ObjectiveManager.ObjectivesRemaining == 1)
        {
            Invoke("SpawnPredator", 3.5f);
        }
    }

    /// <summary>
    /// Host or offline only. Objectives run both the visual and the completion paths, while other
    /// tiles go through SetDestroyed, which broadcasts the change.
    /// </summary>
    private void DestroyMe()
    {
        if (CentralHQ.GameConnectionType == EGameConnection.Online && !NetworkHQ.IsHost)
        {
            return;
        }

        MasterAudio.PlaySound3DAtVector3AndForget(config.DestroyedSound, transform.position);
        if (bObjectiveTile)
        {
            DestroyObjective();
            CompleteObjective();
        }
        else
        {
            SetDestroyed();
        }
    }

    /// <summary>
    /// Each blast lands within ±1.92, three cell widths, of the centre. It then reschedules itself
    /// every 0.15 seconds until exploCount reaches exploMax.
    /// </summary>
    private void Explosion()
    {
        Vector3 expPos = renderer.bounds.center;
        expPos.x += Random.Range(-1.92f, 1.92f);
        expPos.y += Random.Range(-1.92f, 1.92f);
        ExplosionCollider eColl = Instantiate(eCollider, expPos, Quaternion.identity) as ExplosionCollider;
        eColl.PassConfigEnvironment(this, config, _lastPlayerDamager, false);

        if (exploCount < exploMax)
        {
            exploCount++;
            Invoke("Explosion", 0.15f);
        }
    }

    /// <summary>
    /// Arms only if some camera can see the mine. Then it gives a 1.5-second fuse, a light and a
    /// bleep before TriggerProximityEffect.
    /// </summary>
    public void TriggerLandmine()
    {
        if(renderer.isVisible)
        {
            _bTriggered = true;
            _activationTimer = 1.5f;
            Invoke("TriggerProximityEffect", _activationTimer);

            GameObject bLightGO = ParticleManager.SpawnParticle("Landmine_A");
            bLightGO.transform.parent = transform;
            bLightGO.transform.localPosition = new Vector3(0.3297806f, -0.3055115f, -0.2f);

            LandmineBleep();
        }
    }

    private void LandmineBleep()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("landmine_trigger", transform.position);
    }


    /// <summary>
    /// Restores health and position and shrinks the tile to zero scale. The collider stays off
    /// until LateUpdate has grown the tile back to full size, which takes 4 seconds at 0.25 per
    /// second.
    /// </summary>
    private void Respawn()
    {
        _health = config.Health;

        transform.position = _basePosition;
        collider.enabled = false;
        bRespawning = false;
        transform.localScale = Vector3.zero;
        renderer.enabled = true;
        newScale = transform.localScale;
        MasterAudio.PlaySound3DAtTransformAndForget("bush_growth", this.transform);
        bRegrow = true;
    }

    /// <summary>
    /// Called by the PlayerController if they press the use button near this object
    /// </summary>
    /// <param name="activator"></param>
    public void ActivateRadio(PlayerController activator)
    {
        if (!_bRadioCharging && !_bRadioDisabled)
        {
            if (!_bRadioActivated)
            {
                MasterAudio.PlaySound3DAtVector3AndForget("radiomast_alarm", transform.position);
            }

            _bRadioActivated = true;
            _bRadioCharging = true;


            _hackSound = MasterAudio.PlaySound3DAtTransform("radiomast_hack", this.transform);
            _radioActivator = activator;

            // Inform everyone that a player has started charging the radio - this will of course have ended any other player charging via ActivateRadio
            if (CentralHQ.IsOnlineGame)
            {
                if (NetworkHQ.IsHost)
                {
                    NetworkHQ.instance.SendToClients(EGameplayPacketType.ObjRadioTowerStart, new object[] { UniqueID, NetworkHQ.NetworkPlayerIndex });
                }
                else
                {
                    // A client is reporting use of this - the host may or may not accept this
                    NetworkHQ.instance.SendToHost(EGameplayPacketType.ClientReportObjRadioTowerStart, new object[] { UniqueID, NetworkHQ.NetworkPlayerIndex });
                }
            }
        }
    }

    /// <summary>
    /// Called by the PlayerController if they leave the action zone near this object
    /// </summary>
    /// <param name="disabler"></param>
    public void DisableRadio(PlayerController disabler)
    {
        if (_bRadioCharging)
        {
            _bRadioCharging = false;
            _bForceRadioCharge = false;
            _radioActivator = null;

            MasterAudio.StopAllSoundsOfTransform(transform);

            // Inform everyone that a player has stopped using the radio tower - as a result there is no current operator
            if (CentralHQ.IsOnlineGame)
            {
                if (NetworkHQ.IsHost)
                {
                    NetworkHQ.instance.SendToClients(EGameplayPacketType.ObjRadioTowerStop, new object[] { UniqueID, NetworkHQ.NetworkPlayerIndex });
                }
                else
                {
                    // A client is reporting use of this - the host may or may not accept this
                    NetworkHQ.instance.SendToHost(EGameplayPacketType.ClientReportObjRadioTowerStop, new object[] { UniqueID, NetworkHQ.NetworkPlayerIndex });
                }
            }
        }
    }

    /// <summary>
    /// Clears the activation, cooldown and forced charge flags, so enemy spawns stop. It silences
    /// the alarm and hands off to CompleteObjective.
    /// </summary>
    public void CompleteRadio()
    {
        _bRadioCooldown = false;
        _bRadioActivated = false;
        _bForceRadioCharge = false;

        MasterAudio.StopAllOfSound("radiomast_alarm");

        CompleteObjective();
    }

    /// <summary>
    /// Called by the host to force charging by another player
    /// </summary>
    public void StartCharging(bool isHost)
    {
        if (!_bRadioActivated)
        {
            _bRadioActivated = true;
            MasterAudio.PlaySound3DAtVector3AndForget("radiomast_alarm", transform.position);
        }

        _bForceRadioCharge = true;
    }

    public void StopCharging()
    {
        _bForceRadioCharge = false;
    }

    /// <summary>
    /// This could be Update, but I'd rather proceed with hygiene and
    /// have everything running in the same tick.
    /// </summary>
    private void LateUpdate()
    {
        // Regrowing logic - needs to be in Update, not Tick
        if(bRegrow)
        {
            // Scale grows by 0.25 per second, from 0 to 1 in 4 seconds, and is then snapped to
            // exactly 1 on every axis.
            newScale.x += Time.deltaTime * 0.25f;
            newScale.y += Time.deltaTime * 0.25f;
            if(newScale.x >= 1.0f)
            {
                newScale.x = 1.0f;
                newScale.y = 1.0f;
                newScale.z = 1.0f;

                bRegrow = false;

                RustleGrass(false);

                // The tile blocks again only when fully grown.
                collider.enabled = true;
            }

            transform.localScale = newScale;
        }

        // Objective processing
        if(_bObjAlive && GameDirector.GameActive)
        {
            if (_objectiveType == ETileObjectiveType.RadioTower)
            {
                // All logic below is for a still running RadioTower that is not yet destroyed

                // This will run locally if offline or if online and Host
                if (_bRadioActivated)
                {
                    // While the tower is activated, the host or an offline game spawns one enemy
                    // per second near the tower.
                    if ((CentralHQ.IsOnlineGame && NetworkHQ.IsHost) || !CentralHQ.IsOnlineGame)
                    {
                        _radioSpawnTimer -= Time.deltaTime;
                        if (_radioSpawnTimer <= 0f)
                        {
                            _radioSpawnTimer = 1f;

                            // Rounds to the nearest cell. An x of 1.0 gives (1.0 + 0.32) / 0.64 =
                            // 2.06, so cell 2.
                            int xCo = (int)((transform.position.x + TILE_SIZE / 2) / TILE_SIZE);
                            int yCo = (int)((transform.position.y + TILE_SIZE / 2) / TILE_SIZE);

                            GameDirector.intervalManager.TeleportEnemy(xCo, yCo, false, 8f, 1, _radioActivator, false);
                        }
                    }
                }


                if (_bForceRadioCharge || _bRadioCharging || _bRadioCooldown)
                {
                    if (_bRadioCooldown)
                    {
                        // After the 5-second cooldown, the completion is reported over the network
                        // and CompleteRadio runs.
                        _radioCooldownTimer -= Time.deltaTime;
                        if (_radioCooldownTimer <= 0f)
                        {
                            if (CentralHQ.IsOnlineGame)
                            {
                                if (NetworkHQ.IsHost)
                                {
                                    NetworkHQ.instance.SendToClients(EGameplayPacketType.ObjRadioTowerComplete, new object[] { UniqueID });
                                }
                                else
                                {
                                    NetworkHQ.instance.SendToHost(EGameplayPacketType.ClientReportObjRadioTowerComplete, new object[] { UniqueID, NetworkHQ.NetworkPlayerIndex });
                                }

                            }
                            CompleteRadio();
                        }
                    }

                    // Charge builds when forced, or when a live activator is charging outside
                    // cooldown.
                    if (_bForceRadioCharge || (!_bRadioCooldown && _bRadioCharging && _radioActivator != null))
                    {
                        _radioChargeProgress += Time.deltaTime;

                        if (!_healthBar.gameObject.activeInHierarchy)
                        {
                            _healthBar.gameObject.SetActive(true);
                        }

                        // Five seconds of charge in total, even split across activations such as 3
                        // seconds and then 2, switch to cooldown, play the off sound and hide the
                        // bar.
                        if (_radioChargeProgress >= 5f)
                        {
                            _radioCooldownTimer = 5.0f;
                            _radioChargeProgress = 5f;
                            _bForceRadioCharge = false;
                            _bRadioCharging = false;

                            MasterAudio.StopAllSoundsOfTransform(transform);
                            MasterAudio.PlaySound3DAtVector3AndForget("radiomast_off", transform.position);
                            _bRadioCooldown = true;


                            _healthBar.gameObject.SetActive(false);
                        }

                        // A charge of 2.5 seconds shows as 0.5 on the bar.
                        _healthBar.SetProgress(_radioChargeProgress / 5f, false);
                    }
                }

                // Each frame, any of the four player slots within 2 units of the control panel
                // gets the radio options.
                for (int i = 0; i < 4; i++)
                {
                    if (GameDirector.PlayerList[i] != null && Vector3.Distance(_controlPanelPos, GameDirector.PlayerList[i].transform.position) < 2f)
                    {
                        GameDirector.PlayerList[i].ActivateRadioOptions(this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called once per igniting hit through Invoke, so it deals one tick of the stored ammo's
    /// damage while the tile burns.
    /// </summary>
    private void TakeFireDamage()
    {
        if (_bOnFire)
        {
            ApplyDamage(aConfig.DOTDamagePerTick);
            if (Random.Range(0, 100) < config.ChanceToSpreadFire)
            {
            }
        }
    }

    private void TriggerProximityEffect()
    {
        switch (_damageType)
        {
            // These need to be proven to be safe in the network manager
            case ETileDamageType.Explosive:
                // The explosion is spawned with no player instigator and a final flag of true.
                // Only landmines remove themselves afterwards.
                ExplosionCollider exp = (ExplosionCollider)Instantiate(eCollider);
                exp.transform.position = transform.position;
                exp.PassConfigEnvironment(this, config, null, true);
                MasterAudio.PlaySound3DAtVector3AndForget("landmine_explode", transform.position);
                if (_tileType == ETileType.Landmine)
                {
                    Destroy(gameObject);
                }
                break;
        }
    }


    private void TakeEnvironmentDamage(DamageData damageData)
    {
        TakeDamage(damageData);
    }

    /// <summary>
    /// When this tile changes to damaged sprite use
    /// </summary>
    public void SetDamaged()
    {
        // Server will report this change of state to all clients
        // This is on the server
        if (NetworkHQ.IsHost && CentralHQ.IsOnlineGame)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.TileDamaged, new object[] { UniqueID });
        }

        // Always do this - (let them update their visuals) -- on the client only

        // Scruffy - setDamaged() should be resolved by over-riding setting the sprite
        // to destroyed instead.  It is currently hardcoded here.
        if (spriteAnimator != null)
        {
            // Scruffy- Mechanic for the brain's damage animation
            if (name.Contains("brain"))
            {
                // The brain tile plays its own damage clip.
                spriteAnimator.Play("TF_Foundry_brain_dmg");
            }
            //Scruffy - same for server tiles
            else if (name.Contains("Server"))
            {
                spriteAnimator.Library = _animLibrary;
                if (bObjectiveTile)
                {
                    spriteAnimator.Play("TF_Foundry_Objective_Server_dmg");
                }
                else
                {
                    // Plays only when the lookup returns a nonzero id.
                    if (spriteAnimator.GetClipIdByName("TF_Foundry_Server_dmg") != 0)
                    {
                        spriteAnimator.Play("TF_Foundry_Server_dmg");
                    }
                }
            }
            else if (_mySprite.GetSpriteIdByName(spriteAnimator.CurrentClip.name + "_dmg") != 0)
            {
                spriteAnimator.Stop();
                _mySprite.SetSprite(spriteAnimator.CurrentClip.name + "_dmg");
                _deathSmoke = (ParticleManager.SpawnParticle("Tile_Damage_Smoke")).GetComponent<ParticleSystem>();
                _deathSmoke.transform.position = renderer.bounds.center;
            }
        }
        else if (_mySprite.GetSpriteIdByName(this.name + "_dmg") != 0)
        {
            _mySprite.SetSprite(this.name + "_dmg");
            _deathSmoke = (ParticleManager.SpawnParticle("Tile_Damage_Smoke")).GetComponent<ParticleSystem>();
            _deathSmoke.transform.position = renderer.bounds.center;
        }

        bDamaged = true;
    }

    /// <summary>
    /// When this tile changes to destroyed sprite use
    /// </summary>
    public void SetDestroyed()
    {
        // Server will report this change of state to all clients
        if (NetworkHQ.IsHost && CentralHQ.IsOnlineGame)
        {
            NetworkHQ.instance.SendToClients(EGameplayPacketType.TileDestroyed, new object[] { UniqueID });
        }

        if (name.Contains("brain"))
        {
            _mySprite.SetSprite("TF_Foundry_brain_destroyed");
            spriteAnimator.Stop();
        }
        else if (config.bWall)
        {
            // Only the master client or offline will run this portion of code
            if (CentralHQ.OfflineOrOnlineAndHost)
            {
                // Adds debris to the 3x3 cells around the wall. At (3.2, 1.3) the cell is (5, 2),
                // so cells x 4..6 and y 1..3 are checked, and only missing keys are added.
                Vector2 checkPoint = Vector2.zero;
                checkPoint.x = (int)(transform.position.x / TILE_SIZE);
                checkPoint.y = (int)(transform.position.y / TILE_SIZE);
                for (float i = checkPoint.x - 1; i <= checkPoint.x + 1; i++)
                {
                    for (float j = checkPoint.y - 1; j <= checkPoint.y + 1; j++)
                    {
                        Vector2 dMapKey = new Vector2((int)i, (int)j);

                        if (!GameDirector.instance.DebrisMap.ContainsKey(dMapKey))
                            GameDirector.instance.AddDebris(dMapKey, 0, transform.position.z);
                    }
                }
            }

            GameObject smashGO = (GameObject)Instantiate(ParticleManager.ParticleLibrary["WallDestroy_A"]);
            smashGO.transform.position = transform.position;

            // The whole wall object is deactivated after the smash effect spawns.
            gameObject.SetActive(false);
            if(_deathSmoke != null)
            {
                _deathSmoke.Play();
            }
        }
        else
        {
            if (spriteAnimator != null)
            {
                spriteAnimator.Stop();
            }
            // Removes "_dmg" so a damaged sprite maps to its destroyed form.
            string spriteRep = _mySprite.CurrentSprite.name.Replace("_dmg", string.Empty);
            if (_mySprite.GetSpriteIdByName(spriteRep + "_destroyed") != 0)
            {
                _mySprite.SetSprite(spriteRep + "_destroyed");
            }
            else
            {
                gameObject.SetActive(false);
            }

            if(_deathSmoke != null)
            {
                _deathSmoke.Play();
            }
        }
    }

    /// <summary>
    /// Destroyer's entity fires, so all tiles in path become destroyed
    /// </summary>
    private void BossDestroy()
    {
        _health = 0f;
        SetDestroyed();
    }

    /// <summary>
    /// The damaged check uses health from before this hit. With Health 100 and current health 50,
    /// this hit swaps to the damaged sprite even though the damage is applied afterwards.
    /// </summary>
    private void TakeDamage(DamageData damageData)
    {
        if (config.HitSoundIndex != 0)
        {
            MasterAudio.PlaySound3DAtVector3AndForget(config.HitSound, damageData.DamagePosition);
        }

        // Indestructible tiles only play the hit sound.
        if (!config.bDestructable)
        {
            return;
        }
        if (damageData.DamageInstigator != null && damageData.DamageInstigator.IsPlayer)
        {
            _lastPlayerDamager = damageData.DamageInstigator;
        }

        if (_health <= config.Health / 2f && !bDamaged)
        {
            SetDamaged();
        }

        if (_tileType == ETileType.Landmine && damageData.IsPlayer && !_bTriggered)
        {
            TriggerLandmine();
        }

        AmmoConfig ammoData = CentralHQ.AmmoData[damageData.BulletConfig];

        if (bIsBush)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("bush_hit", damageData.DamagePosition);
        }

        if(ammoData.ContainsBehaviour(EAmmoBehaviour.Ignite))
        {
            Ignite(damageData);
        }

        if (ammoData.IsExplosion)
        {
            // The scaled damage is truncated to an int, so 15 × 0.5 gives 7.
            damageData.Damage = (int)(damageData.Damage * config.ExplosiveDamageScalar);
        }
        else
        {
            damageData.Damage = (int)(damageData.Damage * config.BulletDamageScalar);
        }
		
		// Schedules a single TakeFireDamage after one tick duration. This is separate from the
		// FireTreatment coroutine that Ignite may start.
		if (ammoData.AmmoBehaviour == EAmmoBehaviour.Ignite || ammoData.SecondaryAmmoBehaviour == EAmmoBehaviour.Ignite)
		{
			_bOnFire = true;
			aConfig = ammoData;
			_fireTimer = aConfig.DOTTickDuration;
			Invoke("TakeFireDamage", _fireTimer);
		}

        // Boss hits are multiplied by 4, and ApplyDamage still caps the result at 250.
        ApplyDamage(damageData.Damage * (damageData.IsBoss ? 4f : 1f));
    }

    void OnDestroy()
    {
    }
}
