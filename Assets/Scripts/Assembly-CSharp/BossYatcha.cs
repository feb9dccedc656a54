/*
 * Runs a boss that wanders randomly leaving hazardous goo, fades in during its intro, and attacks
 * with a blob throw or a jump that vanishes, tracks a player and slams down. Offline or on the
 * host it decides movement, spawns, damage and pickups, and reports each visible change to clients
 * as short named actions ("Anim", "a", "SScale", "JumpAtk", "JumpSquash", "ThrowBlob").
 * CustomNetworkAction and ChildNetworkSpawnObject replay those actions and spawns on clients. The
 * sprite's alpha in _fadeColour and the shadow's scale and position fake its height and
 * visibility. On death, timed Invoke calls play spurts and laughs, then FinalDeath starts a
 * fade-out.
 */
using System.Linq;
using UnityEngine;


public class BossYatcha : EnemyBoss
{
	private Bullet BulletPrefab;

	public int phaseIntroStage;

	public float phaseStageTimer;

	public Pickup _pickupPrefab;

	private int laughCount;

	/// <summary>
	/// Damage budget before a flinch. Hits of 60, 60 and 40 leave 90, 30 and -10, which triggers a
	/// flinch and resets it to 150; the overshoot is dropped.
	/// </summary>
	private int _flinchHealth = 150;

	private bool bFadeOut;

	/// <summary>
	/// White with a varying alpha; the intro, the jump attack and death all write its alpha to the
	/// sprite, and clients receive it through "a".
	/// </summary>
	private Color _fadeColour;

	public GameObject[] DeathSpurts;

	/// <summary>
	/// 1 means grounded. The shadow's localScale is this times 3, so a smaller value makes the boss
	/// look higher up.
	/// </summary>
	private float newShadowScale;

	/// <summary>
	/// Set after bouncing off a boundary; for the next 0.1 s, further boundary triggers are ignored
	/// so the boss does not flip straight back while still overlapping.
	/// </summary>
	private bool bWaitForExit;

	private float _exitTimer;

	private Vector3 _targetPosition;

	private float _gooTimer;

	private GameObject _yatchaGoop;

	private tk2dSpriteAnimator _spriteAnimator;

	private tk2dSprite _mainSprite;

	private float _chargeTimer;

	private float _swipeTimer;

	private Vector3 _movementDirection;

	private float _changeDirectionTimer;

	/// <summary>
	/// Set while jumping, from PreJump until JumpSquash, so no goo trail is dropped in the air.
	/// </summary>
	private bool bHideTrail;

	private Vector3 _shadowPosition;

	public Transform _shadowObject;

	private WeaponConfig weaponConfig;

	private WeaponConfig meleeConfig;

	protected override void ChildInit()
	{
		_pickupPrefab = (Pickup)Resources.Load("Prefabs/Pickup", typeof(Pickup));
		BulletPrefab = (Bullet)Resources.Load("Prefabs/Bullet", typeof(Bullet));
		_yatchaGoop = (GameObject)Resources.Load("Prefabs/Boss/YatchaGloop", typeof(GameObject));
		newShadowScale = 1f;
		_spriteAnimator = GetComponent<tk2dSpriteAnimator>();
		BossScoreValue = 15000;
		bossType = typeof(BossYatcha);
		_mainSprite = GetComponent<tk2dSprite>();
		_timeUntilAttack = Random.Range(3f, 8f);
		_fadeColour = Color.white;
		_fadeColour.a = 0f;
		// The boss starts fully transparent; the phase intro fades it in.
		_mainSprite.color = _fadeColour;
	}

