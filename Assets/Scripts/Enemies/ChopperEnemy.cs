/*
 * Runs a hovering boss-style chopper that drifts around a base point, fires bursts at a chosen
 * player, periodically teleports enemies in near it, and flies to a distant room after taking
 * enough damage. On the host or offline, SetConfig and then InitialiseChopper start the Combat and
 * SpawnEnemies coroutines. Update hovers the chopper, and TakeDamage may start RelocateRooms,
 * which restarts SpawnEnemies once the chopper arrives. Online clients run no combat logic; they
 * follow host packets through the Nw/Network methods, which mirror target changes, bullets, health
 * and position. The bTravelling flag is shared by hovering, spawning and damage rolls to switch
 * them off during a flight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using DarkTonic.MasterAudio;

public class ChopperEnemy : Enemy {
	public Transform _gunTransform;
	public Transform _gunMuzzleTransform;
	public Bullet _chopperBulletPrefab;
	private PlaySoundResult chopperNoise;
	private bool bTravelling;
	public Transform horAncher;
	private bool bDying;
	private WeaponConfig _weaponConfig;
	private Transform target;
	private PlayerController[] _targets;
	private Vector3 hoverVel;
	private float hoverTimer;
	private Vector3 _hoverTarget, _hoverBase;
	/// <summary>
	/// Speed signed by the travel direction; dir is 1 when flying toward lower x and -1 otherwise.
	/// </summary>
	public float VelMagnitude {get{return actualVel.magnitude*dir;}}
	private Vector3 targetVel, actualVel;
	private int dir;
	/// <summary>
	/// Damage left before the next relocation roll; TakeDamage subtracts each hit from it.
	/// </summary>
	private float _rollHP = 315;
	public override float PointValue
  {
    get
    {
      return 500;
    }
  }

	public override void SetConfig(int configIndex) {
		_renderer = DamageRenderer;
		GPTransform = base.transform;
		IsChopper = true;

		// The base position and the first hover target both depend on the spawn position, so it is
		// stored in _hoverBase below.
		base.transform.parent = GameObject.Find("MapParent").transform;

		_leftScale = new Vector3(-_displayScale, _displayScale, 0.01f);
		_rightScale = new Vector3(_displayScale, _displayScale, 0.01f);

		_damagePrefix = "choppa_hit";
		_health = 1500;
		bUsesAnimator = true;
	_pawnState = EPawnState.Alive;
		_weaponConfig = CentralHQ.WeaponData[48];

		GameDirector.GameCamera.RegisterObjective(this);
		_hoverBase = base.transform.position;

		if (CentralHQ.IsOnlineGame) {
			// The ID comes from how many choppers are already listed, so every peer must register
			// choppers in the same order for the IDs to match.
			UniqueID = "CE" + NetworkHQ.ChopperList.Count;
			NetworkHQ.ChopperList[UniqueID] = this;
		}
		// A short flash ends through Update's timer branch, which sets _FlashStrength back to 0
		// once the 0.05 s runs out.
		Invoke("FixSprite", 0.1f);
	}

	void FixSprite()
	{
		_damageFlashTimer = 0.05f;
		_renderer.material.SetFloat("_FlashStrength", 1f);
	}

	/// <summary>
	/// Only the host or an offline game starts firing and spawning; clients only mirror what the
	/// host sends.
	/// </summary>
	public void InitialiseChopper() {
		if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) {
			return;
		}

		StartCoroutine(Combat());
		StartCoroutine(SpawnEnemies());
	}

	public void ForcePosition(Vector3 pos) {
		transform.position = pos;
	}

	void Update() {
		if (GameDirector.GamePaused) {
			rigidbody.velocity = Vector3.zero;
			return;
		}
		bUsesAnimator = true;
		if (!bTravelling) {
			if (CentralHQ.OfflineOrOnlineAndHost) {
				hoverTimer -= Time.deltaTime;
				if (hoverTimer <= 0f)
				{
					// Every 0.8–1.4 s a new point is picked within ±2 units of the hover base on
					// each axis.
					hoverTimer = UnityEngine.Random.Range(0.8f, 1.4f);
					_hoverTarget = _hoverBase;
					_hoverTarget.x += UnityEngine.Random.Range(-2f, 2f);
					_hoverTarget.y += UnityEngine.Random.Range(-2f, 2f);
					// Depth comes from height, the same rule FixedUpdate uses; for example y = 10
					// gives z = 0.3.
					_hoverTarget.z = _hoverTarget.y * 0.05f - 0.2f;
				}
				// A Lerp factor of deltaTime closes a part of the remaining gap each frame, so the
				// motion slows as it nears the target.
				transform.position = Vector3.Lerp(transform.position, _hoverTarget, Time.deltaTime);
			} else if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) {
				// Scaling by SendRate makes packetTime reach 1 after one send interval, when the
				// next packet is due; the clamp holds the chopper at the latest position if a
				// packet is late.
				packetTime += Time.deltaTime / (1f/NetworkHQ.SendRate);
				if (packetTime > 1f) {
					packetTime = 1f;
				}
				transform.position = Vector3.Lerp(lastPacketPos, packetPos, packetTime);
			} 
		}

		if (_damageFlashTimer > 0f)
		{
			_damageFlashTimer -= Time.deltaTime;
			if (_bOverwriteDamageColour)
			{
				_renderer.material.SetVector("_MainColour", new Vector4(1f, 0.0f, 0.0f, 1f));
			}
			else if (bIsPlayer)
			{
				_renderer.material.SetVector("_MainColour", new Vector4(1f, 1f, 1f, 1f));
			}
			// The strength is set again every frame while the timer runs, and is cleared on the
			// frame the timer expires.
			_renderer.material.SetFloat("_FlashStrength", 3f);
			if (_damageFlashTimer <= 0f)
			{
				_renderer.material.SetFloat("_FlashStrength", 0f);
			}
		}
	}

	public void NWChangeTarget(PlayerController pc) {
		// Runs on clients when the host picks a new target.
		_targetPlayer = pc;
		StartCoroutine(AimAtObject());
	}

	public void NwRelocation(float x, float y) {
		
	}

	private void ChangeTarget() {
		if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) {
			return;
		}
		// Null slots are filtered out before picking; when no players remain, the current target
		// is left unchanged.
		PlayerController[] players = GameDirector.PlayerList.Where(p=>p != null).ToArray();
		if (players.Length > 0) {
			_targetPlayer = players[UnityEngine.Random.Range(0, players.Length)];
			if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost) {
				// The host sends the target's NetworkIndex so clients can resolve it to their own
				// PlayerController.
				NetworkHQ.instance.SendToClients(EGameplayPacketType.ChopperChangeTarget, new object[]{UniqueID, _targetPlayer.NetworkIndex});
			}
			StartCoroutine(AimAtObject());
		}
	}

	private IEnumerator SpawnEnemies() {
		if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) {
			yield return null;
		} else {
			// The loop stops when a relocation starts; RelocateRooms starts a new one on arrival.
			while (!bTravelling && !GameDirector.GameOver) {
				while (GameDirector.GamePaused) {
					yield return null;
				}
				yield return new WaitForSeconds(UnityEngine.Random.Range(4f, 6f));
				if (DamageRenderer.isVisible) {
					// Position is turned into grid cells 0.64 units wide; for example x = 3.2
					// gives gridX = 5.
					int gridX = (int)(transform.position.x / 0.64f);
					int gridY = (int)(transform.position.y / 0.64f);
					IntervalManager.instance.TeleportEnemy(gridX, gridY, true, 4f, 1);
				}
			}
		}
	}

	public override void StartDeathSequence(bool bFromNetwork = false) {
		// Later calls do nothing, so the death sequence and its packet run once.
		if (!bDying) {
			bDying = true;
			MasterAudio.StopAllSoundsOfTransform(transform);

			StartCoroutine(DeathSplosion());
			// A death received from the host stops here, so it is not sent again or counted a
			// second time.
			if (bFromNetwork) {
				return;
			}

			if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost) {
				NetworkHQ.instance.SendToClients(EGameplayPacketType.ChopperDestroyed, new object[]{UniqueID});
			} 
			ObjectiveManager.instance.LastObjectiveDestroyed = gameObject;
			if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) {
				return;
			}

			// Only the host or an offline game counts the objective, which keeps it from being
			// counted twice.
			ObjectiveManager.instance.UpdateObjectives(EObjectiveType.TargetBuilding, 1);
		}
	}

	private IEnumerator DeathSplosion() {
		// Two explosions at random points up to 0.5 units from the chopper, 0.35 s apart, come
		// before the final larger blast.
		for (int i = 0; i < 2; i++) {
			Vector3 pos = transform.position;
			pos.x += UnityEngine.Random.Range(-0.5f, 0.5f);
			pos.y += UnityEngine.Random.Range(-0.5f, 0.5f);
			MasterAudio.PlaySound3DAtVector3AndForget("choppa_Death", pos);
			GameObject go = ParticleManager.SpawnParticle("ObjectiveExplosion_A");
			go.transform.position = pos;
			GameDirector.GameCamera.ScreenShake(0.6f);
			yield return new WaitForSeconds(0.35f);
		}
		MasterAudio.PlaySound3DAtVector3AndForget("choppa_Death", DamageRenderer.bounds.center);
		GameObject go2 = ParticleManager.SpawnParticle("ObjectiveExplosion_A");
		go2.transform.position = DamageRenderer.bounds.center;
		GameDirector.GameCamera.ScreenShake(0.8f);

		if (!GameSettings.Achievements.GetAchievement(eAchievementID.GET_TO_THE_CHOPPA)) {
			GameSettings.Achievements.SetAchievement(eAchievementID.GET_TO_THE_CHOPPA);
		}
		// Destroying the object also stops the coroutines still running on it.
		DestroyImmediate(gameObject);
	}

	private void FixedUpdate() {
		Vector3 pos = transform.position;
		// The depth rule is applied again each physics step, because the rigidbody velocity moves
		// the chopper while it is travelling.
		pos.z = (pos.y*0.05f)-0.2f;
		transform.position = pos;
	}

	public void NetworkSetHealth(int newHealth) {
		_health = newHealth;
		_actionProgressBar.gameObject.SetActive(true);
		// Health is shown as a fraction of the 1500 starting health; for example 750 shows as 0.5.
		_actionProgressBar.SetProgress(_health/1500f, true);
	}

	protected override void TakeDamage(DamageData damageData)
	{
		// Clients take no damage here; health reaches them through NetworkSetHealth.
		if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) {
			return;
		}

		base.TakeDamage(damageData);

		_actionProgressBar.gameObject.SetActive(true);
		_actionProgressBar.SetProgress(_health/1500f, true);

		// The roll counter also drops while travelling, so damage taken in flight can make the
		// first hit after arrival trigger a roll at once.
		_rollHP -= damageData.Damage;
		if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost) {
			NetworkHQ.instance.SendToClients(EGameplayPacketType.ChopperTakeDamage, new object[]{UniqueID, _health});
		}
		if (!bTravelling) {
			if (_rollHP <= 0f) {
				// 75% of the time the chopper relocates and gets the full 315 allowance. Otherwise
				// only 15 is left, so a few more hits trigger another roll.
				if (UnityEngine.Random.Range(0, 100) < 75) {
					StartCoroutine(RelocateRooms());
					_rollHP = 315f;
				} else {
					_rollHP = 15f;
				}
			}
		}
	}

	private IEnumerator RelocateRooms()
	{
		// Waits one frame before choosing a destination.
		yield return 0;

		List<Vector2> roomCentres = GameDirector.GameCamera.GetRoomsOverDistance(15, 40);
		Vector2 pos = roomCentres[UnityEngine.Random.Range(0, roomCentres.Count)];

		bTravelling = true;
		Vector3 targetPos = new Vector3(pos.x, pos.y);
		targetPos.z = pos.y * 0.05f - 0.1f;
		Vector3 startPos = transform.position;

		targetVel = (targetPos - startPos).normalized * 6f;
		targetVel.z = 0;
		actualVel = Vector3.zero;
		// The tilt sign depends on whether the chopper flies toward lower or higher x.
		dir = startPos.x >= targetPos.x ? 1 : -1;

		while (bTravelling) {
			float dist = Vector2.Distance(transform.position, targetPos);
			rigidbody.velocity = actualVel;
			//LERP THE VELOCITY
			if (dist < 5f) {
				// Within 5 units the chopper slows toward zero, and it counts as arrived when its
				// speed drops below 0.05.
				actualVel = Vector3.Lerp(actualVel, Vector3.zero, Time.deltaTime);
				if (actualVel.magnitude < 0.05f) {
					bTravelling = false;
					if (!CentralHQ.IsOnlineGame || NetworkHQ.IsHost) {
						StartCoroutine(SpawnEnemies());
					}
				}

			} else {
				targetVel = (targetPos - startPos).normalized * 6f;
				targetVel.z = 0;
				if (targetVel != actualVel) {
					actualVel = Vector3.Lerp(actualVel, targetVel, Time.deltaTime);
				}
			}
			//rotation Stuffs
			transform.rotation = Quaternion.Euler(0, 0, actualVel.magnitude * 2.3f * dir);
			horAncher.rotation = Quaternion.Euler(0, 0, actualVel.magnitude * 2.3f* dir * -0.25f);
			// Rotor pitch rises with speed, from 1 at rest to 1.3 at speed 6.
			MasterAudio.ChangeVariationPitch("choppa_hover", true, string.Empty, actualVel.magnitude * 0.05f + 1f);
			yield return null;
		}
		// The arrival point becomes the new hover base, so Update's hovering stays near the new
		// room.
		_hoverBase = transform.position;
		_hoverTarget = _hoverBase;
		MasterAudio.ChangeVariationPitch("choppa_hover", true, string.Empty, 1f);
	}

	/// <summary>
	/// Cubic ease-in-out: time is measured in half-durations, with a cubic rise in the first half
	/// and a mirrored one in the second. For example, at curTime = duration/2 it returns startVal +
	/// changeVal/2.
	/// </summary>
	private float EaseInOut(float curTime, float startVal, float changeVal, float duration) {
		curTime /= duration/2;
		if (curTime < 1) {
			return changeVal/2 * curTime * curTime * curTime + startVal;
		}

		curTime -= 2;
		return changeVal/2*(curTime * curTime * curTime + 2) + startVal;
	}

	private IEnumerator Combat() {

		// The hover loop sound follows the chopper, and RelocateRooms and SetNwRotation change its
		// pitch.
		chopperNoise = MasterAudio.PlaySound3DFollowTransform("choppa_hover", base.transform, 1f, 1f);
		while (_health > 0f && !GameDirector.GameOver) {
			// Each cycle waits ReloadTime and then fires only while the chopper is on screen.
			yield return new WaitForSeconds(_weaponConfig.ReloadTime);
			if (DamageRenderer.isVisible && CentralHQ.OfflineOrOnlineAndHost) {
				StartCoroutine(FireCannon());
			}
		}
	}

	private IEnumerator FireCannon() {
		if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost || !CentralHQ.IsOnlineGame) {
			if (_targetPlayer == null) {
				ChangeTarget();
			}
		}
		_bShooting = true;
		PlaySoundResult res = MasterAudio.PlaySound3DAtVector3("choppa_gun_start", _gunMuzzleTransform.position);
		// A 0.25 s wind-up comes after the start sound and before the first bullet.
		yield return new WaitForSeconds(0.25f);
		// The burst ends early if the chopper dies or the game ends.
		for (int i = 0; i < _weaponConfig.BulletsPerShot && _health > 0f && !GameDirector.GameOver; i++) {
			while (GameDirector.GamePaused) {
				yield return null;
			}
			MasterAudio.PlaySound3DAtTransformAndForget("choppa_gun_fire", _gunMuzzleTransform);
			Bullet bullet = (Bullet)Instantiate(_chopperBulletPrefab, _gunMuzzleTransform.position, Quaternion.identity);
			bullet.InitBullet(this, 0, false, 0, _weaponConfig.BulletConfigIndex, _weaponConfig, EWeapons.ChopperCannon);
			bullet.transform.Translate(new Vector3(0, 0, 0.2f));
			// aimDirection is kept current each frame by AimAtObject, so bullets follow the target
			// during the burst.
			bullet.ForceDirection(aimDirection);
			if (CentralHQ.IsOnlineGame && NetworkHQ.IsHost) {
				// Each bullet's direction is sent to clients, who replay it through
				// NetworkSpawnBullet.
				NetworkHQ.instance.SendToClients(EGameplayPacketType.ChopperBulletSpawned, new object[]{UniqueID, aimDirection});
			}

			yield return new WaitForSeconds(_weaponConfig.BurstInterval);
		}
		_bShooting = false;
	}

	public void NetworkSpawnBullet(float forceDir) {
		// Client copy of a single host shot, fired at once with no wind-up.
		MasterAudio.PlaySound3DAtTransformAndForget("choppa_gun_fire", _gunMuzzleTransform);
		Bullet bullet = (Bullet)Instantiate(_chopperBulletPrefab, _gunMuzzleTransform.position, Quaternion.identity);
		bullet.InitBullet(this, 0, false, 0, _weaponConfig.BulletConfigIndex, _weaponConfig, EWeapons.ChopperCannon);
		bullet.transform.Translate(new Vector3(0, 0, 0.2f));
		bullet.ForceDirection(forceDir);
	}

	public override void SetNetworkPacket(float x, float y, int aimDir) {
		// The previous target becomes the start of interpolation, and packetTime restarts from 0
		// so Update blends toward the new position.
		lastPacketPos = packetPos;
		packetPos.x = x;
		packetPos.y = y;
		packetTime = 0f;
	}

	public void SetNwRotation(float mag) {
		// Gets the signed speed directly, so the tilt matches the host's tilt; pitch uses its
		// absolute value.
		transform.rotation = Quaternion.Euler(0, 0, mag * 2.3f);
		horAncher.rotation = Quaternion.Euler(0, 0, mag * 2.3f* -0.25f);
		MasterAudio.ChangeVariationPitch("choppa_hover", true, string.Empty, 1f + Mathf.Abs(mag) * 0.05f);
	}

	private IEnumerator AimAtObject() {
		while (_health > 0f) {
			while (GameDirector.GamePaused) {
				yield return null;
			}
			// If the target is lost, a new one is picked; when no player exists the loop ends and
			// aiming stops.
			if (_targetPlayer == null)
			{
				ChangeTarget();
				if (_targetPlayer == null)
				{
					break;
				}
			}
			Vector3 diff = _targetPlayer.transform.position - base.transform.position;
			diff = diff.normalized;
			// Y is flipped before atan2, so a target straight to the right gives aimDirection 90,
			// and one straight above gives angle -90 and aimDirection 180.
			diff.y = -diff.y;
			float angle = Mathf.Atan2(diff.y, diff.x);
			angle *= Mathf.Rad2Deg;
			aimDirection = (-angle + 90f);
			_gunTransform.rotation = Quaternion.Euler(0f, 0, -angle + 90);

			yield return 0;
		}
		yield return 0;
	}


	void OnDestroy() {
		MasterAudio.StopAllSoundsOfTransform(transform);
	}
	
}
