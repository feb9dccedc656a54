/*
 * A cash, health or ammo collectible that is reused rather than destroyed. InitialisePickup
 * reactivates and resets it, Update drifts it, ages it and pulls it toward nearby local players,
 * and Remove only deactivates it. Lifetime, flashing and expiry run only offline or on the host,
 * which tells clients by packet. Collection runs on the machine of the collecting local player and
 * is sent to the other side, and the host keeps each live pickup in NetworkPickups under its
 * UniqueID.
 */
using UnityEngine;

public class Pickup : MonoBehaviour {
	public string UniqueID;
	public EPickupType _myPickupType;
	public Vector2 _spreadVector;

	public int CashValue = 200;
	public float HealthValue = 0.25f;
	public float AmmoValue = 0.25f;
	public float Lifetime = 12.0f;
	public float SpreadSpeed = 3.0f;
	public float SpreadDrag = 4.0f;
	public float CollectDistance = 0.4f;

	private static int _uniqueCounter;
	private float _lifeTimer;
	private float _flashTime;
	private bool _bFlashing;
	private bool _bCollected;
	private float _flashTimer;

	public void InitPickup() {
		// A roll of 0–59 gives cash, 60–79 health and 80–99 ammo, so 60/20/20 percent, with a
		// three-second flash warning.
		int roll = Random.Range( 0, 100 );
		InitialisePickup( ( roll < 60 ) ? EPickupType.PickupCash : ( roll < 80 ) ? EPickupType.PickupHealth : EPickupType.PickupAmmo, 3.0f );
	}

	public void InitialisePickup( EPickupType type, float flashTime ) {
		gameObject.SetActive( true );
		if ( GameDirector.MapParentReference != null ) transform.parent = GameDirector.MapParentReference.transform;
		_myPickupType = type;
		_flashTime = flashTime;
		_lifeTimer = Lifetime;
		_bFlashing = false;
		_bCollected = false;
		_spreadVector = Vector2.zero;
		// Only an online client with an ID already set keeps it; everyone else takes the next
		// counter value, giving Pickup0, Pickup1 and so on.
		if ( string.IsNullOrEmpty( UniqueID ) || !CentralHQ.IsOnlineGame || NetworkHQ.IsHost ) {
			UniqueID = "Pickup" + ( _uniqueCounter++ );
		}
		if ( CentralHQ.IsOnlineGame && NetworkHQ.IsHost ) NetworkHQ.NetworkPickups[ UniqueID ] = this;
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if ( sprite != null ) sprite.SetSprite( type.ToString() );
		SetVisible( true );
	}

	public void SpreadMeLikeYouSpreadButter() {
		float angle = Random.Range( 0f, Mathf.PI * 2f );
		_spreadVector = new Vector2( Mathf.Cos( angle ), Mathf.Sin( angle ) ) * SpreadSpeed;
	}

	public void SetSpread( float x, float y ) {
		_spreadVector = new Vector2( x, y );
	}

	public void StartFlashing() {
		_bFlashing = true;
		_flashTimer = 0;
	}

	void Update() {
		if ( _bCollected || GameDirector.GamePaused ) return;
		// Drift slows by Lerp toward zero with factor deltaTime times SpreadDrag, about a
		// fifteenth of the remaining speed per frame at 60 fps, and stops once speed drops below
		// 0.01.
		if ( _spreadVector.sqrMagnitude > 0.0001f ) {
			transform.position += new Vector3( _spreadVector.x, _spreadVector.y, 0f ) * Time.deltaTime;
			_spreadVector = Vector2.Lerp( _spreadVector, Vector2.zero, Time.deltaTime * SpreadDrag );
		}
		if ( !CentralHQ.IsOnlineGame || NetworkHQ.IsHost ) {
			_lifeTimer -= Time.deltaTime;
			// With Lifetime 12 and flash time 3, flashing starts 9 seconds after initialisation
			// and the pickup is removed at 12.
			if ( !_bFlashing && _lifeTimer <= _flashTime ) {
				StartFlashing();
				if ( CentralHQ.IsOnlineGame ) NetworkHQ.instance.SendToClients( EGameplayPacketType.PowerupFlash, UniqueID );
			}
			if ( _lifeTimer <= 0 ) {
				if ( CentralHQ.IsOnlineGame ) NetworkHQ.instance.SendToClients( EGameplayPacketType.RemovePowerup, UniqueID );
				Remove();
				return;
			}
		}
		if ( _bFlashing ) {
			_flashTimer += Time.deltaTime;
			// Visibility toggles every eighth of a second: it is shown when the floor of timer
			// times 8 is even and hidden when it is odd.
			SetVisible( (int)( _flashTimer * 8 ) % 2 == 0 );
		}
		if ( GameDirector.PlayerList == null ) return;
		for ( int i = 0; i < GameDirector.PlayerList.Length; i++ ) {
			PlayerController pc = GameDirector.PlayerList[ i ];
			// Only living players controlled on this machine can attract or collect the pickup.
			if ( pc == null || pc.PawnState != EPawnState.Alive || !pc.IsLocalPlayer ) continue;
			Vector3 toPlayer = pc.transform.position - transform.position;
			toPlayer.z = 0;
			float dist = toPlayer.magnitude;
			if ( dist <= CollectDistance ) {
				Collect( pc );
				return;
			}
			if ( dist < pc.PickupRadius ) {
				// The step is capped at the remaining distance so the pickup never overshoots; a
				// pickup in range of several players is pulled by each in list order.
				transform.position += toPlayer.normalized * Mathf.Min( dist, pc.PickupSpeed * Time.deltaTime );
			}
		}
	}

	void OnTriggerEnter( Collider other ) {
		if ( _bCollected || other.gameObject.tag != "Player" ) return;
		PlayerController pc = other.gameObject.GetComponent<PlayerController>();
		if ( pc != null && pc.PawnState == EPawnState.Alive && pc.IsLocalPlayer ) Collect( pc );
	}

	public void Collect( PlayerController pc ) {
		// The flag makes collection happen once even if Update and the trigger both reach it.
		if ( _bCollected ) return;
		switch ( _myPickupType ) {
			case EPickupType.PickupCash : pc.AddCash( CashValue ); break;
			case EPickupType.PickupHealth : pc.AddHealth( HealthValue ); break;
			case EPickupType.PickupAmmo : pc.AddAmmo( AmmoValue ); break;
		}
		MasterAudio.PlaySound3DAtVector3AndForget( ( _myPickupType == EPickupType.PickupCash ) ? "pickup_cash" : "pickup_item", transform.position );
		if ( CentralHQ.IsOnlineGame ) {
			if ( NetworkHQ.IsHost ) {
				NetworkHQ.instance.SendToClients( EGameplayPacketType.PowerupCollected, pc.NetworkIndex, UniqueID );
			} else {
				NetworkHQ.instance.SendToHost( EGameplayPacketType.PowerupCollected, pc.NetworkIndex, UniqueID );
			}
		}
		Remove();
	}

	private void Remove() {
		_bCollected = true;
		if ( CentralHQ.IsOnlineGame && NetworkHQ.NetworkPickups != null ) NetworkHQ.NetworkPickups.Remove( UniqueID );
		gameObject.SetActive( false );
	}

	private void SetVisible( bool toggle ) {
		Renderer r = GetComponent<Renderer>();
		if ( r != null ) r.enabled = toggle;
	}
}