	protected override void ChildNetworkSpawnObject(EBossNetworkSpawnObject key, string[] spawnParams)
	{
		switch (key)
		{
		case EBossNetworkSpawnObject.YatchaGloopHazardous:
		case EBossNetworkSpawnObject.YatchaGloopSafe:
		{
			YatchaGloop gloop = ((GameObject)Object.Instantiate(_yatchaGoop)).GetComponent<YatchaGloop>();
			// Position comes from entries 2 and 3 and scale from entry 4. Depth is y * 0.05, the
			// same depth-from-height rule used for the boss itself.
			gloop.transform.position = new Vector3(float.Parse(spawnParams[2]), float.Parse(spawnParams[3]), float.Parse(spawnParams[3]) * 0.05f);
			gloop.Init();
			gloop.transform.localScale = Vector3.one * float.Parse(spawnParams[4]);
			if (key == EBossNetworkSpawnObject.YatchaGloopSafe)
			{
				gloop.SetHarmless();
			}
			break;
		}
		}
	}

	protected override void UpdateBossPhaseIntro()
	{
	}

	protected void ReceiveNetworkPacket()
	{
	}

	private void SetSpurtActive()
	{
		// Picks a random spurt that is not yet active. ChildDeath calls this once per entry in
		// DeathSpurts, so each call turns on one more.
		GameObject[] inactiveSpurts = DeathSpurts.Where(p => !p.activeInHierarchy).ToArray();
		inactiveSpurts[Random.Range(0, inactiveSpurts.Length)].SetActive(true);
	}

	protected override void CustomNetworkAction(string[] chunks)
	{
		// Client-side replay of actions the host reported; "Jump" is accepted but does nothing.
		switch (chunks[0])
		{
		case "Jump":
			break;
		case "Anim":
			_spriteAnimator.Play(chunks[1]);
			break;
		case "ThrowBlob":
			ThrowBlobEffect();
			break;
		case "JumpAtk":
			JumpAttackPhase(int.Parse(chunks[1]));
			break;
		case "JumpSquash":
			JumpSquash();
			break;
		case "a":
			_fadeColour.a = float.Parse(chunks[1]);
			_mainSprite.color = _fadeColour;
			break;
		case "SScale":
		{
			newShadowScale = float.Parse(chunks[1]);
			// The factor of 3 matches the host's own shadow scaling, so both sides show the same
			// size.
			_shadowObject.localScale = newShadowScale * Vector3.one * 3f;
			Vector3 position = _shadowObject.transform.position;
			position.x = float.Parse(chunks[2]);
			position.y = float.Parse(chunks[3]);
			_shadowObject.transform.position = position;
			break;
		}
		}
	}

	protected override void ChildDeath()
	{
		_spriteAnimator.Play("Flinch");
		GameDirector.GameCamera.FocusOnObject(base.gameObject, false);
		Laugh();
		MasterAudio.StopAllOfSound("king_predator_move");
		// Timeline from death: a spurt every 0.2 s, laughs at 0, 1.123 and 2.246 s, then
		// FinalDeath at 3.368 s.
		for (int i = 0; i < DeathSpurts.Length; i++)
		{
			Invoke("SetSpurtActive", (float)i * 0.2f);
		}
		Invoke("Laugh", 1.123f);
		Invoke("Laugh", 2.246f);
		Invoke("FinalDeath", 3.368f);
	}

