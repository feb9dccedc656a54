/*
 * Runs one stalker boss whose attack is a charge. ChildInit sets up its weapon and score.
 * TriggerAnimationForPhaseIntro waits three seconds, then starts the run animation and hands over
 * to movement through FinishIntro. BossAttack_FireWeapon is a four-stage machine: it aims at the
 * nearest hero, winds up for a second, charges with the weapon's beam on, then returns to
 * movement. The intro and the attack keep their progress in fields and count down with
 * Time.deltaTime, so each must be called every frame until it finishes. On death the boss adds to
 * the shared stalker kill count and starts the fanfare when that count reaches the spawn count.
 */
using System;
using UnityEngine;

public class BossStalkerLockjaw : EnemyBoss
{
    /// <summary>
    /// Seconds left in the intro wait. Stage 0 sets it to 3 and FinishIntro resets it to 0.
    /// </summary>
    private float phaseStageTimer;
    /// <summary>
    /// Intro step: 0 arms the timer and 1 counts it down. FinishIntro sets it back to 0.
    /// </summary>
    private int phaseIntroStage;

    private Bullet BulletPrefab;
    /// <summary>
    /// Extra seconds the charge keeps running after it has timed out or reached the target. Set to
    /// 1.5 when each charge starts.
    /// </summary>
    private float _thrustTimer;

    /// <summary>
    /// Current stage of BossAttack_FireWeapon, from 0 to 3. Stage 3 sets it back to 0 so the next
    /// attack starts with aiming.
    /// </summary>
    private int attackStage;
    private float attackStageTimer;
    /// <summary>
    /// Longest time a charge can run before the thrust countdown starts. Set to 6.5 seconds.
    /// </summary>
    private float _chargeTimer;

    public override Weapon Weapon
    {
        get { return _bossWeapon; }
    }

    protected override void ChildInit()
    {
        // The weapon must be assigned before Init, which binds it to this boss.
        _bossWeapon = CentralHQ.AssignWeapon("Chainsaw");
        _bossWeapon.Init(this, 30, -1);

        bossType = typeof (BossStalkerLockjaw);
        MasterAudio.PlaySound("announce_lockjaw");
        _damagePrefix = "lockjaw_damage";

        BossScoreValue = 4500;
    }

    protected override void ChildUnlockWeapon()
    {
        GameSettings.UnlockWeapon(EWeapons.Chainsaw);
    }

    protected override void ChildDeath()
    {
        // death animation
        _torsoAnim.state.SetAnimation(0, "death", false);
        _feetAnim.state.SetAnimation(0, "death", false);
        MasterAudio.PlaySound3DAtVector3AndForget("lockjaw_death", transform.position);
        // Every stalker class in these files adds to this same static counter, so the fanfare
        // check counts kills across all variants.
        IntervalManager.StalkersKilled++;

        Debug.Log("checking death count: " + IntervalManager.StalkersKilled + "k - s" +
                       IntervalManager.StalkersSpawned);
        // Only the kill that makes the two counts equal starts the fanfare. This variant stops
        // further stalker spawns by clearing EnableStalkerSpawn.
        if (IntervalManager.StalkersKilled == IntervalManager.StalkersSpawned)
        {
            Debug.Log("Triggering death sequence");
            IntervalManager.instance.EnableStalkerSpawn = false;
            TriggerFanfare(6f);
        }

        // The beam is turned on in attack stage 1, so this stops its sounds if the boss dies in
        // the middle of a charge.
        _bossWeapon.Beam.StopAllSounds();
    }

    /// <summary>
    /// Switches to movement with the first attack 2 to 2.5 seconds away. It activates the weapon,
    /// releases the camera focus, starts the appearance conversation and resets the intro state.
    /// </summary>
    private void FinishIntro()
    {
        _currentBossAttackStage = EBossAttackPhase.Movement;
        _timeUntilAttack = UnityEngine.Random.Range(2f, 2.5f);

        _bossWeapon.OnWeaponActivated();

        phaseStageTimer = 0;
        GameDirector.GameCamera.BreakFocus();

        StartCoroutine(PlayPhaseConversation("Gameshow_StageBoss_LOCKJAW", "lockjaw_appear"));
        phaseIntroStage = 0;
    }

