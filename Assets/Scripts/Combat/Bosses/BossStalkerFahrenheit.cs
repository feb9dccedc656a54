/*
 * Runs a boss armed with a Burner that waits 2 seconds in its intro, then switches to running and
 * starts its phase conversation. Each attack aims at the nearest player and fires a 30-bullet
 * burst, and the boss returns to movement right away while the burst continues. When the number of
 * these bosses killed equals the number spawned, further spawning stops and the fanfare plays.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class BossStalkerFahrenheit : EnemyBoss
{
	#region Private Fields

	private float phaseStageTimer;
	private int phaseIntroStage;

	private Bullet BulletPrefab;

	#endregion Private Fields

	#region Protected Methods

	/// <summary>
	/// Detaching the weapon from its parent at the end keeps it from inheriting the boss's scale
	/// flips.
	/// </summary>
	protected override void ChildInit()
	{
		_bossWeapon = CentralHQ.AssignWeapon("Burner");
		
		_bossWeapon.Init(this, 2, -1);
		_bossWeapon.InitialiseTracking(_torsoAnim, "TangoFiesta_rig_gun_", 2);
		
		bossType = typeof(BossStalkerFahrenheit);
		
		BulletPrefab = (Bullet) Resources.Load("Prefabs/Bullet", typeof (Bullet));

		MasterAudio.PlaySound("announce_dr_fahrenheit");
		_damagePrefix = "drf_damage";
		BossScoreValue = 4500;

		_leftScale = new Vector3(-1f, 1f, -0.1f);
		_rightScale = new Vector3(1f, 1f, -0.1f);

		LeftScale = new Vector3(-1f, 1f, -0.1f);
		RightScale = new Vector3(1f, 1f, -0.1f);

		_bossWeapon.transform.parent = null;
	}

	protected override void ChildUnlockWeapon()
	{
		GameSettings.UnlockWeapon(EWeapons.Burner);
	}

	protected override void ChildDeath()
	{
		_torsoAnim.state.SetAnimation(0, "death", false);
		_feetAnim.state.SetAnimation(0, "death", false);
        MasterAudio.PlaySound("drf_die");

		IntervalManager.StalkersKilled++;
		Debug.Log("checking death count: " + IntervalManager.StalkersKilled + "k - s" + IntervalManager.StalkersSpawned);

		// The fanfare plays only for the last one killed, so all spawned instances must die before
		// the fight ends.
		if( IntervalManager.StalkersKilled == IntervalManager.StalkersSpawned )
		{
			Debug.Log("Triggering death sequence");
			IntervalManager.instance.EnableStalkerSpawn = false;
			TriggerFanfare(6f);
		}
	}

	protected override void ChildStopFiring()
	{
		// Stopping by name string works only because BossAttack_FireWeapon starts the coroutine
		// with the same string.
		StopCoroutine("FireWeaponStalker");
	}
	private void FinishIntro()
	{
		_currentBossAttackStage = EBossAttackPhase.Movement;
		_timeUntilAttack = Random.Range(2f, 2.5f);
		phaseStageTimer = 0;
		GameDirector.GameCamera.BreakFocus();

		StartCoroutine(PlayPhaseConversation("Gameshow_StageBoss_DR", "drf_appear"));

		phaseIntroStage = 0;
	}

	protected override void TriggerAnimationForPhaseIntro(int index)
	{
		switch (index)
		{
			case 0:
				switch(phaseIntroStage)
				{
					case 0:

						phaseStageTimer = 2f;

						phaseIntroStage ++;
					break;
					case 1:
						phaseStageTimer -= Time.deltaTime;

						if (phaseStageTimer <= 0)
						{
							_torsoAnim.state.SetAnimation(0, "run", true);
							_feetAnim.state.SetAnimation(0, "run", true);

							FinishIntro();
						}

						break;
				}
			break;
		}
	}
	#endregion Protected Methods

	private void Awake()
	{
		
	}

	#region Private Methods

	/// <summary>
	/// Each of the 30 shots re-aims at the target and waits 0.04 seconds, so a full burst lasts
	/// about 1.2 seconds unless ForceCancelFiring ends it early. The third argument is true for 6
	/// of 100 values, and the integer spread is -4 to 3.
	/// </summary>
	private IEnumerator FireWeaponStalker()
	{
		for (int i = 0 ; i < 30 && !ForceCancelFiring ; ++i)
		{
			Bullet b = GameDirector.BulletPool.RequestObject();
            b.transform.position = _bossWeapon.muzzleLocation.position;

            SwitchToDirection(_targetPlayer, "potato", true);

            b.InitBullet(this, 3, Random.Range(0, 100) < 6, (int) spriteAimDirection, _bossWeapon.AmmoConfigIndex, null, Random.Range(-4,4), false);

			yield return new WaitForSeconds(0.04f);
		}

		MasterAudio.StopSoundGroupOfTransform(transform, _bossWeapon.SoundGroup);
	}

	#endregion Private Methods

	#region Public Methods

	public void BossAttack_FireWeapon()
	{
		Debug.Log("Calling attack - Boss Attack Fire Weapon");
		FindHero(ETargetMethod.Nearest);
		
		SwitchToDirection(_targetPlayer, "potato", true);
		
		Debug.Log("Firing");
		MasterAudio.PlaySound("drf_attack");
		StartCoroutine("FireWeaponStalker");
		MasterAudio.PlaySound3DAtTransform(_bossWeapon.SoundGroup, transform);

		// The attack stage ends immediately, with the next attack 3 to 5 seconds away, while the
		// burst keeps firing.
		_currentBossAttackStage = EBossAttackPhase.Movement;
		_timeUntilAttack = Random.Range(3f, 5f);
	}

	
	#endregion Public Methods
}
