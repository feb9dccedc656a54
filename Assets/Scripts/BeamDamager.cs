/*
 * Runs a continuous beam for either a GamePawn or an EnemyBoss owner. SetupBeam stores the configs
 * and range. SetState switches between Idle and Active, restarts the matching followed sound and
 * shows the renderer only when Active. Each unpaused frame, Update follows the owner's aim and
 * muzzle. While Active it counts down DamageInterval, then damages alive GamePawns inside a strip
 * BeamWidth wide and _range long, and also bosses when a player pawn owns it.
 */
using UnityEngine;

public class BeamDamager : MonoBehaviour {
	public float BeamWidth = 0.5f;
	public float DamageInterval = 0.1f;

	private WeaponConfig _weaponConfig;
	private AmmoConfig _ammoConfig;
	private int _ammoIndex;
	private GamePawn _owner;
	private EnemyBoss _bossOwner;
	/// <summary>
	/// Starts Idle, so SetState(Idle) is ignored unless force is set.
	/// </summary>
	private EBeamState _state = EBeamState.Idle;
	/// <summary>
	/// One of eight aim steps, turned into a vector by DirectionVector.
	/// </summary>
	private int _direction;
	private float _damageTimer;
	private float _range;

	public void SetupBeam( WeaponConfig weaponConfig, AmmoConfig ammoConfig, int ammoIndex, EnemyBoss owner ) {
		Setup( weaponConfig, ammoConfig, ammoIndex );
		_bossOwner = owner;
	}

	public void SetupBeam( WeaponConfig weaponConfig, AmmoConfig ammoConfig, int ammoIndex, GamePawn owner ) {
		Setup( weaponConfig, ammoConfig, ammoIndex );
		_owner = owner;
	}

	private void Setup( WeaponConfig weaponConfig, AmmoConfig ammoConfig, int ammoIndex ) {
		_weaponConfig = weaponConfig;
		_ammoConfig = ammoConfig;
		_ammoIndex = ammoIndex;
		// A positive WeaponRange overrides the ammo's Range; zero or less falls back to the ammo
		// value.
		_range = ( weaponConfig.WeaponRange > 0 ) ? weaponConfig.WeaponRange : ammoConfig.Range;
		_state = EBeamState.Idle;
	}

	/// <summary>
	/// Sets a pawn owner even after a boss setup, and Update then follows the pawn because its
	/// branch is checked first.
	/// </summary>
	public void SetActive( int direction, GamePawn owner ) {
		_direction = direction;
		_owner = owner;
	}

	public void SetState( EBeamState state, bool force = false ) {
		// Repeating the current state does nothing unless force is true, so the looped sound is
		// not restarted.
		if ( state == _state && !force ) return;
		_state = state;
		StopAllSounds();
		string group = ( state == EBeamState.Active ) ? _weaponConfig.ActiveSoundGroup : _weaponConfig.IdleSoundGroup;
		if ( group != null && group.Trim().Length > 0 ) {
			MasterAudio.PlaySound3DFollowTransform( group.Trim(), transform );
		}
		// A zero timer makes the first Active Update deal damage at once.
		_damageTimer = 0;
		Renderer r = GetComponent<Renderer>();
		if ( r != null ) r.enabled = ( state == EBeamState.Active );
	}

	public void StopAllSounds() {
		MasterAudio.StopAllSoundsOfTransform( transform );
	}

	void Update() {
		if ( GameDirector.GamePaused ) return;
		if ( _owner != null ) {
			_direction = _owner.AimDirection;
			Weapon w = _owner.ActiveWeapon;
			// Without an active weapon or muzzle, the beam starts at the owner's position.
			transform.position = ( w != null && w.muzzleLocation != null ) ? w.muzzleLocation.position : _owner.transform.position;
		} else if ( _bossOwner != null ) {
			_direction = _bossOwner.BossAimDirection;
		}
		Vector3 dir = DirectionVector( _direction );
		// Turns the object so its local x axis points along the aim vector.
		transform.rotation = Quaternion.Euler( 0f, 0f, Mathf.Atan2( dir.y, dir.x ) * Mathf.Rad2Deg );
		if ( _state != EBeamState.Active ) return;
		_damageTimer -= Time.deltaTime;
		// Damage comes in ticks rather than per frame: with DamageInterval 0.1 there are about ten
		// ticks a second whatever the frame rate, as long as frames are shorter than the interval.
		if ( _damageTimer > 0 ) return;
		_damageTimer = DamageInterval;
		DamageTargets( dir );
	}

