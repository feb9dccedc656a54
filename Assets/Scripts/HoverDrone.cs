/*
 * Implements small drones owned by a DroneEnemy parent. Launch stores the parent, picks the sprite
 * animation and the suicide flag from the config index, then calls SetConfig. SetConfig sets
 * health and picks a random living player; for non-suicide drones, offline or on the host, it also
 * starts a burst-firing coroutine. On each unpaused frame a suicide drone points its speed at the
 * parent's player target, while other drones orbit one unit around the parent at the slot set by
 * SetAngleIndex. Running out of health, touching a player or losing the parent ends in an
 * explosion death.
 */
#define DEBUG_ENEMY
using System.Collections;
using UnityEngine;
using System.Linq;

public class HoverDrone : Enemy
{
    private DroneEnemy Parent;

    public void Launch(DroneEnemy parent, int configIndex)
    {
        Parent = parent;
        _animator = GetComponent<tk2dSpriteAnimator>();

        GPTransform = transform;

        // Index 28 is the suicide variant and 29 only changes the animation. The flag must be set
        // before SetConfig, which reads it to decide whether to start firing.
        if(configIndex == 28)
        {
            bSuicideDrone = true;
            _animator.Play("TCP_HoverDrone");
        }
        else if(configIndex == 29)
        {
            _animator.Play("TCP_Brain_Eyeball");
        }

        SetConfig(configIndex);
    }

    /// <summary>
    /// Settings of config.StartingWeapon, supplying shot and burst timing, bullets per shot and the
    /// bullet config.
    /// </summary>
    private WeaponConfig weaponConfig;

    public override void SetConfig(int configID)
    {
        config = CentralHQ.EnemyData[configID];

        bUsesAnimator = true;
        _health = config.Health;
        _collisionEnabled = false;
        _renderer = DamageRenderer;
        _pawnState = EPawnState.Alive;

        MovementSpeed = config.MaxSpeed;

        _damagePrefix = "ghoul_damage";

        _leftScale = new Vector3(-_displayScale, _displayScale, 0.01f);
        _rightScale = new Vector3(_displayScale, _displayScale, 0.1f);
        
        weaponConfig = CentralHQ.WeaponData[config.StartingWeapon];

        // Replaces the unscaled health set above with difficulty scaling, and four times that for
        // champions.
        _health = config.Health * GameDirector.DifficultyScalar * (_enemySubsetType == EEnemySubset.Champion ? 4 : 1);
        
        var players = GameDirector.PlayerList.Where(p => p != null).ToArray();
        
        // With no living players _targetPlayer stays unset; the firing coroutine aims at the
        // parent's PlayerTarget instead.
        if(players.Length > 0)
        {
            _targetPlayer = players[UnityEngine.Random.Range(0, players.Length)];
        }

        if(!bSuicideDrone)
        {
            if (CentralHQ.OfflineOrOnlineAndHost)
            {
                StartCoroutine(Conjunctivitis());
            }
        }
    }

    /// <summary>
    /// Loops while alive and waits ShotInterval plus one second between bursts. Each burst fires
    /// BulletsPerShot bullets spaced by BurstInterval, holds while the game is paused, and ends
    /// early on death or game over.
    /// </summary>
    private IEnumerator Conjunctivitis()
    {
        while(_pawnState == EPawnState.Alive)
        {
            yield return new WaitForSeconds(weaponConfig.ShotInterval + 1.0f);

            if (GameDirector.GamePaused)
            {
                yield return null;
            }
            else
            {
                int numShots = 0;
                while (numShots < weaponConfig.BulletsPerShot && _health > 0 && !GameDirector.GameOver)
                {
                    while(GameDirector.GamePaused)
                    {
                        yield return null;
                    }

                    MasterAudio.PlaySound3DAtTransformAndForget(weaponConfig.ActiveSoundGroup, transform);
                
                    Bullet b = GameDirector.BulletPool.RequestObject();

                    b.gameObject.SetActive(true);
                    b.transform.position = transform.position;
                    b.InitBullet(this, config.StartingWeapon, false, 1, weaponConfig.BulletConfigIndex, null, EWeapons.TCPMissile, 4f);

                    // The y component is flipped before Atan2, and the angle is converted to
                    // degrees. The bullet gets aimDirection - 90, which is the negated angle. E.g.
                    // a target straight right gives 0°. A target straight up gives atan2(-1, 0) =
                    // -90°, so aimDirection is 180 and the bullet angle is 90.
                    Vector3 diff = Parent.PlayerTarget.transform.position - transform.position;
                    diff = diff.normalized;
                    diff.y = -diff.y;
                    float angleToTarget = Mathf.Atan2(diff.y, diff.x);
                    angleToTarget *= 360 / (2 * Mathf.PI);


                    aimDirection = (-angleToTarget) + 90;
                    b.OverrideDirectionAngle(aimDirection - 90);

                    yield return new WaitForSeconds(weaponConfig.BurstInterval);

                    numShots++;
                }
            }
        }
    }

