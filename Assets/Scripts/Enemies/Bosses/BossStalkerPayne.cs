/*
 * Runs one stalker boss that fires bursts of bullets. ChildInit sets up weapon tracking on the
 * torso rig and detaches the weapon from the boss's transform. BossAttack_FireWeapon aims at the
 * nearest hero. If that hero is within 17 units, it starts FireWeaponStalker, which fires up to 18
 * bullets with a looping sound. Either way it returns to movement at once, so the burst runs
 * alongside movement. Bullets are created only offline or on the host. ChildStopFiring and
 * OnDestroy stop the loop sounds so a burst that ends early leaves none playing.
 */
using System;
using System.Collections;
using UnityEngine;

public class BossStalkerPayne : EnemyBoss
{
    private float phaseStageTimer;
    private int phaseIntroStage;

    private Bullet BulletPrefab;


    protected override void ChildInit()
    {
        _bossWeapon = CentralHQ.AssignWeapon("PayneAuger");
        _bossWeapon.InitialiseTracking(_torsoAnim, "TangoFiesta_rig_gun_", 2, false);
        _bossWeapon.Init(this, 31, -1);
        // Clearing the parent after Init lets the weapon keep its own world transform instead of
        // following the boss hierarchy.
        _bossWeapon.transform.parent = null;
        _damagePrefix = "payne_damage";

        bossType = typeof (BossStalkerPayne);
        MasterAudio.PlaySound("announce_general_payne");

        BossScoreValue = 4500;
    }

    protected override void ChildDeath()
    {
        // death animation
        _torsoAnim.state.SetAnimation(0, "death", false);
        _feetAnim.state.SetAnimation(0, "death", false);
        IntervalManager.StalkersKilled++;

        // Only the kill that makes the two counts equal starts the fanfare. This variant cancels
        // the stalker check instead of disabling spawning.
        if (IntervalManager.StalkersKilled == IntervalManager.StalkersSpawned)
        {
            Debug.Log("Triggering death sequence");
            IntervalManager.instance.CancelStalkerCheck();
            TriggerFanfare(6f);
        }

        MasterAudio.PlaySound3DAtVector3AndForget("payne_die", transform.position);
    }

    private void FinishIntro()
    {
        _currentBossAttackStage = EBossAttackPhase.Movement;
        _timeUntilAttack = UnityEngine.Random.Range(2f, 2.5f);

        phaseStageTimer = 0;
        GameDirector.GameCamera.BreakFocus();

        phaseIntroStage = 0;
        StartCoroutine(PlayPhaseConversation("Gameshow_StageBoss_PAYNE", "payne_appear"));
    }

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

    /// <summary>
    /// Stopping by string only works because the coroutine is started with the same string name in
    /// BossAttack_FireWeapon.
    /// </summary>
    protected override void ChildStopFiring()
    {
        this.StopCoroutine("FireWeaponStalker");
        MasterAudio.StopSoundGroupOfTransform(transform, "painless_fire_loop");
        bForceStop = true;
    }

    /// <summary>
    /// The fire loop plays on this transform, so both sound groups are stopped if the boss is
    /// destroyed during a burst.
    /// </summary>
    private void OnDestroy()
    {
        MasterAudio.StopSoundGroupOfTransform(transform, "painless_fire_loop");
        MasterAudio.StopSoundGroupOfTransform(transform, "painless_spool_start");
    }

    private IEnumerator FireWeaponStalker()
    {
        // After a short delay, the spool-up sound is swapped for the looping fire sound.
        yield return new WaitForSeconds(0.0357f);

        MasterAudio.StopSoundGroupOfTransform(transform, "painless_spool_start");
        // Sound - play looping painless sfx
        MasterAudio.PlaySound3DAtTransform("painless_fire_loop", transform);

        // Up to 18 shots, 0.15 s apart, which is about 2.7 s in all. A cancel or zero health
        // breaks out of the loop, and the loop sound below is still stopped.
        for (int i = 0; i < 18; ++i)
        {
            if(ForceCancelFiring || _bossHealth <= 0)
            {
                break;
            }
            // The muzzle position is read again for each shot, so it follows the tracked weapon.
            Vector3 spawnPosition = _bossWeapon.muzzleLocation.position;

            // attacks go by where the target was, not where the target currently is.
            SwitchToDirection(_targetPlayer, "potato", true);

            // Online clients skip creating the bullet but still wait, so the burst timing is the
            // same on every peer.
            if(!CentralHQ.IsOnlineGame || NetworkHQ.IsHost)
            {
                Bullet b = GameDirector.BulletPool.RequestObject();
                b.transform.position = spawnPosition;
                // Random.Range(0, 100) returns 0 to 99, so the third argument is true for 6 of 100
                // values. The int overload of Random.Range(-4, 4) excludes its upper bound, so it
                // gives −4 to 3.
                b.InitBullet(
                this, 
                3, 
                (UnityEngine.Random.Range(0, 100) < 6), 
                ((int)spriteAimDirection), 
                _bossWeapon.AmmoConfigIndex, 
                null, 
                UnityEngine.Random.Range(-4, 4),
                false);             
            }


            yield return new WaitForSeconds(0.15f);
        }
        MasterAudio.StopSoundGroupOfTransform(transform, "painless_fire_loop");

    }

    #region Attack functions

    public void BossAttack_FireWeapon()
    {
        FindHero(ETargetMethod.Nearest);
        SwitchToDirection(_targetPlayer, "potato", true);

        // Out of range, the attack is skipped but the next attack timer is still reset below.
        if (Vector3.Distance(_targetPlayer.transform.position, transform.position) < 17f)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("payne_attack", transform.position);
            MasterAudio.PlaySound3DAtTransform(_bossWeapon.SoundGroup, transform);
            StartCoroutine("FireWeaponStalker");
        }
        // This runs straight away, not after the burst, so movement and firing overlap. The next
        // attack comes 3 to 5 seconds later.
        _currentBossAttackStage = EBossAttackPhase.Movement;
        _timeUntilAttack = UnityEngine.Random.Range(3f, 5f);

    }




    #endregion
}
