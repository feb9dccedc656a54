/*
 * Drives a 2D camera that eases each frame toward a target and adds a decaying random shake on
 * top. The target is a focus object when one is set, otherwise the local networked player online
 * or the average of living local players offline. The component also owns the off-screen indicator
 * sprites: FixedUpdate places them where a linecast from each target back to the camera meets a
 * collider, then rotates them toward the target. It stores enemy spawn points keyed by index and
 * feeds them to the interval manager, and it chooses weather and theme particles, sending the
 * choice to online clients when hosting. Start must run before any focus, zoom or marker call,
 * because it creates the letterbox and the marker lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



public class CameraScroller : MonoBehaviour
{
	/// <summary>
	/// Local players found by a scene scan in Start or ResetPlayers; Update averages them offline.
	/// </summary>
	private List<PlayerController> _players;
	/// <summary>
	/// Target position for the current frame; truePosition eases toward it, so writing this alone
	/// never snaps the camera.
	/// </summary>
	private Vector3 cameraPos;

	private tk2dCamera myCamera;

	public Vector3 minBounds;
	public Vector3 maxBounds;

	private GameObject _weatherEffect;
	/// <summary>
	/// While set, Update stops choosing a new target, so the camera keeps easing toward the last
	/// one.
	/// </summary>
	private bool bEndOfRound;

	public float MovementScalar  = 1f;


	/*
		SCREEN SHAKE
	*/
	private float _screenShakeStrength;
	/// <summary>
	/// Shake strength removed per second; a shake of 0.5 at 2.5 falls below the 0.02 cutoff after
	/// about 0.19 s.
	/// </summary>
	public  float ShakeDilationScalar = 2.5f;
	/// <summary>
	/// Multiplier on the random shake offset; a strength of 1 with 0.75 first gives offsets of up
	/// to ±0.75 units.
	/// </summary>
	public  float ScreenShakeStrength = 0.75f;

	public GameObject LoadingPrompt;
	public GameObject LetterBoxPrefab;
	private GameObject _letterBox;

	/// <summary>
	/// Room centres in world units, supplied by SetChunks and filtered by GetRoomsOverDistance.
	/// </summary>
	private List<Vector2> _roomCentres;
	private Vector3       screenShakeVector;

	/// <summary>
	/// Cleared by a skip press, which ends the whole intro loop rather than only the current
	/// target.
	/// </summary>
	private          bool ObjectiveIntroActive;
	public tk2dSprite _markerPrefab;
	private          int  cacheCount;

	/// <summary>
	/// Seconds the intro holds on each target, counted in scaled time.
	/// </summary>
	public  float objHoverTimer = 2f;
	private float introTimer;
	private bool  bFocus;

	private GameObject focusObject;
	private float      debugZoomLevel = 1f;

	public tk2dSprite tilePrefab;
	private GameObject _bonusEffect;

	/// <summary>
	/// Objectives take marker indices first, in list order, and choppers follow after them, so list
	/// order decides which marker each one drives.
	/// </summary>
	public List<Tile>             _objectives;
	public List<ChopperEnemy>     _choppers;

	private Dictionary<Vector3, string> _tileCache;

	/// <summary>
	/// One marker is added for every objective, boss or chopper registration, and ResetTracking
	/// destroys them all.
	/// </summary>
	public List<tk2dSprite> _objectiveMarkers;

	/// <summary>
	/// Four markers made in Start, indexed by player slot in GameDirector.PlayerList.
	/// </summary>
	public List<tk2dSprite> _onlineMarkers;

	/// <summary>
	/// Chunk indices under the camera; ActivateChunks compares them with the old pair to detect a
	/// move.
	/// </summary>
	private int          _chunkPosX    = 0;
	private int          _chunkPosY    = 0;
	private int          _oldChunkPosX = 0;
	private int          _oldChunkPosY = 0;
	private MapChunk[,]  _levelChunks;
	private List<Vector2> _bannedPositions;

	/// <summary>
	/// Smoothed camera position without shake; the transform is always this plus screenShakeVector.
	/// </summary>
	private Vector3      truePosition;
	/// <summary>
	/// Unity's object-to-bool check makes this false once the focus object is destroyed, even
	/// before Update clears it.
	/// </summary>
	public bool          IsCinematicMode => bFocus && focusObject;

	private List<EnemyBoss> _bosses;


	/// <summary>
	/// Kept for the time-scale overload of FocusOnObject, where Update uses a fixed 0.02 factor.
	/// </summary>
	private float lerpScalar;

	private float targetTimeScale;

	/// <summary>
	/// BreakFocus leaves this set, so the time-scale easing continues until ResetTracking clears
	/// it.
	/// </summary>
	private bool bLerpTime;

	private bool _bScreenshakeActive;


	private Vector3 oldCameraPos;


	/// <summary>
	/// Key equals SpawnIndex, which is the entry's position in the list given to
	/// AppendSpawnPositions; spawn code writes each updated entry back under that key.
	/// </summary>
	private Dictionary<int, EnemySpawnLocation> _spawnPositions;

	private List<Vector3> _randomSpawnPos;

	public GameObject _uiObject;

	/// <summary>
	/// Snaps the target, the smoothed position and the transform together, so the camera does not
	/// glide in from its old place. The smoke is parented to MapParent so it stays in the world
	/// instead of following the camera, and its name is "Smoke_Wind_Red_A" in an outdoor arena and
	/// "Smoke_Red_A" otherwise.
	/// </summary>
	public void StartingPosition( Vector3 pos )
	{
		cameraPos          = pos;
		truePosition       = pos;
		transform.position = pos;
		bEndOfRound        = false;

		if ( CentralHQ.IsOnlineGame && NetworkHQ.IsHost )
		{
			NetworkHQ.instance.SendToClients( EGameplayPacketType.ForceCameraLocation, pos.x, pos.y );
		}

		if ( CentralHQ.WorldStage != EWorldStage.StageBoss )
		{
			var effect = ParticleManager.SpawnParticle( $"Smoke{(GameDirector.instance.OutdoorArena ? "_Wind_" : "_")}Red_A" );
			effect.transform.position = pos;
			effect.transform.parent   = GameObject.Find( "MapParent" ).transform;
		}
	}

	/// <summary>
	/// A null or destroyed focus returns before anything changes. Without instaMove, Update eases
	/// to the target; the renderer's bounds centre is used when present so the sprite's pivot does
	/// not shift the view.
	/// </summary>
	public void FocusOnObject( GameObject focus, bool instaMove = false )
	{
		if ( !focus ) return;
		bFocus      = true;
		focusObject = focus;
		if ( instaMove )
		{
			cameraPos    = focusObject.renderer == null ? focus.transform.position : focusObject.renderer.bounds.center;
			truePosition = cameraPos;
		}

		_letterBox.SetActive( true );
		_uiObject.SetActive( false );
	}

	/// <summary>
	/// Converts tiles to world units at 0.64 per tile, so 10 tiles gives 6.4 units and the default
	/// max gives 640. A room is kept when its distance from the current transform, shake included,
	/// is at least the minimum and below the maximum. SetChunks must have run first.
	/// </summary>
	public List<Vector2> GetRoomsOverDistance( int tileDistance, int tileMax = 1000 )
	{


		float trueDistance = tileDistance * 0.64f;
		float trueMax      = tileMax * 0.64f;

		Vector2     myPos   = new Vector2(transform.position.x, transform.position.y);
		List<Vector2> cRooms = _roomCentres
			.Select(p => new {p, d = Vector2.Distance(myPos, p)}).Where(a => a.d >= trueDistance && a.d < trueMax)
			.Select(a => a.p).ToList();

		return cRooms;
	}

	/// <summary>
	/// bLerpTime and the time-scale targets are set even when focus is null and FocusOnObject
	/// returns early.
	/// </summary>
	public void FocusOnObject( GameObject focus, float targetTimeScale, float lerpScalar )
	{
		bLerpTime = true;
		FocusOnObject( focus );
		this.targetTimeScale = targetTimeScale;
		this.lerpScalar      = lerpScalar;
	}

	/// <summary>
	/// Restores zoom 1 and the UI, undoing what FocusOnObject showed and hid.
	/// </summary>
	public void BreakFocus()
	{
		bFocus = false;
		SetCameraZoom( 1f );
		_letterBox.SetActive( false );
		_uiObject.SetActive( true );
		focusObject = null;
	}

	public void EndOfRound()
	{
		bEndOfRound = true;
	}

	public void WipeChoppers()
	{
	}

	/// <summary>
	/// Offsets of up to ±10 horizontally and ±8 vertically from the current transform; z -5 matches
	/// the depth the markers use.
	/// </summary>
	public Vector3 RandomOnScreenPosition()
	{
		var pos = transform.position;
		pos.x += UnityEngine.Random.Range( -10f,  10f );
		pos.y += UnityEngine.Random.Range( -8f, 8f );
		pos.z =  -5f;

		return pos;
	}

	/// <summary>
	/// Registers itself as GameDirector.GameCamera. The letterbox sits 10 units in front as a
	/// child, so it follows the camera, and stays hidden until a focus begins.
	/// </summary>
	private void Start()
	{
		GameDirector.GameCamera = this;
		myCamera                = GetComponent<tk2dCamera>();
		_players                = new List<PlayerController>( ( PlayerController[] ) FindObjectsOfType( typeof( PlayerController ) ) );
		cacheCount              = _players.Count;
		_objectiveMarkers       = new List<tk2dSprite>();
		_bosses                 = new List<EnemyBoss>();
		_objectives             = new List<Tile>();
		_choppers               = new List<ChopperEnemy>();
		_letterBox              = ( GameObject ) Instantiate( Resources.Load( "Prefabs/LetterBox", typeof( GameObject ) ) );
		_letterBox.transform.parent        =  transform;
		_letterBox.transform.localPosition =  new Vector3( 0f, 0f, -10f );
		_letterBox.SetActive( false );

		_onlineMarkers = new List<tk2dSprite>();

		AddOnlineMarker();
		AddOnlineMarker();
		AddOnlineMarker();
		AddOnlineMarker();
	}

	/// <summary>
	/// truePosition is left unchanged, so the next unpaused Update rebuilds the transform from it
	/// and the camera eases back instead of staying here.
	/// </summary>
	public void SetCameraPos( Vector3 pos )
	{
		cameraPos          = pos;
		transform.position = pos;
	}

	/// <summary>
	/// The letterbox scales with twice the zoom, so zoom 0.5 gives scale 1.
	/// </summary>
	public void SetCameraZoom( float zoom )
	{
		myCamera.ZoomFactor              = zoom;
		_letterBox.transform.localScale = zoom * 2f * Vector3.one;
	}

	public static void FullScreenFlash( Color color, float flashDuration )
	{
	}

	/// <summary>
	/// Hidden on creation; FixedUpdate enables it only for a living player whose renderer is off
	/// screen.
	/// </summary>
	private void AddOnlineMarker()
	{
		var tk = ( tk2dSprite ) Instantiate( Resources.Load( "Prefabs/UI/OnlineMarker", typeof( tk2dSprite ) ) );
		tk.transform.parent = transform;
		_onlineMarkers.Add( tk );
		tk.renderer.enabled = false;
	}

	public void RegisterObjective( Tile t )
	{
		_objectives.Add( t );
		AddObjMarker();
	}

	public void RegisterBoss( EnemyBoss b )
	{
		AddObjMarker();
		_bosses.Add( b );
	}

	public void RegisterObjective( ChopperEnemy c )
	{
		_choppers.Add( c );
		AddObjMarker();
	}

	/// <summary>
	/// Each marker is parented to the camera, so it is destroyed with the camera when ResetTracking
	/// does not remove it first.
	/// </summary>
	private void AddObjMarker()
	{
		var tk = ( tk2dSprite ) Instantiate( _markerPrefab );
		tk.transform.parent = transform;
		_objectiveMarkers.Add( tk );
	}

	/// <summary>
	/// Destroys the marker objects before clearing the list so none are left behind; the four
	/// online markers are kept. Time.timeScale itself is not restored here.
	/// </summary>
	public void ResetTracking()
	{
		for ( int a = 0; a < _objectiveMarkers.Count; a++ )
		{
			Destroy( _objectiveMarkers[ a ].gameObject );
		}

		bEndOfRound = false;

		BreakFocus();
		bFocus = false;

		bLerpTime        = false;
		targetTimeScale = 0f;

		_objectiveMarkers.Clear();
		_bosses.Clear();
		_objectives.Clear();
		_choppers.Clear();
	}

	/// <summary>
	/// Clears any earlier entries before rebuilding, so each call replaces the set. The random list
	/// is stored as the same reference it was given.
	/// </summary>
	public void AppendSpawnPositions( List<Vector3> spawnPositions, List<Vector3> randomSpawnPos )
	{
		_randomSpawnPos = randomSpawnPos;

		if ( _spawnPositions == null )
		{
			_spawnPositions = new Dictionary<int, EnemySpawnLocation>();
		}

		_spawnPositions.Clear();
		for ( int a = 0; a < spawnPositions.Count; a++ )
		{
			_spawnPositions.Add( a, new EnemySpawnLocation()
			                        {
				                        SpawnIndex     = a,
				                        SpawnLocationX = spawnPositions[ a ].x,
				                        SpawnLocationY = spawnPositions[ a ].y
			                        } );
		}
	}

	/// <summary>
	/// Each cube is 0.32 units wide, with its centre half a cube right of and below the stored
	/// point.
	/// </summary>
	private void OnDrawGizmos()
	{
		if ( GameSettings.DebugMode )
		{
			foreach ( var spawnChunk in _spawnPositions )
			{
				Gizmos.DrawCube( new Vector3( spawnChunk.Value.SpawnLocationX + 0.16f, spawnChunk.Value.SpawnLocationY - 0.16f, -20f ), Vector3.one * 0.32f );
			}
		}
	}

	public void RemoveCharacter( PlayerController pc ) { }

	/// <summary>
	/// Update returns early while LoadingPrompt is active, so hiding it lets the camera move again.
	/// </summary>
	public void HideLoadingPrompt()
	{
		_uiObject.SetActive( true );
		LoadingPrompt.SetActive( false );
	}

	public void ResetPlayers()
	{
		_players   = new List<PlayerController>( ( PlayerController[] ) FindObjectsOfType( typeof( PlayerController ) ) );
		cacheCount = _players.Count;
	}

	public void ShowLoadingPrompt( string msg = "N/A" )
	{
		if ( _weatherEffect != null ) Destroy( _weatherEffect.gameObject );
		_uiObject.gameObject.SetActive( true );
		LoadingPrompt.SetActive( true );
		if ( msg != "N/A" ) { }
	}

	/// <summary>
	/// Visits objectives and choppers in random order, each once, easing the camera to each and
	/// holding for objHoverTimer. A ConfirmProceed press counts only after the current target has
	/// been shown for 0.2 s, and it ends the whole intro. BreakFocus and gameplay enabling run even
	/// when there are no targets.
	/// </summary>
	public IEnumerator ObjectivesIntro()
	{
		ObjectiveIntroActive = true;

		List<GameObject> targets = new List<GameObject>();
		for ( int i = 0; i < _objectives.Count; i++ )
		{
			targets.Add( _objectives[ i ].gameObject );
		}

		for ( int i = 0; i < _choppers.Count; i++ )
		{
			targets.Add( _choppers[ i ].gameObject );
		}

		float timer = 0f;

		while ( targets.Count > 0 && ObjectiveIntroActive )
		{
			var target = targets[ UnityEngine.Random.Range( 0, targets.Count ) ];
			targets.Remove( target );

			bool bCanSkip = false;
			FocusOnObject( target );

			timer = 0f;

			while ( timer < objHoverTimer && ObjectiveIntroActive )
			{
				// The skip path does not yield, so the inner loop exits in the same frame and the
				// outer yield is the last frame before cleanup.
				if ( bCanSkip && CentralHQ.SystemInput.GetButtonDown( "ConfirmProceed" ) )
					ObjectiveIntroActive = false;
				else
				{
					timer += Time.deltaTime;
					if ( timer > 0.2f ) bCanSkip = true;
					yield return null;
				}
			}

			yield return null;
		}

		BreakFocus();
		GameDirector.instance.EnablePlayersAndGameplay();
	}

	/// <summary>
	/// Runs as a coroutine on this component, so disabling or destroying the camera stops the intro
	/// before gameplay is enabled.
	/// </summary>
	public void TrackObjectives()
	{
		introTimer = 0f;
		StartCoroutine( ObjectivesIntro() );
	}

	public void SetChunks( MapChunk[,] chunks, List<Vector2> roomCentres )
	{
		_levelChunks = chunks;
		_roomCentres = roomCentres;
	}

	/// <summary>
	/// Chooses the target, eases toward it, updates the chunk indices and then applies shake, in
	/// that order.
	/// </summary>
	void Update()
	{
		// Paused or loading, the camera freezes completely, and the shake does not decay either.
		if ( LoadingPrompt.activeInHierarchy || GameDirector.GamePaused )
			return;

		if ( bLerpTime )
		{
			// Moves 2% of the gap each frame, so it depends on frame rate; from 1 toward 0.2, the
			// first frame gives 0.984.
			Time.timeScale = Mathf.Lerp( Time.timeScale, targetTimeScale, 0.02f );
		}

		if ( bEndOfRound )
		{
		}
		else
		{
			if ( GameSettings.DebugMode )
			{
				if ( Input.GetKey( KeyCode.Minus ) )
				{
					// Debug-only zoom: holding minus eases toward 0.25, and releasing it eases
					// back toward 1.
					debugZoomLevel = Mathf.Lerp( debugZoomLevel, 0.25f, Time.deltaTime * 2f );
					SetCameraZoom( debugZoomLevel );
				}
				else
				{
					if ( debugZoomLevel != 1f )
					{
						debugZoomLevel = Mathf.Lerp( debugZoomLevel, 1f, Time.deltaTime * 3f );
						SetCameraZoom( debugZoomLevel );
					}
				}
			}

			if ( CentralHQ.GameConnectionType == EGameConnection.Online )
			{
				if ( bFocus )
				{
					// A destroyed focus object ends the focus and skips this frame's movement
					// entirely.
					if ( !focusObject )
					{
						BreakFocus();
						return;
					}

					cameraPos = focusObject.renderer == null ? focusObject.transform.position : focusObject.renderer.bounds.center;
				}
				else
				{
					if ( NetworkHQ.LocalPlayer != null ) cameraPos = NetworkHQ.LocalPlayer.transform.position;
				}
			}
			else
			{
				// Dead or destroyed players are left out; players at (0,0) and (4,2) give a target
				// of (2,1).
				if ( _players.Count > 0 )
				{
					int count = 0;


					if ( bFocus )
					{
						if ( !focusObject )
						{
							BreakFocus();
							return;
						}

						cameraPos = focusObject.renderer == null ? focusObject.transform.position : focusObject.renderer.bounds.center;
					}
					else
					{
						cameraPos = Vector3.zero;
						for ( int a = 0; a < _players.Count; a++ )
						{
							if ( _players[ a ] != null && _players[ a ].PawnState != EPawnState.Dead )
							{
								cameraPos += _players[ a ].transform.position;
								count++;
							}
						}

						// When every player is dead, the target becomes the current smoothed
						// position, so the camera holds still.
						cameraPos = count > 0 ? cameraPos / count : truePosition;
					}
				}
				else
				{
					// With no players cached, the scene is scanned again every frame until some
					// appear.
					_players = new List<PlayerController>( ( PlayerController[] ) FindObjectsOfType( typeof( PlayerController ) ) );
				}
			}
		}

		// The target depth is forced to -60, whatever source supplied x and y.
		cameraPos.z = -60f;
		// Exponential ease; at 60 fps with MovementScalar 1, each frame covers about 1.7% of the
		// remaining gap.
		truePosition = Vector3.Lerp( truePosition, cameraPos, Time.deltaTime * MovementScalar );

		// Scaled world position divided by chunk size, with the cast truncating toward zero.
		_chunkPosX = ( int ) ( truePosition.x * 0.64f / MapChunk.ChunkSize );
		_chunkPosY = ( int ) ( truePosition.y * 0.64f / MapChunk.ChunkSize );


		// Offsets are uniform within ±current strength times ScreenShakeStrength, and the strength
		// falls linearly until the 0.02 cutoff resets everything.
		if ( _bScreenshakeActive )
		{
			screenShakeVector.x = UnityEngine.Random.Range( -_screenShakeStrength, _screenShakeStrength ) * ScreenShakeStrength;
			screenShakeVector.y = UnityEngine.Random.Range( -_screenShakeStrength, _screenShakeStrength ) * ScreenShakeStrength;
			_screenShakeStrength       -= Time.deltaTime * ShakeDilationScalar;
			if ( _screenShakeStrength <= 0.02f )
			{
				_screenShakeStrength       = 0f;
				screenShakeVector          = Vector2.zero;
				_bScreenshakeActive        = false;
			}
		}

		// Shake is added only to the transform, so it never feeds back into the smoothing.
		transform.position = truePosition + screenShakeVector;
	}

	/// <summary>
	/// Loops run from c-1 up to c on each axis, covering four chunks. Old chunks are disabled
	/// before new ones are enabled, so chunks in both sets end up enabled; negative indices are
	/// skipped.
	/// </summary>
	private void ActivateChunks()
	{
		var cX = _chunkPosX;
		var cY = _chunkPosY;

		if ( cX != _oldChunkPosX || cY != _oldChunkPosY )
		{
			var oX = _oldChunkPosX;
			var oY = _oldChunkPosY;

			for ( int x = oX-1; x < oX+1; x++ )
				for ( int y = oY-1; y < oY+1; y++ )
				{
					if ( x > -1 && y > -1 ) _levelChunks[ x, y ].DisableChunk();
				}

			for ( int x = cX-1; x < cX+1; x++ )
				for ( int y = cY-1; y < cY+1; y++ )
				{
					if ( x > -1 && y > -1 ) _levelChunks[ x, y ].EnableChunk();
				}

			_oldChunkPosX = cX;
			_oldChunkPosY = cY;
		}
	}

	/// <summary>
	/// Marker placement is shared by every target type: a linecast at z -65 runs from the target
	/// back to the camera, and the marker goes to the first hit at z -5, or to the origin when
	/// nothing is hit. The rotation is the target's angle from the camera, offset by +90 for
	/// players and -90 for the other markers, so a target straight to the right gives 90 and -90.
	/// </summary>
	private void FixedUpdate()
	{
		if ( !GameDirector.GameActive ) return;

		for ( int a = 0; a < GameDirector.PlayerList.Length; a++ )
		{
			if ( GameDirector.PlayerList[ a ] != null )
			{
				var pos = GameDirector.PlayerList[ a ].renderer.bounds.center;
				pos.z = transform.position.z;

				// Shown only when the player is alive and its renderer is off screen.
				_onlineMarkers[ a ].renderer.enabled = !GameDirector.PlayerList[ a ].renderer.isVisible && GameDirector.PlayerList[ a ].PawnState == EPawnState.Alive;

				if ( _onlineMarkers[ a ].renderer.enabled )
				{
					var oStartPos = pos;
					var oEndPos   = transform.position;

					oStartPos.z = -65f;
					oEndPos.z   = -65f;

					Vector3 forward = ( oStartPos - oEndPos ).normalized;

					Vector3 oPos = Vector3.zero;
					RaycastHit hit;

					if ( Physics.Linecast( oStartPos, oEndPos, out hit ) )
					{
						oPos = hit.point;
					}

					oPos.z = -5f;

					_onlineMarkers[ a ].transform.position = oPos;

					var angle = Mathf.Atan2( oStartPos.y - oEndPos.y, oStartPos.x - oEndPos.x );
					angle                                                 *= Mathf.Rad2Deg;
					_onlineMarkers[ a ].transform.rotation = Quaternion.Euler( 0f, 0f, angle + 90f );
				}
			}
		}

		// While objectives remain, inactive objectives still advance oIndex, so each objective
		// keeps the marker at its own list position.
		if ( GameDirector.ObjectiveManager.ObjectivesRemaining > 0 )
		{
			int oIndex = 0;
			for ( int a = 0; a < _objectives.Count; a++ )
			{
				if ( _objectives[ a ].ObjectiveActive )
				{
					_objectiveMarkers[ oIndex ].renderer.enabled = !_objectives[ a ].renderer.isVisible;

					if ( _objectiveMarkers[ oIndex ].renderer.enabled &&
					     _objectiveMarkers[ oIndex ]                  != null )
					{
						var oStartPos = _objectives[ a ].renderer.bounds.center;
						var oEndPos   = transform.position;

						oStartPos.z = -65f;
						oEndPos.z   = -65f;

						Vector3 forward = ( oStartPos - oEndPos ).normalized;

						Vector3 oPos = Vector3.zero;
						RaycastHit hit;

						if ( Physics.Linecast( oStartPos, oEndPos, out hit ) )
						{
							oPos = hit.point;
						}

						oPos.z = -5f;

						_objectiveMarkers[ oIndex ].transform.position = oPos;

						var angle = Mathf.Atan2( oStartPos.y - oEndPos.y, oStartPos.x - oEndPos.x );
						angle                                                   *= Mathf.Rad2Deg;
						_objectiveMarkers[ oIndex ].transform.rotation = Quaternion.Euler( 0f, 0f, angle - 90f );
						_objectiveMarkers[ oIndex ].SetSprite( "obj_n" );
					}
				}

				oIndex++;
			}

			for ( int a = 0; a < _choppers.Count; a++ )
			{
				if ( _choppers[ a ].PawnState == EPawnState.Alive && _choppers[ a ].DamageRenderer != null )
				{
					var pos = _choppers[ a ].DamageRenderer.bounds.center;
					pos.z = transform.position.z;

					// Stops once every marker is used, so extra choppers get none.
					if ( oIndex >= _objectiveMarkers.Count ) break;
					_objectiveMarkers[ oIndex ].renderer.enabled = !_choppers[ a ].DamageRenderer.isVisible;

					if ( _objectiveMarkers[ oIndex ].renderer.enabled &&
					     _objectiveMarkers[ oIndex ]                  != null )
					{
						var oStartPos = pos;
						var oEndPos   = transform.position;

						oStartPos.z = -65f;
						oEndPos.z   = -65f;

						Vector3 forward = ( oStartPos - oEndPos ).normalized;

						Vector3 oPos = Vector3.zero;
						RaycastHit hit;

						if ( Physics.Linecast( oStartPos, oEndPos, out hit ) )
						{
							oPos = hit.point;
						}

						oPos.z = -5f;

						_objectiveMarkers[ oIndex ].transform.position = oPos;

						var angle = Mathf.Atan2( oStartPos.y - oEndPos.y, oStartPos.x - oEndPos.x );
						angle                                                   *= Mathf.Rad2Deg;
						_objectiveMarkers[ oIndex ].transform.rotation = Quaternion.Euler( 0f, 0f, angle - 90f );
						_objectiveMarkers[ oIndex ].SetSprite( "obj_n" );
					}
				}
				else
				{
					// A dead chopper, or one with no damage renderer, has its marker hidden.
					_objectiveMarkers[ oIndex ].renderer.enabled = false;
				}

				oIndex++;
			}
		}
		else
		{
			// With no objectives left, markers 1 and 2 are hidden. A boss stage gives each boss
			// the marker at its own index; other stages point marker 0 at the nearest living
			// enemy.
			if ( !GameDirector.GameActive ) return;

			if ( _objectiveMarkers.Count > 1 ) _objectiveMarkers[ 1 ].renderer.enabled = false;
			if ( _objectiveMarkers.Count > 2 ) _objectiveMarkers[ 2 ].renderer.enabled = false;

			if ( CentralHQ.WorldStage == EWorldStage.StageBoss )
			{
				//BOSS STUFF.
				for ( int a = 0; a < _bosses.Count; a++ )
				{
					if ( _bosses[ a ] != null )
					{
						PositionObjectiveMarker( _bosses[ a ].transform, a );
					}
				}
			}
			else
			{
				//CHECK FOR PREDATORS.
				Enemy pred = null;
				// Keeps the smallest camera distance seen, so with ties the first enemy in the
				// list wins.
				float closestD = float.MaxValue;
				for ( int a = 0; a < GameDirector.intervalManager.EnemyList.Count; a++ )
				{
					if ( GameDirector.intervalManager.EnemyList[ a ] != null && GameDirector.intervalManager.EnemyList[ a ].PawnState == EPawnState.Alive )
					{
						if ( Vector3.Distance( GameDirector.intervalManager.EnemyList[ a ].transform.position, transform.position ) < closestD )
						{
							closestD = Vector3.Distance( GameDirector.intervalManager.EnemyList[ a ].transform.position, transform.position );
							pred     = ( Enemy ) GameDirector.intervalManager.EnemyList[ a ];
						}
					}
				}

				if ( pred != null )
				{
					PositionObjectiveMarker( pred.transform );
				}
				else
				{
					if ( _objectiveMarkers.Count > 0 )
					{
						// No living enemy hides the predator marker.
						_objectiveMarkers[ 0 ].renderer.enabled = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Always enables the marker, then places and rotates it the same way FixedUpdate does.
	/// </summary>
	private void PositionObjectiveMarker( Transform t, int objIndex = 0 )
	{
		var pos = t.position;
		pos.z = transform.position.z;

		_objectiveMarkers[ objIndex ].renderer.enabled = true;
		var oStartPos = pos;
		var oEndPos   = transform.position;

		oStartPos.z = -65f;
		oEndPos.z   = -65f;

		Vector3 forward = ( oStartPos - oEndPos ).normalized;

		Vector3 oPos = Vector3.zero;
		RaycastHit hit;

		if ( Physics.Linecast( oStartPos, oEndPos, out hit ) )
		{
			oPos = hit.point;
		}

		oPos.z = -5f;

		_objectiveMarkers[ objIndex ].transform.position = oPos;

		var angle = Mathf.Atan2( oStartPos.y - oEndPos.y, oStartPos.x - oEndPos.x );
		angle                                                   *= Mathf.Rad2Deg;
		_objectiveMarkers[ objIndex ].transform.rotation = Quaternion.Euler( 0f, 0f, angle - 90f );
		_objectiveMarkers[ objIndex ].SetSprite( "obj_n" );

		_objectiveMarkers[ objIndex ].renderer.enabled = true;
		var dEnd = oPos;
		// Distances below are measured in the XY plane only; z is zeroed so the depth difference
		// cannot skew them.
		oStartPos.z = 0f;
		oEndPos.z   = 0f;
		dEnd.z      = 0f;

		//Our end point is more distant, this means we cant see the marker at all.
		if ( Vector3.Distance( oStartPos, oEndPos ) < Vector3.Distance( oStartPos, dEnd ) )
			_objectiveMarkers[ objIndex ].renderer.enabled = false;
	}

	/// <summary>
	/// A request stronger than the current shake is ignored 30% of the time, since 30 of the
	/// integers 0 to 99 fall below 30. Otherwise it replaces the current strength outright, even
	/// when it is weaker, and the decay restarts from it.
	/// </summary>
	public void ScreenShake( float strength )
	{
		if ( strength > _screenShakeStrength && UnityEngine.Random.Range( 0, 100 ) < 30 ) return;
		screenShakeVector          = Vector2.zero;
		_bScreenshakeActive        = true;
		_screenShakeStrength       = strength;
	}

	/// <summary>
	/// Distance is measured from the flattened location, and only entries strictly inside radius
	/// are returned.
	/// </summary>
	public List<EnemySpawnLocation> GetSpawnLocationsInRadiusFromLocation( Vector3 l, float radius, float minDistance, float maxDistance )
	{
		l.z = 0f;

		List<EnemySpawnLocation> chunks = _spawnPositions
		                                  .Select( v => new {v, d = Vector3.Distance( l, v.Value.RealPosition )} )
		                                  .Where( a => a.d < radius ).Select( a => a.v.Value ).ToList();


		return chunks;
	}

	/// <summary>
	/// Both bounds are inclusive, so a point exactly at minDistance or maxDistance is returned.
	/// </summary>
	public List<EnemySpawnLocation> GetSpawnLocationsInDonut( Vector3 l, float minDistance, float maxDistance )
	{
		l.z = 0f;

		List<EnemySpawnLocation> chunks = _spawnPositions
		                                  .Select( v => new {v, d = Vector3.Distance( l, v.Value.RealPosition )} )
		                                  .Where( a => a.d >= minDistance && a.d <= maxDistance ).Select( a => a.v.Value ).ToList();

		return chunks;
	}

	/// <summary>
	/// Picks a random spawn more than 7 units from the flattened camera position, marks it as
	/// spawned and writes it back under its key. With no such spawn the list is empty,
	/// Random.Range(0, 0) gives 0, and indexing throws.
	/// </summary>
	public void SpawnPredatorLocation()
	{
		var l = transform.position;
		l.z = 0f;
		var nextSpawn = _spawnPositions
		                .Where( v => Vector3.Distance( l, v.Value.RealPosition ) > 7f )
		                .Select( v => v.Value ).ToList();

		var         loc = nextSpawn[ UnityEngine.Random.Range( 0, nextSpawn.Count ) ];
		Vector3 spawnLoc    = loc.RealPosition;

		GameDirector.intervalManager.SpawnEnemyAtLocation( spawnLoc, out loc.SpawnedEnemy, 6, false, true );
		loc.SpawnedFlag                 = true;
		_spawnPositions[ loc.SpawnIndex ] = loc;
	}

	/// <summary>
	/// Rebuilds effects from a key instead of rolling dice: "dust" or "rain" creates weather and
	/// anything else creates none. The theme then adds its bonus effect, and any theme besides the
	/// four handled throws ArgumentOutOfRangeException.
	/// </summary>
	public void SetupWeatherFromNW( string key )
	{
		if ( _weatherEffect != null ) Destroy( _weatherEffect );
		if ( _bonusEffect   != null ) Destroy( _bonusEffect );
		
		if(key == "dust") _weatherEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary["Ambient_Dust_A"] );
		if(key == "rain") _weatherEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary["Rain_A_Loop"] );
		if ( _weatherEffect != null )
		{
			_weatherEffect.transform.parent        = transform;
			_weatherEffect.transform.localPosition = new Vector3( 0f, 0f, 45f );
		}
		
		switch ( CentralHQ.WorldTheme )
		{
			case ETheme.Coastal:

			
				_bonusEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary[ "Env_Clouds" ] );
				_bonusEffect.transform.parent        = transform;
				_bonusEffect.transform.localPosition = new Vector3( 9.8f, 0f, 46f );

				break;

			case ETheme.Jungle:

				if ( GameDirector.DayState == ELightingMode.Day && key != "rain")
				{
					_bonusEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary[ "Env_Godrays" ] );
					_bonusEffect.transform.parent        = transform;
					_bonusEffect.transform.localPosition = new Vector3( 0f, 5.4f, 46f );
				}


				break;

			case ETheme.Ghosts:

				_bonusEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary[ "Env_Mist" ] );
				_bonusEffect.transform.parent        = transform;
				_bonusEffect.transform.localPosition = new Vector3( -9.8f, 0f, 46f );

				break;

			case ETheme.Foundry:

				_bonusEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary[ "Env_Trash" ] );
				_bonusEffect.transform.parent        = transform;
				_bonusEffect.transform.localPosition = new Vector3( -9.8f, 0f, 46f );

				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Online clients return an empty key and change nothing. Otherwise the old effects are
	/// removed, lighting restarts and weather is rolled.
	/// </summary>
	public string WeatherEffects()
	{
		if ( CentralHQ.IsOnlineGame && !NetworkHQ.IsHost ) return string.Empty;
		if ( _weatherEffect != null ) Destroy( _weatherEffect );
		if ( _bonusEffect   != null ) Destroy( _bonusEffect );

		LightingManager.Instance.StartLighting( true );

		string key = string.Empty;
		// Only the Jungle theme gets weather: a 30% chance of rain on the boss stage, rain always
		// on stage three, and a 5% chance of rain otherwise, with dust in the remaining cases.
		// Other themes keep an empty key.
		if ( CentralHQ.WorldTheme == ETheme.Jungle )
		{
			if ( CentralHQ.WorldStage == EWorldStage.StageBoss )
			{
				if ( UnityEngine.Random.Range( 0, 100 ) < 30 )
				{
					_weatherEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary["Rain_A_Loop"] );
					key = "rain";
				}
			}
			else if ( CentralHQ.WorldStage == EWorldStage.StageThree )
			{
				key = "rain";
				_weatherEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary["Rain_A_Loop"] );
			}
			else
			{
				if ( UnityEngine.Random.Range( 0, 100 ) < 5 )
				{
					key = "rain";
					_weatherEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary["Rain_A_Loop"] );
				}
				else
				{
					key = "dust";
					_weatherEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary["Ambient_Dust_A"] );
				}
			}
		}

		if ( _weatherEffect != null )
		{
			_weatherEffect.transform.parent        = transform;
			_weatherEffect.transform.localPosition = new Vector3( 0f, 0f, 45f );
		}

		switch ( CentralHQ.WorldTheme )
		{
			case ETheme.Coastal:

			
				_bonusEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary[ "Env_Clouds" ] );
				_bonusEffect.transform.parent        = transform;
				_bonusEffect.transform.localPosition = new Vector3( 9.8f, 0f, 46f );

				break;

			case ETheme.Jungle:

				// Godrays need daytime with no rain, so a rainy jungle gets no bonus effect.
				if ( GameDirector.DayState == ELightingMode.Day && key != "rain" )
				{
					_bonusEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary[ "Env_Godrays" ] );
					_bonusEffect.transform.parent        = transform;
					_bonusEffect.transform.localPosition = new Vector3( 0f, 5.4f, 46f );
				}


				break;

			case ETheme.Ghosts:

				_bonusEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary[ "Env_Mist" ] );
				_bonusEffect.transform.parent        = transform;
				_bonusEffect.transform.localPosition = new Vector3( -9.8f, 0f, 46f );

				break;

			case ETheme.Foundry:

				_bonusEffect = ( GameObject ) Instantiate( ParticleManager.ParticleLibrary[ "Env_Trash" ] );
				_bonusEffect.transform.parent        = transform;
				_bonusEffect.transform.localPosition = new Vector3( -9.8f, 0f, 46f );

				break;
			case ETheme.Gameshow:
				break;
			default:

				break;
		}

		// The host sends the key and day state so clients can rebuild the same effects without
		// their own random rolls.
		if ( CentralHQ.IsOnlineGame && NetworkHQ.IsHost )
		{
			NetworkHQ.instance.SendToClients( EGameplayPacketType.WeatherLightingSetup, key, (int)GameDirector.DayState );
		}
		
		return key;
	}

	/// <summary>
	/// Frees the first spawn point holding this enemy so later spawns can reuse it. The counters
	/// drop by one per call, with the hunter counter dropping too for predators, and the object is
	/// then destroyed.
	/// </summary>
	public void RecycleEnemySpawnLocation( Enemy e )
	{
		var spawn = _spawnPositions.Where( x => x.Value.SpawnedEnemy == e ).Select( x => x.Value ).ToArray();
		if ( spawn.Length > 0 )
		{
			var loc = spawn[ 0 ];
			loc.SpawnedFlag  = false;
			loc.SpawnedEnemy = null;
		}

		if ( CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost )
		{
			NetworkHQ.instance.SendToClients( EGameplayPacketType.RecycleEnemy, e.UniqueID );
		}

		if ( e.IsPredator ) GameDirector.intervalManager.ActiveHunterCount--;

		GameDirector.intervalManager.ActiveEnemyCount--;

		Destroy( e.gameObject );
	}

	/// <summary>
	/// Same spawning as SpawnEnemies, but centred on a given location instead of the camera.
	/// </summary>
	public void SpawnEnemiesNetwork( Vector3 location )
	{
		StartCoroutine( _DoSpawnNetworkEnemies( location ) );
	}

	public void SpawnEnemies()
	{
		StartCoroutine( _DoSpawnEnemies() );
	}

	/// <summary>
	/// Chooses spawns 9 to 12 units from the flattened camera position and spawns one every 0.25 s,
	/// stopping at the enemy cap. The cap is checked before every spawn, so enemies added elsewhere
	/// during the waits count against it.
	/// </summary>
	private IEnumerator _DoSpawnEnemies()
	{
		var l = transform.position;
		l.z = 0f;

		var nearbyPositions = _spawnPositions
		                      .Where( v => Vector3.Distance( l, v.Value.RealPosition ) > 9f && Vector3.Distance( l, v.Value.RealPosition ) < 12f )
		                      .Select( v => v.Value ).ToList();

		var mgr = GameDirector.intervalManager;
		mgr.UpdateEnemyCaps();
		mgr.CalculateSpawnPool();

		for ( int i = 0; i < nearbyPositions.Count && GameDirector.ActiveEnemyCount < GameDirector.CurrentEnemyCap; i++ )
		{
			var location = nearbyPositions[ i ];
			mgr.SpawnEnemyAtLocation( location.RealPosition, out location.SpawnedEnemy, -1, false, true );
			location.SpawnedFlag                   = true;
			_spawnPositions[ location.SpawnIndex ] = location;
			yield return new WaitForSeconds( 0.25f );
		}
	}

	/// <summary>
	/// Refreshes the caps and spawn pool before the loop, like _DoSpawnEnemies, and writes each
	/// used entry back under its SpawnIndex.
	/// </summary>
	private IEnumerator _DoSpawnNetworkEnemies( Vector3 l )
	{
		l.z = 0f;

		List<EnemySpawnLocation> refinedPos = _spawnPositions
		                                      .Where( v => Vector3.Distance( l, v.Value.RealPosition ) > 9f && Vector3.Distance( l, v.Value.RealPosition ) < 12f )
		                                      .Select( v => v.Value ).ToList();

		var mgr  = GameDirector.intervalManager;
		mgr.UpdateEnemyCaps();
		mgr.CalculateSpawnPool();

		var i = 0;

		while ( i < refinedPos.Count && GameDirector.ActiveEnemyCount < GameDirector.CurrentEnemyCap )
		{
			var temp      = refinedPos[ i ];
			var spawnLoc = temp.RealPosition;
			mgr.SpawnEnemyAtLocation( spawnLoc, out temp.SpawnedEnemy, -1, false, true );
			temp.SpawnedFlag                     = true;
			_spawnPositions[ temp.SpawnIndex ] = temp;
			yield return new WaitForSeconds( 0.25f );
			i++;
		}
	}
}