    protected override void TriggerAnimationForPhaseIntro(int index)
    {
        switch (index)
        {
            case 0:
                // Only intro index 0 does anything. The first call arms a 3-second timer, and
                // later calls count it down until the run animation starts. At 60 fps that is
                // about 180 calls.
                switch (phaseIntroStage)
                {
                    case 0:
                        phaseStageTimer = 3.0f;
                        phaseIntroStage++;
                        break;

                    case 1:
                        phaseStageTimer -= Time.deltaTime;
                        if (phaseStageTimer <= 0.0f)
                        {
                            // moving
                            _torsoAnim.state.SetAnimation(0, "run", true);
                            _feetAnim.state.SetAnimation(0, "run", true);
                            FinishIntro();
                        }
                        break;
                }
                break;
        }
    }


    #region Attack functions

    public void BossAttack_FireWeapon()
    {
        switch(attackStage)
        {
            case 0:
                // find target, switch to aim towards it, and stop animating.
                FindHero(ETargetMethod.Nearest);
                SwitchToDirection(_targetPlayer, "potato", true);
                attackStage++;

                // switch to idle for animation.
                _feetAnim.state.SetAnimation(0, "idle", true);

                // Sound
                MasterAudio.PlaySound3DAtVector3AndForget("lockjaw_attack", transform.position);
                // One-second wind-up, counted down in stage 1.
                attackStageTimer = 1.0f;
                break;

            case 1:
                // small wait.
                attackStageTimer -= Time.deltaTime;
                if(attackStageTimer <= 0.0f)
                {
                    // continue
                    attackStage++;
                    // The charge runs for at most 6.5 seconds, plus the 1.5-second thrust once
                    // that time runs out or the target is reached.
                    _chargeTimer = 6.5f;
                    _thrustTimer = 1.5f;
                    _bossWeapon.ActivateBeam();

                    // switch back to run animation
                    _feetAnim.state.SetAnimation(0, "run", true);
                    // The feet animation plays 1.5 times faster to go with the 1.75 times charge
                    // speed.
                    _feetAnim.timeScale = 1.5f;
                }
                break;

            case 2:
                // charge towards the target player.
                Vector3 direction = _targetPlayer.transform.position - transform.position;
                direction = direction.normalized;
                transform.Translate(direction * Time.deltaTime * config.BaseSpeed * 1.75f);

                // update depth
                float depth = _feetAnim.renderer.bounds.min.y * 0.05f - 0.05f;
                transform.position = new Vector3(transform.position.x, transform.position.y, depth);
                newPos = transform.position;

                SwitchToDirection(_targetPlayer, "potato", true);

                _chargeTimer -= Time.deltaTime;
                // The boss keeps moving while the thrust timer counts down. Thrust only counts
                // while one of these conditions holds. If the charge timer has not run out and the
                // target moves more than 0.64 units away, the countdown pauses. Example: the boss
                // reaches the target at 2 s, so stage 3 starts at about 3.5 s.
                if(_chargeTimer <= 0.0f || Vector3.Distance(_targetPlayer.transform.position, transform.position) < 0.64f )
                {
                    _thrustTimer -= Time.deltaTime;
                    if(_thrustTimer <= 0.0f)
                    {
                        _feetAnim.timeScale = 1.0f;
                        attackStage++;
                    }
                }
                break;

            // Stage 3 runs once. It turns off the beam, schedules the next attack 3 to 5 seconds
            // later and resets the stage.
            case 3:
                // done.
                _bossWeapon.DisableBeam();
                _currentBossAttackStage = EBossAttackPhase.Movement;
                _timeUntilAttack = UnityEngine.Random.Range(3f, 5f);
                attackStage = 0;
                break;

        }
    }




    #endregion
}
