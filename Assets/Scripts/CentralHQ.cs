/*
 * Keeps one persistent object that loads the game's shared configuration at startup, advances the
 * Steam SDK every frame and plays an idle attract movie. Awake keeps the first instance and
 * destroys any later copies. On that instance only, Start caches the weapon prefabs, parses the
 * weapon, ammo, hero, enemy and boss text assets into static collections the rest of the game
 * reads, then binds four Rewired players. Update tracks the time of the last input, and after 20
 * idle seconds on the entry scene it starts an attract movie; a coroutine restores the GUI and
 * music once the movie stops. On quit, Cleanup saves stats and settings and releases Steam.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ManagedSteam;
using Rewired;
using UnityEngine;

[RequireComponent (typeof (InputManager))]
[RequireComponent (typeof (GameSettings))]
public class CentralHQ : MonoBehaviour {
	public  static          string                                  ActiveBGMusic;          // Holds the name of the music playlist for current enviroment.
	public  static CentralHQ         hqInstance;                             // Singleton Holder

	/// <summary>
	/// Compared against the mouse position each frame, so moving the mouse counts as input even
	/// when no key is held.
	/// </summary>
	private              Vector3     prevMousePosition;
	private static       AudioManager audioManager;
	public  static       bool        IsOnlineMultiplayer     = false;
	private static       bool        bMusicActive            = true;
	public  static       int         AutoJoinIndex;
	public  static       int         LastLevelID;
	/// <summary>
	/// Reset by any key or mouse movement and when an attract movie ends; Update starts attract
	/// mode once Time.time is more than 20 seconds past it.
	/// </summary>
	public               float       lastInputTime           = 0;

	public static int OnlineLocalControllerIndex;

	/* INPUT/JOIN STATE */
	public  static       EGameConnection         GameConnectionType;

	/// <summary>
	/// Only EGameConnection.Online reads as true, so any other value counts as offline. The setter
	/// only ever writes Online or Offline.
	/// </summary>
	public static bool IsOnlineGame {
		get { return GameConnectionType == EGameConnection.Online; }
		set { GameConnectionType = value ? EGameConnection.Online : EGameConnection.Offline; }
	}

	public bool             bShowingAttract    = false;
	public GameObject       versionDisplayLabel;

	/// <summary>
	/// Short-circuits, so NetworkHQ.IsHost is only read when the game is online.
	/// </summary>
	public static bool OfflineOrOnlineAndHost { get { return !IsOnlineGame || IsOnlineGame && NetworkHQ.IsHost; } }

	public static EJoinState[] JoinStates;

	/* CHARACTER SELECTION */
	public static int[]						CharacterChoices;
	public static int[,]					WeaponChoices;
	public static int[,]					WeaponRawChoices;

	/* LEVEL SELECTION */
	public static ETheme WorldTheme;
	public static EWorldStage WorldStage;

	/* ATTRACT */
	AudioClip[] attractModeAudioCache;
	float[] attractModeAudioVolCache;

	/* Boss config */
	public static Dictionary<string, BossConfig>	BossList;

	public bool CanDoAttractMode { get { return Application.loadedLevelName == "GameEntryPointAndLoading"; } }

	/// <summary>
	/// Does nothing once steamSDK is null, and nulls it at the end, so a repeated call is harmless.
	/// Stats and settings are saved and any open lobby is left before the SDK is released. In the
	/// editor only managed resources are released; builds call a full Shutdown.
	/// </summary>
	void Cleanup() {
		if(steamSDK != null) {
			GameStats.SaveStatistics();
			GameSettings.GenerateSaveFile();

			if(SteamActiveLobby != SteamTypes.SteamID.Invalid) {
				steamSDK.Matchmaking.LeaveLobby(SteamActiveLobby);
			}

			if(Application.isEditor) {
				steamSDK.ReleaseManagedResources();
			} else {
				steamSDK.Shutdown();
			}

			this.steamSDK = null;
		}
	}

	/// <summary>
	/// The guard keeps duplicate objects, which Awake is destroying, from reloading the configs.
	/// The config lists are recreated here, so they stay null until this runs.
	/// </summary>
	void Start() {
		if(hqInstance != this) return;
		bMusicActive = true;

		_weaponConfig = new List<WeaponConfig>();
		_ammoConfig = new List<AmmoConfig>();
		_enemyConfig = new List<EnemyConfig>();
		_heroConfig = new List<HeroConfig>();
		steamSDK = Steam.Instance;

		WeaponTrueIndexes = new int[20];

		WeaponTrueIndexes[0] = 0;
		WeaponTrueIndexes[1] = 5;
		WeaponTrueIndexes[2] = 1;
		WeaponTrueIndexes[3] = 3;
		WeaponTrueIndexes[4] = 12;
		WeaponTrueIndexes[5] = 19;
		WeaponTrueIndexes[6] = 20;
		WeaponTrueIndexes[7] = 22;
		WeaponTrueIndexes[8] = 23;
		WeaponTrueIndexes[9] = 18;
		WeaponTrueIndexes[10] = 13;
		WeaponTrueIndexes[11] = 21;
		WeaponTrueIndexes[12] = 24;
		WeaponTrueIndexes[13] = 25;
		WeaponTrueIndexes[14] = 26;
		WeaponTrueIndexes[15] = 27;
		WeaponTrueIndexes[16] = 28;
		WeaponTrueIndexes[17] = 29;
		WeaponTrueIndexes[18] = 2;
		WeaponTrueIndexes[19] = 30;

		// Prefabs are keyed by object name, and Dictionary.Add throws if two weapon prefabs share
		// a name.
		UnityEngine.Object[] weaponTemplates = Resources.LoadAll ("Prefabs/Combat/Weapons", typeof (Weapon));
		WeaponCache = new Dictionary<string, Weapon>();
		for(int i = 0; i < weaponTemplates.Length; i++) {
			WeaponCache.Add(((Weapon)weaponTemplates[i]).name, (Weapon)weaponTemplates[i]);
		}
		weaponTemplates = null;

		// Lines of 10 characters or fewer are skipped as blank. The loop index i still counts the
		// skipped lines, so a weapon's enum depends on its raw line number in the file.
		string[] data = ((TextAsset)Resources.Load ("Config/weaponConfig", typeof (TextAsset))).text.Split ('\n');
		for (int i = 0; i < data.Length; i++) {
			if (data[i].Length > 10) {
				WeaponConfig w = new WeaponConfig (string.Empty);
				w.ImportWeapon (data[i]);
				w.WeaponEnumGroup = FindWeaponEnum(i);
				_weaponConfig.Add (w);
			}
		}

		data = ((TextAsset)Resources.Load ("Config/ammoConfig", typeof (TextAsset))).text.Split ('\n');
		for (int i = 0; i < data.Length; i++) {
			if (data[i].Length > 10) {
				AmmoConfig a = new AmmoConfig ();
				a.ImportAmmo (data[i]);
				_ammoConfig.Add (a);
			}
		}

		data = ((TextAsset)Resources.Load ("Config/heroConfig", typeof (TextAsset))).text.Split ('\n');
		for (int i = 0; i < data.Length; i++) {
			if (data[i].Length > 10) {
				HeroConfig h = new HeroConfig ();
				h.ImportHeroData (data[i]);
				_heroConfig.Add (h);
			}
		}

		data = ((TextAsset)Resources.Load ("Config/enemyConfig", typeof (TextAsset))).text.Split ('\n');
		for (int i = 0; i < data.Length; i++) {
			if (data[i].Length > 10) {
				EnemyConfig e = new EnemyConfig ();
				e.ImportEnemyData (data[i]);
				_enemyConfig.Add (e);
			}
		}

		BossList = new Dictionary<string, BossConfig>();

		// Trimmed lines longer than 5 characters are collected; a line that starts with '[' closes
		// the previous chunk into a BossConfig. For example, "[BossA]", "x=1", "[BossB]", "y=2"
		// builds BossA when "[BossB]" is reached, and BossB after the loop. A repeated BossName
		// throws on Add.
		List<string> rawBossData = new List<string>(((TextAsset)Resources.Load("Config/bossConfig", typeof(TextAsset))).text.Split('\n'));
		List<string> chunkData = new List<string>();
		for(int i = 0; i < rawBossData.Count; i++) {
			if (rawBossData[i].Length > 5) {
				if(rawBossData[i][0] == '[' && chunkData.Count > 0) {
					BossConfig bc = new BossConfig();
					bc.ImportBossConfig(chunkData);
					
					BossList.Add(bc.BossName, bc);
					
					chunkData.Clear();
				}

				chunkData.Add(rawBossData[i].Trim());
			}
		}

		// The final chunk has no following '[' line to close it, so it is imported here.
		BossConfig lastBoss = new BossConfig();
		lastBoss.ImportBossConfig(chunkData);
		BossList.Add(lastBoss.BossName, lastBoss);




		// SystemInput and AllPlayerInputs[0] are the same Rewired player, id 0. The maps are
		// loaded only after all four players are fetched.
		SystemInput = ReInput.players.GetPlayer(0);
		AllPlayerInputs = new Player[4];
		AllPlayerInputs[0] = ReInput.players.GetPlayer(0);
		AllPlayerInputs[1] = ReInput.players.GetPlayer(1);
		AllPlayerInputs[2] = ReInput.players.GetPlayer(2);
		AllPlayerInputs[3] = ReInput.players.GetPlayer(3);
		
		InputManager.instance.LoadAllMaps();
	}

	/// <summary>
	/// Stops each environment sound by its MasterAudio name; a new environment needs its own line
	/// here.
	/// </summary>
	public static void KillAllBGM() {
		MasterAudio.StopAllOfSound("island_enviroment");
		MasterAudio.StopAllOfSound("jungle_enviroment");
		MasterAudio.StopAllOfSound("ghost_enviroment");
		MasterAudio.StopAllOfSound("gameshow_environment");
		MasterAudio.StopAllOfSound("robo_environment");
		MasterAudio.StopAllOfSound("arbyter_move");
	}

	void OnApplicationQuit() {
		Cleanup();
	}

	private static bool _bSpawnTimerActive = false;
	public static bool EditingTextField = false;
	public static bool isReturningFromLevelSelect = false;

	/// <summary>
	/// The first instance to wake becomes the singleton; any later copy destroys its own
	/// GameObject.
	/// </summary>
	void Awake() {
		// Create object, cache it
		if(hqInstance == null) { hqInstance = this; }

		// Kill duplicates
		if(hqInstance != null && hqInstance != this)
			Destroy(gameObject);

		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Every child of "AttractMovies" must carry a MovieTexture as its main texture; only child 0
	/// is played. The menu playlist is muted while the movie's own audio plays through this
	/// object's AudioSource. bShowingAttract stops Update from restarting attract mode while the
	/// movie runs.
	/// </summary>
	void StartAttractMode() {
		int index = 0;
		transform.position = Vector3.zero;
		AttractModeParent = GameObject.Find("AttractMovies");
		_attractMovies = new MovieTexture[AttractModeParent.transform.childCount];
		for(int i = 0; i < AttractModeParent.transform.childCount; i++) {
			_attractMovies[i] = (MovieTexture)AttractModeParent.transform.GetChild(i).renderer.material.mainTexture;
		}
		GameObject r = AttractModeParent.transform.GetChild(index).gameObject;
		r.renderer.enabled = true;
		_attractMovies[index].Play();

		MasterAudio.MutePlaylist("_TangoMusicPlaylistController");

		if(Application.loadedLevelName == "LevelSelect") {
			LevelSelectManager lsm = (LevelSelectManager)GameObject.FindObjectOfType(typeof(LevelSelectManager));
			lsm.StopTVVideo();
		}

		audio.clip = _attractMovies[index].audioClip;
		audio.volume = 1.0f;
		audio.Play();
		
		bShowingAttract = true;
		GameSettings.HideGUI = true;
		StartCoroutine( CheckForAttractModeEnd(_attractMovies[index], index) );
	}
	/// <summary>
	/// Waits half a second and then polls once per frame while the movie plays. Any key stops the
	/// movie, and the state is restored at once. After the loop, audio is stopped, the renderer
	/// hidden, the GUI and playlist restored, and lastInputTime reset, so the next attract movie
	/// needs another 20 idle seconds.
	/// </summary>
	IEnumerator CheckForAttractModeEnd(MovieTexture t, int i) {
		int flashTicker = 30;
		yield return new WaitForSeconds(0.5f);
		while(t.isPlaying) {
			flashTicker--;
			if(flashTicker == 0) {
				flashTicker = 30;
			}
			if(Input.anyKey) {
				t.Stop ();
				
				AttractModeParent.transform.GetChild(i).renderer.enabled = false;
				bShowingAttract = false;
				GameSettings.HideGUI = false;

				MasterAudio.PlaySound("menu_start");

				lastInputTime = Time.time;
				MasterAudio.UnmutePlaylist("_TangoMusicPlaylistController");

				if(Application.loadedLevelName == "LevelSelect") {
					LevelSelectManager lsm = (LevelSelectManager)GameObject.FindObjectOfType(typeof(LevelSelectManager));
					lsm.ResumeVideo();
				}
			}
			yield return 0;
		}
		t.Stop ();
		audio.Stop();
		AttractModeParent.transform.GetChild(i).renderer.enabled = false;
		bShowingAttract = false;
		GameSettings.HideGUI = false;
		MasterAudio.PlaySound("menu_start");
		MasterAudio.UnmutePlaylist("_TangoMusicPlaylistController");

		lastInputTime = Time.time;

		if(Application.loadedLevelName == "LevelSelect") {
			LevelSelectManager lsm = (LevelSelectManager)GameObject.FindObjectOfType(typeof(LevelSelectManager));
			lsm.ResumeVideo();
		}
	}

	/// <summary>
	/// The idle check runs before this frame's input is read, so it uses the time recorded on
	/// earlier frames.
	/// </summary>
	void Update() {
		if(CanDoAttractMode) {
			if(!bShowingAttract) {
				if(Time.time - lastInputTime > 20f) {
					lastInputTime = Time.time;
					StartAttractMode();
				}
			}
		}

		if(steamSDK != null)
			steamSDK.Update();

		if(Input.anyKey || Input.mousePosition != prevMousePosition) {
			lastInputTime = Time.time;
		}
		prevMousePosition = Input.mousePosition;

		// Debug keys: F3 mutes or unmutes all four playlists, PageDown resets every Steam stat,
		// and F1 toggles DebugZombie in any scene whose name contains "Game", the entry scene
		// included.
		if(GameSettings.DebugMode) {
			if(Input.GetKeyDown(KeyCode.F3)) {
				bMusicActive = !bMusicActive;
				if(!bMusicActive) {
					MasterAudio.MutePlaylist("CommandoA");
					MasterAudio.MutePlaylist("CommandoB");
					MasterAudio.MutePlaylist("CommandoC");
					MasterAudio.MutePlaylist("_TangoMusicPlaylistController");
				} else {
					MasterAudio.UnmutePlaylist("CommandoA");
					MasterAudio.UnmutePlaylist("CommandoB");
					MasterAudio.UnmutePlaylist("CommandoC");
					MasterAudio.UnmutePlaylist("_TangoMusicPlaylistController");
				}
			}
			if(Input.GetKeyDown(KeyCode.PageDown)) {
				steamSDK.Stats.ResetAllStats(true);
			}

			if(Application.loadedLevelName.IndexOf("Game") != -1) {
				if(Input.GetKeyDown(KeyCode.F1)) {
					DebugZombie = !DebugZombie;
				}
			}
		}
	}

	public static Steam SteamInterface;
	public static SteamTypes.SteamID SteamActiveLobby;
	public Steam steamSDK;

	public GameObject AttractModeParent;
	public MovieTexture[] _attractMovies;

	// Holy Grail. Here's where the entire game pulls the configs from. Defined in Start()
	private static List<HeroConfig> _heroConfig;
	/// <summary>
	/// These accessors hand out the same list instances Start filled, so any change a caller makes
	/// is seen game-wide.
	/// </summary>
	public static List<HeroConfig> HeroBarracks { get { return _heroConfig; } }

	private static List<AmmoConfig> _ammoConfig;
	public static List<AmmoConfig> AmmoData { get { return _ammoConfig; } }

	private static List<WeaponConfig> _weaponConfig;
	public static List<WeaponConfig> WeaponData { get { return _weaponConfig; } }

	private static List<EnemyConfig> _enemyConfig;
	public static List<EnemyConfig> EnemyData { get { return _enemyConfig; } }

	public static bool ShowDebug;

	public static EWeapons FindWeaponEnum(int index) {
		for(int i = 0; i < WeaponTrueIndexes.Length; i++) {
			if(index == WeaponTrueIndexes[i])
				return (EWeapons)i;
		}
		return EWeapons.AriusA1;
	}


	public static bool TogglePropExplosions = false;

	/// <summary>
	/// This is a CACHE! CloneWeapon when setting the weapon slot (ie Equip())
	/// </summary>
	private static Dictionary<string, Weapon> WeaponCache;
	/// <summary>
	/// Returns a new instance of the cached template, so the template itself is never changed. A
	/// key with no cached prefab throws KeyNotFoundException.
	/// </summary>
	public static Weapon AssignWeapon(string key) {
		return (Weapon)GameObject.Instantiate(WeaponCache[key]);
	}

	/// <summary>
	/// Takes the first cached weapon whose ConfigID equals weaponIndex; if none match, First throws
	/// InvalidOperationException.
	/// </summary>
	public static Weapon FindWeaponByIndex(int weaponIndex) {
		Weapon template = WeaponCache.First(x => (int)(x.Value.ConfigID) == weaponIndex).Value;
		return (Weapon)GameObject.Instantiate( template );
	}
	
	
	// Score to give a particular spawner once cleared
	public static int UnassignedScore;
	
	public static TFHostData ActiveTFHostData;

	public static bool DebugZombie;

	public static int[] WeaponTrueIndexes;

	public static IntervalManager Director;
	
	public static Player SystemInput;
	public static Player[] AllPlayerInputs;
}
