/*
 * Runs a boss that drifts toward a randomly chosen player, fades in during its intro and fades out
 * on death. Its public BossAttack_ entry points each set bBossAttacking and start a coroutine, so
 * only one attack runs at a time. Most of these coroutines do their work only offline or on the
 * host, and end by calling FinishAttack, which clears the flag, returns to the movement stage and
 * sets the next attack delay. Alpha, animation and laugh changes are mirrored to clients through
 * ReportCustomNwAction and replayed in CustomNetworkAction. Spawned objects are sent as boss
 * packets and rebuilt in ChildNetworkSpawnObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class BossOldRamishar : EnemyBoss
{
	#region Private Fields

	/// <summary>
	/// Current step of the intro state machine in TriggerAnimationForPhaseIntro; FinishIntro resets
	/// it to 0 so the next phase intro starts from the beginning.
	/// </summary>
	[HideInInspector]
	public int phaseIntroStage;

	/// <summary>
	/// Smoothed movement direction that eases toward targetSpeed each frame in ChildMove, so the
	/// boss turns gradually instead of snapping toward its target.
	/// </summary>
	private Vector3 curSpeed;
	private Vector3 targetSpeed;

	/// <summary>
	/// Countdown shared by the intro stages; each stage sets it, and later calls subtract
	/// Time.deltaTime until it reaches zero.
	/// </summary>
	[HideInInspector]
	public float phaseStageTimer;

	/// <summary>
	/// Passed as the second InitBullet argument by every ectoplasm shot in this class.
	/// </summary>
	private const int HOMING_BULLET = -1;

	private PlayerController _movementTargetPlayer;

	private Bullet BulletPrefab;

	/// <summary>
	/// Set by each BossAttack_ entry point and cleared only in FinishAttack; while it is true,
	/// further attack requests are ignored.
	/// </summary>
	private bool bBossAttacking;

  /// <summary>
  /// Damage left before the next flinch; it starts at 0, so the first hit of any size triggers a
  /// flinch and resets it to 250.
  /// </summary>
  private float _flinchHealth;

  public Pickup _pickupPrefab;

	#endregion Private Fields

	#region Protected Methods

	/// <summary>
	/// Caches the prefabs and sprite components, then sets the sprite alpha to 0 so the boss starts
	/// invisible and the intro can fade it in.
	/// </summary>
	protected override void ChildInit()
	{
    _pickupPrefab = (Pickup) Resources.Load("Prefabs/Pickup", typeof (Pickup));

		BulletPrefab = (Bullet) Resources.Load("Prefabs/Bullet", typeof (Bullet));
	
		_spriteAnimator = GetComponent<tk2dSpriteAnimator>();
		bPlayFootSounds = false;

		_mainSprite = GetComponent<tk2dSprite>();

		bossType = typeof(BossOldRamishar);

		_fadeColour = Color.white;
		_fadeColour.a = 0;
		_mainSprite.color = _fadeColour;

    IntervalManager.instance.FillSpawnPool();
  }

	protected override void UpdateBossPhaseIntro()
	{
	}

	protected void ReceiveNetworkPacket()
	{
	}

	protected override void ChildUnlockWeapon()
	{
		GameSettings.UnlockWeapon(EWeapons.GhostTrap);
	}

	protected override void ChildPlayAnimation(string animation)
	{
		_spriteAnimator.Play(animation);
		ReportCustomNwAction(new object[]{"Anim", animation});
	}
	/// <summary>
	/// Plays the dying flinch and focuses the camera. The rest of the death runs in FinalDeath
	/// after 1.123 seconds, which is invoked by its name string, so renaming that method stops it
	/// from running.
	/// </summary>
	protected override void ChildDeath()
	{
		_spriteAnimator.Play("Flinch");
		MasterAudio.PlaySound3DAtVector3AndForget("ramishar_dying", transform.position);
		GameDirector.GameCamera.FocusOnObject(gameObject, false);
		Invoke("FinalDeath", 1.123f);
	}

	private void FinalDeath()
	{
		GameDirector.GameCamera.ScreenShake(1.9f);
		MasterAudio.PlaySound3DAtVector3AndForget("ramishar_die", transform.position);
		_shadowObject.gameObject.SetActive(false);

    // Drops 40 cash pickups, but only offline or on the host; clients skip every iteration and
    // create the pickups from the PowerupSpawned packets the host sends for each one.
    for (int i = 0; i < 40; i++)
    {
      if(CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) continue;

      Pickup spawnedPickup = (Pickup) Instantiate(_pickupPrefab, transform.position, transform.rotation);
      spawnedPickup.InitialisePickup(EPickupType.PickupCash, 7f);

      if(CentralHQ.IsOnlineGame)
      {
          NetworkHQ.instance.SendToClients(EGameplayPacketType.PowerupSpawned, spawnedPickup.transform.position.x,
              spawnedPickup.transform.position.y, spawnedPickup.transform.position.z,
              spawnedPickup._spreadVector.x, spawnedPickup._spreadVector.y, (int)spawnedPickup._myPickupType, spawnedPickup.UniqueID);
      }
    }
		StartCoroutine(FadeOut());

		TriggerFanfare(6f);
	}

	/// <summary>
	/// Fades the sprite out on death and reports the alpha every frame so clients fade in step.
	/// </summary>
	private IEnumerator FadeOut()
	{
		ReportCustomNwAction(new object[]{"FadeOut"});

		Color fadeColour = _mainSprite.color;
		MasterAudio.PlaySound3DAtVector3AndForget("ramishar_invisible", renderer.bounds.center);
		_spriteAnimator.Play("Move");
		while (fadeColour.a > 0)
		{
            // The lerp aims just below zero so the alpha actually crosses 0 and the loop ends;
            // aiming at 0 would only approach it.
            fadeColour.a = Mathf.Lerp(fadeColour.a, -0.1f, Time.deltaTime * 5f);
            _mainSprite.color = fadeColour;
            ReportCustomNwAction(new object[] { "a", fadeColour.a });
			yield return 0;
		}

		fadeColour.a = 0;
		_mainSprite.color = fadeColour;

		GameObject go = ParticleManager.SpawnParticle("BloatExplosion_A");
		go.transform.position = renderer.bounds.center;
        
	}

	/// <summary>
	/// On clients this runs from CustomNetworkAction; the host check stops them from reporting the
	/// laugh again.
	/// </summary>
	private void Laugh()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("king_predator_dying", transform.position);
        if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
        {
            ReportCustomNwAction(new object[]{"Laugh"});
        }
	}

	/// <summary>
	/// Ends any intro by re-enabling the bespoke animation renderer, switching to movement with the
	/// first attack 2 to 2.5 seconds away, and resetting the intro counters for the next phase.
	/// </summary>
	private void FinishIntro()
	{
		
		if (_bespokeAnim != null)
		{
			_bespokeAnim.renderer.enabled = true;
		}
		_currentBossAttackStage = EBossAttackPhase.Movement;
		_timeUntilAttack = Random.Range(2f, 2.5f);
		phaseIntroStage = 0;
		phaseStageTimer = 0;
		GameDirector.GameCamera.BreakFocus();

		MasterAudio.PlaySound3DAtTransform("ramishar_move", transform);
		MasterAudio.PlaySound("announce_good_luck");
	}

	protected override void ChildMovementEffects()
	{
		
	}
	/// <summary>
	/// Host-side steering: the host picks a random player every 5 to 10 seconds, or whenever it has
	/// no target, and moves toward them at config.BaseSpeed, halved while frozen.
	/// </summary>
	protected override void ChildMove()
	{
		if(CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) return;

		if(GameDirector.GameCamera.IsCinematicMode)
		{
			Debug.Log("Ramishar cinematic bug fix: Removing cinematic mode");
			GameDirector.GameCamera.BreakFocus();
		}

		_changeDirectionTimer -= Time.deltaTime;

		newPos = transform.position;

		if ( _changeDirectionTimer <= 0 || _movementTargetPlayer == null )
		{
			PlayerController[] playerArray = GameDirector.PlayerList;
			_movementTargetPlayer = playerArray[Random.Range(0, playerArray.Length)];

			_changeDirectionTimer = Random.Range(5f, 10f);
		}
		if ( _movementTargetPlayer )
		{
			targetSpeed.x = _movementTargetPlayer.transform.position.x - transform.position.x;
			targetSpeed.y = _movementTargetPlayer.transform.position.y - transform.position.y;
			targetSpeed = targetSpeed.normalized;

			// With a factor of 0.69 per second at 60 fps, each frame moves about 1.15% of the
			// remaining gap, so a full turn takes several seconds.
			curSpeed.x = Mathf.Lerp(curSpeed.x, targetSpeed.x, Time.deltaTime * 0.69f);
			curSpeed.y = Mathf.Lerp(curSpeed.y, targetSpeed.y, Time.deltaTime * 0.69f);
			newPos += curSpeed*config.BaseSpeed*Time.deltaTime * (_bFrozen ? 0.5f : 1f);
			// Derives depth from the sprite's bottom edge, so draw order follows vertical screen
			// position.
			newPos.z = renderer.bounds.min.y * 0.05f - 0.08f;
			
			transform.position = newPos;
		}
	}

	private void FixedUpdate()
	{
		
	}

	private void Playwalk()
	{
		if (_currentBossAttackStage == EBossAttackPhase.Movement)
		{
			_spriteAnimator.Play("Move");
		}
	}

	protected override void ChildDeathSequence()
	{
		
	}

	/// <summary>
	/// Flinches once for every 250 accumulated damage. Offline or on the host, each hit may also
	/// spawn an enemy: percentage is out of 200, so the default 35 gives 17.5%, the Burner or
	/// NeutronNapsack 2.5%, shotguns 5%, and any melee hit 1%.
	/// </summary>
	protected override void ChildDamageEffects (int damageDelta, Vector3 damagePos, DamageData damageData)
	{
        _flinchHealth -= damageDelta;
		if ( _flinchHealth <= 0 )
		{
            MasterAudio.PlaySound3DAtVector3AndForget("ramishar_damage", transform.position);
            _spriteAnimator.Play("Flinch");
			// Playwalk is invoked by name and returns to the move animation only if the boss is
			// still in the movement stage, so a flinch does not override an attack animation.
			Invoke("Playwalk", 0.5f);
            _flinchHealth = 250f;
		}

        if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost || !CentralHQ.IsOnlineGame)
        {
            int percentage;
            switch (damageData.WeaponEnum)
            {
                case (EWeapons.Burner):
                case (EWeapons.NeutronNapsack):
                    percentage = 5;
                    break;
				case (EWeapons.Shotgun12Gauge):
				case (EWeapons.SawnOff):
					percentage = 10;
					break;
                default:
                    percentage = 35;
                    break;
            }

			if(damageData.IsMelee)
				percentage = 2;

            if (Random.Range(0, 200) < percentage)
            {
				
                StartCoroutine(SpawnEnemy(false));
            }
        }
	}

	/// <summary>
	/// Sends StartYatchaDOT to any object whose name contains "Player"; DontRequireReceiver keeps
	/// objects without that method from raising an error.
	/// </summary>
	private void OnTriggerEnter(Collider collider)
	{
		if (collider.gameObject.name.IndexOf("Player") != -1)
		{
			collider.gameObject.SendMessage("StartYatchaDOT", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Replays the actions the host reported, where chunks[0] is the tag and chunks[1] its value.
	/// The "a" alpha goes into the shared _fadeColour, and any tag not listed here has no effect.
	/// </summary>
	protected override void CustomNetworkAction (string[] chunks)
	{
		switch(chunks[0])
		{
			case "a":
				_fadeColour.a = float.Parse(chunks[1]);
                _mainSprite.color = _fadeColour;
			break;
			case "Laugh":
				Laugh();
			break;
			case "Anim":
				ChildPlayAnimation(chunks[1]);
			break;
			case "AttackAnim":
				_spriteAnimator.Play("Attack");
			break;
		}	
	}

	private IEnumerator FadeIn()
    {
		while(_fadeColour.a < 1f)
		{
			_fadeColour.a += Time.deltaTime * 0.5f;
			_mainSprite.color = _fadeColour;
			yield return null;
		}
	}

	/// <summary>
	/// Index 0 is the first appearance: play the intro sound, raise the alpha by 0.5 per second for
	/// 2 seconds (0 to 1), snap it to 1, then finish after one more second. Any other index is a
	/// phase transition: flinch for 1 second, then finish. Timers fall by Time.deltaTime on each
	/// call, so the method has to be called repeatedly.
	/// </summary>
	protected override void TriggerAnimationForPhaseIntro(int index)
	{
        switch (index)
        {
            case 0:
				switch(phaseIntroStage)
				{
					case 0:
						_spriteAnimator.Play("Move");
						MasterAudio.PlaySound3DAtVector3AndForget("ramishar_intro", transform.position);
                        phaseStageTimer = 2f;
						phaseIntroStage ++;
						ReportCustomNwAction(new object[]{"FadeIn"});
                        break;
					case 1:
						phaseStageTimer -= Time.deltaTime;
						_fadeColour.a += Time.deltaTime * 0.5f;
						_mainSprite.color = _fadeColour;

						if (phaseStageTimer <= 0)
						{
							_fadeColour.a = 1f;
							_mainSprite.color = _fadeColour;

							phaseStageTimer = 1f;
							_spriteAnimator.Play("Flinch");
							// Adds two, so the next stage run is 3, which waits the 1 second just
							// set and then calls FinishIntro.
							phaseIntroStage += 2;
							_spriteAnimator.Play("Move");
						}

					break;
					case 2:
						phaseStageTimer -= Time.deltaTime;
						if (phaseStageTimer <= 0)
						{
							MasterAudio.PlaySound3DAtVector3AndForget("ramishar_intro_a", transform.position);
							_spriteAnimator.Play("BossLaugh");
							phaseIntroStage++;
							phaseStageTimer = 2f;
						}
						break;
					case 3:
						phaseStageTimer -= Time.deltaTime;
						if (phaseStageTimer <= 0)
						{
							_spriteAnimator.Play("Move");
							FinishIntro();
						}
						break;
				}
			break;
			default:
				switch(phaseIntroStage)
				{
					case 0:
						_spriteAnimator.Play("Flinch");
						MasterAudio.PlaySound3DAtVector3AndForget("ramishar_transition", transform.position);
						phaseStageTimer = 1f;
						phaseIntroStage++;
					break;
					case 1:
						phaseStageTimer -= Time.deltaTime;

						if (phaseStageTimer <= 0)
						{
							_spriteAnimator.Play("Move");
							GameDirector.GameCamera.BreakFocus();
							FinishIntro();
						}

					break;
				}
			break;
		}
    }

	/// <summary>
	/// Offline or on the host, fires one pooled shot aimed at a random player, with the third
	/// InitBullet argument true for 3 of the 10 possible values, then holds the attack animation
	/// for 1 second.
	/// </summary>
	private IEnumerator FireEctoplasm()
	{
		if(CentralHQ.OfflineOrOnlineAndHost)
		{
			_spriteAnimator.Play("Attack");
			FindHero (ETargetMethod.RandomTarget);

			Bullet b = GameDirector.BulletPool.RequestObject();
			b.transform.position = renderer.bounds.center;
			b.InitBullet(this, HOMING_BULLET, Random.Range(0, 10) < 3, AimDirection(_targetPlayer.transform.position), 41);

			b.AttachParticleEffect("GhostBall_A");

			yield return new WaitForSeconds(1f);
			_spriteAnimator.Play("Move");

			FinishAttack();
		}

		yield return null;
	}

	/// <summary>
	/// Fires 24 shots 15 degrees apart, 24 × 15 = 360, forming a full ring. OverrideDirectionAngle
	/// replaces the direction passed to InitBullet.
	/// </summary>
	private IEnumerator FireRingEctoplasm()
	{
		if(CentralHQ.OfflineOrOnlineAndHost)
		{
			_spriteAnimator.Play("Attack");

			float stepSize = 15;
			
			for (int i = 0; i < 24; i++)
			{
				Bullet b = (Bullet) Instantiate(BulletPrefab, renderer.bounds.center, Quaternion.identity);
				b.InitBullet(this, HOMING_BULLET, Random.Range(0, 10) < 3, i, 41);
				b.OverrideDirectionAngle(stepSize*i);
				b.AttachParticleEffect("GhostBall_A");
			}
			
			yield return new WaitForSeconds(1f);
			_spriteAnimator.Play("Move");

			FinishAttack();
		}

		yield return null;
	}

	/// <summary>
	/// Fades down until alpha drops below 0.3, stays for 4 to 5.5 seconds, then fades back until
	/// alpha reaches 0.98 and snaps to 1. It reports every frame so clients match. It restores the
	/// invincibility and collider that BossAttack_GoInvisible turned off.
	/// </summary>
	private IEnumerator GoInvisible()
	{
		if(CentralHQ.OfflineOrOnlineAndHost)
		{
			Color fadeColour = _mainSprite.color;

			MasterAudio.PlaySound3DAtVector3AndForget("ramishar_invisible", renderer.bounds.center);
			_spriteAnimator.Play("Move");
			while (fadeColour.a > 0.3f)
			{
				fadeColour.a = Mathf.Lerp(fadeColour.a, 0.25f, Time.deltaTime * 2f);
				ReportCustomNwAction(new object[]{"a", fadeColour.a});
                _mainSprite.color = fadeColour;
				yield return 0;
			}

			yield return new WaitForSeconds(Random.Range(4f, 5.5f));

			while (fadeColour.a < 0.98f)
			{
				fadeColour.a = Mathf.Lerp(fadeColour.a, 1, Time.deltaTime * 2f);
                ReportCustomNwAction(new object[]{"a", fadeColour.a});
                _mainSprite.color = fadeColour;
				yield return 0;
			}

			fadeColour.a = 1;
			_mainSprite.color = fadeColour;
			bInvincible = false;
			collider.enabled = true;

			FinishAttack();
		}
	}

	private IEnumerator FireEctoplasm( int direction )
	{
		if(CentralHQ.OfflineOrOnlineAndHost)
		{
			Bullet b = (Bullet) Instantiate(BulletPrefab, renderer.bounds.center, Quaternion.identity);
			b.InitBullet(this, HOMING_BULLET, Random.Range(0, 10) < 3, direction, 41);

			yield return 0;
		}
	}

	/// <summary>
	/// Heals by the given amount and plays the laugh effect, which also ends the current attack.
	/// </summary>
	public void Heal( float healAmount )
	{
		HealDamage( healAmount );
		StartCoroutine( EffectHealConfirmed() );
	}

	public void HealDenied( float healAmount )
	{
		// Passes twice the amount, negated, to HealDamage; for example, 50 becomes -100.
		HealDamage( -(healAmount*2f) );
		StartCoroutine( EffectHealDenied () );
	}

	private IEnumerator EffectHealConfirmed()
	{
		_spriteAnimator.Play("BossLaugh");
		GameObject go = ParticleManager.SpawnParticle("GhostHeal_A");
		go.transform.position = renderer.bounds.center;

		yield return new WaitForSeconds(0.5f);
		_spriteAnimator.Play("Move");
		FinishAttack();
	}

	private IEnumerator EffectHealDenied()
	{
		_spriteAnimator.Play("Flinch");
		MasterAudio.PlaySound3DAtVector3AndForget("ramishar_dying", transform.position);

		yield return new WaitForSeconds(0.5f);
		_spriteAnimator.Play("Move");
		FinishAttack();
	}

	/// <summary>
	/// Sets the next attack 2 to 3.5 seconds away and clears bBossAttacking, so the next
	/// BossAttack_ call is accepted.
	/// </summary>
	private void FinishAttack()
	{
		_currentBossAttackStage = EBossAttackPhase.Movement;
		_timeUntilAttack = Random.Range(2f, 3.5f);

		MasterAudio.PlaySound3DAtTransform("ramishar_move", transform);
		bBossAttacking = false;
	}

	/// <summary>
	/// Clients only play the laugh. The host waits 1.5 seconds, picks a random living ZombieEnemy
	/// within 10 units of the boss centre and sends a LifeStealer at it, telling clients the
	/// target's UniqueID.
	/// </summary>
	private IEnumerator ConsumeEnemy()
	{
		_spriteAnimator.Play("BossLaugh");
		if ((CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)) yield return null;
		else
		{
			MasterAudio.PlaySound3DAtVector3AndForget("king_predator_dying", transform.position);
			yield return new WaitForSeconds(1.5f);
			_spriteAnimator.Play("Attack");
			MasterAudio.PlaySound3DAtVector3AndForget("ramishar_attack_b", transform.position);

			ZombieEnemy[] targets = (ZombieEnemy[])FindObjectsOfType(typeof(ZombieEnemy));
			targets =
				targets.Where(z => Vector3.Distance(z.transform.position, renderer.bounds.center) < 10f
			                   && z.PawnState == EPawnState.Alive).ToArray();

			if (targets.Length > 0)
			{
				ZombieEnemy target = targets[Random.Range(0, targets.Length)];

				RamisharEnemySpawner spawner =
					(RamisharEnemySpawner)
					Instantiate(Resources.Load("Prefabs/Combat/Ramishar/LifeStealer", typeof (RamisharEnemySpawner)),
					            renderer.bounds.center, Quaternion.identity);
				spawner.SetupLifestealer(this, renderer.bounds.center, target);

				if (CentralHQ.IsOnlineGame)
				{
					NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, UniqueID, (int)EBossNetworkAction.BossSpawnObject, (int)EBossNetworkSpawnObject.RamiHealBall, target.UniqueID);
				}

				yield return new WaitForSeconds(1f);
				// FinishAttack is not called in this branch; within this class, the Heal and
				// HealDenied effects are what end the attack after a successful target pick.
				_spriteAnimator.Play("Move");
			}
			else
			{
				yield return new WaitForSeconds(1f);
				_spriteAnimator.Play("Move");
				FinishAttack();
			}
		}
	}

	/// <summary>
	/// Rebuilds objects the host announced. The host's extra values begin at spawnParams[2]: a
	/// zombie UniqueID for RamiHealBall, or tile x and y for RamiSpawnBall, which are scaled by
	/// 0.64 into world units just as the host does.
	/// </summary>
	protected override void ChildNetworkSpawnObject (EBossNetworkSpawnObject key, string[] spawnParams)
	{
		switch(key)
		{
			case EBossNetworkSpawnObject.RamiHealBall:
			RamisharEnemySpawner spawner =
				(RamisharEnemySpawner)
				Instantiate(Resources.Load("Prefabs/Combat/Ramishar/LifeStealer", typeof (RamisharEnemySpawner)),
				            renderer.bounds.center, Quaternion.identity);

			ZombieEnemy currTarget = NetworkHQ.NetworkZombies[spawnParams[2]];

			spawner.SetupLifestealer(this, renderer.bounds.center, currTarget);
			break;

			case EBossNetworkSpawnObject.RamiSpawnBall:
			Vector3 cachedPosition = new Vector3(float.Parse(spawnParams[2]), float.Parse(spawnParams[3]));
				spawner = (RamisharEnemySpawner)
				Instantiate(Resources.Load("Prefabs/Combat/Ramishar/EnemySpawner", typeof (RamisharEnemySpawner)),
				            renderer.bounds.center, Quaternion.identity);

              spawner.SetupSpawner(renderer.bounds.center, cachedPosition * 0.64f);
			break;
		}
	}

	/// <summary>
	/// Converts the boss position to tile cells of 0.64 units, for example x 3.2 becomes cell 5. It
	/// picks a random solid placed tile within 7 cells and sends a spawner from the boss centre to
	/// that tile's world position. endAttack is true only when this runs as a standalone attack,
	/// which then ends through FinishAttack.
	/// </summary>
	private IEnumerator SpawnEnemy(bool endAttack = false)
	{
		if(CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) yield break;

		if(IntervalManager.CanSpawnEnemy)
		{
			int cx = (int)(transform.position.x / 0.64f);
			int cy = (int)(transform.position.y / 0.64f);		

			List<Vector2> possibleSpawnLocations = GameDirector.instance.GetPlacedTilesInRadius(cx, cy, 7);
			possibleSpawnLocations = GameDirector.instance.GetSolidTiles(possibleSpawnLocations);

			if(possibleSpawnLocations.Count > 0)
			{
				Vector2 spawnLoc = possibleSpawnLocations[Random.Range(0, possibleSpawnLocations.Count)];
				RamisharEnemySpawner spawner = (RamisharEnemySpawner)
				Instantiate(Resources.Load("Prefabs/Combat/Ramishar/EnemySpawner", typeof (RamisharEnemySpawner)),
				            renderer.bounds.center, Quaternion.identity);
				spawner.SetupSpawner(renderer.bounds.center, spawnLoc * 0.64f);

				if(CentralHQ.IsOnlineGame)
				{
					NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, UniqueID, (int)EBossNetworkAction.BossSpawnObject, (int)EBossNetworkSpawnObject.RamiSpawnBall, spawnLoc.x, spawnLoc.y);
				}
				possibleSpawnLocations.Clear();
			}

			yield return 0;
		}
		else
		{
			Debug.LogError("<b>Cannot spawn enemy</b>");
		}

		if (endAttack)
		{
			_spriteAnimator.Play("Attack");
			MasterAudio.PlaySound3DAtVector3AndForget("ramishar_attack_a", transform.position);
			yield return new WaitForSeconds(0.5f);
			_spriteAnimator.Play("Move");
			FinishAttack();
		}
	}
	#endregion Protected Methods

	#region Public Methods

	/// <summary>
	/// Turns off invincibility and collision at the start because GoInvisible only restores them
	/// when it ends.
	/// </summary>
	public void BossAttack_GoInvisible()
	{
		if (!bBossAttacking)
		{
			MasterAudio.StopSoundGroupOfTransform(transform, "ramishar_move");
			bBossAttacking = true;
			bInvincible = true;
			collider.enabled = false;
			StartCoroutine(GoInvisible());
		}
	}

	public void BossAttack_SpawnEnemy()
	{
		if (!bBossAttacking)
		{
			MasterAudio.StopSoundGroupOfTransform(transform, "ramishar_move");
			bBossAttacking = true;
			StartCoroutine(SpawnEnemy(true));
		}
	}

	public void BossAttack_ThrowEctoplasm()
	{
		if (!bBossAttacking)
		{
			MasterAudio.StopSoundGroupOfTransform(transform, "ramishar_move");
			bBossAttacking = true;
			StartCoroutine(FireEctoplasm());
		}
	}

	public void BossAttack_RadialEctoplasm()
	{
		if (!bBossAttacking)
		{
			MasterAudio.StopSoundGroupOfTransform(transform, "ramishar_move");
			bBossAttacking = true;
			StartCoroutine(FireRingEctoplasm());
		}
	}

	public void BossAttack_ConsumeEnemyForHealth()
	{
		if (!bBossAttacking)
		{
			MasterAudio.StopSoundGroupOfTransform(transform, "ramishar_move");
			bBossAttacking = true;
			StartCoroutine(ConsumeEnemy());
		}
	}

	#endregion Public Methods

	public Transform _shadowObject;
	#region Private Fields

	private float _changeDirectionTimer;

	private tk2dSpriteAnimator _spriteAnimator;
	private tk2dSprite _mainSprite;

	private Color _fadeColour = Color.white;

	#endregion Private Fields
}