	private void DamageTargets( Vector3 dir ) {
		Vector3 origin = transform.position;
		// Per-tick damage: with BeamDamagePerSecond 50 and interval 0.1, each tick deals 5.
		float damage = _ammoConfig.BeamDamagePerSecond * DamageInterval;
		// Each tick scans every GamePawn in the scene and skips the owner, pawns not Alive, and
		// those CanHit rejects.
		Object[] pawns = FindObjectsOfType( typeof( GamePawn ) );
		for ( int i = 0; i < pawns.Length; i++ ) {
			GamePawn target = (GamePawn)pawns[ i ];
			if ( target == _owner || target.PawnState != EPawnState.Alive || !CanHit( target ) ) continue;
			if ( !Touches( origin, dir, target.transform.position ) ) continue;
			DamageData data = MakeDamage( damage, target.transform.position, dir );
			target.SendMessage( "TakeDamage", data, SendMessageOptions.DontRequireReceiver );
		}
		// Bosses are hit only by a beam whose pawn owner is a player; a beam with no pawn owner
		// never damages bosses.
		if ( _owner != null && _owner.IsPlayer ) {
			Object[] bosses = FindObjectsOfType( typeof( EnemyBoss ) );
			for ( int i = 0; i < bosses.Length; i++ ) {
				EnemyBoss boss = (EnemyBoss)bosses[ i ];
				if ( Touches( origin, dir, boss.transform.position ) ) boss.TakeDamage( MakeDamage( damage, boss.transform.position, dir ) );
			}
		}
	}

	private bool CanHit( GamePawn target ) {
		// A boss beam hits players only. A pawn beam hits the other side, or its own side too when
		// friendly fire is on.
		if ( _bossOwner != null ) return target.IsPlayer;
		return target.IsPlayer != _owner.IsPlayer || GameDirector.FriendlyFireEnabled;
	}

	/// <summary>
	/// Projects the flattened offset onto the unit aim vector. The point must lie 0 to _range ahead
	/// and within BeamWidth of the line. Example: dir (0,1), offset (0.3, 4), range 10 and width
	/// 0.5 give an along distance of 4 and a side distance of 0.3, so it is inside.
	/// </summary>
	private bool Touches( Vector3 origin, Vector3 dir, Vector3 point ) {
		Vector3 toPoint = point - origin;
		toPoint.z = 0;
		float along = Vector3.Dot( toPoint, dir );
		if ( along < 0 || along > _range ) return false;
		return ( toPoint - dir * along ).magnitude <= BeamWidth;
	}

	private DamageData MakeDamage( float damage, Vector3 position, Vector3 dir ) {
		// Boss ownership is checked first, so a beam with a boss owner is marked as boss damage
		// even if SetActive also set a pawn.
		DamageData data = new DamageData( damage, _ammoIndex, 0f, _owner, position, dir, false );
		if ( _bossOwner != null ) {
			data.BossInstigator = _bossOwner;
			data.IsBoss = true;
		} else if ( _owner != null ) {
			data.IsPlayer = _owner.IsPlayer;
			if ( _owner.ActiveWeapon != null ) data.SetWeapon( _owner.ActiveWeapon.WeaponEnumGroup );
		}
		return data;
	}

	/// <summary>
	/// Direction 0 points straight up, and each step turns 45 degrees clockwise: 2 gives angle 0
	/// (right) and 4 gives -90 (down). The modulo folds 8 and above back into range, and -1 gives
	/// -1 here, which is angle 135, the same vector as 7.
	/// </summary>
	private static Vector3 DirectionVector( int direction ) {
		float angle = ( 90f - 45f * ( direction % 8 ) ) * Mathf.Deg2Rad;
		return new Vector3( Mathf.Cos( angle ), Mathf.Sin( angle ), 0f );
	}
}