    /// <summary>
    /// Handles damage without the base class: reaching zero removes the drone from its parent's
    /// list before it explodes.
    /// </summary>
    protected override void TakeDamage(DamageData data)
    {
        _health -= data.Damage;

        if(_health <= 0)
        {
            Parent.RemoveDrone(this);
            StartDeathSequence();
        }
    }

    private tk2dSpriteAnimator _animator;
    private float angle;
    private float targetVel;
    private bool bLerpToNewAngle = false;
    private float _angleOffset;
    private float _oldAngle;

    /// <summary>
    /// Slots 0, 1 and 2 place drones at 0°, +120° and -120° around the parent, and any other index
    /// keeps the current offset. A change starts a smooth transition in UpdatePawn.
    /// </summary>
    public void SetAngleIndex(int index)
    {
        _oldAngle = _angleOffset;

        switch (index)
        {
            case 0:
                _angleOffset = 0;
                break;

            case 1:
                _angleOffset = 120;
                break;

            case 2:
                _angleOffset = -120;
                break;
        }

        if (_angleOffset != _oldAngle)
        {
            bLerpToNewAngle = true;
        }

    }

    public override void StartDeathSequence(bool bFromNetwork = false)
    {
        ExplosionDeath((int)ERadiusEffects.HoverDrone);
    }
    
    void OnTriggerEnter(Collider collider)
    {
        if (collider.tag == "Player")
        {
            StartDeathSequence();
        }
    }
    
    private float _activeDelta;

    private bool bSuicideDrone = false;
    
    protected override void UpdatePawn()
    {
        if(GameDirector.GamePaused)
        {
            return;
        }

        // A drone whose parent is gone destroys itself.
        if(Parent == null)
        {
            StartDeathSequence();
            return;
        }
        
        if (bSuicideDrone)
        {
            // The suicide drone heads straight at the parent's target at the config top speed and
            // never orbits.
            var dir = Parent.PlayerTarget.transform.position - transform.position;
            dir.Normalize();
            
            curSpeed = dir;
            
            targetVel = config.MaxSpeed;
            MovementSpeed = config.MaxSpeed;
        }
        else
        {
            // The orbit advances 45° per second.
            angle += Time.deltaTime * 45;
            
            float a = angle;
            
            if(bLerpToNewAngle)
            {
                // _activeDelta eases toward the slot offset, closing about 86% of the gap per
                // second (factor 2 × frame time). Within 1° the lerp ends and the exact offset
                // takes over.
                _activeDelta = Mathf.Lerp(_activeDelta, _angleOffset, Time.deltaTime * 2);
                
                a += _activeDelta;
                
                //Sanity-Check for smoothness
                if(Mathf.Abs(_activeDelta - _angleOffset) < 1.0f)
                {
                    bLerpToNewAngle = false;
                }
            }
            else
            {
                a += _angleOffset;
            }
            
            a = a % 360;
    
            // Velocity is cleared because the position is set directly, on the unit circle around
            // the parent at angle a.
            rigidbody.velocity = Vector3.zero;
            
            Vector3 offset = new Vector3(Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad), 0);
            
            transform.position = Parent.transform.position + (offset.normalized * 1f);
        }
    }
}
