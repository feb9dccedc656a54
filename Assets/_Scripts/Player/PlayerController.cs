/*
 * Runs a player-controlled pawn. ApplyConfig loads the hero's stats, animation assets, weapons and
 * UI and must come first, because UpdatePawn returns while no hero is set. Each frame UpdatePawn
 * ticks the radio timer, damage over time, weapons and combo. For players on this machine only, it
 * then reads Rewired input for movement, sprint stamina, firing and button actions, which DoAction
 * relays over the network before running them. Death moves the pawn from Alive to Dying, where
 * teammates can revive it within a window, and then to Dead, where Die settles the round's
 * outcome; online, the host decides these and sends packets to clients.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Rewired;

[RequireComponent(typeof(Rigidbody))]
public class PlayerController : GamePawn {
	public float Acceleration = 10f;
	public float SprintSpeedScalar = 1.5f;
	public float StaminaDrain = 0.5f;
	public float StaminaRecharge = 0.25f;
	public float ComboDuration = 3f;
	public int MaxComboMultiplier = 8;
	public float ReviveWindow = 10f;
	public float ReviveTime = 2f;
	public float ReviveDistance = 1.5f;
	public float YatchaDamage = 5f;
	public float YatchaTickTime = 0.5f;
	public int MaxGrenades = 3;

	private HeroConfig _hero;
	private Weapon _thrownWeapon;
	private int _grenadeCount;
	private float _stamina = 1f;
	private int _comboCount;
	private float _comboTimer;
	private Tile _radioTile;
	private float _radioTimer;
	private bool _bRadioInUse;
	private float _reviveTimer;
	private float _reviveProgress;
	/// <summary>
	/// Players reported as reviving this one; on the host any entry keeps revive progress running,
	/// and Restore clears the list.
	/// </summary>
	private List<PlayerController> _networkRevivers = new List<PlayerController>();
	private bool _bYatchaDOT;
	private float _yatchaTimer;
	/// <summary>
	/// The reviving state a client last sent to the host, so that only changes are sent.
	/// </summary>
	private bool _bReviveReported;

	public int ControllerIndex {
		get { return _controllerIndex; }
	}

	public bool IsLocalPlayer {
		// Offline every player is local; online only the one whose network index matches this
		// machine's.
		get { return !CentralHQ.IsOnlineGame || localNetworkIndex == NetworkHQ.NetworkPlayerIndex; }
	}

	public float PickupRadius {
		// Pickup uses this radius and the speed below to pull pickups; the fixed values apply
		// until ApplyConfig sets a hero.
		get { return ( _hero != null ) ? _hero.PickupCollectionRadius : 1.28f; }
	}

	public float PickupSpeed {
		get { return ( _hero != null ) ? _hero.PickupCollectionSpeed : 8f; }
	}

	public PlayerController Reviver {
		get { return this; }
	}

	public override bool IsSprinting {
		get { return bSprinting; }
	}

	public override float RunAndGunMod {
		// Hero values of zero or less fall back to 3 here and to 1 in ReloadScalar.
		get { return ( _hero != null && _hero.RunAndGunModifier > 0 ) ? _hero.RunAndGunModifier : 3f; }
	}

	public override float ReloadScalar {
		get { return ( _hero != null && _hero.ReloadSpeedModifier > 0 ) ? _hero.ReloadSpeedModifier : 1f; }
	}

	private PlayerUIHandler UI {
		get {
			// Returns null when the director, its UI array or a slot for ActiveIndex is missing;
			// callers check for null.
			if ( GameDirector.instance == null || GameDirector.instance.PlayerUI == null || ActiveIndex >= GameDirector.instance.PlayerUI.Length ) return null;
			return GameDirector.instance.PlayerUI[ ActiveIndex ];
		}
	}

	public void SetController( int controllerIndex, int networkIndex = -1 ) {
		_controllerIndex = controllerIndex;
		// A negative network index falls back to the controller index, so SetController(1) gives
		// network index 1 and UniqueID "1".
		localNetworkIndex = ( networkIndex >= 0 ) ? networkIndex : controllerIndex;
		bIsPlayer = true;
		UniqueID = localNetworkIndex.ToString();
		gameObject.tag = "Player";
		if ( GameDirector.PlayerList != null ) GameDirector.RegisterPlayerController( this, ActiveIndex );
	}

	public void ApplyConfig( int character, int[] weapons, bool bWorkshop, bool bNetworkSpawn = false, string workshopID = "" ) {
		int heroIndex = character;
		CommunityItem item = null;
		// A workshop ID takes precedence. Otherwise a workshop character above 5 maps to community
		// item character minus 6, so 7 gives item 1. The item's base character then replaces the
		// hero index, and any index above 5 becomes 0 before the HeroBarracks lookup.
		if ( workshopID != null && workshopID.Length > 0 ) {
			item = ResourcesManager.RequestTexturesForWorkshop( workshopID );
		} else if ( bWorkshop && character > 5 ) {
			item = ResourcesManager.RequestCommunityItem( character - 6 );
		}
		if ( item != null ) heroIndex = (int)item.CharacterBase;
		if ( heroIndex > 5 ) heroIndex = 0;
		HeroIndex = heroIndex;
		_characterIndex = character;
		_hero = CentralHQ.HeroBarracks[ heroIndex ];

		// Set only while still zero, so calling ApplyConfig again keeps the first scale.
		if ( _displayScale == 0 ) _displayScale = ( _hero.SpriteScale > 0 ) ? _hero.SpriteScale : 1f;
		_health = _hero.BaseHealth;
		Init();
		MovementSpeed = _hero.BaseMaxSpeed;
		BaseMaxSpeed = _hero.BaseMaxSpeed;
		BackPedallingModifier = _hero.BackPedallingModifier;
		_meleeSoundPrefix = _hero.SoundGroupPrefix.Trim();
		_damagePrefix = _meleeSoundPrefix + "_take_damage";
		_pawnState = EPawnState.Alive;

		SkeletonDataAsset[] assets = ResourcesManager.RequestDataAssetsForHero( heroIndex );
		_initialSkinName = _hero.AnimationPrefix.Trim();
		// The loaded assets are read as three body sets followed by three feet sets (entries 0–2
		// and 3–5), and the third of each is used first.
		if ( DirectionAnimations == null || DirectionAnimations.Length < 3 ) DirectionAnimations = new SkeletonDataAsset[ 3 ];
		if ( FeetAnimations == null || FeetAnimations.Length < 3 ) FeetAnimations = new SkeletonDataAsset[ 3 ];
		if ( assets != null && skelAnimator != null ) {
			for ( int i = 0; i < 3; i++ ) {
				DirectionAnimations[ i ] = assets[ i ];
				FeetAnimations[ i ] = assets[ i + 3 ];
			}
			skelAnimator.initialSkinName = _initialSkinName;
			feetAnimator.initialSkinName = _initialSkinName;
			skelAnimator.skeletonDataAsset = DirectionAnimations[ 2 ];
			feetAnimator.skeletonDataAsset = FeetAnimations[ 2 ];
			skelAnimator.Initialize();
		}

		// The weapons array must hold at least three indices, for primary, secondary and thrown;
		// the melee weapon comes from the hero.
		_primaryWeapon = CreateWeapon( weapons[ 0 ] );
		_secondaryWeapon = CreateWeapon( weapons[ 1 ] );
		_thrownWeapon = CreateWeapon( weapons[ 2 ] );
		_meleeWeapon = CentralHQ.FindWeaponByIndex( _hero.MeleeWeaponIndex );
		SetupWeapon( _meleeWeapon );
		_activeWeapon = _primaryWeapon;
		currentWeaponSlot = 0;
		_activeWeapon.OnWeaponActivated();
		_grenadeCount = MaxGrenades;

		PlayerUIHandler ui = UI;
		if ( ui != null ) {
			ui.SetProfilePic( character );
			ui.ResetGrenadeDisplay();
			ui.SetHPWidth( 1f );
			ui.SetStaminaWidth( 1f );
			ui.SetCash( CashCollected );
			ui.SetPoints( PersonalScore );
		}
		UpdateWeaponUI();
	}

	private Weapon CreateWeapon( int weaponIndex ) {
		// The prefab is found by the EWeapons member name of the index, so that name must match a
		// prefab in this folder.
		Weapon prefab = (Weapon)Resources.Load( "Prefabs/Combat/Weapons/PlayerWeapons/" + ( (EWeapons)weaponIndex ).ToString(), typeof( Weapon ) );
		Weapon weapon = (Weapon)Instantiate( prefab );
		SetupWeapon( weapon );
		return weapon;
	}

	private void SetupWeapon( Weapon weapon ) {
		// Parents the weapon to the pawn at its origin, binds it to this owner and ties it to the
		// tracked bone.
		weapon.transform.parent = transform;
		weapon.transform.localPosition = Vector3.zero;
		weapon.Init( this, (int)weapon.ConfigID, -1 );
		weapon.InitialiseTracking( skelAnimator, _boneToTrack, AimDirection, false );
	}

	public void DisplayMPIcon() {
		if ( _playerIcon == null ) return;
		_playerIcon.gameObject.SetActive( true );
		_playerIcon.SetSprite( "P" + ( ActiveIndex + 1 ) );
	}

	private void FlashIcon() {
		if ( _playerIcon == null ) return;
		// Toggled every 0.2 seconds by the InvokeRepeating set up in ReloadAnim, which makes the
		// icon blink.
		_playerIcon.gameObject.SetActive( !_playerIcon.gameObject.activeSelf );
	}

	public void MarkAsTraitor() {
		bIsTraitor = true;
		if ( _playerIcon != null ) {
			DisplayMPIcon();
			_playerIcon.color = Color.red;
		}
	}

	public void ForcePosition( Vector3 pos ) {
		transform.position = pos;
		// Every stored position used for movement and network packets is overwritten, so none
		// still holds the position before the jump.
		newPos = pos;
		lastPosition = pos;
		packetPos = pos;
		lastPacketPos = pos;
	}

	public void Respawn( Vector3 pos ) {
		ForcePosition( pos );
		Restore( 1f );
		SetVisible( true );
		// The alive count is recomputed after Restore so that it includes this player.
		GameDirector.AlivePlayers = GameDirector.PlayerList.Count( p => p != null && p.PawnState == EPawnState.Alive );
	}

	public void NewRound( Vector3 pos ) {
		// Clears per-round state on top of a full restore: the traitor mark, melee cash count,
		// weapon ammo, grenades and combo.
		ForcePosition( pos );
		Restore( 1f );
		bIsTraitor = false;
		MeleeCashCount = 0;
		if ( _playerIcon != null ) _playerIcon.color = Color.white;
		_primaryWeapon.Reset();
		_secondaryWeapon.Reset();
		_thrownWeapon.Reset();
		_grenadeCount = MaxGrenades;
		EndCombo();
		if ( UI != null ) UI.ResetGrenadeDisplay();
		UpdateWeaponUI();
	}

	private void Restore( float healthFraction ) {
		_pawnState = EPawnState.Alive;
		// Health is a fraction of base health, 1 for respawn and 0.5 for revive, so a base of 100
		// revives at 50.
		_health = _baseHealth * healthFraction;
		_reviveProgress = 0;
		_networkRevivers.Clear();
		_bReviveReported = false;
		_animCoroutine = null;
		oldSpriteDirectionIndex = -1;
		curSpeed = v2Zero;
		targetSpeed = v2Zero;
		_activeWeapon.OnWeaponActivated();
		ChildSetHPBar();
	}

	protected override void UpdatePawn() {
		if ( _hero == null ) return;
		// ActivateRadioOptions resets this timer to 0.25 seconds on each call, so the radio is
		// released 0.25 seconds after the calls stop; this runs even while dying or dead.
		if ( _radioTile != null ) {
			_radioTimer -= Time.deltaTime;
			if ( _radioTimer <= 0 ) DeActivateRadioOptions();
		}
		// While downed, only revive handling runs: no weapons, combo, input or damage over time.
		if ( _pawnState == EPawnState.Dying ) {
			UpdateDowned();
			return;
		}
		if ( _pawnState != EPawnState.Alive ) return;

		if ( _bYatchaDOT ) {
			_yatchaTimer -= Time.deltaTime;
			// The timer starts at zero, so the first tick lands on the next alive frame; 5 damage
			// every 0.5 seconds makes 10 damage a second.
			if ( _yatchaTimer <= 0 ) {
				_yatchaTimer = YatchaTickTime;
				TakeEnvironmentDamage( new DamageData( YatchaDamage, -1, 0f, null, GPTransform.position, 0, false ), false );
			}
		}

		bool bWasReloading = _activeWeapon.Reloading;
		_activeWeapon.UpdateWeapon( _deltaTimeModifier );
		// A reload that ended during this UpdateWeapon call shows up as a change from reloading to
		// not reloading.
		if ( bWasReloading && !_activeWeapon.Reloading ) FinishReload();
		if ( _thrownWeapon != null ) _thrownWeapon.UpdateWeapon( _deltaTimeModifier );
		if ( _meleeWeapon != null ) _meleeWeapon.UpdateWeapon( _deltaTimeModifier );
		// The combo ends ComboDuration seconds after the last scoring call, because AddScore
		// resets the timer each time.
		if ( _comboCount > 0 ) {
			_comboTimer -= Time.deltaTime;
			if ( _comboTimer <= 0 ) EndCombo();
		}
		// Everything below reads this machine's controllers, so only local players run it.
		if ( !IsLocalPlayer ) return;

		Player input = ReInput.players.GetPlayer( _controllerIndex );
		if ( input.GetButtonDown( "Pause" ) ) {
			GameDirector.instance.PauseGame( this );
			return;
		}

		Vector2 move = new Vector2( input.GetAxis( "MoveRight" ) - input.GetAxis( "MoveLeft" ), input.GetAxis( "MoveUp" ) - input.GetAxis( "MoveDown" ) );
		// Opposite axes cancel, and full diagonal input (1,1) is normalised to about (0.71,0.71)
		// so it is no faster than straight movement; a length below 0.1 counts as standing still.
		if ( move.magnitude > 1f ) move.Normalize();
		bool bMoving = move.magnitude > 0.1f;
		bSprinting = bMoving && input.GetButton( "Sprint" ) && _stamina > 0 && !_bFrozen;
		// At the default rates a full bar of 1 lasts 2 seconds of sprinting and refills in 4;
		// sprinting stops once the bar reaches 0.
		_stamina = Mathf.Clamp01( _stamina + ( bSprinting ? -StaminaDrain : StaminaRecharge ) * Time.deltaTime );
		if ( UI != null ) UI.SetStaminaWidth( _stamina );

		if ( _bFrozen || _bShocked ) move = v2Zero;
		targetSpeed = move * ( bSprinting ? SprintSpeedScalar : 1f );
		// Speed eases toward the target by a clamped fraction each frame: at 60 fps with
		// Acceleration 10 and friction 1, that is a sixth of the gap.
		curSpeed = Vector2.Lerp( curSpeed, targetSpeed, Mathf.Clamp01( Time.deltaTime * Acceleration * _frictionScalar ) );
		if ( bMoving ) {
			aimVector = move.normalized;
			spriteDirectionIndex = Mathf.Floor( GetAimDirection( move.x, -move.y ) ) % 8;
		}

		// Being frozen blocks firing and every button action, but not the stamina and speed
		// updates above.
		if ( _bFrozen ) return;
		bool bFire = input.GetButton( "FireWeapon" ) || input.GetButton( "FireWeaponMouse" );
		bAiming = bFire;
		if ( bFire ) {
			FireWeapon();
		} else if ( bFiringWeapon ) {
			bFiringWeapon = false;
			_activeWeapon.OnWeaponStopFiring();
		}
		if ( input.GetButtonDown( "Reload" ) ) DoAction( EPlayerAction.Reload );
		if ( input.GetButtonDown( "SwapWeapon" ) ) DoAction( EPlayerAction.SwapWeapon );
		if ( input.GetButtonDown( "ThrowGrenade" ) ) DoAction( EPlayerAction.ThrowGrenade );
		if ( input.GetButtonDown( "Melee" ) ) DoAction( EPlayerAction.Melee );
		if ( _radioTile != null ) {
			if ( input.GetButton( "Interact" ) ) {
				// _bRadioInUse marks the press and release edges, so holding Interact activates
				// the radio once and letting go disables it once.
				if ( !_bRadioInUse ) {
					_bRadioInUse = true;
					_radioTile.ActivateRadio( this );
				}
			} else if ( _bRadioInUse ) {
				_bRadioInUse = false;
				_radioTile.DisableRadio( this );
			}
		}
	}

	private void DoAction( EPlayerAction action ) {
		// The host relays the action to clients and a client reports it to the host; then the
		// action runs locally at once. Offline it only runs locally.
		if ( CentralHQ.IsOnlineGame ) {
			if ( NetworkHQ.IsHost ) {
				NetworkHQ.instance.SendToClients( EGameplayPacketType.PlayerPerformAction, NetworkIndex, (int)action );
			} else {
				NetworkHQ.instance.SendToHost( EGameplayPacketType.ClientReportAction, NetworkIndex, (int)action );
			}
		}
		PerformNetworkAction( action );
	}

	public void PerformNetworkAction( EPlayerAction action ) {
		// Actions arriving while dying or dead, including network ones, are dropped.
		if ( _pawnState != EPawnState.Alive ) return;
		switch ( action ) {
			case EPlayerAction.Reload : StartReload(); break;
			case EPlayerAction.SwapWeapon : SwitchWeapon(); break;
			case EPlayerAction.ThrowGrenade : ThrowGrenade(); break;
			case EPlayerAction.Melee : Melee(); break;
		}
	}

	protected override void FireWeapon() {
		if ( _activeWeapon == null || _pawnState != EPawnState.Alive || _activeWeapon.Reloading ) return;
		// An empty clip with reserve ammo starts a reload instead of firing; beam weapons skip
		// this check.
		if ( _activeWeapon.CurrentClipCount == 0 && _activeWeapon.ReloadableAmmo > 0 && !_activeWeapon.IsBeamWeapon ) {
			StartReload();
			return;
		}
		// The ammo display updates only when the weapon reports a shot.
		if ( _activeWeapon.FireWeapon( AimDirection % 8, GPTransform.position ) ) {
			bFiringWeapon = true;
			if ( UI != null ) UI.SetAmmo( _activeWeapon.CurrentClipCount, _activeWeapon.ReloadableAmmo );
		}
	}

	private void StartReload() {
		if ( _activeWeapon.Reloading || _activeWeapon.IsBeamWeapon ) return;
		_activeWeapon.StartReload();
		// The weapon may decline to reload, so the bone tracker and UI switch only when it is
		// actually reloading.
		if ( _activeWeapon.Reloading ) {
			_activeWeapon.SetBoneTrackerToReload();
			if ( UI != null ) UI.SetReloading();
		}
	}

	public override void ReloadAnim() {
		_bReloading = true;
		combatState = "reload";
		// Plays reload once on track 0 and blinks the player icon through FlashIcon.
		if ( skelAnimator != null && skelAnimator.state != null ) skelAnimator.state.SetAnimation( 0, "reload", false );
		if ( _playerIcon != null ) {
			bReloadPromptActive = true;
			_playerIcon.SetSprite( "Reload" );
			InvokeRepeating( "FlashIcon", 0f, 0.2f );
		}
	}

	private void FinishReload() {
		_bReloading = false;
		_bFinishedReload = true;
		UpdateWeaponUI();
	}

	private void SwitchWeapon() {
		// An ongoing reload and any firing are cancelled before the swap; taking 1 minus the slot
		// toggles between primary and secondary only.
		if ( _bReloading ) {
			_bReloading = false;
			ReloadFinish();
		}
		if ( bFiringWeapon ) {
			bFiringWeapon = false;
			_activeWeapon.OnWeaponStopFiring();
		}
		_activeWeapon.OnWeaponDeActivated();
		currentWeaponSlot = 1 - currentWeaponSlot;
		_activeWeapon = ( currentWeaponSlot == 0 ) ? _primaryWeapon : _secondaryWeapon;
		_activeWeapon.OnWeaponActivated();
		_activeWeapon.Switched();
		oldSpriteDirectionIndex = -1;
		MasterAudio.PlaySound3DAtVector3AndForget( "weapon_switch", GPTransform.position );
		UpdateWeaponUI();
	}

	private void ThrowGrenade() {
		// Grenades are counted apart from the thrown weapon's clip: an empty clip is refilled with
		// Reset, and the count drops only when a throw succeeds.
		if ( _grenadeCount <= 0 || _thrownWeapon == null ) return;
		if ( _thrownWeapon.CurrentClipCount == 0 ) _thrownWeapon.Reset();
		if ( _thrownWeapon.FireWeapon( AimDirection % 8, GPTransform.position ) ) {
			_grenadeCount--;
			if ( UI != null ) UI.UseGrenade();
		}
	}

	private void Melee() {
		if ( _meleeWeapon == null ) return;
		Weapon current = _activeWeapon;
		// The melee weapon is active only for the FireWeapon call, and then the previous weapon is
		// restored, so the selected gun stays active.
		_activeWeapon = _meleeWeapon;
		if ( _meleeWeapon.CurrentClipCount == 0 ) _meleeWeapon.Reset();
		_meleeWeapon.FireWeapon( AimDirection % 8, GPTransform.position );
		_activeWeapon = current;
	}

	private void UpdateWeaponUI() {
		PlayerUIHandler ui = UI;
		if ( ui == null || _activeWeapon == null ) return;
		ui.SetActiveWeapon( _activeWeapon.WeaponSprite.ToString(), currentWeaponSlot == 0 );
		ui.SetAmmo( _activeWeapon.CurrentClipCount, _activeWeapon.ReloadableAmmo, true );
	}

	public void AddCash( int amount ) {
		CashCollected += amount;
		// Adds to both this player's cash and the global cash total; the host then sends the new
		// player total to clients.
		GameSettings.CashTotal += amount;
		if ( UI != null ) UI.SetCash( CashCollected );
		if ( CentralHQ.IsOnlineGame && NetworkHQ.IsHost ) {
			NetworkHQ.instance.SendToClients( EGameplayPacketType.CashUpdate, ActiveIndex, CashCollected );
		}
	}

	public void AddHealth( float fraction ) {
		// Heals by a fraction of base health, capped at base: 0.25 of 100 at 90 health gives 100.
		_health = Mathf.Min( _baseHealth, _health + _baseHealth * fraction );
		ChildSetHPBar();
	}

	public void AddAmmo( float fraction ) {
		// Only the two guns are refilled, not the thrown weapon.
		_primaryWeapon.AddAmmo( fraction );
		_secondaryWeapon.AddAmmo( fraction );
		UpdateWeaponUI();
	}

	public override bool CriticalShot() {
		// BaseLuck acts as a percentage, so 15 luck makes about 15 percent of calls return true;
		// with no hero there are no crits.
		return _hero != null && Random.Range( 0f, 100f ) < _hero.BaseLuck;
	}

	public override int AddScore( int score, bool bWasKill = true ) {
		if ( bWasKill ) _comboCount++;
		// The multiplier is the combo count clamped to 1..MaxComboMultiplier: a 100-point third
		// kill scores 300, and a ninth scores 800 under the cap of 8. Non-kill scores use the
		// current count without raising it.
		int actualScore = score * Mathf.Clamp( _comboCount, 1, MaxComboMultiplier );
		_comboScore += actualScore;
		PersonalScore += actualScore;
		UpdateComboEndTimer();
		PlayerUIHandler ui = UI;
		if ( ui != null ) {
			ui.UpdateComboDisplay( _comboScore, _comboCount );
			ui.SetPoints( PersonalScore );
		}
		if ( CentralHQ.IsOnlineGame && NetworkHQ.IsHost ) {
			// The values travel as strings; NwUpdateCombo parses values of this form back into
			// integers.
			NetworkHQ.instance.SendToClients( EGameplayPacketType.PlayerComboUpdate, NetworkIndex.ToString(), _comboScore.ToString(), _comboCount.ToString() );
		}
		return actualScore;
	}

	public void UpdateComboEndTimer() {
		_comboTimer = ComboDuration;
	}

	public override void NwUpdateCombo( string score, string combo ) {
		_comboScore = int.Parse( score );
		_comboCount = int.Parse( combo );
		UpdateComboEndTimer();
		if ( UI != null ) UI.UpdateComboDisplay( _comboScore, _comboCount );
	}

	private void EndCombo() {
		// The display reset and network message happen only for an active combo, but the counters
		// are cleared either way.
		if ( _comboCount > 0 && UI != null ) UI.ResetComboDisplay( _comboScore );
		if ( _comboCount > 0 && CentralHQ.IsOnlineGame && NetworkHQ.IsHost ) {
			NetworkHQ.instance.SendToClients( EGameplayPacketType.PlayerComboUpdate, "comboEnd", ActiveIndex, _comboScore, PersonalScore );
		}
		_comboCount = 0;
		_comboScore = 0;
		_comboTimer = 0;
	}

	public override void UpdateWeaponKillCount( DamageData damageData ) {
		BodyCount++;
		GameSettings.Achievements.achievement15BodyCountSingleWorld++;
	}

	protected override void TakeDamage( DamageData damageData ) {
		base.TakeDamage( damageData );
		ChildSetHPBar();
	}

	public void TakeDamageAndKnockback( float damage, Vector3 origin, float knockback ) {
		if ( _pawnState != EPawnState.Alive ) return;
		// Knockback gets the unit vector from the pawn toward origin, and the damage goes through
		// environment damage.
		Knockback( knockback, ( origin - GPTransform.position ).normalized );
		TakeEnvironmentDamage( new DamageData( damage, -1, 0f, null, origin, 0, false ), false );
	}

	public void StartYatchaDOT() {
		// Repeat calls are ignored; movement stays halved until StopYatchaDOT restores the scalar
		// to 1.
		if ( _bYatchaDOT ) return;
		_bYatchaDOT = true;
		_yatchaTimer = 0;
		_movementScalar = 0.5f;
	}

	public void StopYatchaDOT() {
		_bYatchaDOT = false;
		_movementScalar = 1f;
	}

	protected override void ChildSetHPBar() {
		// A base health of zero shows an empty bar instead of dividing by zero; the host then
		// sends the absolute health to clients.
		if ( UI != null ) UI.SetHPWidth( ( _baseHealth > 0 ) ? _health / _baseHealth : 0f );
		if ( CentralHQ.IsOnlineGame && NetworkHQ.IsHost ) {
			NetworkHQ.instance.SendToClients( EGameplayPacketType.PlayerHealthUpdate, NetworkIndex, _health );
		}
	}

	public void NetworkHealthUpdate( float health ) {
		_health = health;
		// Sets health and updates the bar without broadcasting, unlike ChildSetHPBar.
		if ( UI != null ) UI.SetHPWidth( ( _baseHealth > 0 ) ? _health / _baseHealth : 0f );
	}

	protected override void DisableInteracts() {
		DeActivateRadioOptions();
	}

	public void ActivateRadioOptions( Tile radio ) {
		if ( _pawnState != EPawnState.Alive ) return;
		// Must be called again within 0.25 seconds to keep the radio offered. Switching to another
		// tile first releases the old one, and the host broadcasts the marker only for a new tile.
		if ( _radioTile != radio ) {
			DeActivateRadioOptions();
			_radioTile = radio;
			if ( CentralHQ.IsOnlineGame && IsLocalPlayer && NetworkHQ.IsHost ) {
				NetworkHQ.instance.SendToClients( EGameplayPacketType.ShowPlayerRadioMarker, NetworkIndex, radio.UniqueID );
			}
		}
		_radioTimer = 0.25f;
	}

	public void DeActivateRadioOptions() {
		// Does nothing without a tile. Otherwise it releases a radio in use, and for the local
		// player online it tells the other side to hide the marker.
		if ( _radioTile == null ) return;
		if ( _bRadioInUse ) _radioTile.DisableRadio( this );
		_bRadioInUse = false;
		_radioTile = null;
		if ( CentralHQ.IsOnlineGame && IsLocalPlayer ) {
			if ( NetworkHQ.IsHost ) {
				NetworkHQ.instance.SendToClients( EGameplayPacketType.HidePlayerRadioMarker, NetworkIndex );
			} else {
				NetworkHQ.instance.SendToHost( EGameplayPacketType.ReportHidePlayerRadioMarker, NetworkIndex );
			}
		}
	}

	public override void StartDeathSequence( bool bFromNetwork = false ) {
		// A pawn already dead is ignored, but a Dying one passes again. Interactions, damage over
		// time, firing and movement stop before the base death handling runs.
		if ( _pawnState == EPawnState.Dead ) return;
		_pawnState = EPawnState.Dying;
		PersonalDeaths++;
		bSprinting = false;
		DeActivateRadioOptions();
		StopYatchaDOT();
		if ( bFiringWeapon ) {
			bFiringWeapon = false;
			_activeWeapon.OnWeaponStopFiring();
		}
		curSpeed = v2Zero;
		targetSpeed = v2Zero;
		base.StartDeathSequence( bFromNetwork );
		if ( UI != null ) UI.SetHPWidth( 0f );
		MasterAudio.PlaySound3DAtVector3AndForget( _meleeSoundPrefix + "_death", GPTransform.position );
		// Deaths flagged as coming from the network skip the revive choice and die at once.
		if ( bFromNetwork ) {
			Die();
			return;
		}
		// Revive is offered only outside free-for-all and double-cross modes and only while
		// another player is alive; otherwise the player dies now.
		bool bRevivable = !GameDirector.FreeForAllMode && !GameDirector.DoubleCrossMode && GameDirector.PlayerList.Any( p => p != null && p != this && p.PawnState == EPawnState.Alive );
		if ( CentralHQ.IsOnlineGame && NetworkHQ.IsHost ) {
			NetworkHQ.instance.SendToClients( bRevivable ? EGameplayPacketType.PlayerNeedRevive : EGameplayPacketType.PlayerKilled, NetworkIndex );
		}
		if ( bRevivable ) {
			NetworkShowRevivePrompt();
		} else {
			Die();
		}
	}

	public void ShowDeathSequence() {
		StartDeathSequence( true );
	}

	public void NetworkShowRevivePrompt() {
		_pawnState = EPawnState.Dying;
		// Opens a ReviveWindow countdown, 10 seconds by default, with progress reset.
		_reviveTimer = ReviveWindow;
		_reviveProgress = 0;
		if ( _playerIcon != null ) {
			_playerIcon.gameObject.SetActive( true );
			_playerIcon.SetSprite( "Revive" );
		}
	}

	public void AddNetworkReviver( PlayerController reviver ) {
		if ( !_networkRevivers.Contains( reviver ) ) _networkRevivers.Add( reviver );
	}

	public void RemoveNetworkReviver( PlayerController reviver ) {
		_networkRevivers.Remove( reviver );
	}

	private void UpdateDowned() {
		bool bReviving = false;
		// Any living local teammate within ReviveDistance who holds Interact counts as reviving;
		// the loop stops at the first one.
		for ( int i = 0; i < GameDirector.PlayerList.Length && !bReviving; i++ ) {
			PlayerController pc = GameDirector.PlayerList[ i ];
			if ( pc == null || pc == this || pc.PawnState != EPawnState.Alive || !pc.IsLocalPlayer ) continue;
			if ( Vector3.Distance( pc.transform.position, GPTransform.position ) > ReviveDistance ) continue;
			bReviving = ReInput.players.GetPlayer( pc.ControllerIndex ).GetButton( "Interact" );
		}
		// A client only reports the start and stop of its revive attempt to the host and returns,
		// so progress and the countdown run only on the host or offline.
		if ( CentralHQ.IsOnlineGame && !NetworkHQ.IsHost ) {
			if ( bReviving != _bReviveReported ) {
				_bReviveReported = bReviving;
				NetworkHQ.instance.SendToHost( bReviving ? EGameplayPacketType.ClientReportStartRevive : EGameplayPacketType.ClientReportStopRevive, NetworkHQ.NetworkPlayerIndex, NetworkIndex );
			}
			return;
		}
		// Progress builds while anyone revives and completes at ReviveTime, 2 seconds by default,
		// restoring half health. The window counts down only while nobody revives, and any break
		// in reviving resets progress to zero.
		if ( bReviving || _networkRevivers.Count > 0 ) {
			_reviveProgress += Time.deltaTime;
			if ( _reviveProgress >= ReviveTime ) {
				if ( CentralHQ.IsOnlineGame ) NetworkHQ.instance.SendToClients( EGameplayPacketType.PlayerRevived, NetworkIndex );
				NetworkReviveComplete();
			}
			return;
		}
		_reviveProgress = 0;
		_reviveTimer -= Time.deltaTime;
		if ( _reviveTimer <= 0 ) {
			if ( CentralHQ.IsOnlineGame ) NetworkHQ.instance.SendToClients( EGameplayPacketType.PlayerKilled, NetworkIndex );
			Die();
		}
	}

	public void NetworkReviveComplete() {
		Restore( 0.5f );
		ReloadFinish();
		MasterAudio.PlaySound3DAtVector3AndForget( "player_revived", GPTransform.position );
	}

	private void Die() {
		_pawnState = EPawnState.Dead;
		_activeWeapon.OnWeaponDeActivated();
		if ( _playerIcon != null ) _playerIcon.gameObject.SetActive( false );
		// Alive players are recounted, then clients stop, so only the host or an offline game
		// decides the outcome.
		PlayerController[] alive = GameDirector.PlayerList.Where( p => p != null && p.PawnState == EPawnState.Alive ).ToArray();
		GameDirector.AlivePlayers = alive.Length;
		if ( CentralHQ.IsOnlineGame && !NetworkHQ.IsHost ) return;
		// Free-for-all is won when exactly one player remains. In double cross a traitor's death
		// gives the good guys the win; otherwise the traitors win once no non-traitor is alive. In
		// other modes the mission fails when nobody is left.
		if ( GameDirector.FreeForAllMode ) {
			if ( alive.Length == 1 ) GameDirector.instance.FFAWin( alive[ 0 ].ActiveIndex );
		} else if ( GameDirector.DoubleCrossMode ) {
			if ( IsTraitor ) {
				GameDirector.instance.DoubleCrossGoodGuyWin();
			} else if ( !alive.Any( p => !p.IsTraitor ) ) {
				GameDirector.instance.DoubleCrossTraitorWin();
			}
		} else if ( alive.Length == 0 ) {
			GameDirector.instance.MissionFailed();
		}
	}
}
