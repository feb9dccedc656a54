/*
 * Runs one stalker boss that fires a slow volley of three shots. ChildInit sets up the weapon and
 * loads a bullet prefab from Resources. The three-second intro hands over to movement through
 * FinishIntro. BossAttack_FireWeapon aims at the nearest hero, starts FireWeaponStalker by name
 * and switches back to movement at once, with a 6 to 7 second gap before the next attack. Bullets
 * are created only offline or on the host, but the shot sound and timing run on every peer. On
 * death the boss adds to the shared stalker kill count and may start the fanfare.
 */
using System;
using System.Collections;
using UnityEngine;

public class BossStalkerSnowflake : EnemyBoss
{
    private float phaseStageTimer;
    private int phaseIntroStage;

    private Bullet BulletPrefab;

    protected override void ChildInit()
    {
        _bossWeapon = CentralHQ.AssignWeapon("DrFrosty");
        _damagePrefix = "snow_flake_damage";
        _bossWeapon.Init(this, 28, -1);
        bossType = typeof (BossStalkerSnowflake);

        MasterAudio.PlaySound("announce_snowflake");
        // FireWeaponStalker instantiates this prefab, so it must load before any attack.
        BulletPrefab = (Bullet) Resources.Load("Prefabs/Bullet", typeof (Bullet));

        BossScoreValue = 4500;
    }

    protected override void ChildUnlockWeapon()
    {
        GameSettings.UnlockWeapon(EWeapons.DrFrosty);
    }

    protected override void ChildDeath()
    {
        // death animation
        _torsoAnim.state.SetAnimation(0, "death", false);
        _feetAnim.state.SetAnimation(0, "death", false);
        IntervalManager.StalkersKilled++;

        Debug.Log("checking death count: " + IntervalManager.StalkersKilled + "k - s" +
                       IntervalManager.StalkersSpawned);
        // Only the kill that makes the two counts equal starts the fanfare. It also cancels the
        // stalker check.
        if (IntervalManager.StalkersKilled == IntervalManager.StalkersSpawned)
        {
            Debug.Log("Triggering death sequence");
            IntervalManager.instance.CancelStalkerCheck();
            TriggerFanfare(6f);
        }
        MasterAudio.PlaySound3DAtVector3AndForget("snow_flake_die", transform.position);
    }

    private void FinishIntro()
    {
        _currentBossAttackStage = EBossAttackPhase.Movement;
        _timeUntilAttack = UnityEngine.Random.Range(2f, 2.5f);

        phaseStageTimer = 0;
        GameDirector.GameCamera.BreakFocus();

        phaseIntroStage = 0;
        StartCoroutine(PlayPhaseConversation("Gameshow_StageBoss_SNOWFLAKE", "snow_flake_appear"));
    }

    /// <summary>
    /// Only intro index 0 does anything. The first call arms a 3-second timer, and later calls
    /// count it down until the run animation starts and FinishIntro runs.
    /// </summary>
    protected override void TriggerAnimationForPhaseIntro(int index)
    {
        switch (index)
        {
            case 0:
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

    private IEnumerator FireWeaponStalker()
    {
        // Three shots 0.8 s apart, at 0, 0.8 and 1.6 s. The coroutine ends at 2.4 s.
        for (int i = 0; i < 3; ++i)
        {
            Vector3 spawnPosition = renderer.bounds.center;

            // attacks go by where the target was, not where the target currently is.
            SwitchToDirection(_targetPlayer, "potato", true);
            // The shot sound plays on every peer, even where no bullet is created.
            MasterAudio.PlaySound3DAtVector3AndForget(_bossWeapon.SoundGroup, spawnPosition);

            // Only offline games or the host create bullets.
            if(!CentralHQ.IsOnlineGame || NetworkHQ.IsHost)
            {
                Bullet b = (Bullet) Instantiate(BulletPrefab, spawnPosition + MuzzleOffset, Quaternion.identity);
                // The third argument is true for 6 of 100 values, and the seventh is an integer
                // from −4 to 3.
                b.InitBullet(
                    this, 
                    3, 
                    (UnityEngine.Random.Range(0, 100) < 6), 
                    ((int)spriteAimDirection), 
                    _bossWeapon.AmmoConfigIndex, 
                    null, 
                    UnityEngine.Random.Range(-4, 4),
                    false);
                b.ForceStep(0.6f);
            }
            yield return new WaitForSeconds(0.8f);
        }
    }

    /// <summary>
    /// Stopping by string matches how BossAttack_FireWeapon starts the coroutine.
    /// </summary>
    protected override void ChildStopFiring()
    {
        this.StopCoroutine("FireWeaponStalker");
    }

    #region Attack functions

    public void BossAttack_FireWeapon()
    {
        Debug.Log("Calling attack - Boss Attack Fire Weapon");
        FindHero(ETargetMethod.Nearest);
        SwitchToDirection(_targetPlayer, "potato", true);
        Debug.Log("Firing");
        MasterAudio.PlaySound3DAtVector3AndForget("snow_flake_attack", transform.position);
        StartCoroutine("FireWeaponStalker");
        _currentBossAttackStage = EBossAttackPhase.Movement;
        // The 6 to 7 second gap is longer than the 2.4-second volley, so a new volley starts only
        // after the previous one has ended.
        _timeUntilAttack = UnityEngine.Random.Range(6f, 7f);
    }




    #endregion
}
