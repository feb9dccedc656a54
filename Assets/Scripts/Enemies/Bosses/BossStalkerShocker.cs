/*
 * Runs one stalker boss that fires two bullets per attack. ChildInit loads a bullet prefab from
 * Resources, which FireWeaponStalker then instantiates for each shot. BossAttack_FireWeapon aims
 * at the nearest hero, starts the coroutine by name and returns to movement at once, so the shots
 * happen while the boss moves. On death the boss adds to the shared stalker kill count and starts
 * the fanfare on the kill that makes it equal to the spawn count.
 */
using System;
using System.Collections;
using UnityEngine;

public class BossStalkerShocker : EnemyBoss
{
    private float phaseStageTimer;
    private int phaseIntroStage;

    private Bullet BulletPrefab;

    protected override void ChildInit()
    {
        _bossWeapon = CentralHQ.AssignWeapon("Shocker");
        _bossWeapon.Init(this, 29, -1);
        bossType = typeof (BossStalkerShocker);
        // FireWeaponStalker instantiates this prefab, so it must load before any attack.
        BulletPrefab = (Bullet) Resources.Load("Prefabs/Bullet", typeof (Bullet));

        MasterAudio.PlaySound("announce_the_shocker");
        BossScoreValue = 4500;

        _damagePrefix = "shocker_damage";
    }

    protected override void ChildUnlockWeapon()
    {
        GameSettings.UnlockWeapon(EWeapons.Shocker);
    }

    protected override void ChildDeath()
    {
        // death animation
        _torsoAnim.state.SetAnimation(0, "death", false);
        _feetAnim.state.SetAnimation(0, "death", false);
        MasterAudio.PlaySound("shocker_die");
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
    }

    private void FinishIntro()
    {
        _currentBossAttackStage = EBossAttackPhase.Movement;
        _timeUntilAttack = UnityEngine.Random.Range(2f, 2.5f);

        StartCoroutine(PlayPhaseConversation("Gameshow_StageBoss_SHOCKER", "shocker_appear"));

        phaseStageTimer = 0;
        GameDirector.GameCamera.BreakFocus();

        phaseIntroStage = 0;
    }

    /// <summary>
    /// Stopping by string matches how BossAttack_FireWeapon starts the coroutine.
    /// </summary>
    protected override void ChildStopFiring()
    {
        this.StopCoroutine("FireWeaponStalker");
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
        // Two shots 0.3 s apart, each spawned at the renderer's center plus MuzzleOffset.
        for (int i = 0; i < 2; ++i)
        {
            Vector3 spawnPosition = renderer.bounds.center;
            Bullet b = (Bullet) Instantiate(BulletPrefab, spawnPosition + MuzzleOffset, Quaternion.identity);

            // attacks go by where the target was, not where the target currently is.
            SwitchToDirection(_targetPlayer, "potato", true);

            // The third argument is true for 6 of 100 values, and the seventh is an integer from
            // −4 to 3.
            b.InitBullet(this, 
                3, 
                (UnityEngine.Random.Range(0, 100) < 6), 
                ((int)spriteAimDirection), 
                _bossWeapon.AmmoConfigIndex, 
                null, 
                UnityEngine.Random.Range(-4, 4),
                false);
            b.ForceStep(0.6f);
            yield return new WaitForSeconds(0.3f);
        }
    }


    #region Attack functions

    /// <summary>
    /// Fires and returns to movement in the same call, with the next attack 3 to 5 seconds later.
    /// </summary>
    public void BossAttack_FireWeapon()
    {
        Debug.Log("Calling attack - Boss Attack Fire Weapon");
        MasterAudio.PlaySound("shocker_attack");
        FindHero(ETargetMethod.Nearest);
        SwitchToDirection(_targetPlayer, "potato", true);
        Debug.Log("Firing");
        StartCoroutine("FireWeaponStalker");
        _currentBossAttackStage = EBossAttackPhase.Movement;
        _timeUntilAttack = UnityEngine.Random.Range(3f, 5f);
    }




    #endregion
}
