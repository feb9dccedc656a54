/*
 * Builds each scene in code instead of loading it from a file. Load looks up a scene name in a
 * table and runs its builder. Each builder creates GameObjects, adds components, and wires their
 * fields to child objects and to assets from Resources. Small helpers create plain objects,
 * components, numbered sets, clickable items, labels, prompts and text fields. Game.Boot installs
 * Load as Application.sceneLoader, so every scene change passes through this table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Scenes {
	/// <summary>
	/// Maps each scene name to its builder. PlayerSelectOffline is wrapped so that, loaded on its
	/// own, it also gets the gutter, while NetworkGame reuses it without one.
	/// </summary>
	static readonly Dictionary<string, Action> table = new Dictionary<string, Action> {
		{ "GameEntryPointAndLoading", EntryPoint },
		{ "MainMenu", MainMenuScene },
		{ "PlayerSelectOffline", () => { PlayerSelectOffline(); Gutter(); } },
		{ "LevelSelect", LevelSelect },
		{ "GameCommando", GameCommando },
		{ "GunShop", GunShop },
		{ "Workshop", Workshop },
		{ "Leaderboard", Leaderboard },
		{ "GameSettings", GameSettingsScene },
		{ "Credits", Credits },
		{ "NetworkEntryPoint", NetworkEntryPointScene },
		{ "NetworkHostGame", NetworkHostGame },
		{ "NetworkSearchGame", NetworkSearchGame },
		{ "NetworkLobby", NetworkLobby },
		{ "NetworkGame", NetworkGame },
	};

	public static void Load(string name) {
		// An unknown name throws KeyNotFoundException from the dictionary indexer.
		table[name]();
	}

	/// <summary>
	/// Creates a named object, parents it when a parent is given, and applies the active flag last.
	/// Objects built with active false start hidden.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null, bool active = true) {
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// Creates a new object through Obj and returns the component added to it. Each call gives the
	/// component its own object.
	/// </summary>
	static T Add<T>(string name, Transform parent = null) where T : Component {
		return Obj(name, parent).AddComponent<T>();
	}

	/// <summary>
	/// Each object gets its index appended to the name. For count 3 with "MenuOption", this yields
	/// MenuOption0, MenuOption1 and MenuOption2, in array order.
	/// </summary>
	static T[] Many<T>(string name, int count, Transform parent = null) where T : Component {
		var all = new T[count];
		for (int i = 0; i < count; i++) all[i] = Add<T>(name + i, parent);
		return all;
	}

	/// <summary>
	/// Tags the camera MainCamera, the tag Unity uses to identify the main camera.
	/// </summary>
	static void Camera() {
		var cam = Add<Camera>("Main Camera");
		cam.tag = "MainCamera";
	}

	static void EntryPoint() {
		Camera();
		var movies = Obj("AttractMovies");
		var movie = Add<SpriteRenderer>("AttractMovie", movies.transform);
		// The material has no shader and only carries the attract movie texture. The renderer
		// starts disabled.
		movie.material = new Material((Shader)null) { mainTexture = Resources.Load<MovieTexture>("Movies/Attract") };
		movie.enabled = false;
		var hq = new GameObject("CentralHQ");
		hq.AddComponent<AudioSource>();
		hq.AddComponent<CentralHQ>();
		hq.AddComponent<GameStats>();
		hq.AddComponent<LeaderboardController>();
		// PublicPrefab receives every GameObject under Prefabs/Global.
		hq.AddComponent<ResourcesManager>().PublicPrefab = Resources.LoadAll<GameObject>("Prefabs/Global");
		var settings = hq.GetComponent<GameSettings>();
		settings.RussianFontObject = Resources.Load<tk2dFontData>("Fonts/Russian data");
		settings.RussianUIFontObject = Resources.Load<tk2dFontData>("Fonts/RussianUI data");
		var splash = Add<SplashController>("SplashController");
		splash._logoSheen = Add<tk2dSpriteAnimator>("LogoSheen", splash.transform);
		splash._mainBG = Add<tk2dSprite>("MainBG", splash.transform);
		Add<ChangelogViewer>("ChangelogViewer");
	}

	/// <summary>
	/// Makes an object clickable. It adds a BoxCollider and a MouseUI that points back at the
	/// linked menu object, with the item's index and an optional action string.
	/// </summary>
	static MouseUI Mouse(GameObject go, GameObject linked, int index, string action = null) {
		go.AddComponent<BoxCollider>();
		var ui = go.AddComponent<MouseUI>();
		ui.LinkedObject = linked;
		ui.ItemIndex = index;
		ui.ItemAction = action;
		return ui;
	}

	static void Gutter() {
		Add<GutterBack>("GutterBack");
	}

	/// <summary>
	/// Keyed label: a tk2dTextMesh with a TFLabel on the same object, set to a language category
	/// and key index. The category defaults to Menu. A call with three or four arguments picks this
	/// overload.
	/// </summary>
	static TFLabel Label(string name, Transform parent, int key, ELanguageCategory category = ELanguageCategory.Menu) {
		var label = Add<tk2dTextMesh>(name, parent).gameObject.AddComponent<TFLabel>();
		label.LanguageCategory = category;
		label.LanguageKeyIndex = key;
		return label;
	}

	/// <summary>
	/// Builds eight menu options in a fixed order, so index i in MenuOptions matches the MouseUI
	/// ItemIndex i (0 SinglePlayer through 7 Quit). Every option starts with the inactive sprite.
	/// The quit prompt, quit confirmation and offline prompt start hidden.
	/// </summary>
	static void MainMenuScene() {
		Camera();
		var menu = Obj("MainMenu");
		var names = new[] { "SinglePlayer", "LocalCoop", "Online", "Workshop", "GunShop", "Leaderboard", "Settings", "Quit" };
		var m = menu.AddComponent<MainMenu>();
		m.MenuOptions = new tk2dSprite[names.Length];
		for (int i = 0; i < names.Length; i++) {
			m.MenuOptions[i] = Add<tk2dSprite>(names[i], menu.transform);
			m.MenuOptions[i].SetSprite("2_TF_MainMenu_Splash_inactive");
			Mouse(m.MenuOptions[i].gameObject, menu, i);
		}
		m.menuMarkerObj = Obj("MenuMarker", menu.transform).transform;
		m.QuitPrompt = Obj("QuitPrompt", menu.transform, false);
		m.QuitConfirm = Obj("QuitConfirm", menu.transform, false);
		m._offlinePrompt = Obj("OfflinePrompt", menu.transform, false);
	}

	/// <summary>
	/// Unkeyed label: the TFLabel is added first, and a text mesh on the same object becomes its
	/// mainText. With only a name and a Transform, this overload is chosen, because the other one
	/// needs a key.
	/// </summary>
	static TFLabel Label(string name, Transform parent = null) {
		var label = Add<TFLabel>(name, parent);
		label.mainText = label.gameObject.AddComponent<tk2dTextMesh>();
		return label;
	}

	/// <summary>
	/// Builds four character-select panels, CharacterSelectPanel0 to 3, and gives each one its full
	/// set of children. Joined, WeaponDisplay, LockedIn and StartGameIcons start hidden, and the
	/// other children start visible. PlayerJoinManager goes on the root after the panels exist, so
	/// it can be handed the finished array.
	/// </summary>
	static void PlayerSelectOffline() {
		Camera();
		var root = Obj("PlayerJoinManager");
		var panels = Many<CharacterSelectPanel>("CharacterSelectPanel", 4, root.transform);
		foreach (var p in panels) {
			var t = p.transform;
			p.JoinedObject = Obj("Joined", t, false);
			p.NotJoinedObject = Obj("NotJoined", t);
			p.SelectionDisplayName = Add<tk2dTextMesh>("Name", t);
			p.workshopName = Add<tk2dTextMesh>("WorkshopName", t);
			p.CharSelectionSprite = Add<tk2dClippedSprite>("Character", t);
			p.WeaponSelectionSprite = Add<tk2dSprite>("Weapon", t);
			p.WeaponDisplay = Obj("WeaponDisplay", t, false);
			p._lockedIn = Obj("LockedIn", t, false);
			p._weaponASprite = Add<tk2dSprite>("WeaponA", t);
			p._weaponBSprite = Add<tk2dSprite>("WeaponB", t);
			p._weaponThrownSprite = Add<tk2dSprite>("WeaponT", t);
			p._wAArrow = Add<SpriteRenderer>("ArrowA", t);
			p._wBArrow = Add<SpriteRenderer>("ArrowB", t);
			p._wThrownArrow = Add<SpriteRenderer>("ArrowT", t);
			p.bgSprite = Add<tk2dSprite>("Card", t);
			p.JoinButtonIcon = Obj("JoinButton", t);
			p.ConfirmCharButtons = Obj("ConfirmCharButtons", t);
			p.ConfirmWeaponIcons = Obj("ConfirmWeaponIcons", t);
			p.StartGameIcons = Obj("StartGameIcons", t, false);
			p._customRenderer = Add<SpriteRenderer>("Workshop", t);
			p.PressToJoinLabel = Obj("PressToJoin", t);
		}
		var m = root.AddComponent<PlayerJoinManager>();
		m.Panels = panels;
		m.GameModeLabel = Label("GameMode", root.transform);
		m.LobbyStatus = Label("LobbyStatus", root.transform);
	}

	/// <summary>
	/// Builds the level-select TV. The out-of-stock display is hidden by deactivating its object,
	/// while the locked display only has its renderer disabled.
	/// </summary>
	static void LevelSelect() {
		Camera();
		var root = Obj("LevelSelectManager");
		var t = root.transform;
		var tv = Add<SpriteRenderer>("TV", t);
		tv.gameObject.AddComponent<AudioSource>();
		var m = root.AddComponent<LevelSelectManager>();
		m._tvScreenObject = tv.gameObject;
		m._tvDisplaySprite = Add<tk2dSprite>("TVDisplay", t);
		m._vhsDisplaySprite = Add<tk2dSprite>("VHS", t);
		m._outOfStockDisplay = Add<SpriteRenderer>("OutOfStock", t);
		m._outOfStockDisplay.gameObject.SetActive(false);
		m._lockedDisplay = Add<SpriteRenderer>("Locked", t);
		m._lockedDisplay.enabled = false;
		m._staticDisplay = Add<SpriteRenderer>("Static", t);
		m.DebugDisplay = Add<tk2dTextMesh>("LevelName", t);
		m.TvMaterials = new Material[20];
		// Loads twenty movie materials, from Movies/Level0 to Movies/Level19, indexed by i.
		for (int i = 0; i < 20; i++)
			m.TvMaterials[i] = new Material((Shader)null) { mainTexture = Resources.Load<MovieTexture>("Movies/Level" + i) };
	}

	/// <summary>
	/// Builds one player's HUD, named PlayerUI plus the index, with bars, portraits, text fields
	/// and three grenade slot objects, Grenade0 to Grenade2.
	/// </summary>
	static PlayerUIHandler PlayerHud(int i, Transform parent) {
		var ui = Add<PlayerUIHandler>("PlayerUI" + i, parent);
		var t = ui.transform;
		ui.playerIndex = i;
		ui.hpBar = Add<tk2dSprite>("HP", t).transform;
		ui.staminaBar = Obj("Stamina", t).transform;
		ui.xpBar = Obj("XP", t).transform;
		ui.damageBar = Add<tk2dSprite>("Damage", t).transform;
		ui.profilePic = Add<tk2dSprite>("Portrait", t);
		ui.workshopSpriteRenderer = Add<SpriteRenderer>("WorkshopPortrait", t);
		ui.ammoBar = Add<tk2dTextMesh>("Ammo", t);
		ui.cashBar = Add<tk2dTextMesh>("Cash", t);
		ui.pointsBar = Add<tk2dTextMesh>("Points", t);
		ui.ComboText = Add<tk2dTextMesh>("Combo", t);
		ui.MultiplierText = Add<tk2dTextMesh>("Multiplier", t);
		ui._grenadeText = Add<tk2dTextMesh>("Grenades", t);
		ui.weaponShield = Add<tk2dSprite>("WeaponShield", t);
		ui.weaponBG = Add<tk2dSprite>("WeaponBG", t);
		ui._grenades = new GameObject[3];
		for (int g = 0; g < 3; g++) ui._grenades[g] = Obj("Grenade" + g, t);
		return ui;
	}

	/// <summary>
	/// The order of this list sets each effect's index in ParticleManager.particles.
	/// </summary>
	static readonly string[] particleNames = { "AlienBlood_Hit_A", "Ambient_Dust_A", "BloatExplosion_A", "BushDestroy_A", "Critical_Hit_A", "ElectricGun_Hit_A",
		"EnemyBloodDeath_A", "EnemyBlood_Hit_A", "EnemyDeathGhost_A", "EnemyDeathGhost_B", "EnemyDeathGhost_C", "Environment_Hit_A", "FireballGun_Hit_A",
		"GhostHeal_A", "Gordon_Dash_A", "HumanBossDeath_A", "IceBall_Hit_A", "Landmine_A", "NeutronBall_Hit_A", "ObjectiveExplosion_A", "RadioSignal_A",
		"RadioSuccess_A", "RadioObj_On_A", "RadioObj_Off_A", "Rain_A_Loop", "Slam_Hit_A", "Sparks_Source", "TF_Arbyter_DeathExplode", "TF_Arbyter_LimbDeath",
		"TF_Poisoned", "Teleport_A", "Tile_Damage_Smoke", "WallDestroy_A", "Smoke_Black_A", "Smoke_Wind_Black_A", "Smoke_Red_A", "Smoke_Wind_Red_A",
		"Env_Clouds", "Env_Godrays", "Env_Mist", "Env_Trash", "Explosion_A", "Skirt_Bush_A", "Skirt_Water_A", "IceBall_A", "Fireball_A", "ElectricBall_A",
		"NeutronBall_B", "GhostBall_A" };

	static void Particles() {
		var pm = Add<ParticleManager>("ParticleManager");
		pm.particles = new GameObject[particleNames.Length];
		for (int i = 0; i < particleNames.Length; i++) {
			// Names that start with "TF_" are loaded as they stand, and all others get a "TF_GFX_"
			// prefix. "Explosion_A" loads Prefabs/Particles/TF_GFX_Explosion_A, while
			// "TF_Poisoned" loads Prefabs/Particles/TF_Poisoned.
			pm.particles[i] = Resources.Load<GameObject>("Prefabs/Particles/" + (particleNames[i].StartsWith("TF_") ? "" : "TF_GFX_") + particleNames[i]);
			pm.particles[i].GetComponent<ParticleSystem>();
		}
	}

	/// <summary>
	/// Builds the gameplay scene. GameCamera carries the camera, scroller, UI tree, conversation
	/// box, lighting and news ticker. Particles come next, then _Systems with pathfinding, enemy
	/// intervals and objectives. Last comes GameDirector, which receives the same PathFinder, four
	/// player HUDs, the UI objects and the combat and UI prefabs.
	/// </summary>
	static void GameCommando() {
		var cam = Obj("GameCamera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<tk2dCamera>();
		var scroller = cam.AddComponent<CameraScroller>();
		scroller._markerPrefab = Resources.Load<tk2dSprite>("Prefabs/UI/ObjectiveMarker");
		scroller._uiObject = Obj("UI", cam.transform);
		scroller.LoadingPrompt = Obj("LoadingPrompt", cam.transform);
		Add<tk2dTextMesh>("LoadingText", scroller.LoadingPrompt.transform);
		var ui = scroller._uiObject.transform;
		Add<tk2dTextMesh>("lblObjectivesHeader", ui);
		Add<tk2dTextMesh>("objSlam", cam.transform);
		// _UICamera is created as a root object before GameDirector is wired, so the
		// GameObject.Find call further down can locate it.
		Obj("_UICamera");
		var conv = Add<ConversationManager>("ConversationManager", cam.transform);
		conv.ConversationBox = Obj("ConversationBox", conv.transform, false);
		conv.BGFade = Obj("BGFade", conv.transform, false);
		conv.NameLabel = Add<tk2dTextMesh>("ConvName", conv.ConversationBox.transform);
		conv.TextLabel = Add<tk2dTextMesh>("ConvText", conv.ConversationBox.transform);
		conv.Portrait = Add<tk2dSprite>("ConvPortrait", conv.ConversationBox.transform);
		Particles();
		var systems = Obj("_Systems");
		var path = systems.AddComponent<PathFinder>();
		var im = systems.AddComponent<IntervalManager>();
		// Sets the interval bounds to 2 and 4 seconds, along with the five enemy prefabs.
		im.MinimumIntervalTime = 2f;
		im.MaximumIntervalTime = 4f;
		im.BaseEnemyPrefab = Resources.Load<Enemy>("Prefabs/Enemies/_Enemy");
		im.PredatorPrefab = Resources.Load<Enemy>("Prefabs/Enemies/_Predator");
		im.GhostPrefab = Resources.Load<Enemy>("Prefabs/Enemies/_Ghost");
		im.ZombiePrefab = Resources.Load<Enemy>("Prefabs/Enemies/_Zombie");
		im.DronePrefab = Resources.Load<Enemy>("Prefabs/Enemies/_Drone");
		systems.AddComponent<ObjectiveManager>();
		var light = Add<LightingManager>("LightingManager", cam.transform);
		light.gameObject.AddComponent<SpriteRenderer>();
		light._nightMaterial = new Material((Shader)null);
		var d = Obj("GameDirector").AddComponent<GameDirector>();
		d._pathFinder = path;
		d.PlayerPrefab = Resources.Load<PlayerController>("Prefabs/__Player");
		d.PlayerUI = new PlayerUIHandler[4];
		// The four HUDs are built under the UI object, and their array index matches playerIndex.
		for (int i = 0; i < 4; i++) d.PlayerUI[i] = PlayerHud(i, ui);
		d._startGameLabel = Add<tk2dTextMesh>("StartGameLabel", ui).gameObject;
		d._objectiveUI = Obj("ObjectiveUI", ui);
		d.ObjectiveText = Add<tk2dTextMesh>("ObjectiveText", d._objectiveUI.transform);
		d.ScoreText = Add<tk2dTextMesh>("ScoreText", ui);
		var ticker = Add<NewsTicker>("NewsTicker", cam.transform);
		ticker.NewsLabel = ticker.gameObject.AddComponent<tk2dTextMesh>();
		// The boss UI starts hidden, with its name label and HP object inside it.
		d._bossUI = Obj("BossUI", ui, false);
		d._bossUIName = Add<tk2dTextMesh>("BossName", d._bossUI.transform);
		d._bossUIHP = Obj("BossHP", d._bossUI.transform);
		d._UICameraLink = GameObject.Find("_UICamera");
		d._missionCompletePrefab = Resources.Load<GameObject>("Prefabs/UI/MissionStatusSplash");
		d._missionFailedPrefab = Resources.Load<GameObject>("Prefabs/UI/MissionFailedSplash");
		d.BulletPrefab = Resources.Load<Bullet>("Prefabs/Combat/Bullet");
		d.BulletCasingPrefab = Resources.Load<BulletCasing>("Prefabs/Combat/BulletCasing");
		d.PickupPrefab = Resources.Load<Pickup>("Prefabs/Combat/Pickup");
		d.DeathHitPrefab = Resources.Load<GameObject>("Prefabs/Combat/DeathHit");
		d.ScoreFloaterPrefab = Resources.Load<ScoreFloater>("Prefabs/UI/ScoreFloater");
		d.eCollider = Resources.Load<ExplosionCollider>("Prefabs/Combat/ExplosionCollider");
		d.DebrisPrefab = Resources.Load<tk2dSprite>("Prefabs/LevelGeneration/Debris");
	}

	/// <summary>
	/// Builds the two-page gun shop. It creates a grid of ShopItem tiles, a speech bubble with
	/// weapon stats, a hidden purchase overlay and the ShopController that links them.
	/// </summary>
	static void GunShop() {
		Camera();
		Gutter();
		// This local Label shadows both Scenes.Label overloads inside this method: it adds a
		// TFLabel without setting a category or key.
		TFLabel Label(string name, Transform parent) { return Add<tk2dTextMesh>(name, parent).gameObject.AddComponent<TFLabel>(); }
		var root = Obj("GunShop").transform;
		var pages = new[] { Obj("PageOne", root), Obj("PageTwo", root) };
		// Each row lists EWeapons values by number; 3 is not used. Rows hold three items, except
		// row 6 with four and row 7 with two.
		int[][] rows = { new[] { 0, 1, 2 }, new[] { 4, 5, 6 }, new[] { 7, 8, 9 }, new[] { 10, 11, 12 },
			new[] { 13, 14, 15 }, new[] { 16, 17, 18 }, new[] { 19, 20, 21, 22 }, new[] { 23, 24 } };
		var tiles = new ShopItem[8][];
		for (int r = 0; r < 8; r++) {
			tiles[r] = new ShopItem[rows[r].Length];
			for (int c = 0; c < rows[r].Length; c++) {
				var w = (EWeapons)rows[r][c];
				// Rows 0 to 3 go on PageOne and rows 4 to 7 on PageTwo, through r / 4. Row 5, for
				// example, goes on pages[1]. Each tile object takes the name of its EWeapons
				// value.
				var item = Add<tk2dSprite>(w.ToString(), pages[r / 4].transform).gameObject.AddComponent<ShopItem>();
				item.globalIndex = w;
				item.SpriteName = w.ToString();
				// The audio key is "shop_" followed by the weapon value's name.
				item.AudioReference = "shop_" + w;
				item.newFlag = Obj("New", item.transform);
				tiles[r][c] = item;
			}
		}
		var bubble = Obj("SpeechBubble", root).AddComponent<ShopSpeechBubbleDisplay>();
		bubble.BubbleBackground = bubble.gameObject.AddComponent<tk2dSprite>();
		bubble.LockedTextLabel = Label("LockedText", bubble.transform);
		bubble.GunDisplay = Obj("GunDisplay", bubble.transform);
		var gun = bubble.GunDisplay.transform;
		bubble.btnPurchase = Add<tk2dSprite>("btnPurchase", gun);
		bubble.btnCancel = Add<tk2dSprite>("btnCancel", gun);
		bubble.weaponDisplaySprite = Add<tk2dSprite>("WeaponName", gun);
		bubble.lblClipSize = Label("lblClipSize", gun);
		bubble.lblDamage = Label("lblDamage", gun);
		bubble.lblPrice = Label("lblPrice", gun);
		bubble.lblRange = Label("lblRange", gun);
		bubble.lblRoF = Label("lblRoF", gun);
		bubble.SmallDisplay = Obj("SmallDisplay", bubble.transform);
		bubble.smlWeaponDisplay = Add<tk2dSprite>("smlWeapon", bubble.SmallDisplay.transform);
		// The purchase overlay starts hidden and keeps a back-reference to the shop through
		// shopParent.
		var overlay = Obj("PurchaseOverlay", root, false).AddComponent<ShopPurchaseOverlay>();
		overlay.weaponSprite = Add<tk2dSprite>("OverlayWeapon", overlay.transform);
		overlay.weaponName = Add<tk2dSprite>("OverlayName", overlay.transform);
		overlay.weaponShadow = Add<tk2dSprite>("OverlayShadow", overlay.transform);
		overlay.weaponPrice = Label("OverlayPrice", overlay.transform);
		var shop = Obj("ShopController").AddComponent<ShopController>();
		overlay.shopParent = shop;
		shop.SpeechBubble = bubble;
		shop._purchaseDisplay = overlay;
		shop.CashDisplay = Label("CashDisplay", root);
		shop.SteamUsername = Label("SteamUsername", root);
		shop.PaginationIndex = Add<tk2dSprite>("PaginationIndex", root);
		shop.PageOneObject = pages[0];
		shop.PageTwoObject = pages[1];
		shop.SelectionMarker = Obj("SelectionMarker", root).transform;
		Obj("Left", shop.SelectionMarker);
		Obj("Right", shop.SelectionMarker);
		shop.maxPages = 2;
		// The tile rows are handed over in grid order: tiles 0 to 3 become rows A to D of page
		// one, and tiles 4 to 7 become rows A to D of page two.
		shop.RowAOne = tiles[0]; shop.RowBOne = tiles[1]; shop.RowCOne = tiles[2]; shop.RowDOne = tiles[3];
		shop.RowATwo = tiles[4]; shop.RowBTwo = tiles[5]; shop.RowCTwo = tiles[6]; shop.RowDTwo = tiles[7];
	}

	/// <summary>
	/// Builds the workshop editor. It sets up the menu, hero picker, upload and upload-selection
	/// branches, preview render targets, six texture atlases, skeleton previews and a workshop item
	/// table.
	/// </summary>
	static void Workshop() {
		Camera();
		new GameObject("GamePrompter").AddComponent<GamePrompter>();
		var manager = Add<WorkshopManager>("WorkshopManager");
		manager._subscribed = Add<SpriteRenderer>("Subscribed", manager.transform);
		manager._unsubscribed = Add<SpriteRenderer>("Unsubscribed", manager.transform);
		var ui = Add<WorkshopUIManager>("WorkshopUI");
		var root = ui.transform;
		ui._menuParent = Obj("Menu", root).transform;
		ui._pickParent = Obj("HeroPick", root).transform;
		ui._uploadParent = Obj("Upload", root).transform;
		ui._uploadSelection = Obj("UploadSelection", root).transform;
		// Creates three menu options here and two upload options below.
		ui.MenuOptions = Many<MouseUI>("MenuOption", 3, ui._menuParent);
		ui._messagePrompt = Obj("MessagePrompt", root, false);
		ui._messageHeader = Add<tk2dTextMesh>("Header", ui._messagePrompt.transform);
		ui._messageMessage = Add<tk2dTextMesh>("Message", ui._messagePrompt.transform);
		ui._messageButtons = Obj("Buttons", ui._messagePrompt.transform);
		ui._heroPickerSprite = Add<tk2dClippedSprite>("HeroPicker", ui._pickParent);
		ui._createButton = Add<MouseUI>("Create", ui._pickParent);
		// A 256x256 render texture with a 24-bit depth buffer, plus separate textures for the HUD
		// icon and the character-select image.
		ui.renderTexture = new RenderTexture(256, 256, 24);
		ui._hudIcon = new Texture2D(64, 64);
		ui._charSelectImage = new Texture2D(256, 256);
		ui._pubAtlasA = Atlas(); ui._pubAtlasB = Atlas(); ui._pubAtlasC = Atlas();
		ui._pubAtlasD = Atlas(); ui._pubAtlasE = Atlas(); ui._pubAtlasF = Atlas();
		var up = ui._uploadParent;
		ui._skelAnimBack = Add<SkeletonAnimation>("Back", up);
		ui._skelAnimSide = Add<SkeletonAnimation>("Side", up);
		ui._skelAnimFront = Add<SkeletonAnimation>("Front", up);
		ui._feetAnimBack = Add<SkeletonAnimation>("FeetBack", up);
		ui._feetAnimSide = Add<SkeletonAnimation>("FeetSide", up);
		ui._feetAnimFront = Add<SkeletonAnimation>("FeetFront", up);
		ui._heroName = Add<tk2dTextMesh>("HeroName", up);
		ui._heroDescription = Add<tk2dTextMesh>("HeroDescription", up);
		ui._previewCharSelect = Add<SpriteRenderer>("PreviewCharSelect", up);
		ui._previewHUD = Add<SpriteRenderer>("PreviewHUD", up);
		ui._previewWorkshopImage = Add<SpriteRenderer>("PreviewWorkshop", up);
		ui.UploadOptions = Many<MouseUI>("UploadOption", 2, up);
		ui._workshopTable = Add<WorkshopTable>("Table", ui._uploadSelection);
		ui._workshopTable.WorkshopPrefab = Resources.Load<WorkshopItem>("Prefabs/UI/WorkshopItem");
		// The table starts at y 2 and spaces entries 0.5 apart.
		ui._workshopTable.baseY = 2f;
		ui._workshopTable.spacingY = 0.5f;
	}

	/// <summary>
	/// Each call returns three new 1024x1024 textures. The six calls above therefore allocate 18
	/// textures.
	/// </summary>
	static Texture2D[] Atlas() {
		return new[] { new Texture2D(1024, 1024), new Texture2D(1024, 1024), new Texture2D(1024, 1024) };
	}

	/// <summary>
	/// Adds only a camera, the gutter and three text labels; no controller is added here.
	/// </summary>
	static void Leaderboard() {
		Camera();
		Gutter();
		Add<tk2dTextMesh>("lblLeaderHeader");
		Add<tk2dTextMesh>("lblStatus");
		Add<tk2dTextMesh>("lblPageStatus");
	}

	/// <summary>
	/// Builds the settings menu: nine option rows, their value labels, and a hidden bindings page
	/// with a keyboard set and a gamepad set of rebinding rows.
	/// </summary>
	static void GameSettingsScene() {
		Camera();
		Gutter();
		new GameObject("GamePrompter").AddComponent<GamePrompter>();
		var root = Obj("SettingsMenu");
		var c = root.AddComponent<SettingsMenuController>();
		c.SettingsParent = Obj("Settings", root.transform);
		c.BindingsParent = Obj("Bindings", root.transform, false);
		c.lblRecommend = Add<SpriteRenderer>("Recommend", c.BindingsParent.transform);
		var names = new[] { "Resolution", "FullScreen", "VSync", "Music", "Effects", "Language", "Credits", "Controls", "Apply" };
		c.MenuOptions = new MouseUI[names.Length];
		for (int i = 0; i < names.Length; i++) {
			var option = Add<tk2dSprite>(names[i], c.SettingsParent.transform);
			// Only the first option, Resolution, starts with the active sprite.
			option.SetSprite("5_TF_Settings_option_" + (i == 0 ? "active" : "inactive"));
			// Options 6, 7 and 8 (Credits, Controls, Apply) use their own name as the action. All
			// others get "ChangeDirPlus", so VSync at index 2 gets "ChangeDirPlus" and index 7
			// gets "Controls".
			c.MenuOptions[i] = Mouse(option.gameObject, root, i, i == 6 || i == 7 || i == 8 ? names[i] : "ChangeDirPlus");
			c.MenuOptions[i].AllowMenuHighlight = true;
			c.MenuOptions[i]._arrows = Obj(names[i] + "Arrows", option.transform, false);
		}
		c.lblResolution = Add<tk2dTextMesh>("ResolutionValue", c.SettingsParent.transform);
		c.lblFullScreen = Add<tk2dTextMesh>("FullScreenValue", c.SettingsParent.transform);
		c.lblVSync = Add<tk2dTextMesh>("VSyncValue", c.SettingsParent.transform);
		c.lblMusic = Add<tk2dTextMesh>("MusicValue", c.SettingsParent.transform);
		c.lblSFX = Add<tk2dTextMesh>("EffectsValue", c.SettingsParent.transform);
		// The language value uses the keyed Label overload, with key 622.
		c.lblLanguage = Label("LanguageValue", c.SettingsParent.transform, 622);
		var manager = c.BindingsParent.AddComponent<BindingsManager>();
		// actions and keys are paired by position, so action 25 gets label key 700 and action 24
		// gets key 750.
		var actions = new[] { 25, 15, 23, 26, 16, 37, 24 };
		var keys = new[] { 700, 701, 710, 720, 730, 740, 750 };
		// The keyboard pass runs first, then the gamepad pass, making 14 bindings named like
		// KeyBinding25 and PadBinding25.
		for (int pad = 0; pad < 2; pad++)
			for (int i = 0; i < actions.Length; i++) {
				var b = Obj((pad == 1 ? "Pad" : "Key") + "Binding" + actions[i], c.BindingsParent.transform);
				Add<tk2dSprite>(b.name + "Key", b.transform);
				b.AddComponent<BoxCollider>();
				var binding = b.AddComponent<SettingBinding>();
				binding.manager = manager;
				binding.bGamepad = pad == 1;
				// Only the gamepad binding for action 16 maps to 14; PadBinding16 keeps its name
				// but has ActionMapIndex 14. Every other binding uses its action number.
				binding.ActionMapIndex = pad == 1 && actions[i] == 16 ? 14 : actions[i];
				binding.myLabel = Label(b.name + "Label", b.transform, keys[i]);
			}
	}

	static void Credits() {
		Camera();
		Gutter();
		// The credits label uses the Credits category with key -1.
		Label("CreditsText", null, -1, ELanguageCategory.Credits);
	}

	static void NetworkEntryPointScene() {
		Camera();
		Gutter();
		var menu = Add<NetworkEntryPoint>("NetworkEntryPoint");
		// Three menu options named MenuOption0 to MenuOption2, plus a marker under the menu.
		menu.MenuOptions = Many<MouseUI>("MenuOption", 3, menu.transform);
		menu.menuMarkerObj = Obj("MenuMarker", menu.transform).transform;
	}

	/// <summary>
	/// Creates a JoinStatus prompt with a header and message, and deactivates it only after its
	/// children exist.
	/// </summary>
	static LobbyDisplayPrompt Prompt(Transform parent) {
		var prompt = Add<LobbyDisplayPrompt>("JoinStatus", parent);
		prompt.DisplayHeader = Add<tk2dTextMesh>("Header", prompt.transform);
		prompt.DisplayMessage = Add<tk2dTextMesh>("Message", prompt.transform);
		prompt.gameObject.SetActive(false);
		return prompt;
	}

	/// <summary>
	/// Creates a NameChanger with a text mesh on the same object as its label, and applies the
	/// active flag last.
	/// </summary>
	static NameChanger Field(string name, Transform parent, bool active = true) {
		var field = Add<NameChanger>(name, parent);
		field.myLabel = field.gameObject.AddComponent<tk2dTextMesh>();
		field.gameObject.SetActive(active);
		return field;
	}

	static void NetworkHostGame() {
		Camera();
		Gutter();
		var w = Add<HostGameWizard>("HostGameWizard");
		var t = w.transform;
		w._themeLabel = Add<tk2dTextMesh>("Theme", t);
		w._stageLabel = Add<tk2dTextMesh>("Stage", t);
		w._passwordLabel = Add<tk2dTextMesh>("Password", t);
		w._errorLabel = Add<tk2dTextMesh>("Error", t);
		w._pwLabelHeader = Add<tk2dTextMesh>("PasswordHeader", t);
		// The password header and password input start hidden, while the game name field is
		// visible.
		w._pwLabelHeader.gameObject.SetActive(false);
		w._gameName = Field("hdrGameName", t);
		w._pwLabelInput = Field("PasswordInput", t, false);
		// The chained assignment points both fields' callback at the wizard's object.
		w._gameName.callback = w._pwLabelInput.callback = w.gameObject;
		// Four stage slots are allocated, all starting as null strings, along with six menu
		// options.
		w.stageChoices = new string[4];
		w.MenuOptions = Many<MouseUI>("MenuOption", 6, t);
		w.JoinStatusLabel = Prompt(t);
	}

	static void NetworkSearchGame() {
		Camera();
		Gutter();
		var c = Add<NetworkLobbyController>("NetworkLobbyController");
		c.refreshLabelRenderer = Add<tk2dTextMesh>("Refresh", c.transform);
		c.giPrefab = Resources.Load<GameLobbyInfo>("Prefabs/Network/GameLobbyInfo");
		c.pwPromptPrefab = Resources.Load<PassswordPrompter>("Prefabs/Network/PasswordPrompt");
		c.JoinStatusLabel = Prompt(c.transform);
		// Entries in the lobby list are spaced 1 unit apart.
		c.spacingY = 1f;
	}

	static void NetworkLobby() {
		Camera();
		Gutter();
		var lobby = Add<NetworkSteamLobby>("NetworkSteamLobby");
		lobby.StatusLabel = Add<tk2dTextMesh>("Status", lobby.transform);
	}

	/// <summary>
	/// Combines the gameplay scene with the player-select panels in one scene, without the gutter.
	/// Both builders create a camera tagged MainCamera, so this scene holds two: GameCamera and
	/// Main Camera.
	/// </summary>
	static void NetworkGame() {
		GameCommando();
		PlayerSelectOffline();
	}
}
