/*
 * Abstract base for combat characters, both players and enemies, built on Unity and Spine. Each
 * frame, Update does the following in order: it stops pawns while the game is paused or controls
 * are locked, plays the damage flash, and runs the UpdatePawn hook. It then moves the rigidbody
 * from curSpeed, or places remote online pawns by interpolating their packet positions, and picks
 * feet and torso animation states and footstep effects. A long-running CheckAnimationUpdates
 * coroutine maps an eight-way direction index to a Spine skeleton asset and animation name, and
 * reports direction changes over the network. Hits pass from TakeDamage or TakeEnvironmentDamage
 * into DamageEffect, which starts status effects from the ammo config, and then to CheckDeath and
 * StartDeathSequence. Init is protected and never called here, so a subclass must call it after
 * setting _displayScale and _health; Start must also have run, because Update uses _rigidbody.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine;

public abstract class GamePawn : MonoBehaviour 
{
	
	/// <summary>
	/// Identifies a non-player pawn in online aim-direction packets; players are identified by
	/// their network index instead.
	/// </summary>
	public string UniqueID;
	
	[HideInInspector] public Shader normalShader;
	[HideInInspector] public Shader damageShader;
	/// <summary>
	/// Doubles PointValue whenever a kill awards score.
	/// </summary>
	public bool IsChampion = false;
	
	public int ConfigIndex{
		get{
			return _pawnConfigIndex;
		}
	}
	
	/// <summary>
	/// The base returns 0, so killing a pawn that does not override this awards no points.
	/// </summary>
	public virtual float PointValue{
		get{
			return 0.0f;
		}
	}
	
	/// <summary>
	/// Only decides hits in DoubleCrossMode, where damage resolves between a traitor and a
	/// non-traitor.
	/// </summary>
	public bool IsTraitor{
		get{
			return bIsTraitor;
		}
	}
	
//	Weapon stuff
	public Weapon ActiveWeapon{
		get{
			return _activeWeapon;
		}
	}
	
	public Weapon PriamryWeapon{
		get{
			return _primaryWeapon;
		}
	}
	
	public Weapon SecondaryWeapon{
		get{
			return _secondaryWeapon;
		}
	}
	
	
	
	/// <summary>
	/// Reads the same flag as IsPredator.
	/// </summary>
	public bool IsBoss{
		get{
			return bIsPredator;
		}
	}
	
	public virtual float ReloadScalar{
		get{
			return 1.0f;
		}
	}
	
	/// <summary>
	/// While true, a direction change refreshes the aim animation and weapon tracking; while false,
	/// the refresh happens only if the active weapon is a beam weapon.
	/// </summary>
	protected bool bTriggerDormant = true;
	[HideInInspector] public float CollisionDistanceCheck = 0.38f;
	[HideInInspector] public float CollisionKnockback = 0.4f;	//lower for tighter collision
	protected Vector3 vZero = Vector3.zero;
	protected Vector2 v2Zero = Vector2.zero;

	protected bool _collisionEnabled = true;

	/// <summary>
	/// Rigidbody velocity captured at the moment of freezing; a frozen player keeps drifting at
	/// this velocity in offline games.
	/// </summary>
	protected Vector3 _effectVelocity;
	/// <summary>
	/// Scales the feet, footstep and cloud timers. SlowTime ammo sets it to the ammo's
	/// EffectScalar, and HandleDurationTimer restores it to 1.
	/// </summary>
	protected float _deltaTimeModifier = 1.0f;
	/// <summary>
	/// Picks "walk" rather than "run" as the torso animation when not aiming.
	/// </summary>
	protected bool bWalkOnly = false;

	/// <summary>
	/// Compared with NetworkHQ.NetworkPlayerIndex to choose between local physics movement and
	/// interpolation from packets.
	/// </summary>
	protected int localNetworkIndex;
	/// <summary>
	/// Throttles cash stealing: cleared when cash drops, and set back 0.75 s later by an Invoke of
	/// CanDropCash, or at once with friendly fire on.
	/// </summary>
	private bool bCanDropCash = true;
	
	/// <summary>
	/// Bullets fired by non-player pawns home on this pawn through DoTracking.
	/// </summary>
	protected GamePawn _targetPlayer;
	
	
	protected Rigidbody _rigidbody;
	public Renderer DamageRenderer;

	
//	movement stuff
	
	private Vector3 startPos;
	
	public int HeroIndex;
	
	/// <summary>
	/// While this is true, Update zeroes the velocity of non-player pawns each frame and skips
	/// their movement.
	/// </summary>
	public bool MovementStatusApplied{
		get{
			return (_bFrozen || _bShocked || bLockMovement);
		}
	}


	
	protected Vector2 networkSpeed = Vector2.zero;
	
	public bool IsWeaponJammed{
		get{
			return _bWeaponJammed;
		}
	}
	
	public float TargetShotsFired{
		get{
			return _targetShotsFired;
		}
	}
	
	public bool IsPredator{
		get{
			return bIsPredator;
		}
	}
	
		
	
	protected Renderer _renderer;
	
	public float AccuracyScalar{
		get{
			return _accuracyScalar;
		}
	}
	
	public bool IsPlayer{
		get{
			return bIsPlayer;
		}
	}
	
	
	public EPawnState PawnState{
		get{
			return _pawnState;
		}
	}

	public float TargetDamageDealt{
		get{
			return _targetDamageDealt;
		}
	}
	
	/// <summary>
	/// footHideCount is set to 1 on entering a "special" prop tile and reset to 0 when the
	/// show-feet timer expires.
	/// </summary>
	public bool InGrass{
		get{
			return footHideCount > 0;
		}
	}
    
    public Vector2 NetworkSpeed {
        get {
            return networkSpeed;
        }
    }

    public int NetworkIndex {
        get {
            return localNetworkIndex;
        }
    }
	
	private Material myMaterial;



	
	public float Health {
		get {
			return _health;
		}
	}
	
	private bool bRunningCheck = false;

    protected Vector2 applySpeedScale = Vector2.one;
	
    /// <summary>
    /// spriteDirectionIndex is a float in the range [0.5, 8.5), so this truncation can give 8,
    /// which the direction code treats like 0.
    /// </summary>
    public int AimDirection {
        get {
            return (int)spriteDirectionIndex;
        }
    }
	
	/// <summary>
	/// Players play this prefix followed by "_melee_attack" on each melee swipe.
	/// </summary>
	protected string _meleeSoundPrefix = "melee";
	/// <summary>
	/// Multiplies the rigidbody velocity. Slower props set it, jungle water borders set it to 0.4,
	/// and it goes back to 1 when the pawn leaves them.
	/// </summary>
	protected float _movementScalar = 1.0f;

	protected float _accuracyScalar = 1.0f;

	protected float _frictionScalar = 1.0f;
	
	private GameObject _slowEffect;
	
	/// <summary>
	/// A resolved hit resets _armourRechargeTime to 0. ChildRemoveArmour is called when armour is
	/// worn and health falls below half of _baseHealth.
	/// </summary>
	protected float _armourValue;
	protected float _armourRechargeTime;
	
	protected bool _bWearsArmour = false;

	/// <summary>
	/// Holds newPos from before this frame's update; touching a wall or boundary copies it back
	/// into newPos.
	/// </summary>
	protected Vector3 lastPosition;
	
	[HideInInspector] public float CollisionBoundScalar = 6.0f;
	private Vector3 resetPos;
	
	/// <summary>
	/// Bone name prefix passed to the weapons' InitialiseTracking.
	/// </summary>
	protected string _boneToTrack = "TangoFiesta_rig_gun_";
	
	public Vector3 BulletOffset {
		get {
			return bulletOffset;
		}
	}

	public Pickup _pickupPrefab;

	/// <summary>
	/// Set by MuzzleFlash and cleared by OnAnimComplete when any Spine animation completes, once
	/// SetDelegate has registered the handler.
	/// </summary>
	protected bool bWaitForShootingAnimComplete = false;
	
	/// <summary>
	/// While above 0, Update writes the flash shader values every frame; on the frame it reaches 0
	/// or below, _FlashStrength is set back to 0.
	/// </summary>
	protected float _damageFlashTimer;
	protected bool bDamageFlash;
	
	/// <summary>
	/// A pawn flagged as preload destroys this component on its first Update.
	/// </summary>
	protected bool bPreLoad;
	
	protected int _pawnConfigIndex;

	/// <summary>
	/// Online games use the network index and offline games the controller index; the result
	/// indexes PlayerUI and builds the "P1", "P2"… icon names.
	/// </summary>
	public int ActiveIndex{
		get{
            if (CentralHQ.GameConnectionType == EGameConnection.Online) {
                return localNetworkIndex;
            }
			return _controllerIndex;
		}
	}
	
	protected int _comboScore=0; //combo score return for point interpretation use.
	
	/// <summary>
	/// Choppers skip the colour overwrite and every ammo status effect, and show sparks instead of
	/// blood.
	/// </summary>
	public bool IsChopper;
	
	/// <summary>
	/// Marks pawns without a driven feet skeleton; FixedUpdate then takes depth from the main
	/// renderer, and feet animation calls are skipped.
	/// </summary>
	protected bool bTorsoAnimOnly;

	private tk2dSprite freezeEffect;

	private FireSpreader _fireSpreaderPrefab;
	/// <summary>
	/// Destroyed when a burn ends or kills the pawn, if one is set.
	/// </summary>
	private FireSpreader _fireSpreader;
	
	protected bool bIsTraitor;

	/// <summary>
	/// Static, so the four direction tables below are built by the first pawn to call Init and
	/// shared by all pawns after it.
	/// </summary>
	private static bool bInitialised;
	/// <summary>
	/// The four lists are parallel and indexed by the direction index 0–7; Init fills them in the
	/// same order.
	/// </summary>
	protected static List<Vector2> _muzzleFlashLocs;
	protected static List<Quaternion> _muzzleFlashRots;
	protected static List<Vector2> _bulletOffsets;
	protected static List<Vector2> _meleeSwipeLocs;

	/// <summary>
	/// Order matters here: _displayScale must already be set, because both facing scales derive
	/// from it. _health must hold full health, because it is copied to _baseHealth for the
	/// half-health armour check.
	/// </summary>
	protected void Init() {
		GPTransform = transform;
		GPTransform.localScale = new Vector3( _displayScale, _displayScale, -0.1f );
		_renderer = renderer;
		// -1 never equals a real direction, so the first check in CheckAnimationUpdates treats the
		// direction as changed.
		oldSpriteDirectionIndex = -1;
		spriteDirectionIndex = 2;
		
		_fireSpreaderPrefab = (FireSpreader)Resources.Load("Prefabs/Combat/FireSpreader", typeof( FireSpreader ) );
		
		// The freeze overlay is created once per pawn as a hidden child, and shown by DamageEffect
		// on a Freeze hit.
		freezeEffect = ( tk2dSprite ) Instantiate( Resources.Load( "Prefabs/Combat/FreezeEffect", typeof( tk2dSprite ) ) );
		freezeEffect.transform.parent = this.transform;
		freezeEffect.transform.localPosition = vZero;
		freezeEffect.color = new Color( 1f, 1f, 1f, 0.7f );
		freezeEffect.gameObject.SetActive( false );
		
		// The negative x scale mirrors the sprite for directions 5–7, which reuse the art of
		// directions 3, 2 and 1.
		_leftScale = new Vector3( -_displayScale, _displayScale, -0.1f );
		_rightScale = new Vector3( _displayScale, _displayScale, -0.1f );
		
		_baseHealth = _health;
		
		if ( !bInitialised ) {
			bInitialised = true;
			_muzzleFlashRots = new List<Quaternion>();
			_muzzleFlashLocs = new List<Vector2>();	
			_meleeSwipeLocs = new List<Vector2>();
			_bulletOffsets = new List<Vector2>();
			
			// Entry 0. Entries 5–7 repeat the rotations and muzzle positions of entries 3, 2 and
			// 1, with the bullet offset x negated and the melee swipe x shifted.
			_muzzleFlashLocs.Add( new Vector3( 0.0f, 1.0f, -2.5f ) );
			_muzzleFlashRots.Add( Quaternion.Euler( 0, 0, 90f ) );
			_bulletOffsets.Add( new Vector2( 0.0f, 0.89f ) );
			_meleeSwipeLocs.Add( new Vector3( 0.04f, 0.66f, 0f ) );

			_muzzleFlashLocs.Add( new Vector3( 0.48f, 0.88f, -2.5f ) );
			_muzzleFlashRots.Add( Quaternion.Euler( 0, 0, 45f ) );
			_bulletOffsets.Add( new Vector2( 0.42f, 0.79f ) );
			_meleeSwipeLocs.Add( new Vector3( 0.25f, 0.66f, 0f ) );
			
			_muzzleFlashLocs.Add( new Vector3( 0.67f, 0.42f, -2.5f ) );
			_muzzleFlashRots.Add( Quaternion.Euler( 0, 0, 0f ) );
			_bulletOffsets.Add( new Vector2( 0.61f, 0.37f ) );
			_meleeSwipeLocs.Add( new Vector3( 0.73f, 0.43f, 0f ) );
			
			_muzzleFlashLocs.Add( new Vector3( 0.53f, 0.06f, -2.5f ) );
			_muzzleFlashRots.Add( Quaternion.Euler( 0, 0, -45f ) );
			_bulletOffsets.Add( new Vector2( 0.46f, 0.09f ) );
			_meleeSwipeLocs.Add( new Vector3( 0.3594182f, 0.1986202f, 0f ) );
			
			_muzzleFlashLocs.Add( new Vector3( -0.05f, -0.38f, -2.5f ) );
			_muzzleFlashRots.Add( Quaternion.Euler( 0, 0, -90f ) );
			_bulletOffsets.Add( new Vector2( 0.0f, 0.03f ) );
			_meleeSwipeLocs.Add( new Vector3( 0.04f, 0.0f, 0f ) );
			
			
			_muzzleFlashLocs.Add( new Vector3( 0.53f, 0.06f, -2.5f ) );
			_muzzleFlashRots.Add( Quaternion.Euler( 0, 0, -45f ) );
			_bulletOffsets.Add( new Vector2( -0.46f, 0.09f ) );
			_meleeSwipeLocs.Add( new Vector3( 0.2594182f, 0.1986202f, 0f ) );
			
			_muzzleFlashLocs.Add( new Vector3( 0.67f, 0.42f, -2.5f ) );
			_muzzleFlashRots.Add( Quaternion.Euler( 0, 0, 0f ) );
			_bulletOffsets.Add( new Vector2( -0.61f, 0.37f ) );
			_meleeSwipeLocs.Add( new Vector3( 0.63f, 0.43f, 0f ) );
			
			_muzzleFlashLocs.Add( new Vector3( 0.48f, 0.88f, -2.5f ) );
			_muzzleFlashRots.Add( Quaternion.Euler( 0, 0, 45f ) );
			_bulletOffsets.Add( new Vector2( -0.42f, 0.79f ) );
			_meleeSwipeLocs.Add( new Vector3( 0.15f, 0.66f, 0f ) );
		}
	}

	/// <summary>
	/// Spine Complete handler; whichever animation completes, it ends the wait for the shooting
	/// animation.
	/// </summary>
	protected void OnAnimComplete( Spine.AnimationState state, int trackIndex, int loopCount ) {
		if ( bWaitForShootingAnimComplete ) {
			bWaitForShootingAnimComplete = false;
		}
	}
	
	/// <summary>
	/// Shows the swipe sprite positioned and rotated from the direction tables, queues the "throw"
	/// append animation, and plays the sounds.
	/// </summary>
	protected void MeleeSwipe() {
		_meleeSwipe.gameObject.SetActive( true );
		
		// Clamps index 8, which aim math can produce, so the eight-entry tables are not indexed
		// out of range.
		if ( (int)spriteDirectionIndex > 7 ) spriteDirectionIndex = 7;
		
		_meleeSwipe.transform.rotation = _muzzleFlashRots[ (int) spriteDirectionIndex ];
		_meleeSwipe.transform.localPosition = _meleeSwipeLocs[ (int)spriteDirectionIndex ];
		
		bAppendAnim = true;
		appendAnim = "throw";
		
		_meleeSwipe.Play( "MeleeSwipe" );
		MasterAudio.PlaySound3DAtVector3AndForget( "melee_swipe", GPTransform.position );
		if (bIsPlayer)
		{
            MasterAudio.PlaySound3DAtVector3AndForget(_meleeSoundPrefix + "_melee_attack", GPTransform.position);
		}
		// Invoke takes the method name as a string, so renaming HideMelee breaks the hide with no
		// compile error.
		Invoke( "HideMelee", 0.5333332f );
	}
	
	protected void HideMelee() {
		_meleeSwipe.gameObject.SetActive( false );	
	}
	
	/// <summary>
	/// Requires skelAnimator.state to exist; each call adds another handler.
	/// </summary>
	public void SetDelegate() {
		skelAnimator.state.Complete += new Spine.AnimationState.CompleteDelegate( OnAnimComplete );
	}
	
	void HideStomp() {
		_stompMark.renderer.enabled = false;	
	}
	
	protected float MovementSpeed;
	
	/// <summary>
	/// Plays the animation on track 0 and replaces whatever that track held.
	/// </summary>
	public void SetAnimation( string newAnim, bool bLoop = false ) {
		skelAnimator.state.SetAnimation( 0, newAnim, bLoop );
	}
	
	public void AppendAnim( string appendAnim ) {
	}
	
	/// <summary>
	/// Restores normal animation speed and the aim state. Setting old direction to -1 makes the
	/// next CheckAnimationUpdates pass rebuild direction data. Players stop the FlashIcon blink and
	/// show their "P" icon only when more than one player is alive.
	/// </summary>
	public void ReloadFinish() {		
		skelAnimator.timeScale = 1.0f;
		combatState = "aim";
		oldSpriteDirectionIndex = -1;
        if (bIsPlayer)
		{
			base.CancelInvoke( "FlashIcon" );
		}
		if ( bIsPlayer ) {	
            if (GameDirector.AlivePlayers > 1)
			{
                _playerIcon.gameObject.SetActive(true);
				_playerIcon.SetSprite( "P" + ( ActiveIndex + 1 ) );
			} else {
                _playerIcon.gameObject.SetActive(false);
				bReloadPromptActive = false;
			}
		}
	}
	
	protected Material renderermaterial;
	
	protected Vector2 _rawFireAngle;
	
	/// <summary>
	/// Cached transform; Update, FixedUpdate and SetAnimIter reassign it if it is still null.
	/// </summary>
	public Transform GPTransform;
	
	/// <summary>
	/// God mode still plays hit effects and status effects, but skips every health reduction.
	/// </summary>
	protected bool _bGodMode;
	protected bool _bFrozen;
	protected bool _bShocked;
	protected bool _bWeaponJammed;
	protected bool _bOnFire;
	protected bool bLockMovement;
	
	protected float _frozenTimer;
	protected float _weaponJamTimer;
    
	protected EWeaponJamState _weaponJamState;
	
	protected bool _bTimeSlowed;
	protected float _timeSlowDuration;
	protected bool _bReloading;
	
	/// <summary>
	/// Normalized direction to the target, compared with targetSpeed in the backpedal check in
	/// Update.
	/// </summary>
	protected Vector2 aimVector;
	
	[HideInInspector] public bool bIsPlayer;
	/// <summary>
	/// curSpeed drives the rigidbody velocity and takes knockback; targetSpeed decides the run or
	/// idle state and the backpedal check.
	/// </summary>
	protected Vector2 curSpeed;
	protected Vector2 targetSpeed;
	
	
	protected bool _bTileDamage;

	protected PropConfig _activePropConfig;
	
	protected float _dmgTimer;
	
	/// <summary>
	/// Counts the jungle water borders the feet overlap; slow movement, hidden feet and the water
	/// loop last until it drops back to 0.
	/// </summary>
	protected int waterHideCount;
	
	protected bool bFiringWeapon;
	public tk2dSpriteAnimator _muzzleFlash;
	
	public tk2dSpriteAnimator _meleeSwipe;
	
	protected bool _bShooting;
	protected Weapon _activeWeapon;
	protected Weapon _primaryWeapon;
	protected Weapon _secondaryWeapon;
	protected Weapon _meleeWeapon;
	
	/// <summary>
	/// Called on the killer from CheckDeath when a player-caused kill is scored.
	/// </summary>
	public abstract void UpdateWeaponKillCount( DamageData damageData );
	
	protected int currentWeaponSlot;

    public CloudTrail _cloudPrefab;

    public CloudTrail _footPrintPrefab;

    /// <summary>
    /// Indexed by 0 for direction 0, 2 for direction 4 and 1 for all the others, and also by 1 on
    /// death, so it needs at least three entries; FeetAnimations is indexed the same way.
    /// </summary>
    public SkeletonDataAsset[] DirectionAnimations;
	public SkeletonDataAsset[] FeetAnimations;
	
	protected bool bAiming;
	protected string combatState;
	
	protected string torsoAnim;
	protected string prevTorsoAnim;

	//bullet tracking
	protected Vector3 bulletOffset;
	
	protected float dX, dY, rX, rY, lX, lY;
	
	protected float spriteMoveDir;
	/// <summary>
	/// Last direction given to SetDirectionData; a new SetAnimIter starts only when the direction
	/// differs from it.
	/// </summary>
	protected float oldSpriteMoveDir;
	protected float aimDirection;
	
	/// <summary>
	/// Public intervals that refill the private countdowns _footTimer and _cloudTimer.
	/// </summary>
	public float Foottimer;
	public float CloudTimer;
	protected int footHideCount;
	
	/// <summary>
	/// The two most recent network positions; their difference gives a remote pawn's heading.
	/// </summary>
	protected Vector3 lastPacketPos;
	protected Vector3 packetPos;
	
	protected bool bFriction;
	protected bool bBackPedal;
	protected bool bSprinting;
	protected bool bSlideSprint;
	
	protected float _footTimer;
	protected float _cloudTimer;
	
	protected bool bAppendAnim;
	protected string appendAnim;
	
	public GameObject _skidMarks;
	/// <summary>
	/// Its renderer shows for 0.1 s on each footprint.
	/// </summary>
	public GameObject _stompMark;
	public GameObject _knockBackBase;
	
	/// <summary>
	/// skelAnimator drives the torso and feetAnimator the legs; the two swap skeleton assets
	/// together on direction changes.
	/// </summary>
	public SkeletonAnimation skelAnimator;
	public SkeletonAnimation feetAnimator;
	
	/// <summary>
	/// Incremented on the attacker for each player-on-player melee hit.
	/// </summary>
	[HideInInspector] public int MeleeCashCount;

	private PropConfig _activeColliderPropConfig;
	private GameObject _activeCollider;

	protected string[] skinNames;
    protected int _pathNodeIndex;
	private bool bDoCollisionStay;  //to manage collision exit on walls
	
	
	/// <summary>
	/// Pawns with this set skip Spine direction switching, footstep effects and the animation
	/// coroutine.
	/// </summary>
	public bool bUsesAnimator = false;
	
	/// <summary>
	/// CheckAnimationUpdates sends feetAnimState to the feet skeleton only when it differs from
	/// oldFeetAnimState.
	/// </summary>
	protected string feetAnimState;
	protected string oldFeetAnimState;
	
	/// <summary>
	/// Float from the aim math in the range [0.5, 8.5); code compares and indexes by its truncated
	/// integer.
	/// </summary>
	protected float spriteDirectionIndex;
	protected float oldSpriteDirectionIndex;
	
	protected float spriteAimDirection;
	protected float oldSpriteAimDirection;
	
	protected Vector2 slideDirection;
	
	protected float BaseMaxSpeed;
	protected float BackPedallingModifier;
	
	/// <summary>
	/// Copied into both animators' initialSkinName on each direction change.
	/// </summary>
	protected string _initialSkinName;
	
	public virtual bool IsSprinting { 
		get {
			return false;
		}
	}
	
	public virtual float RunAndGunMod{
		get {
			return 3f;
		}
	}
	
    /// <summary>
    /// Moves the previous packet position to lastPacketPos and resets packetTime, so the
    /// interpolation in Update restarts from 0 toward the new point.
    /// </summary>
    public virtual void SetNetworkPacket(float x, float y, int aimDir) {
        lastPacketPos = packetPos;
        packetPos.x = x;
        packetPos.y = y;
        packetTime = 0;
    }

    /// <summary>
    /// Fraction of one network send interval elapsed since the last packet, capped at 1.
    /// </summary>
    protected float packetTime;

    public virtual void NwUpdateCombo( string score, string combo ) {
    	
    }
	
	/// <summary>
	/// Players ignore the effects of ammo whose config says it cannot damage players.
	/// </summary>
	private void ApplyAfterEffect( DamageData data ) {
		if ( bIsPlayer && !CentralHQ.AmmoData[ data.BulletConfig ].bCanDamagePlayer ) return;
		DamageEffect( data );
	}
	
    /// <summary>
    /// Applies a direction received over the network and makes sure the animation coroutine is
    /// running. When hosting, a player's direction is sent on to clients with tag 0 and the network
    /// index.
    /// </summary>
    public virtual void SetNetworkAimDirection(int aimDirection) {
        spriteDirectionIndex = aimDirection;
		if ( _animCoroutine == null ) {
			bRunningCheck = true;
            _animCoroutine = StartCoroutine(CheckAnimationUpdates());
		}
        if (NetworkHQ.IsHost && IsPlayer)
        {
			NetworkHQ.instance.SendToClients(EGameplayPacketType.PlayerAimDirection, new object[] { 0, NetworkIndex, (int)spriteDirectionIndex });
        }
    }
	
	/// <summary>
	/// Runs while the pawn is alive with health above 0. On each integer direction change it
	/// reapplies skins, reports the direction online, refreshes animations and weapon tracking, and
	/// rebuilds the torso animation name. Feet state changes are applied every frame.
	/// </summary>
	protected IEnumerator CheckAnimationUpdates() {
		while ( _pawnState == EPawnState.Alive && _health > 0 ) {
			// While reloading, direction changes are only held over; ReloadFinish forces a refresh
			// afterwards.
			if ( _bReloading ) {
				yield return null;
			} else {
				// Only the integer part counts: a move from 2.1 to 2.9 triggers nothing.
				if ( (int)( spriteDirectionIndex ) != (int)( oldSpriteDirectionIndex ) ) {

					skelAnimator.initialSkinName = _initialSkinName;
					feetAnimator.initialSkinName = _initialSkinName;
					
					oldSpriteDirectionIndex = spriteDirectionIndex;

                    // The host broadcasts to clients, and a client reports its own player to the
                    // host. For non-player pawns only the host sends, with tag 1 and UniqueID.
                    if (CentralHQ.IsOnlineGame)
                    {
                        if (IsPlayer)
                        {
                            if (NetworkHQ.IsHost) {
                                NetworkHQ.instance.SendToClients(EGameplayPacketType.PlayerAimDirection, new object[] { 0, NetworkIndex, (int)spriteDirectionIndex });
                            } else {
                                NetworkHQ.instance.SendToHost(EGameplayPacketType.ClientReportAimDirection, new object[] { NetworkIndex, (int)spriteDirectionIndex });
                            }
                        } else {
                            if (NetworkHQ.IsHost) {
                                NetworkHQ.instance.SendToClients(EGameplayPacketType.PlayerAimDirection, new object[] { 1, UniqueID, (int)spriteDirectionIndex });
                            }
                        }
                    }
					
					// By precedence this is bTriggerDormant || (!bTriggerDormant && beam), so it
					// is true when the trigger is dormant or the weapon is a beam.
					if ( bTriggerDormant || !bTriggerDormant && _activeWeapon.IsBeamWeapon ) {
						int dir = (int)spriteDirectionIndex;
						dir %=8;
						if ( dir >= 8 ) {
							dir -= 8;
						}
						SetDirectionData( dir, "aim" );
						if ( skelAnimator != null && skelAnimator.Initialized ) {
							// Players keep both weapons aligned to the bone, so switching weapons
							// needs no re-tracking; other pawns track only the active weapon.
							if ( bIsPlayer ) {
								_primaryWeapon.InitialiseTracking( skelAnimator, _boneToTrack, dir, false );
								_secondaryWeapon.InitialiseTracking( skelAnimator, _boneToTrack, dir, false );
							} else {
								_activeWeapon.InitialiseTracking( skelAnimator, _boneToTrack, dir, false );
							}
						}
					}
					
					// Builds names such as "aim_2 (2)": for combatState "aim" and direction 6,
					// CalcDir(6) = 2; direction 4 gives "aim_2" with no suffix.
					if ( bIsPlayer ) {
						if ( !_activeWeapon.Reloading || _bFinishedReload ) {
							_bFinishedReload = false;
							// Straight up or down waits one frame, then picks "shoot" or "aim"
							// from bShootAnim rather than from combatState.
							if ( (int)spriteDirectionIndex == 0 || (int)spriteDirectionIndex == 4 ) {
								yield return null;
								if ( combatState == "idle" || combatState == "run" ) {
									torsoAnim = combatState;
								} else {
									int dir = (int)spriteDirectionIndex;
									torsoAnim = ((bShootAnim) ? "shoot" : "aim") + "_2" + ((dir == 0 || dir == 4) ? string.Empty : " (" + CalcDir(dir) + ")");
								}
							} else {
								int dir = (int)spriteDirectionIndex;
								torsoAnim = combatState + "_2" + ( ( dir == 0 || dir == 4 ) ? string.Empty : " (" + CalcDir( dir ) + ")" );
							}
							// This check is always true, so an "idle" or "run" combatState always
							// replaces the built name.
							if ( combatState != null || combatState != string.Empty ) {
								if ( combatState == "idle" || combatState == "run" ) {
									torsoAnim = combatState;
								}
							}
                        }
					}
				}
				
				if ( !bTorsoAnimOnly ) {
					if ( feetAnimState != oldFeetAnimState ) {
						oldFeetAnimState = feetAnimState;
						feetAnimator.state.SetAnimation( 0, feetAnimState, true );
					}
				}
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// A repeat of the same direction with a different prefix does not restart SetAnimIter.
	/// </summary>
	protected virtual void SetDirectionData( int direction, string prefix = "none" ) {
		if ( direction != (int)oldSpriteMoveDir ) {
			oldSpriteMoveDir = direction;
			StartCoroutine( SetAnimIter( direction, prefix ) );
		}
	}
	
	/// <summary>
	/// Freeze passes 0 to stop both skeletons; the feet are left alone for torso-only pawns.
	/// </summary>
	private void SetAnimTimescale( float scale ) {
		skelAnimator.timeScale = scale;
		if ( !bTorsoAnimOnly ) feetAnimator.timeScale = scale;
	}
	
	/// <summary>
	/// Faces the sprite left for directions 5–7 and picks the up, side or down skeleton asset. It
	/// sets the prefixed animation, re-tracks weapons, and, if the asset changed, restarts the feet
	/// on "run" or "idle".
	/// </summary>
	protected IEnumerator SetAnimIter( int direction, string prefix ) {
		int dir = direction;
		dir %=8;
		if ( dir >= 8 ) {
			dir -= 8;
		}
		direction = dir;
		bool bChangeFeet = false;
		// Direction 4 maps to asset 2 and 0 to asset 0; for example 3 or 5 map to asset 1.
		int newDir = ( direction == 4 ) ? 2 : ( direction == 0 ) ? 0 : 1;
		
		if ( GPTransform == null ) GPTransform = transform;
		if ( direction > 4 ) {
			GPTransform.localScale = _leftScale;
			
		} else {
			GPTransform.localScale = _rightScale;
			
		}
		
		if ( !bUsesAnimator ) {
			// No asset or animation change happens while the weapon is reloading.
			if ( _activeWeapon == null || !_activeWeapon.Reloading ) {
				if ( skelAnimator.skeletonDataAsset != DirectionAnimations[ newDir ] ) {
					bChangeFeet = true;
					skelAnimator.skeletonDataAsset = DirectionAnimations[ newDir ];
					if ( !bTorsoAnimOnly ) feetAnimator.skeletonDataAsset = FeetAnimations[ newDir ];
					// Waits a frame after swapping the asset before any animation is set on it.
					yield return null;
				}
				if ( prefix != "none" ) {
					string anim = prefix + "_2" + ( ( dir  == 0 || dir == 4 ) ? string.Empty : " (" + CalcDir( dir ) + ")" );
					// A new torso name waits one frame and then resets the pose before playing.
					if ( anim != torsoAnim ) {
						torsoAnim = anim;
						yield return null;
						skelAnimator.skeleton.SetToSetupPose();
					}
					
					// Animations with "aim" or "shoot" in the name play once; others loop.
					skelAnimator.state.SetAnimation( 0, anim, CanAnimLoop( anim ) );
					skelAnimator.skeleton.SetToSetupPose();
				}
				
				if ( _activeWeapon != null ) {
					if ( bIsPlayer ) {
						if ( !_bReloading )  {
							_primaryWeapon.InitialiseTracking( skelAnimator, _boneToTrack, dir, false );
							_secondaryWeapon.InitialiseTracking( skelAnimator, _boneToTrack, dir, false );
						}
					} else {
						_activeWeapon.InitialiseTracking( skelAnimator, _boneToTrack, dir, false );
					}
				}
			}	
		}
		
		if ( !bUsesAnimator && !bTorsoAnimOnly ) {
			if ( bChangeFeet ) {
				// Speed above 0.05 counts as running for the new feet skeleton.
				if ( curSpeed.magnitude > 0.05f ) {
					oldFeetAnimState = "run";
					feetAnimState = "run";
					yield return null;
					feetAnimator.state.SetAnimation( 0, "run", true );
				} else {
					oldFeetAnimState = "idle";
					feetAnimState = "idle";
					yield return null;
					feetAnimator.state.SetAnimation( 0, "idle", true );
				}
			}	
		}
	}
	
	/// <summary>
	/// Plays only the target's hit flash through SendMessage, then spawns a beam effect from origin
	/// to target that carries the damage data.
	/// </summary>
	private void ApplyBeam( Transform origin, GamePawn target, DamageData damageData ) {
		target.SendMessage( "DamageEffectIgnorePass", damageData, SendMessageOptions.DontRequireReceiver );
		BeamEffect beam = (BeamEffect)Instantiate( Resources.Load( "Prefabs/Combat/Effects/Beam", typeof( BeamEffect ) ) );
		beam.SetupBeam( origin, target, damageData );
	}
	
	/// <summary>
	/// For example, "run_2 (1)" and "idle" loop, while "aim_2" and "shoot_2 (3)" play once.
	/// </summary>
	private bool CanAnimLoop( string animName ) {
		if ( animName.IndexOf( "aim" ) == -1 && animName.IndexOf( "shoot" ) == -1 ) return true;
		return false;
	}
	
	/// <summary>
	/// Trims the name before lookup, but decides looping from the untrimmed name.
	/// </summary>
	private IEnumerator SetTorso() {
		skelAnimator.state.SetAnimation( 0, torsoAnim.Trim(), CanAnimLoop( torsoAnim ) );
		skelAnimator.skeleton.SetToSetupPose();
		yield return null;
	}
	
	/// <summary>
	/// newAnim only gates the call and is stored in prevTorsoAnim; SetTorso plays the current
	/// torsoAnim field.
	/// </summary>
	protected virtual void SetTorsoAnimation( string newAnim ) {
		if ( skelAnimator.state.Data.SkeletonData.FindAnimation( newAnim ) != null ) {
			prevTorsoAnim = newAnim;
			StartCoroutine( SetTorso() );
			if ( bIsPlayer ) {
				if ( !_bReloading )  {
					_primaryWeapon.InitialiseTracking( skelAnimator, _boneToTrack, (int)spriteDirectionIndex, false );
					_secondaryWeapon.InitialiseTracking( skelAnimator, _boneToTrack, (int)spriteDirectionIndex, false );
				}
			} else {
				_activeWeapon.InitialiseTracking( skelAnimator, _boneToTrack, (int)spriteDirectionIndex, false );
			}
		}
	}

	/// <summary>
	/// Only bullets fired by non-player pawns home in on a target.
	/// </summary>
	public void DoTracking( Bullet b ) {
		if ( !IsPlayer ) {
			b.StartTracking( _targetPlayer );	
		}
	}
	
	/// <summary>
	/// Base does nothing; Update calls it every frame while the weapon is jammed.
	/// </summary>
	protected virtual void FireWeapon() {
		
	}
	
	void Update() {
		if ( bPreLoad ) {
			// Destroys this component only, not the GameObject.
			Destroy( this );
			return;
		}
		
		// Paused or inactive games stop living pawns and skip the rest of the frame.
		if ( GameDirector.GamePaused || !GameDirector.GameActive ) {
			if ( _pawnState == EPawnState.Alive ) {
				curSpeed = vZero;
				targetSpeed = vZero;
				_rigidbody.velocity = vZero;
			}
			return;
		}
		
		if ( _activeWeapon != null ) _activeWeapon.UpdateTracking();
		
		if ( GPTransform == null ) GPTransform = transform;
		if ( GameDirector.ControlsLocked ) {
			_rigidbody.velocity = vZero;
			return;
		}
		
		// Set running for 0.05 s when the feet leave a special tile; when it expires the feet show
		// again and the grass count resets.
		if ( !bUsesAnimator && bShowFeetTimerActive ) {
			_showFeetTimer -= Time.deltaTime * _deltaTimeModifier;
			if ( _showFeetTimer <= 0 ) {
				feetAnimator.renderer.enabled = true;
				footHideCount = 0;
			}
		}
		
		if ( _damageFlashTimer > 0 ) {
			_damageFlashTimer -= Time.deltaTime;
			// Status effects tint through _MainColour; a plain hit resets player tint to white.
			if ( _bOverwriteDamageColour ) {
				_renderer.material.SetFloat( "_OverwriteAlpha", 1 );
				_renderer.material.SetFloat( "_AlphaValueOverwrite", 0.6f);
				_renderer.material.SetVector( "_MainColour", new Vector4( _OverwriteDamageColour.r, _OverwriteDamageColour.g, _OverwriteDamageColour.b, _OverwriteDamageColour.a ) );
			} else {
				if ( bIsPlayer ) {
					_renderer.material.SetVector( "_MainColour", new Vector4( 1,1,1,1 ) );
				}
			}
			_renderer.material.SetFloat( "_OverwriteColor", 1 );
			_renderer.material.SetFloat( "_FlashStrength", 1 );
			if ( _damageFlashTimer <= 0 ) {
				_renderer.material.SetFloat( "_FlashStrength", 0 );
			}
		}
		
		// A trigger jam forces a fire attempt every frame until UnlockJam clears it 3 s later.
		if ( _bWeaponJammed ) {
			FireWeapon();
		}
		
		// Dead pawns, and non-players under freeze, shock or movement lock, lose all motion and
		// skip movement and animation updates.
		if ( _pawnState == EPawnState.Dead || ( !bIsPlayer && MovementStatusApplied ) ) {
			_rigidbody.velocity = vZero;
			curSpeed = vZero;
			targetSpeed = vZero;
			slideDirection = vZero;
			return;	
		}
		// Saved before UpdatePawn and movement so that a wall collision can restore it.
		lastPosition = newPos;
		UpdatePawn();
		
		// packetTime advances by deltaTime × SendRate: with a rate of 10 at 60 fps, about 0.167
		// per frame, reaching 1 after one send interval.
		if ( CentralHQ.GameConnectionType == EGameConnection.Online ) {
			packetTime += Time.deltaTime / ( 1f / NetworkHQ.SendRate );
			if ( packetTime > 1f ) packetTime = 1f;
			if (localNetworkIndex == NetworkHQ.NetworkPlayerIndex) {
				UpdateMovementPos();
			} else {
                // The normalized packet delta only gives the heading for animation; the position
                // comes from lerping newPos toward packetPos.
                curSpeed = packetPos - lastPacketPos;
                curSpeed.Normalize();
                newPos.x = Mathf.Lerp(newPos.x, packetPos.x, packetTime);
                newPos.y = Mathf.Lerp(newPos.y, packetPos.y, packetTime);
                newPos.z = transform.position.z;
			}
		} else {
			UpdateMovementPos();
		}
		 
		if ( !bLockMovement ) {
			if ( CentralHQ.IsOnlineGame ) {
				if ( localNetworkIndex == NetworkHQ.NetworkPlayerIndex ){
					_rigidbody.velocity = curSpeed * MovementSpeed * _movementScalar;
				} else {
					// Remote pawns are placed directly and bypass physics velocity.
					GPTransform.position = newPos;
				}
			} else {
				// Frozen players drift at the captured velocity; frozen non-players have already
				// returned above.
				if ( bIsPlayer && _bFrozen ) {
					_rigidbody.velocity = _effectVelocity;
				} else {
					_rigidbody.velocity = curSpeed * MovementSpeed * _movementScalar;
				}
			}
		}
		
		if ( curSpeed.magnitude > 0 && waterHideCount > 0 ) {
			// waterSound acts as a flag, so the loop starts only once while wading.
			if ( waterSound == null ) waterSound = MasterAudio.PlaySound3DAtTransform( "water_walking_loop", transform );
		}

		// Speed above 0.05 selects the run feet state; without aiming the torso gets "walk" or
		// "run" in both branches.
		if ( targetSpeed.magnitude > 0.05f ) {
            feetAnimState = "run";
			if ( !bAiming ) torsoAnim = ( bWalkOnly ) ? "walk" : "run";
		} else {
			feetAnimState = "idle";
			if ( !bAiming ) torsoAnim = ( bWalkOnly ) ? "walk" : "run";
			if ( waterHideCount > 0 ) {
				if ( waterSound != null ) {
					MasterAudio.StopSoundGroupOfTransform( transform, "water_walking_loop" );
					waterSound = null;
				}
			}
		}
		
		if ( !bUsesAnimator ) {
			// Backpedaling means moving against the aim vertically, or against the facing: for
			// example targetSpeed.x = 0.5 while localScale.x is negative. The 0.2 scale thresholds
			// assume _displayScale of at least 0.2.
			if ( (targetSpeed.y <= -0.2f && aimVector.y >= 0.2f) || (aimVector.y <= -0.2f && targetSpeed.y >= 0.2f ) || (GPTransform.localScale.x <= -0.2f && targetSpeed.x >= 0.2f) || (targetSpeed.x <= -0.2f && GPTransform.localScale.x >= 0.2f) ) {
				if (!bFriction)
				{
					bBackPedal = true;
				}
			} else {
				if (bBackPedal) {
					feetAnimState = "run";
				}else{
					if (curSpeed.magnitude >0.05f) {
						feetAnimState = "run";
					}else if (curSpeed.magnitude <= 0.05f){
						feetAnimState = "idle";	
					}
				}
				bBackPedal = false;
			}
			
			// Footsteps and dust need the pawn alive, not parachuting, at speed above 0.2 and not
			// on friction ground.
			if (_pawnState == EPawnState.Alive && !bParachuteStage) {
				if (curSpeed.magnitude > 0.2f && !bFriction) {
					_cloudTimer -= Time.deltaTime * _deltaTimeModifier;
					_footTimer -= Time.deltaTime * _deltaTimeModifier;
					if (_footTimer <= 0) {
						_footTimer = Foottimer;
						// Hidden feet, in grass or water, spawn a theme rustle particle; themes
						// other than Jungle and Coastal spawn none. Visible feet leave a
						// footprint, flash the stomp mark and play a step sound.
						if ( !bTorsoAnimOnly && !feetAnimator.renderer.enabled ) {
							GameObject neWParticle = null;
							switch( CentralHQ.WorldTheme ) {
								case ETheme.Jungle : neWParticle = (GameObject)Instantiate( ParticleManager.ParticleLibrary[ "Skirt_Bush_A" ] );
									break;
								case ETheme.Coastal : neWParticle = (GameObject)Instantiate( ParticleManager.ParticleLibrary[ "Skirt_Water_A" ] );
									break;
							}
							if ( neWParticle != null ) {
								Vector3 vloc = GPTransform.position;
								// Placed at the top of the feet bounds and moved 0.4 toward
								// negative z.
								vloc.y = feetAnimator.renderer.bounds.max.y;
								vloc.z -= 0.4f;
								neWParticle.transform.position = vloc;
							}
						} else {
							_footTimer = Foottimer;
							CloudTrail tempFootCloud = (CloudTrail)Instantiate( _footPrintPrefab, _stompMark.transform.position + new Vector3( 0f, -0.2f, 0f ), Quaternion.identity );
							// The footprint is mirrored when moving left.
							tempFootCloud.transform.localScale = new Vector3( ( curSpeed.x < 0 ) ? -1 : 1, 1, 1 );
							_stompMark.renderer.enabled = true;
							Invoke( "HideStomp", 0.1f );
							MasterAudio.PlaySound3DAtVector3AndForget((bIsPlayer ? "grass" : "enemy" ) + "_walk_left", transform.position, 1f, null, .0f);
						}
					}
					if ( _cloudTimer <= 0 ) {
						_cloudTimer = CloudTimer;
						Instantiate( _cloudPrefab, GPTransform.position, Quaternion.identity );
						
					}
				}
			}	
		}
		
		// Parachuting pawns do not start the animation coroutine.
		if ( bParachuteStage ) {
			return;
		}
		
		// Started once; _animCoroutine stays non-null after the loop ends.
		if ( !bUsesAnimator && _pawnState == EPawnState.Alive ) {
			if ( _animCoroutine == null ) {
				bRunningCheck = true;
				_animCoroutine = StartCoroutine( CheckAnimationUpdates() );
			}
		}
	}
	
	[System.Obsolete]
	private void UpdateMovementPos() {
	}
	
	protected bool _bPoisoned;

    /// <summary>
    /// Depth sort: z = bottom of bounds × 0.05 − 0.05, so a bottom at y = 2 gives 0.05 and y = −4
    /// gives −0.25; lower pawns get smaller z.
    /// </summary>
    void FixedUpdate()
    {
		if ( GPTransform == null ) GPTransform = transform;
		Vector3 vloc = GPTransform.position;
        if (bUsesAnimator || bTorsoAnimOnly) {
            vloc.z = renderer.bounds.min.y * .05f - .05f;
        } else {
            if (feetAnimator != null)
			{
                vloc.z = feetAnimator.renderer.bounds.min.y * .05f - .05f;
            }
        }
		GPTransform.position = vloc;
    }

	public void SetVisible( bool toggle ) {
		feetAnimator.renderer.enabled = toggle;
		skelAnimator.renderer.enabled = toggle;
		
		//Add player pointlight off player
		if ( toggle && IsPlayer) {
			// Player lights are keyed by the hero name from HeroIndex.
			LightingManager.AddLightSource(transform.position, ((ECharacters)HeroIndex).ToString(), transform);
		}
	}
    
	protected bool bShootAnim = false;
	
	[HideInInspector] public int ShotsFired;
	[HideInInspector] public int BodyCount;
	[HideInInspector] public int MeleeCount;
	[HideInInspector] public int PersonalScore;
	[HideInInspector] public int PersonalDeaths;
	[HideInInspector] public int CashCollected;
	[HideInInspector] public int CashStolen;
	
	public tk2dSprite _playerIcon;
	
	protected float _targetShotsFired;
	protected float _targetDamageDealt;
	protected float _targetDamageTaken;
	
	public int ActiveEnemyTargetCount = 0;
	
	protected float _baseHealth;
	protected float _health;
	
	protected float _movementSpeedMax;
	
	protected float _accelerationDelta;
	
	public GameObject DeathHitPrefab;
	
	protected bool bIsPredator;

	#region Effects
	
	private GameObject shockEffect;
	/// <summary>
	/// Handle to the water loop; null means none is playing.
	/// </summary>
	private PlaySoundResult waterSound;
	
	/// <summary>
	/// Only one burn runs at a time; a new ignition while burning is ignored rather than refreshed.
	/// </summary>
	private void Ignite( DamageData damageData ) {
		if ( !_bOnFire ) {
			_bOnFire = true;
			StartCoroutine( FireTreatment( damageData ) );
		}
	}
	
	private void Poison( DamageData damageData ) {
		if ( !_bPoisoned ) {
			_bPoisoned = true;
			StartCoroutine( PoisonTreatment( damageData ) );
		}
	}
	
	/// <summary>
	/// Deals DOTTickCount ticks, one every DOTTickDuration, each with a flash, particle and sound.
	/// With DOTIncreasePerTick, damage grows geometrically: 10 with a scalar of 1.5 gives 10, 15
	/// and 22.5.
	/// </summary>
	protected IEnumerator PoisonTreatment( DamageData dData ) {
		int i = 0;
		AmmoConfig data = CentralHQ.AmmoData[ dData.BulletConfig ];
		float damage = data.DOTDamagePerTick;
		GameObject go = null;
		for ( i = 0; i < data.DOTTickCount && _health > 0; i++ ) {
			if ( !_bGodMode ) {
				// On online clients, continue skips the wait as well, so the remaining ticks pass
				// in one frame and only the host applies damage.
				if ( CentralHQ.IsOnlineGame && !NetworkHQ.IsHost ) continue;
				_health -= damage;
				if ( bIsPlayer ) ChildSetHPBar();
			}
			if ( CheckDeath( dData ) ) {
				// Pushes i past the count to end the loop after death.
				i = data.DOTTickCount + 10;
				_bPoisoned = false;
			} else {
				if ( data.DOTIncreasePerTick ) damage *= data.DOTIncreaseScalar;
				_damageFlashTimer = GameSettings.DamageFeedbackDuration * 0.5f;
				go = ParticleManager.SpawnParticle( "TF_Poisoned" );
				go.transform.position = renderer.bounds.center;
				MasterAudio.PlaySound3DAtVector3AndForget( _damagePrefix, newPos );
				yield return new WaitForSeconds( data.DOTTickDuration );
			}
		}
		// Stops every sound on this transform, not only the damage sounds.
		MasterAudio.StopAllSoundsOfTransform( this.transform );
		_bPoisoned = false;
	}
	
	/// <summary>
	/// Same tick scheme as PoisonTreatment, with a looping "on_fire" sound and removal of the fire
	/// spreader when the burn ends.
	/// </summary>
	protected IEnumerator FireTreatment( DamageData dData ) {
		int i = 0;
		AmmoConfig data = CentralHQ.AmmoData[ dData.BulletConfig ];
		float damage = data.DOTDamagePerTick;
		GameObject go = null;
		MasterAudio.PlaySound3DFollowTransform( "on_fire", transform );
		for ( i = 0; i < data.DOTTickCount && _health > 0; i++ ) {
			if ( !_bGodMode ) {
				if ( CentralHQ.IsOnlineGame && !NetworkHQ.IsHost ) continue;
				_health -= damage;
				if ( bIsPlayer ) ChildSetHPBar();
			}
			if ( CheckDeath( dData ) ) {
				i = data.DOTTickCount + 10;
				_bOnFire = false;
				if ( _fireSpreader != null ) Destroy( _fireSpreader.gameObject );
			} else {
				if ( data.DOTIncreasePerTick ) damage *= data.DOTIncreaseScalar;
				_damageFlashTimer = GameSettings.DamageFeedbackDuration * 0.5f;
				go = ParticleManager.SpawnParticle( "FireballGun_Hit_A" );
				go.transform.position = renderer.bounds.center;
				MasterAudio.PlaySound3DAtVector3AndForget( _damagePrefix, newPos );
				yield return new WaitForSeconds( data.DOTTickDuration );
			}
		}
		MasterAudio.StopAllSoundsOfTransform( this.transform );
		_bOnFire = false;
		if ( _fireSpreader != null ) Destroy( _fireSpreader.gameObject );
	}
	
	/// <summary>
	/// Up to 48 waits of half DamageFeedbackDuration, flashing on odd counts; at 0.2 this gives 4.8
	/// s with 24 flashes. It ends early if _bShocked is cleared, as CheckDeath does.
	/// </summary>
	protected IEnumerator ShockTreatment() {
		shockCounter = 0;
		while ( shockCounter < 3 * 16 && _bShocked ) {
			if ( shockCounter % 2 == 1 ) {
				_damageFlashTimer = 0.5f * ( GameSettings.DamageFeedbackDuration * 0.5f);
				MasterAudio.PlaySound3DAtVector3AndForget( _damagePrefix, newPos );
			}
			yield return new WaitForSeconds( GameSettings.DamageFeedbackDuration * 0.5f );
			shockCounter ++;
		}
		_bShocked = false;
		Destroy( shockEffect );
	}
	
	#endregion
	
	
	protected bool bShooting;
	protected float _flashTimer;
	protected int _flashCount;
	protected string _damagePrefix;
	
	protected bool _bOverwriteDamageColour;
	protected Color _OverwriteDamageColour;
	
	/// <summary>
	/// Invoked 5 s after a Freeze hit; stops the flash, restores animation speed, hides the ice,
	/// and starts another animation loop.
	/// </summary>
	protected void Thaw() {
		_bFrozen = false;
		_bOverwriteDamageColour = true;
		bDamageFlash =false;
		_damageFlashTimer = 0;
		skelAnimator.timeScale = 1f;
		if ( feetAnimator != null )	feetAnimator.timeScale = 1f;
		freezeEffect.gameObject.SetActive( false );
		StartCoroutine( CheckAnimationUpdates() );	
	}
	
	public virtual void ReloadAnim() {
	}
	
	protected bool bReloadPromptActive = false;	
	private bool bObjectiveTile;
	/// <summary>
	/// Must be set before Init; it is the magnitude of both facing scales.
	/// </summary>
	public float _displayScale;

	/// <summary>
	/// Position target: remote online pawns are moved to it, and wall hits restore it from
	/// lastPosition.
	/// </summary>
	[HideInInspector] public Vector3 newPos;

	/// <summary>
	/// Undoes only the modifiers this prop set. Leaving a special tile starts the 0.05 s timer
	/// before the feet reappear.
	/// </summary>
	public void ReleaseConstraints( PropConfig p ) {
		if ( p.bAccuracyMod ) _accuracyScalar = 1;
		if ( p.bSlower ) _movementScalar = 1;
		if ( p.bFriction ) _frictionScalar = 1;
		if ( p.PropName.IndexOf("specialTile") != -1 ) {
			_showFeetTimer = 0.05f;
			bShowFeetTimerActive = true;
		}
	}

	private float _showFeetTimer;
	private bool bShowFeetTimerActive;

	/// <summary>
	/// Prop colliders must carry a Tile. Damaging props hurt without knockback, special tiles hide
	/// the feet, and walls or boundaries stop all motion and return before any modifier is applied.
	/// </summary>
	public void OnFootCollisionEnter(Collider collision)   {
		if ( bParachuteStage ) return;
		if ( collision.gameObject.tag == "Prop" ) {
			_collisionPos = lastPosition;
			PropConfig pConfig = collision.gameObject.GetComponent<Tile>().PropConfig;
			if ( pConfig.bDamager ) {
				DamageData packet = new DamageData( pConfig.DamageDealt, -1, 0.0f, null, GPTransform.position, 0, false );
				TakeEnvironmentDamage( packet, false );
			}
			
			if ( collision.gameObject.name.IndexOf( "special" ) != -1 ) {
				bShowFeetTimerActive = false;
				Tile tempTile = collision.gameObject.GetComponent<Tile>();
				tempTile.RustleGrass(true);
				footHideCount =1;
				tempTile.AddCollider( this );
                if (!bTorsoAnimOnly) feetAnimator.renderer.enabled = false;
			}
			
			
			// On a wall hit, speed and slide are zeroed and newPos falls back to lastPosition.
			bDoCollisionStay = (pConfig != null && pConfig.bWall) || collision.gameObject.tag == "Boundary";
			if ( bDoCollisionStay ) {
				if ( collision.gameObject.tag == "Boundary" ) {
					curSpeed = v2Zero;
					targetSpeed = v2Zero;
					slideDirection = v2Zero;
					newPos = lastPosition;
				}
				if ( collision.gameObject.tag == "Prop" ) {
					pConfig = collision.gameObject.GetComponent<Tile>().PropConfig;
					if ( pConfig.bWall ) {
						curSpeed = v2Zero;
						targetSpeed = v2Zero;
						slideDirection = v2Zero;
						newPos = lastPosition;
					}
				}
				return;
			}
			
			if (pConfig.bAccuracyMod) {
				_accuracyScalar = pConfig.AccuracyModifier;
			}
			
			if (pConfig.bSlower) {
				_movementScalar = pConfig.MovementModifier;
			}
			
			
			if ( pConfig.bFriction ) {
				_frictionScalar = pConfig.FrictionModifier;	
			}
		} else if ( collision.gameObject.tag == "Boundary" ) {
			// Boundaries act as water only in the Jungle theme: named borders slow the pawn to 0.4
			// and hide its feet, and each overlap is counted.
			if ( CentralHQ.WorldTheme != ETheme.Jungle ) return;
			if ( collision.gameObject.name.IndexOf( "tf_tile" ) != -1 || collision.gameObject.name.IndexOf( "outer_tf_border" ) != -1 ) {
				_movementScalar = 0.4f;
                if ( !bTorsoAnimOnly ) feetAnimator.renderer.enabled = false;
				waterHideCount++;
			}
		}
	}
	
	/// <summary>
	/// Leaving the last overlapping water border restores speed, feet and silence; the count is
	/// clamped at 0.
	/// </summary>
	public void OnFootCollisionExit(Collider collision)   {
		if ( bParachuteStage ) return;
		if ( collision.gameObject.tag == "Prop" ) {
			PropConfig pConfig = collision.gameObject.GetComponent<Tile>().PropConfig;
			collision.gameObject.GetComponent<Tile>().RemoveCollider( this );
			ReleaseConstraints( pConfig );
		} else if ( collision.gameObject.tag == "Boundary" ) {
			if ( CentralHQ.WorldTheme != ETheme.Jungle ) return;
			if ( collision.gameObject.name.IndexOf( "tf_tile" ) != -1 || collision.gameObject.name.IndexOf( "outer_tf_border" ) != -1 ) {
				waterHideCount--;
				if ( waterHideCount <= 0 ) {
					waterHideCount = 0;
					MasterAudio.StopSoundGroupOfTransform( transform, "water_walking_loop" );
					waterSound = null;
					_movementScalar = 1;
					feetAnimator.renderer.enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Stops the water loop so it cannot outlive the pawn.
	/// </summary>
	private void OnDestroy() {
		MasterAudio.StopSoundGroupOfTransform( transform, "water_walking_loop" );
	}

	/// <summary>
	/// isCash forces cash, and a non-cash forceType forces that type; otherwise the pickup picks
	/// its own type. Online hosts send position, spread, type and ID so clients spawn a matching
	/// pickup.
	/// </summary>
	protected void DropPickup( bool isCash, bool bSpread = false, EPickupType forceType = EPickupType.PickupCash ) {
		Pickup pu = GameDirector.PickupPool.RequestObject();
		pu.transform.position = GPTransform.position;
		if ( isCash ) {	//forced cash
			pu.InitialisePickup( EPickupType.PickupCash, 3.0f );
		} else {
			if ( forceType != EPickupType.PickupCash ) {
				pu.InitialisePickup( forceType, 3.0f );
			} else {
				pu.InitPickup();
			}
		}
		
		if ( bSpread ) {
			pu.SpreadMeLikeYouSpreadButter();
		}
		
		if ( NetworkHQ.IsHost && CentralHQ.GameConnectionType == EGameConnection.Online ) {
			NetworkHQ.instance.SendToClients( EGameplayPacketType.PowerupSpawned, new object[] { 
				pu.transform.position.x, pu.transform.position.y, pu.transform.position.z,
				pu._spreadVector.x, pu._spreadVector.y, (int)pu._myPickupType, pu.UniqueID
			} );
		}
	}

	void CanDropCash() {
		bCanDropCash = true;	
	}
	
	
	/// <summary>
	/// Same mapping as GetAimDirection, applied to the vector toward origin with y negated.
	/// </summary>
	protected float CalcKnockbackDir( Vector3 origin ) {
		Vector3 dir = origin - GPTransform.position;
		dir.Normalize();
		dir.y = -dir.y;
		float rotation = Mathf.Atan2( dir.y, dir.x );
		rotation *= Mathf.Rad2Deg;
		rotation += 180f;
		rotation /= 45;
		rotation -= 2;
		if ( rotation < 0 ) rotation += 8;
		rotation += 0.5f;
		
		return rotation;
	}
	
	protected virtual void ChildSetHPBar() {
		
	}

	public void TakeEnvironmentDamage( DamageData damageData ) {
		TakeEnvironmentDamage(damageData, true);
	}

	/// <summary>
	/// The argument is ignored, so only the flash and sound play, with no status effects.
	/// </summary>
	public void DamageEffectIgnorePass(DamageData damageData = null) {
		DamageEffect( null );
	}

	protected virtual void ChildRemoveArmour() {
		
	}
	
	protected virtual void DisableInteracts() {
		
	}
	
	/// <summary>
	/// Every call flashes for 0.05 s and plays the hit sound. Status effects need data with a
	/// bullet config and a pawn that is not a chopper, and several behaviours can apply from one
	/// hit.
	/// </summary>
	public void DamageEffect( DamageData damageData = null ) {
		bDamageFlash = true;
		_damageFlashTimer = 0.05f;
		_renderer.material.SetFloat("_FlashStrength", 1);
		if (!IsChopper)
		{
			_renderer.material.SetFloat("_OverwriteColor", 1);
		}
		MasterAudio.PlaySound3DAtVector3AndForget(_damagePrefix, GPTransform.position);
		if ( damageData != null && !IsChopper && damageData.BulletConfig != -1 ) {
			AmmoConfig localAmmoConfig = CentralHQ.AmmoData[damageData.BulletConfig];
			// Freeze lasts 5 s: it stops both animations, keeps the current velocity for player
			// drift, and schedules Thaw; each further Freeze hit schedules another Thaw.
			if ( localAmmoConfig.ContainsBehaviour(EAmmoBehaviour.Freeze) ) {
				GameObject newPar = ParticleManager.SpawnParticle("IceBall_Hit_A");
				newPar.transform.position = damageData.DamagePosition;
				_bFrozen = true;
				_damageFlashTimer = 5;
				_bOverwriteDamageColour = true;
				_OverwriteDamageColour = new Color( 0.686f, 0.996f, 0.992f, 0.6f );
				_effectVelocity = _rigidbody.velocity;
				SetAnimTimescale(0f);
				freezeEffect.gameObject.SetActive(true);
				startPos = newPos;
				_frozenTimer = 5;
				Invoke("Thaw", 5f);
				bDamageFlash = true;
				if (bIsPlayer) {
					DisableInteracts();
				}
			}
			// Spawns a spreader that carries the beam on from this pawn, marked as the affected
			// target.
			if ( localAmmoConfig.ContainsBehaviour(EAmmoBehaviour.DisperseBeam) && !IsChopper ) {
				GameObject newPar = ParticleManager.SpawnParticle("NeutronBall_Hit_A");
				newPar.transform.position = damageData.DamagePosition;
				newPar = ResourcesManager.RequestAndCreatePrefab( "BeamSpreader" );
				newPar.transform.position = GPTransform.position;
				damageData.AffectedTarget = this;
				newPar.SendMessage("SetupSpreader", damageData);
			}
			// Only non-players slow down: movement locks and the scalar slows their timers, until
			// HandleDurationTimer restores them.
			if ( localAmmoConfig.ContainsBehaviour( EAmmoBehaviour.SlowTime ) && !bIsPlayer ) {
				_bTimeSlowed = true;
				bLockMovement = true;
				_deltaTimeModifier = localAmmoConfig.EffectScalar;
				_timeSlowDuration= localAmmoConfig.EffectDuration;
				skelAnimator.timeScale = _deltaTimeModifier;
				_damageFlashTimer = localAmmoConfig.EffectDuration;
				_bOverwriteDamageColour = true;
				_OverwriteDamageColour = new Color( 0.0f, 0.5f, 0.0f, 0.6f );
				if ( !bTorsoAnimOnly ) feetAnimator.timeScale = _deltaTimeModifier;
				// Only one ghost beam exists per pawn.
				if ( _slowEffect == null ) {
					BeamEffect beam = (BeamEffect)Instantiate( Resources.Load( "Prefabs/Combat/Effects/Beam", typeof( BeamEffect ) ) );
					beam.SetupGhostBeam( damageData.DamagePosition, this, localAmmoConfig.EffectDuration );
					_slowEffect = beam.gameObject;
				}
				StartCoroutine( HandleDurationTimer() );
			}
			if (localAmmoConfig.ContainsBehaviour(EAmmoBehaviour.Ignite) && !IsChopper)	{
				GameObject newPar = ParticleManager.SpawnParticle("FireballGun_Hit_A");
				newPar.transform.position = damageData.DamagePosition;
				Ignite(damageData);
			}
			if (localAmmoConfig.ContainsBehaviour(EAmmoBehaviour.Poison) && !IsChopper)	{
				GameObject newPar = ParticleManager.SpawnParticle("TF_Poisoned");
				newPar.transform.position = damageData.DamagePosition;
				Poison(damageData);
			}
			if (localAmmoConfig.ContainsBehaviour(EAmmoBehaviour.Electricity) && !IsChopper) {
				GameObject newPar = ParticleManager.SpawnParticle("ElectricGun_Hit_A");
				newPar.transform.position = damageData.DamagePosition;
				// A shock already running is not restarted.
				if (!_bShocked) {
					shockEffect = ParticleManager.SpawnParticle("ElectricGun_Hit_A");
					shockEffect.transform.parent = transform;
					shockEffect.transform.localPosition = vZero;
					_bShocked = true;
					_bOverwriteDamageColour = true;
					_OverwriteDamageColour = new Color( 1f, 1f, 0.611f, 0.25f );
					shockCounter = 0;
					StartCoroutine( ShockTreatment() );
				}
			}
			// Forces firing for 3 s through the Update jam check.
			if (localAmmoConfig.ContainsBehaviour(EAmmoBehaviour.WeaponTriggerJam) && !IsChopper) {
				_bWeaponJammed = true;
				_weaponJamState = EWeaponJamState.Firing;
				_weaponJamTimer = 3;
				Invoke("UnlockJam", 3.0f);
			}
		}
	}

	private int shockCounter = 0;

	/// <summary>
	/// Sets the torso animation speed to 0 for the whole slow, overriding the scalar set in
	/// DamageEffect. It counts down only unpaused time, then restores speed, movement and colour.
	/// </summary>
	private IEnumerator HandleDurationTimer() {
		skelAnimator.timeScale = 0;
		while( _timeSlowDuration > 0 ) {
			if ( !GameDirector.GamePaused ) _timeSlowDuration -= Time.deltaTime;
			yield return 0;
		}
		Destroy( _slowEffect );
		bLockMovement = false;
		_deltaTimeModifier = 1;
		skelAnimator.timeScale = 1;
		_bOverwriteDamageColour = false;
		// A negative timer stops the flash branch in Update.
		_damageFlashTimer = -0.1f;
		_renderer.material.SetVector( "_MainColour", new Vector4( 1, 1, 1, 1 ) );
		if ( !bTorsoAnimOnly ) feetAnimator.timeScale = 1;
	}
	
	private void UnlockJam() {
		_bWeaponJammed = false;	
	}
	
	protected void PlaySound( string sound ) {
		MasterAudio.PlaySound3DAtVector3AndForget( sound, GPTransform.position );
	}

	//damages
	protected Vector3 _collisionPos;
	
	protected EPawnState _pawnState;

	protected int _controllerIndex;
    
	protected int _characterIndex;
	
	protected Coroutine _animCoroutine;
	
	/// <summary>
	/// Skipped during parachuting or conversations. Damage resolves against the other side, by
	/// traitor flag in DoubleCross, or always in FreeForAll and from bosses. Scoring hits steal
	/// cash first, and without friendly fire that hit deals no damage.
	/// </summary>
	protected virtual void TakeDamage( DamageData damageData ) {
		if ( bParachuteStage || GameDirector.ConvManager.bPlayingConversation ) return;
		if ( bIsPlayer && CentralHQ.WorldStage == EWorldStage.StageOne ) {
			GameSettings.Achievements.bTrackingForCheevo12Healing = true;
		}
		bool bResolve;
		bool bScore;
		AmmoConfig bulletConfig = damageData.BulletConfig != -1 ? CentralHQ.AmmoData[damageData.BulletConfig] : null;
		bScore = false;
		if ( damageData.IsBoss ) {
			bResolve = true;
		} else {
			// Hits with no instigator, or between a player and a non-player, resolve.
			bResolve = ( damageData.DamageInstigator == null || bIsPlayer != damageData.DamageInstigator.bIsPlayer );
			if ( GameDirector.DoubleCrossMode && damageData.DamageInstigator != null ) {
				bResolve = ( IsTraitor != damageData.DamageInstigator.IsTraitor );
				bScore = bResolve;
			}
			
			if ( GameDirector.FreeForAllMode ) {
				bResolve = true;
				bScore = bResolve;
			}
			
			if ( damageData.DamageInstigator && bIsPlayer && damageData.DamageInstigator.bIsPlayer ) {
				// Truncated to int: 25 × 0.5 gives 12.
				damageData.Damage = (int)( damageData.Damage * bulletConfig.PlayerDamageScalar );
				if ( CentralHQ.AmmoData[ damageData.BulletConfig ].BulletName == "Melee" ) {
					bScore = true;
					damageData.DamageInstigator.MeleeCashCount++;
				}
			}
		}

		//Cash stealing try
		if ( _pawnState == EPawnState.Alive ) {
			if ( bScore && bCanDropCash ) {
				if ( CashCollected > 0 ) {
					bCanDropCash = false;
					// Thirty percent of cash, rounded to the nearest 200: 1000 gives (300 + 100) /
					// 200 × 200 = 400, two pickups; 250 gives 0. The amount is not capped by
					// CashCollected.
					int amount = ( ( (int)( CashCollected * 0.3f ) + 100 ) / 200 ) * 200;
					if ( GameDirector.FriendlyFireEnabled ) {
						bCanDropCash = true;	
						amount = 200;
					}
					CashCollected -= amount;
					GameSettings.CashTotal -= amount;
					for( int i = 0; i < amount / 200; i++ ) {
						DropPickup( true, false, EPickupType.PickupCash );
					}
					
					if ( !GameDirector.FriendlyFireEnabled ) {
						float knockDir = CalcKnockbackDir( damageData.DamagePosition );
						Knockback( 2.0f, ( damageData.DamagePosition - GPTransform.position ).normalized );
					}
					MasterAudio.PlaySound3DAtTransformAndForget( "player_hit", transform );
					GameDirector.instance.PlayerUI[ ActiveIndex ].SetCash( CashCollected );
					if ( CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost ) {
						NetworkHQ.instance.SendToClients( EGameplayPacketType.CashUpdate, new object[] {ActiveIndex, CashCollected});
					}
					Invoke( "CanDropCash", 0.75f );
					
					if ( !GameDirector.FriendlyFireEnabled ) return;
				}
			}
		}
		
		if ( _pawnState == EPawnState.Alive && bResolve ) {
			// Frozen damage doubles and critical damage doubles again: 10 becomes 20, then 40 as
			// health loss.
			if ( _bFrozen ) damageData.Damage *= 2;
			DamageEffect( damageData );
			if ( damageData.BulletConfig != -1 ) {
				if ( CentralHQ.AmmoData[ damageData.BulletConfig ].BulletName == "Melee" ) 
				{
					MasterAudio.PlaySound3DAtVector3AndForget( "melee_hit", newPos );
				}
			}
			// God mode returns here, after the hit effects have played.
			if ( _bGodMode ) return;
			if ( damageData.CriticalShot ) {
				_health -= damageData.Damage * 2;
				MasterAudio.PlaySound3DAtVector3AndForget( "critical_hit", GPTransform.position );
			} else {
				_health -= damageData.Damage;
			}
			
			if ( damageData.DamageInstigator && !damageData.IsBoss && damageData.DamageInstigator.bIsPlayer ) {
				GameStats.UpdateStatistic( EGameStat.Weapon, damageData.WeaponEnum, EWeaponStat.ShotsHit, 1 );
				( (PlayerController)damageData.DamageInstigator ).UpdateComboEndTimer();
			}
			
			_armourRechargeTime = 0;
			if ( _bWearsArmour && _armourValue > 0 ) {
				if ( _health < _baseHealth * 0.5f ) {
					ChildRemoveArmour();	
				}	
			}
			
			// Blood plays only when the pawn survives the hit.
			if ( !CheckDeath( damageData ) ) {
				if ( IsPredator ) {
					Instantiate( ParticleManager.ParticleLibrary[ "AlienBlood_Hit_A" ], damageData.DamagePosition, Quaternion.identity );
				} else {
					if ( !IsChopper ) {
						Instantiate( ParticleManager.ParticleLibrary[ "EnemyBlood_Hit_A" ], damageData.DamagePosition, Quaternion.identity );
					} else {
						Instantiate( ParticleManager.ParticleLibrary[ "Sparks_Source" ], damageData.DamagePosition, Quaternion.identity );
					}
				}
			}
		}
	}
	
	protected virtual void TakePureDamage( float damageDealt ) {
	}
	
	public virtual int AddScore( int score, bool bWasKill = true ) {
		return 0;
	}
	
	/// <summary>
	/// Knockback of 3 pushes away from the source, since Knockback subtracts the direction. God
	/// mode returns after knockback. Kills by non-player instigators feed the team score and
	/// UnassignedScore; kills with no instigator score nothing. CheckDeath is not called here.
	/// </summary>
	public virtual void TakeEnvironmentDamage( DamageData damageData, bool bKnockback = true ) {
		if ( bKnockback ) {
			float val = CalcKnockbackDir( damageData.DamagePosition );
			Knockback( 3.0f, ( damageData.DamagePosition - GPTransform.position ).normalized );
		}
		if ( _bGodMode ) return;
		if ( _pawnState == EPawnState.Alive ) {
			DamageEffect( damageData );
			MasterAudio.PlaySound3DAtVector3AndForget( _damagePrefix, newPos );
			_health -= damageData.Damage;
			if ( bIsPlayer ) ChildSetHPBar();
			if ( _bWearsArmour && _armourValue > 0 ) {
				if ( _health < _baseHealth * 0.5f ) ChildRemoveArmour();	
			}
			if ( _health <= 0 ) {
				_pawnState = EPawnState.Dying;
				if ( !bIsPlayer && damageData.DamageInstigator != null && !damageData.DamageInstigator.IsPlayer ) {
					GameDirector.instance.AddScore( (int)PointValue * ( ( IsChampion ) ? 2 : 1 ) );
					CentralHQ.UnassignedScore += (int)PointValue;
				} else if ( damageData.DamageInstigator != null ) {
					float val = ( PointValue * ( ( IsChampion ) ? 2 : 1 ) );
					int actualScore = damageData.DamageInstigator.AddScore( (int)val, true );
	                _comboScore = actualScore;
					ScoreFloater floater = GameDirector.ScoreFloaterPoolManager.RequestObject();
					floater.ActivateFloater( actualScore.ToString(), GPTransform.position - new Vector3( 0, 0, 4 ) );
					GameDirector.instance.AddScore( actualScore );
				}
				StartDeathSequence( false );
			}
		}
	}

	/// <summary>
	/// Reached with health at 0 or below: the pawn becomes Dying and its shock is cleared.
	/// Player-caused kills update Steam stats and achievements, the killer's weapon kills and
	/// score, and a floater. It starts the death sequence and returns true.
	/// </summary>
	private bool CheckDeath( DamageData damageData ) {
		if ( _health <= 0 ) {
			if ( IsPlayer ) {
				GameSettings.Achievements.bTrackingForCheevo12Healing = false;	
			}
			_bShocked = false;
			_pawnState = EPawnState.Dying;
			if ( damageData.IsPlayer) {
				GameSettings.Achievements.achievement6KillCount++;	
				int killCount = GameSettings.Achievements.achievement6KillCount;
				ManagedSteam.Steam.Instance.Stats.SetStat("TF_Total_Kills", killCount);
				// Progress is reported at each 500th kill, or each 25th in debug mode: 500
				// reports, 499 does not.
				if ( ( GameSettings.DebugMode && ( killCount % 25 == 0 ) ) || killCount % 500 == 0 ) {
					ManagedSteam.Steam.Instance.Stats.IndicateAchievementProgress("NEW_ACHIEVEMENT_1_6", (uint)killCount, AchievementDefs.kWhatDayKillCount);	
				}
				if ( !GameSettings.Achievements.bTwoSecondsPassed && !GameSettings.Achievements.GetAchievement(eAchievementID.KNOCK_KNOCK)) {
					
					GameSettings.Achievements.SetAchievement(eAchievementID.KNOCK_KNOCK);
				}
				if (damageData.DamageInstigator.HeroIndex == (int)ECharacters.BionicCop) {
					GameSettings.Achievements.achievement18BionicKillCount++;
					killCount = GameSettings.Achievements.achievement18BionicKillCount;
					if ( ( GameSettings.DebugMode && ( killCount % 25 == 0 ) ) || killCount % 500 == 0 ) {
						ManagedSteam.Steam.Instance.Stats.IndicateAchievementProgress("NEW_ACHIEVEMENT_1_18",  (uint)killCount, AchievementDefs.kBionicKillsWithoutDying);	
					}
				}
				damageData.DamageInstigator.UpdateWeaponKillCount(damageData);
				float val = ( PointValue * ( ( IsChampion ) ? 2 : 1 ) );
				int actualScore = damageData.DamageInstigator.AddScore( (int)val, true );
                _comboScore = actualScore;
				ScoreFloater floater = GameDirector.ScoreFloaterPoolManager.RequestObject();
                floater.ActivateFloater(actualScore.ToString() , GPTransform.position - new Vector3(0, 0, 4));
				GameDirector.instance.AddScore( actualScore );
				if ( damageData.IsMelee ) {
					damageData.DamageInstigator.MeleeCount++;
				}
				if ( damageData.WeaponSet ) {
					GameStats.UpdateStatistic( EGameStat.Weapon, damageData.WeaponEnum, EWeaponStat.KillCount, 1 );
				}
			} else if ( damageData.DamageInstigator && CentralHQ.WorldTheme == ETheme.Gameshow &&  damageData.DamageInstigator.ActiveWeapon.IsSpecialWeapon ) {
				GameSettings.Achievements.achievement16KillSpecialKills++;
			}
			StartDeathSequence( false );
			return true;
		}
		return false;
	}

	private void UpdateScoreUI() {
		GameDirector.instance.PlayerUI[ ActiveIndex ].SetPoints( PersonalScore );	
	}
	
	protected bool bParachuteFailed = false;
	protected bool bParachuteStage = false;

	public virtual void StartDeathSequence( bool bFromNetwork = false ) {
		StartCoroutine( IDeathRoutine( bFromNetwork ) );
	}

	/// <summary>
	/// Switches both skeletons to the side asset, index 1, waiting a frame after each swap, then
	/// loops "flinch".
	/// </summary>
	private IEnumerator IDeathRoutine( bool bFromNetwork ) { 
		skelAnimator.skeletonDataAsset = DirectionAnimations[ 1 ];
		yield return null;
		skelAnimator.state.SetAnimation( 0, "flinch", true );
		if ( !bTorsoAnimOnly ) {
			feetAnimator.skeletonDataAsset = FeetAnimations[ 1 ];
			yield return null;
			feetAnimator.state.SetAnimation( 0, "flinch", true );
		}

	}
	
	/// <summary>
	/// Unity runs this before the first Update; _rigidbody is null until then.
	/// </summary>
	private void Start() {
		normalShader = Shader.Find( "tangoFiesta/NormalShader" );
		damageShader = Shader.Find( "tangoFiesta/DamageShader" );
		combatState = "aim";
		_rigidbody = GetComponent<Rigidbody>();
	}

	private void HideKnockback() {
		_knockBackBase.renderer.enabled = false;	
	}

	/// <summary>
	/// Subtracts direction, so a source to the right, direction (1, 0), pushes curSpeed.x by
	/// −knockBack.
	/// </summary>
	public virtual void Knockback( float knockBack, Vector3 direction ) {
		if ( knockBack == 0 ) return;
		curSpeed.x -= direction.x * knockBack;
		curSpeed.y -= direction.y * knockBack;
	}

	/// <summary>
	/// impulseDir 3 gives x −= k and y += k; values outside 0–7 do nothing.
	/// </summary>
	public virtual void Knockback( float knockBack, int impulseDir = 0 ) {
		if ( knockBack == 0 ) return;
		switch( impulseDir ) {
		case 0 : //n
			curSpeed.y -= knockBack;
			break;
		case 1 : //ne
			curSpeed.x -= knockBack;
			curSpeed.y -= knockBack;
			break;
		case 2 : //e
			curSpeed.x -= knockBack;
			break;
		case 3 : //se
			curSpeed.x -= knockBack;
			curSpeed.y += knockBack;
			break;
		case 4 : //s
			curSpeed.y += knockBack;
			break;
		case 5 : //sw
			curSpeed.x += knockBack;
			curSpeed.y += knockBack;
			break;
		case 6 : //w
			curSpeed.x += knockBack;
			break;
		case 7 : // nw
			curSpeed.x += knockBack;
			curSpeed.y -= knockBack;
			break;
		}
	}
	
	public virtual bool CriticalShot() { return false; }

	protected float GetAimDirection( Vector2 input ) {
		return GetAimDirection( input.x, input.y );
	}

	/// <summary>
	/// Maps a vector to the eight directions: (1, 0) gives 2.5, so index 2; (0, 1) gives 4.5; (0,
	/// −1) gives 0.5; (−1, 0) gives 6.5. Near −100° it gives about 8.28, so index 8.
	/// </summary>
	protected float GetAimDirection( float x, float y ) {		
		float rotation = Mathf.Atan2( y, x );
		rotation *= Mathf.Rad2Deg;
		rotation += 180f;
		rotation /= 45;
		rotation -= 2;
		if ( rotation < 0 ) rotation += 8;
		rotation += 0.5f;
		return rotation;
	}

	/// <summary>
	/// Negates y before the same mapping, so a target straight above gives 0.5, index 0, and one to
	/// the right gives index 2.
	/// </summary>
	protected void GetAimDirection( GamePawn target ) {
		Vector3 dir = target.transform.position - GPTransform.position;
		dir.Normalize();
		aimVector.x = dir.x;
		aimVector.y = dir.y;
		spriteAimDirection = Mathf.Atan2( -dir.y, dir.x );
		spriteAimDirection *= Mathf.Rad2Deg;
		spriteAimDirection += 180f;
		spriteAimDirection /= 45;
		spriteAimDirection -= 2;
		if ( spriteAimDirection < 0 ) spriteAimDirection += 8;
		spriteAimDirection += 0.5f;
		spriteDirectionIndex = spriteAimDirection;
	}

	/// <summary>
	/// A melee weapon on "shoot" only swipes and does not count a shot. Otherwise it lights the
	/// muzzle, switches combatState, waits for the animation, and refreshes direction and tracking.
	/// </summary>
	public virtual void MuzzleFlash( string state = "shoot" ) {
		
		
		if ( _activeWeapon.IsMeleeWeapon && state == "shoot" ){ MeleeSwipe(); return; }
		
		LightingManager.AddLightSource(_activeWeapon.muzzleLocation.position, _activeWeapon.WeaponEnumGroup.ToString().Trim(), null);
		bAppendAnim = false;
		combatState = state;
		bWaitForShootingAnimComplete = true;
		int dir = (int)spriteDirectionIndex;
		dir %=8;
		if ( dir >= 8 ) {
			dir -= 8;
		}
		SetDirectionData( dir, state );
		if ( bIsPlayer ) {
			_primaryWeapon.InitialiseTracking( skelAnimator, _boneToTrack, dir, false );
			_secondaryWeapon.InitialiseTracking( skelAnimator, _boneToTrack, dir, false );
		} else {
			_activeWeapon.InitialiseTracking( skelAnimator, _boneToTrack, dir, false );
		}
		
		ShotsFired++;
	}
	
	/// <summary>
	/// Folds mirrored pairs onto one suffix: 1 and 7 give 1, 2 and 6 give 2, 3 and 5 give 3; 0 and
	/// 4 default to 2, though callers add no suffix for them.
	/// </summary>
	protected int CalcDir( int dir ) {
		switch( dir ) {
			case 1 :
			case 7 :
			return 1;
			
			case 2 :
			case 6 :
			return 2;
			
			case 3 :
			case 5 : 
			return 3;
			
			default :
			return 2;
		}
	}

    private void HideMuzzleFlash() {
        _muzzleFlash.gameObject.SetActive(false);
    }

    /// <summary>
    /// Subclass hook called once per active frame, before movement is applied.
    /// </summary>
    protected virtual void UpdatePawn() { }
	
	protected Vector3 _leftScale;
	protected Vector3 _rightScale;
	/// <summary>
	/// Lets the torso name be rebuilt even while the weapon still reports reloading; it is cleared
	/// once used.
	/// </summary>
	protected bool _bFinishedReload;
}
