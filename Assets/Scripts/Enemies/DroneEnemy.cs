/*
 * Runs a floating enemy that drifts toward a player and, depending on its type, launches hover
 * drones on timers. SetConfig reads the enemy config, picks the type from the config index and
 * starts the launch coroutines. After that, UpdatePawn calls movement through the UpdateAlive
 * delegate on the host or offline only. Turret drones are kept in _hoverDrones, which is capped
 * and reindexed whenever it changes; suicide drones are not tracked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Rewired;

public class DroneEnemy : Enemy {
	private string _prevAnimName;
	private float _deltaTime;
	public tk2dSpriteAnimator _spriteAnimator;
	public tk2dSprite _sprite;
	private Weapon _ghostWeapon;
	private bool bAttackActive;
	private string _deathEffect;
	private float _maxSpeed, _accelScalar;
	private float _fadeActivationTimer = 0f;
	private List<HoverDrone> _hoverDrones;
	public HoverDrone _hoverdronePrefab;
	public Bullet _bulletPrefab;
	private bool bFadeActive;
	private _update_alive UpdateAlive;
	private EnemyConfig config;
	private Vector2 _targetSpeed, _curSpeed;
	private EDroneType _droneType;
	private int _maxHoverDrones = 3;
	private string _animationPrefix;
	public override float PointValue
  {
    get
    {
      return config.XPDropped;
    }
  }

  public GamePawn PlayerTarget
  {
    get
    {
      return _targetPlayer;
    }
  }

	protected override void PlayAnimation(string animName, bool forcePlay = false) {
		// The animation restarts only when its name changes, unless forcePlay is set; this keeps
		// per-frame calls from restarting the same clip.
		if (forcePlay || animName != _prevAnimName)
		{
			_spriteAnimator.Play(_animationPrefix  + animName);
			_prevAnimName = animName;
		}
	}
	protected override void SetTorsoAnimation(string newAnim) {
		PlayAnimation(newAnim);
	}
	public override void SetConfig(int configID)
	{
		_pawnConfigIndex = configID;
		_hoverDrones = new List<HoverDrone>(_maxHoverDrones);
		config = CentralHQ.EnemyData[configID];
		// The config is read with the full index, then index minus 25 is cast to the drone type.
		configID -= 25;
		bUsesAnimator = true;
		_droneType = (EDroneType)configID;
		_collisionEnabled = false;
		_renderer = DamageRenderer;
		_pawnState = EPawnState.Alive;
		_health = config.Health;
		UpdateAlive = DroneUpdateA;
		MovementSpeed = config.MaxSpeed;
		_damagePrefix = "ghoul_damage";

		// Type A launches turret drones, B suicide drones and C both; any other type launches
		// none.
		switch(_droneType) {
			case EDroneType.A:
				_deathEffect = "EnemyDeathGhost_A";
				_animationPrefix = "TCP_UDU_";
				StartCoroutine(LaunchTurretDrone());
			break;
			case EDroneType.B:
				_deathEffect = "EnemyDeathGhost_B";
				_animationPrefix = "TCP_UDU_";
				StartCoroutine(LaunchSuicideDrone());
			break;
			case EDroneType.C:
				StartCoroutine(LaunchSuicideDrone());
				StartCoroutine(LaunchTurretDrone());
				_deathEffect = "EnemyDeathGhost_C";
				_animationPrefix = "TCP_UDU_";
			break;
			default:
				UpdateAlive = DroneUpdateA;
				_deathEffect = "EnemyDeathGhost_B";
				_animationPrefix = "TCP_UDU_";
			break;
		}

		_leftScale = new Vector3(-_displayScale, _displayScale, 0.01f);
		_rightScale = new Vector3(_displayScale, _displayScale, 0.1f);

		if (_activeWeapon != null)
		{
			_activeWeapon.Init(this, -125);
			_activeWeapon.transform.localPosition = Vector3.zero;
		}
		PlayAnimation("Idle", true);
		// Overwrites the health set above with a scaled value. For example, 100 health with a
		// difficulty scalar of 1.5 gives 150, or 600 for a champion.
		_health = config.Health * GameDirector.DifficultyScalar * ((_enemySubsetType == EEnemySubset.Champion) ? 4f : 1f);
		IsChampion = (_enemySubsetType == EEnemySubset.Champion);
		
		PlayerController[] players = GameDirector.PlayerList.Where(p=>p != null).ToArray();
		if (players.Length > 0)
		{
			_targetPlayer = players[UnityEngine.Random.Range(0, players.Length)];
		}
		// Random spreads per instance (±20% acceleration, ±10% speed) keep a group of drones from
		// moving in step.
		_accelScalar = config.AccelerationScalar * UnityEngine.Random.Range(0.8f, 1.2f);
		_maxSpeed = config.MaxSpeed * UnityEngine.Random.Range(0.9f, 1.1f);
	}

	public override void SetConfigPreLoad(int configIndex)
	{
		bPreLoad = true;
	}

	protected override void UpdatePawn()
	{
		_deltaTime = Time.deltaTime * _deltaTimeModifier;
		switch (_pawnState)
		{
		case EPawnState.Dying:
			UpdateDead();
			break;
		case EPawnState.Alive:
			if (CentralHQ.DebugZombie)
			{
				return;
			}
			// Online clients skip movement and weapon updates; their drones are moved from host
			// data.
			if (CentralHQ.GameConnectionType == EGameConnection.Online && !NetworkHQ.IsHost) {
				return;
			}
			if (_activeWeapon != null)
			{
				_activeWeapon.UpdateWeapon(_deltaTimeModifier);
			}
			UpdateAlive();
			break;
		}
	}

	private void UpdateDead()
	{
	}

	private void DroneUpdateA()
	{
		if (_targetPlayer == null) {
			// If the target is gone, the first non-null player becomes the new target.
			_targetPlayer = GameDirector.PlayerList.FirstOrDefault(p => p != null);
		}
		_targetSpeed = _targetPlayer.transform.position - base.transform.position;
		_targetSpeed.Normalize();
		// Speed scales with distance minus 2, halved: at 6 units it moves at 2, and inside 2 units
		// the factor is negative, so it backs off and settles about 2 units from the target.
		float approachFactor = Vector3.Distance(_targetPlayer.transform.position, base.transform.position) - 2;
		approachFactor /= 2;
		_targetSpeed *= approachFactor;
		// Lerping by deltaTime smooths changes in velocity instead of snapping to the new target
		// speed.
		_curSpeed = Vector2.Lerp(_curSpeed, _targetSpeed, Time.deltaTime);  

		curSpeed = _curSpeed;
		rigidbody.velocity = _curSpeed * MovementSpeed;
	}

	public override void StartDeathSequence(bool bFromNetwork = false)
	{
		OnEnemyDeath(bFromNetwork);
		ExplosionDeath(22);
	}

	public void RemoveDrone(HoverDrone drone) {
		_hoverDrones.Remove(drone);
		SetDroneIndexes();
	}

	private void SetDroneIndexes() {
		// Indexes are kept contiguous from 0, so the remaining drones fill the angle slots after
		// one is removed.
		for (int i = 0; i < _hoverDrones.Count; i++) {
			_hoverDrones[i].SetAngleIndex(i);
		}
	}

	private IEnumerator LaunchTurretDrone() {
		while (_pawnState == EPawnState.Alive) {
			if (GameDirector.GamePaused) {
				yield return null;
				continue;
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 8f));
			// Destroyed drones compare equal to null in Unity, so they are dropped before checking
			// the cap of three.
			_hoverDrones.RemoveAll(x=>x == null);
			if (_hoverDrones.Count < _maxHoverDrones) {
				MasterAudio.PlaySound3DAtTransformAndForget("tcp_pacifier_spawn_drone", base.transform);
				HoverDrone hoverDrone = Instantiate(_hoverdronePrefab) as HoverDrone;
				hoverDrone.Launch(this, 29);
				_hoverDrones.Add(hoverDrone);
				SetDroneIndexes();
				PlayAnimation("Attack");
				yield return new WaitForSeconds(0.5f);
				PlayAnimation("Idle");
			}
		}
		yield return 0;
	}

	private IEnumerator LaunchSuicideDrone() {
		while (_pawnState == EPawnState.Alive) {
			if (GameDirector.GamePaused) {
				yield return null;
				continue;
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 8f));
			MasterAudio.PlaySound3DAtTransformAndForget("tcp_pacifier_spawn_drone", base.transform);
			HoverDrone drone = Instantiate(_hoverdronePrefab) as HoverDrone;
			drone.Launch(this, 28);
			// Random.Range with ints gives whole degrees 0–359; the drone appears one unit from
			// the launcher in that direction.
			float angle = UnityEngine.Random.Range(0, 360);
			Vector3 angleVector = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0);

			drone.transform.position = base.transform.position + angleVector;
			PlayAnimation("Attack");
			yield return new WaitForSeconds(0.5f);
			PlayAnimation("Idle");

		}
		yield return 0;
	}

	/// <summary>
	/// Holds the per-frame alive behaviour; SetConfig always sets it to DroneUpdateA.
	/// </summary>
	private delegate void _update_alive();
}