	private void FinalDeath()
	{
		GameDirector.GameCamera.ScreenShake(1.9f);
		bFadeOut = true;
		MasterAudio.PlaySound3DAtVector3AndForget("king_predator_die", base.transform.position);
		_shadowObject.gameObject.SetActive(false);
		for (int i = 0; i < 25; i++)
		{
			// Only offline or on the host are the 25 cash pickups created; the host then
			// broadcasts each one so clients can create their own copy.
			if (!CentralHQ.IsOnlineGame || NetworkHQ.IsHost)
			{
				Pickup pickup = (Pickup)Object.Instantiate(_pickupPrefab, base.transform.position, base.transform.rotation);
				pickup.InitialisePickup(EPickupType.PickupCash, 7f);
				if (CentralHQ.IsOnlineGame)
				{
					NetworkHQ.instance.SendToClients(EGameplayPacketType.PowerupSpawned, pickup.transform.position.x, pickup.transform.position.y, pickup.transform.position.z, pickup._spreadVector.x, pickup._spreadVector.y, (int)pickup._myPickupType, pickup.UniqueID);
				}
			}
		}
		YatchaGloop gloopPrefab = (YatchaGloop)Resources.Load("Prefabs/Boss/YatchaGloop", typeof(YatchaGloop));
		// The integer overload excludes the top value, so 40 to 59 harmless blobs are scattered
		// within 4 units of the boss.
		int gloopCount = Random.Range(40, 60);
		Vector3 offset = Vector3.zero;
		for (int j = 0; j < gloopCount; j++)
		{
			if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
			{
				continue;
			}
			offset.x = Random.Range(-4f, 4f);
			offset.y = Random.Range(-4f, 4f);
			YatchaGloop gloop = (YatchaGloop)Object.Instantiate(gloopPrefab, base.transform.position + offset, Quaternion.identity);
			gloop.SetHarmless();
			if (CentralHQ.IsOnlineGame)
			{
				NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, UniqueID, (int)EBossNetworkAction.BossSpawnObject, (int)EBossNetworkSpawnObject.YatchaGloopSafe, base.transform.position.x + offset.x, offset.y + base.transform.position.y, gloop.transform.localScale.x);
			}
		}
		TriggerFanfare(8f);
	}

	private void OnDestroy()
	{
		MasterAudio.StopAllSoundsOfTransform(base.transform);
	}

	private void Laugh()
	{
		MasterAudio.PlaySound3DAtVector3AndForget("king_predator_dying", base.transform.position);
	}

	/// <summary>
	/// Returns control to movement and resets phaseIntroStage to 0 so the next phase intro starts
	/// from its first stage.
	/// </summary>
	private void FinishIntro()
	{
		if (_bespokeAnim != null)
		{
			_bespokeAnim.renderer.enabled = true;
		}
		if (_torsoAnim != null)
		{
			_torsoAnim.renderer.enabled = false;
			_feetAnim.renderer.enabled = false;
		}
		_currentBossAttackStage = EBossAttackPhase.Movement;
		_timeUntilAttack = Random.Range(2f, 2.5f);
		phaseStageTimer = 0f;
		GameDirector.GameCamera.BreakFocus();
		phaseIntroStage = 0;
	}

	/// <summary>
	/// Drops a hazardous goo blob every 0.2 to 0.5 s. Clients push their timer far out so they stop
	/// spawning and only receive goo from host packets.
	/// </summary>
	protected override void ChildMovementEffects()
	{
		if (bHideTrail)
		{
			return;
		}
		_gooTimer -= Time.deltaTime;
		if (_gooTimer > 0f)
		{
			return;
		}
		if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
		{
			_gooTimer = 400000f;
			return;
		}
		GameObject gloop = (GameObject)Object.Instantiate(_yatchaGoop, base.transform.position, Quaternion.identity);
		if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost)
		{
			NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, UniqueID, (int)EBossNetworkAction.BossSpawnObject, (int)EBossNetworkSpawnObject.YatchaGloopHazardous, base.transform.position.x, base.transform.position.y, gloop.transform.localScale.x, 4);
		}
		_gooTimer = Random.Range(0.2f, 0.5f);
	}

	protected override void ChildMove()
	{
		if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
		{
			return;
		}
		if (bWaitForExit)
		{
			_exitTimer -= Time.deltaTime;
			if (_exitTimer <= 0f)
			{
				bWaitForExit = false;
			}
		}
		newPos = base.transform.position;
		_changeDirectionTimer -= Time.deltaTime;
		if (_changeDirectionTimer <= 0f)
		{
			// A random direction in the unit square, normalized. If both values were near zero,
			// Unity's normalized gives a zero vector and the boss stands still until the next
			// change, 1 to 3 s later.
			_movementDirection.x = Random.Range(-1f, 1f);
			_movementDirection.y = Random.Range(-1f, 1f);
			_movementDirection = _movementDirection.normalized;
			_changeDirectionTimer = Random.Range(1f, 3f);
		}
		// Being frozen halves the speed.
		newPos += _movementDirection * config.BaseSpeed * Time.deltaTime * (_bFrozen ? 0.5f : 1f);
		// Depth follows the sprite's lowest point, e.g. bounds.min.y = 2 gives z = 0.05.
		newPos.z = base.renderer.bounds.min.y * 0.05f - 0.05f;
		base.transform.position = newPos;
	}

	private void OnTriggerEnter(Collider collider)
	{
		if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
		{
			return;
		}
		if (!bWaitForExit && collider.gameObject.tag == "Boundary")
		{
			_movementDirection *= -1f;
			bWaitForExit = true;
			_exitTimer = 0.1f;
		}
		// Any collider whose name contains "Player" is told to start the goo damage-over-time
		// effect; objects without that receiver are ignored.
		if (collider.gameObject.name.IndexOf("Player") != -1)
		{
			collider.gameObject.SendMessage("StartYatchaDOT", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void Playwalk()
	{
		// Runs 0.5 s after a flinch and restores the walk animation only if no attack has started
		// meanwhile, so it does not override an attack animation.
		if (_currentBossAttackStage == EBossAttackPhase.Movement)
		{
			_spriteAnimator.Play("Move");
			ReportCustomNwAction("Anim", "Move");
		}
	}

	protected override void ChildDeathSequence()
	{
		if (bFadeOut)
		{
			// Alpha falls at 1.5 per second, so a fully opaque boss disappears in about 0.67 s.
			_fadeColour.a -= Time.deltaTime * 1.5f;
			if (_fadeColour.a <= 0f)
			{
				GameDirector.GameCamera.BreakFocus();
			}
			_mainSprite.color = _fadeColour;
		}
	}

	protected override void ChildDamageEffects(int damageDelta, Vector3 damagePos, DamageData damageData)
	{
		// The blood effect plays on every hit; only the flinch waits for the budget to run out.
		GameObject blood = ParticleManager.SpawnParticle("AlienBlood_Hit_A");
		blood.transform.position = damagePos;
		_flinchHealth -= damageDelta;
		if (_flinchHealth <= 0)
		{
			MasterAudio.PlaySound3DAtVector3AndForget("king_predator_damage", base.transform.position);
			_spriteAnimator.Play("Flinch");
			ReportCustomNwAction("Anim", "Flinch");
			Invoke("Playwalk", 0.5f);
			_flinchHealth = 150;
		}
	}

	protected override void TriggerAnimationForPhaseIntro(int index)
	{
		// Each call advances by one frame's time. Index 0 is the full decloak: it fades in at 0.5
		// per second over the 2 s timer, so alpha reaches 1 on time, then it flinches for 1 s.
		// Indexes 1 and 2 only flinch for 1 s before FinishIntro.
		switch (index)
		{
		case 0:
			switch (phaseIntroStage)
			{
			case 0:
				_spriteAnimator.Play("Move");
				MasterAudio.PlaySound3DAtVector3AndForget("king_predator_decloak", base.transform.position);
				phaseStageTimer = 2f;
				phaseIntroStage++;
				break;
			case 1:
				phaseStageTimer -= Time.deltaTime;
				_fadeColour.a += Time.deltaTime * 0.5f;
				_mainSprite.color = _fadeColour;
				if (phaseStageTimer <= 0f)
				{
					_fadeColour.a = 1f;
					_mainSprite.color = _fadeColour;
					phaseStageTimer = 1f;
					_spriteAnimator.Play("Flinch");
					phaseIntroStage++;
				}
				break;
			case 2:
				phaseStageTimer -= Time.deltaTime;
				if (phaseStageTimer <= 0f)
				{
					MasterAudio.PlaySound3DAtVector3AndForget("king_predator_dying", base.transform.position);
					_spriteAnimator.Play("Move");
					FinishIntro();
				}
				break;
			}
			break;
		case 1:
		case 2:
			switch (phaseIntroStage)
			{
			case 0:
				_spriteAnimator.Play("Flinch");
				MasterAudio.PlaySound3DAtVector3AndForget("king_predator_dying", base.transform.position);
				phaseStageTimer = 1f;
				phaseIntroStage++;
				break;
			case 1:
				phaseStageTimer -= Time.deltaTime;
				if (phaseStageTimer <= 0f)
				{
					_spriteAnimator.Play("Move");
					FinishIntro();
				}
				break;
			}
			break;
		}
	}

	private void ThrowBlobEffect()
	{
		_spriteAnimator.Play("Move");
		MasterAudio.PlaySound3DAtVector3AndForget("king_predator_land", base.transform.position);
		ReportCustomNwAction("ThrowBlob");
	}

	public void BossAttack_BlobThrow()
	{
		// Squashes for 0.5 s, then throws at the living hero with the most health. Only offline or
		// on the host is a real bullet created, 0.5 units above the boss. Afterwards it returns to
		// movement for 3 to 8 s.
		switch (_currentAttackPhase)
		{
		case 0:
			_spriteAnimator.Play("Squash");
			ReportCustomNwAction("Anim", "Squash");
			_currentAttackPhase++;
			_currentAttackTimer = 0.5f;
			break;
		case 1:
			_currentAttackTimer -= Time.deltaTime;
			if (_currentAttackTimer <= 0f)
			{
				ThrowBlobEffect();
				FindHero(ETargetMethod.MostHealth);
				if (!CentralHQ.IsOnlineGame || (CentralHQ.IsOnlineGame && NetworkHQ.IsHost))
				{
					Bullet newInstance = GameDirector.BulletPool.RequestObject();
					newInstance.transform.position = base.transform.position + new Vector3(0f, 0.5f, 0f);
					newInstance.InitBullet(this, -1, false, FindDirection(_targetPlayer.transform.position), 19);
				}
				_currentBossAttackStage = EBossAttackPhase.Movement;
				_timeUntilAttack = Random.Range(3f, 8f);
			}
			break;
		}
	}

	protected override void ChildPlayAnimation(string animation)
	{
		_spriteAnimator.Play(animation);
	}

	private void JumpAttackPhase(int phase)
	{
		// Applies a jump step locally and reports it so clients run the same step. Phase 2 is only
		// reported. Phase 1 turns off the collider so the airborne boss cannot be hit; JumpSquash
		// turns it back on.
		switch (phase)
		{
		case 0:
			_spriteAnimator.Play("PreJump");
			_currentAttackTimer = 1f;
			bHideTrail = true;
			break;
		case 1:
			bInvincible = true;
			_spriteAnimator.Play("Jump");
			MasterAudio.PlaySound3DAtVector3AndForget("king_predator_jump", base.transform.position);
			_currentAttackTimer = 1f;
			FindHero(ETargetMethod.HurtingMost);
			newPos = base.transform.position;
			collider.enabled = false;
			break;
		case 3:
			// 5 to 7 s to chase the target while invisible, then the boss is placed back at
			// newPos, which phase 1 set to the takeoff position.
			_currentAttackTimer = Random.Range(5f, 7f);
			bInvincible = true;
			base.transform.position = newPos;
			newPos.z += 0.01f;
			_shadowObject.position = newPos;
			break;
		}
		ReportCustomNwAction("JumpAtk", phase);
	}

	private void JumpSquash()
	{
		// Landing: players within 2 units take 10 damage with knockback, a ring of 40 to 59
		// hazardous blobs is spawned within 4 units, and the goo trail resumes. Damage and blobs
		// come only from offline or the host.
		collider.enabled = true;
		_currentAttackTimer = 0.75f;
		_spriteAnimator.Play("Squash");
		_shadowObject.Translate(new Vector3(0f, 0f, 1f) * 0.01f);
		MasterAudio.PlaySound3DAtVector3AndForget("king_predator_land", base.transform.position);
		MasterAudio.PlaySound3DAtVector3AndForget("king_predator_squash", base.transform.position);
		GameObject slamEffect = (GameObject)Object.Instantiate(ParticleManager.ParticleLibrary["Slam_Hit_A"]);
		slamEffect.transform.position = base.transform.position;
		if (CentralHQ.OfflineOrOnlineAndHost)
		{
			for (int i = 0; i < GameDirector.PlayerList.Length; i++)
			{
				if (GameDirector.PlayerList[i] != null && Vector3.Distance(GameDirector.PlayerList[i].transform.position, base.transform.position) < 2f)
				{
					GameDirector.PlayerList[i].TakeDamageAndKnockback(10, base.transform.position, 5);
				}
			}
		}
		Vector3 offset = Vector3.zero;
		GameObject gloopPrefab = (GameObject)Resources.Load("Prefabs/Boss/YatchaGloop", typeof(GameObject));
		int gloopCount = Random.Range(40, 60);
		for (int j = 0; j < gloopCount; j++)
		{
			if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)
			{
				continue;
			}
			offset.x = Random.Range(-4f, 4f);
			offset.y = Random.Range(-4f, 4f);
			GameObject gloop = (GameObject)Object.Instantiate(gloopPrefab, base.transform.position + offset, Quaternion.identity);
			gloop.GetComponent<YatchaGloop>().Init();
			if (CentralHQ.IsOnlineGame)
			{
				NetworkHQ.instance.SendToClients(EGameplayPacketType.BossNetworkPacket, UniqueID, (int)EBossNetworkAction.BossSpawnObject, (int)EBossNetworkSpawnObject.YatchaGloopHazardous, base.transform.position.x + offset.x, base.transform.position.y + offset.y, gloop.transform.localScale.x, 4);
			}
		}
		bHideTrail = false;
		GameDirector.GameCamera.ScreenShake(1.1f);
		ReportCustomNwAction("SScale", newShadowScale, _shadowObject.transform.position.x, _shadowObject.transform.position.y);
	}

	public void BossAttack_JumpAttack()
	{
		// Runs one step of the jump attack per call, from wind-up, rise, fade-out and chase to
		// drop and recovery.
		switch (_currentAttackPhase)
		{
		case 0:
			JumpAttackPhase(0);
			_currentAttackPhase++;
			break;
		case 1:
			_currentAttackTimer -= Time.deltaTime;
			if (_currentAttackTimer <= 0f)
			{
				JumpAttackPhase(1);
				_currentAttackPhase++;
			}
			break;
		case 2:
			if (CentralHQ.OfflineOrOnlineAndHost)
			{
				// Rises at 18 units per second for the 1 s timer from phase 1. Meanwhile the
				// shadow scale falls at 0.5 per second, from 1 to about 0.5.
				base.transform.Translate(Vector3.up * Time.deltaTime * 18f);
				_shadowObject.Translate(Vector3.down * Time.deltaTime * 18f);
				newShadowScale -= 0.5f * Time.deltaTime;
				_shadowObject.localScale = newShadowScale * Vector3.one * 3f;
				_currentAttackTimer -= Time.deltaTime;
			}
			ReportCustomNwAction("SScale", newShadowScale, _shadowObject.transform.position.x, _shadowObject.transform.position.y);
			if (_currentAttackTimer <= 0f)
			{
				_currentAttackTimer = 0.5f;
				_currentAttackPhase++;
			}
			break;
		case 3:
			// Fades out at 2 per second, about 0.5 s, before the chase begins.
			_fadeColour.a -= Time.deltaTime * 2f;
			_mainSprite.color = _fadeColour;
			ReportCustomNwAction("a", _fadeColour.a);
			if (_fadeColour.a <= 0f)
			{
				_currentAttackPhase++;
				JumpAttackPhase(3);
			}
			break;
		case 4:
		{
			Vector3 direction = (_targetPlayer.transform.position - base.transform.position).normalized;
			base.transform.Translate(direction * Time.deltaTime * config.BaseSpeed * 1.25f);
			float z = base.renderer.bounds.min.y * 0.05f - 0.05f;
			base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, z);
			_currentAttackTimer -= Time.deltaTime;
			// The chase at 1.25 times base speed ends when the boss is within 0.64 units of the
			// target or the timer runs out. A timeout lands it where it stands; closing in lands
			// it on the player's position.
			if (_currentAttackTimer > 0f && Vector3.Distance(_targetPlayer.transform.position, base.transform.position) >= 0.64f)
			{
				break;
			}
			_currentAttackPhase++;
			if (_currentAttackTimer <= 0f)
			{
				Debug.Log("Ran out of time, setting to me");
				_targetPosition = base.transform.position;
			}
			else
			{
				Debug.Log("Proximity: Going to target");
				_targetPosition = _targetPlayer.transform.position;
			}
			_currentAttackTimer = 0.25f;
			Vector3 position = _targetPosition;
			// The boss is placed 36 units above the landing spot and the shadow on it, ready for
			// the drop.
			position.y += 36f;
			base.transform.position = position;
			_shadowObject.transform.position = _targetPosition;
			ReportCustomNwAction("SScale", newShadowScale, _shadowObject.transform.position.x, _shadowObject.transform.position.y);
			break;
		}
		case 5:
			_fadeColour.a += Time.deltaTime * 3f;
			_mainSprite.color = _fadeColour;
			ReportCustomNwAction("a", _fadeColour.a);
			if (_fadeColour.a >= 1f)
			{
				ReportCustomNwAction("a", _fadeColour.a);
				_currentAttackPhase++;
				_currentAttackTimer = 5f;
			}
			break;
		case 6:
			if (CentralHQ.OfflineOrOnlineAndHost)
			{
				// Falls at 36 units per second, so the 36-unit drop takes about 1 s. The shadow
				// grows at 1 per second from about 0.5, capped at 1, so it reaches full size
				// around landing.
				base.transform.Translate(Vector3.down * Time.deltaTime * 36f);
				newShadowScale += Time.deltaTime;
				if (newShadowScale > 1f)
				{
					newShadowScale = 1f;
				}
				_shadowObject.localScale = newShadowScale * Vector3.one * 3f;
				_shadowObject.transform.position = _targetPosition;
			}
			ReportCustomNwAction("SScale", newShadowScale, _shadowObject.transform.position.x, _shadowObject.transform.position.y);
			// Landing is detected once the boss reaches the target height; JumpSquash then sets a
			// 0.75 s recovery for phase 7.
			if (base.transform.position.y <= _targetPosition.y)
			{
				JumpSquash();
				ReportCustomNwAction("JumpSquash");
				_currentAttackPhase++;
			}
			break;
		case 7:
			_currentAttackTimer -= Time.deltaTime;
			if (_currentAttackTimer <= 0f)
			{
				_currentAttackPhase++;
				_currentBossAttackStage = EBossAttackPhase.Movement;
				_timeUntilAttack = Random.Range(4f, 5.5f);
				newPos = base.transform.position;
				_spriteAnimator.Play("Move");
				ReportCustomNwAction("Anim", "Move");
			}
			break;
		}
	}

	public void BossAttack_None()
	{
		// With no attack chosen, the boss goes straight back to movement with a shorter 1 to 2.5 s
		// wait.
		_currentBossAttackStage = EBossAttackPhase.Movement;
		_timeUntilAttack = Random.Range(1f, 2.5f);
	}
}
