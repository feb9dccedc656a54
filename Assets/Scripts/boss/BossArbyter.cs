/*
 * Drives a four-limb boss that stays invincible until all its limbs are destroyed, then enables
 * its torso collider. Losing the second and the fourth limb each raise PhaseDeltaTime, which
 * speeds the boss up, and on the host or offline they also advance the phase. Phase intros advance
 * frame by frame through phaseIntroStage and phaseStageTimer. The first intro starts the
 * Relocation loop, which on the host repeatedly picks a solid tile in a ring around the boss and
 * glides the boss there. Limb loss and thruster state are mirrored to clients through
 * ReportCustomNwAction and handled in CustomNetworkAction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class BossArbyter : EnemyBoss
{
	private int _remainingLimbCount;
	public Renderer DamageRenderer;

	private Bullet BulletPrefab;
	private const int HOMING_BULLET = -1;

	[HideInInspector] public int phaseIntroStage;
	[HideInInspector] public float phaseStageTimer;
	private bool bTravelling;
	public Collider _torsoCollider;
	private PlayerController _movementTargetPlayer;
	private bool bBossAttacking;
	public Pickup _pickupPrefab;
	public Transform _shadowObject;
	/// <summary>
	/// Multiplies relocation speed and divides the wait between moves. It starts at 1 and gains
	/// 0.69 when two limbs remain and again at zero, so it ends at 2.38.
	/// </summary>
	public float PhaseDeltaTime;
	private tk2dSprite damageLimb;
	private YatchaGloop _yatchaGoop;

	public bool IsMoving{ get { return bTravelling;} }

	protected override void ChildInit()
	{
		_pickupPrefab = (Pickup) Resources.Load("Prefabs/Pickup", typeof(Pickup));
		BulletPrefab = (Bullet) Resources.Load("Prefabs/Bullet", typeof(Bullet));
		_yatchaGoop = (YatchaGloop) Resources.Load("Prefabs/Boss/YatchaGloop", typeof(YatchaGloop));
		bPlayFootSounds = false;
		bossType = typeof(BossArbyter);
		// LimbDestroyed counts this down, and the values 2 and 0 trigger phase changes.
		_remainingLimbCount = 4;

		PhaseDeltaTime = 1f;

		// The torso cannot be hit and the boss stays invincible until LimbDestroyed sees the count
		// reach zero.
		_torsoCollider.enabled = false;
		bInvincible = true;
		damageLimb = GetComponent<tk2dSprite>();
	}

	protected override void CustomNetworkAction(string[] chunks)
	{
		switch(chunks[0])
		{
			case "LimbLost":
				// chunks[1] is the limb GameObject's name as sent by LimbDestroyed, so Find must
				// resolve that name to the right limb.
				ArbyterLimb limb = GameObject.Find(chunks[1]).GetComponent<ArbyterLimb>();
				limb.NwDestroyLimb();
				break;

			case "FootThrusters":
				// Clients only mirror this flag, which IsMoving exposes. The movement itself is
				// computed in RelocateRooms, which only the host or an offline game runs.
				bTravelling = bool.Parse(chunks[1]);
				break;

			default:
				Debug.Log("<b><color=red>Cannot find Arbyter Custom action: " + chunks[0]);
				break;
		}
	}

	protected override void UpdateBossPhaseIntro()
	{

	}

	public void LimbDamaged(int dmgAmount)
	{
		// Unlike LoseHealth, this neither refreshes the HP bar nor sends the new value to clients.
		_bossHealth -= dmgAmount;
	}

	public void LoseHealth(float damage)
	{
		_bossHealth -= damage;
		GameDirector.instance.SetBossHPBar(_bossHealth, config.BaseHealth, BossNameKeyID);

		if(CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
		{
			NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, UniqueID, (int)EBossNetworkAction.BossHealthUpdate, _bossHealth);
		}
	}

	protected override void ChildNetworkSpawnObject(EBossNetworkSpawnObject key, string[] spawnParams)
	{
		switch(key)
		{
			case EBossNetworkSpawnObject.YatchaGloopHazardous:
			case EBossNetworkSpawnObject.YatchaGloopSafe:
				YatchaGloop gloop = (YatchaGloop)Instantiate(_yatchaGoop);
				// spawnParams[2] and [3] are x and y, and z follows y; for example, y 10 gives z
				// 0.5. spawnParams[4] is a uniform scale.
				gloop.transform.position = new Vector3(float.Parse(spawnParams[2]),float.Parse(spawnParams[3]), float.Parse(spawnParams[3]) * 0.05f);
				gloop.transform.localScale = Vector3.one * float.Parse(spawnParams[4]);
				
				if(key == EBossNetworkSpawnObject.YatchaGloopSafe)
				{
					gloop.SetHarmless();
				}
				break;
		}
	}

	public void LimbDestroyed(ArbyterLimb limb)
	{
		_remainingLimbCount--;

		MasterAudio.PlaySound3DAtVector3AndForget("arbyter_lose_arm", transform.position);
		GameDirector.instance.SetBossHPBar(_bossHealth, config.BaseHealth, BossNameKeyID);

		ReportCustomNwAction("LimbLost", limb.name);

		// With four limbs this fires on the second and fourth loss, taking PhaseDeltaTime from 1
		// to 1.69 and then to 2.38.
		if(_remainingLimbCount == 0 || _remainingLimbCount == 2)
		{
			PhaseDeltaTime += 0.69f;
			
			// Only the host or an offline game advances the phase.
			if(CentralHQ.OfflineOrOnlineAndHost)
			{
				ActivateNextPhaseTrigger();
			}
		}

		if(_remainingLimbCount == 0)
		{
			_torsoCollider.enabled = true;
			bInvincible = false;
		}
	}

	protected void ReceiveNetworkPacket()
	{

	}

	protected override void ChildPlayAnimation(string animation)
	{

	}

	protected override void ChildDeath()
	{
		MasterAudio.PlaySound3DAtVector3AndForget("arbyter_dying", transform.position);
		GameObject obj = ParticleManager.SpawnParticle("TF_Arbyter_DeathExplode");
		obj.transform.position = transform.position;
		Debug.Log("Arbyter Death");
		GameDirector.GameCamera.FocusOnObject(gameObject, false);
		// RobotRock plays five limb-loss sounds 0.4 s apart and then starts the fanfare, about 2 s
		// after death.
		StartCoroutine(RobotRock());
	}

	protected override void ChildUnlockWeapon()
	{
		GameSettings.UnlockWeapon(EWeapons.RocketLauncher);
	}

	private IEnumerator RobotRock()
	{
		for(int i = 0; i < 5; i++)
		{
			MasterAudio.PlaySound3DAtVector3AndForget("arbyter_lose_arm", transform.position);
			yield return new WaitForSeconds(0.4f);
		}

		TriggerFanfare(0.1f);
	}

	private void FinalDeath()
	{
		GameDirector.GameCamera.ScreenShake(1.9f);
		MasterAudio.PlaySound3DAtVector3AndForget("ramishar_die", transform.position);

		for(int i = 0; i < 40; i++)
		{
			// Clients skip every iteration, while the host spawns the 40 cash pickups and
			// announces each one to clients.
			if(CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
			{
				continue;
			}

			Pickup pickup = (Pickup)Instantiate(_pickupPrefab, transform.position, transform.rotation);
			pickup.InitialisePickup(EPickupType.PickupCash, 7f);

			if(CentralHQ.IsOnlineGame)
			{
				NetworkHQ.instance.SendToClients(EGameplayPacketType.PowerupSpawned, pickup.transform.position.x, pickup.transform.position.y,
				                                 pickup.transform.position.z, pickup._spreadVector.x, pickup._spreadVector.y,
				                                 (int)pickup._myPickupType, pickup.UniqueID);
			}
		}
	}

	private void FinishIntro()
	{
		if (_bespokeAnim != null)
		{
			_bespokeAnim.renderer.enabled = true;
		}

		_currentBossAttackStage = EBossAttackPhase.Movement;
		// Returns control to the movement stage with the next attack 2 to 2.5 seconds away. It
		// also resets phaseIntroStage so the next intro starts at its first step.
		_timeUntilAttack = Random.Range(2f, 2.5f);
		phaseStageTimer = 0f;
		GameDirector.GameCamera.BreakFocus();
		MasterAudio.PlaySound("announce_good_luck");
		phaseIntroStage = 0;
	}

	protected override void ChildMovementEffects()
	{
	}

	protected override void ChildMove()
	{
		if(CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
		{
			return;
		}
	}

	private void Playwalk()
	{

	}

	protected override void ChildDeathSequence()
	{
	}

	protected override void ChildDamageEffects(int damageDelta, Vector3 damagePos, DamageData damageData)
	{
		StartCoroutine(DoDamageEffect(damageData));
	}

	private IEnumerator DoDamageEffect(DamageData data)
	{
		Instantiate(ParticleManager.ParticleLibrary["Sparks_Source"], data.DamagePosition, Quaternion.identity);

		// Flashes the sprite red for 0.05 s on each hit.
		damageLimb.color = Color.red;
		yield return new WaitForSeconds(0.05f);
		damageLimb.color = Color.white;
		yield return null;
	}

	protected override void TriggerAnimationForPhaseIntro(int index)
	{
		switch(index)
		{
			case 0:
				// Stage 0 runs once to start the sound and the timer. Stage 1 then counts the
				// timer down on each call until it finishes the intro.
				switch(phaseIntroStage)
				{
					case 0:
						MasterAudio.PlaySound3DAtVector3AndForget("arbyter_3000_intro", transform.position);
						phaseStageTimer = 2f;
						phaseIntroStage++;
						break;
						
					case 1:
						phaseStageTimer -= Time.deltaTime;
						
						if(phaseStageTimer <= 0)
						{
							// Only the first phase intro starts the relocation loop; later intros
							// rely on the one already running.
							StartCoroutine(Relocation());
							FinishIntro();
						}
						break;
				}
				break;
			case 1:
			case 2:
				switch(phaseIntroStage)
				{
					case 0:
						MasterAudio.PlaySound3DAtVector3AndForget("arbyter_transition", transform.position);
						phaseStageTimer = 1f;
						phaseIntroStage++;
						break;
					case 1:
						phaseStageTimer -= Time.deltaTime;
						
						if(phaseStageTimer <= 0)
						{
							FinishIntro();
						}
						break;
				}
				break;
        }
	}

	private IEnumerator Relocation()
	{
		while(CentralHQ.OfflineOrOnlineAndHost)
		{
			yield return StartCoroutine(RelocateRooms());
			while(bTravelling) yield return null;
			// The wait between moves shrinks as PhaseDeltaTime grows: 10 to 15 s at 1, and about
			// 4.2 to 6.3 s at 2.38.
			yield return new WaitForSeconds(Random.Range(10f, 15f) / PhaseDeltaTime);
		}
	}

	private IEnumerator RelocateRooms()
	{
		if(CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
		{
			yield return 0;
		}
		else
		{
			yield return 0;
			// World position divided by the 0.64 tile size gives tile coordinates; for example, x
			// 6.4 gives tile 10.
			int posX = (int)(transform.position.x / 0.64f);
			int posY = (int)(transform.position.y / 0.64f);
			List<Vector2> newLocations = GameDirector.instance.GetPlacedTilesInRadius(posX, posY, 30);
			List<Vector2> exclusion = GameDirector.instance.GetPlacedTilesInRadius(posX, posY, 15);
			
			for(int i = 0; i < exclusion.Count; i++)
			{
				// Removing the tiles within radius 15 from those within radius 30 leaves a ring,
				// so the destination lies outside the inner radius.
				newLocations.Remove(exclusion[i]);
			}
			
			newLocations = GameDirector.instance.GetSolidTiles(newLocations);
			exclusion.Clear();
			exclusion = null;
			
			Vector2 pos = newLocations[Random.Range(0, newLocations.Count)] * 0.64f;
			
			bTravelling = true;
			ReportCustomNwAction("FootThrusters", true);
			Vector3 targetPos = (Vector3)pos;
			// Target depth uses the same y-based rule as FixedUpdate, but with a -0.1 offset.
			targetPos.z = pos.y * 0.05f - 0.1f;
			Vector3 startPos = transform.position;
			
			// Cruise velocity is 6 units per second toward the target in x and y only, and it is
			// scaled by PhaseDeltaTime when applied.
			Vector3 targetVel = (targetPos - startPos).normalized * 6f;
			targetVel.z = 0f;
			Vector3 actualVel = Vector3.zero;
			
			int dir = (startPos.x >= targetPos.x) ? 1 : -1;
			
			MasterAudio.PlaySound3DAtTransform("arbyter_move", transform);
			
			while(bTravelling && _bossHealth > 0)
			{
				// While the game is paused, the loop idles without touching the velocity.
				if(GameDirector.GamePaused)
				{
					yield return null;
					continue;
				}
				
				float dist = Vector2.Distance((Vector2)transform.position, (Vector2)targetPos);
				
				rigidbody.velocity = actualVel * PhaseDeltaTime;
				
				// Within 5 × PhaseDeltaTime units of the target, the velocity eases toward zero
				// each frame, and travel ends once its magnitude drops below 0.05.
				if(dist < 5f * PhaseDeltaTime)
				{
					actualVel = Vector3.Lerp(actualVel, Vector3.zero, Time.deltaTime);
					
					if(actualVel.magnitude < 0.05f)
					{
						bTravelling = false;
						ReportCustomNwAction("FootThrusters", false);
					}
				}
				else
				{
					if(targetVel != actualVel)
					{
						// Farther out, the velocity eases from zero toward the cruise velocity
						// instead.
						actualVel = Vector3.Lerp(actualVel, targetVel, Time.deltaTime);
					}
				}
				
				yield return null;
			}
			
			MasterAudio.StopSoundGroupOfTransform(transform, "arbyter_move");
		}
	}

	private void FixedUpdate()
	{
		Vector3 posCopy = transform.position;
		// Depth is recomputed from y on every physics step, so it overrides the z that relocation
		// targets.
		posCopy.z = posCopy.y * 0.05f - 0.5f;
		transform.position = posCopy;
    }

	private void FinishAttack()
	{
		_currentBossAttackStage = EBossAttackPhase.Movement;
		_timeUntilAttack = Random.Range(2f, 3.5f);

		MasterAudio.PlaySound3DAtTransform("ramishar_move", transform);

		bBossAttacking = false;
	}
}
