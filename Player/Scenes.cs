using System;
using System.Collections.Generic;
using UnityEngine;

public static class Scenes {
	static readonly Dictionary<string, Action> table = new Dictionary<string, Action> {
		{ "GameEntryPointAndLoading", EntryPoint },
		{ "MainMenu", MainMenuScene },
		{ "PlayerSelectOffline", PlayerSelectOffline },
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
		table[name]();
	}

	static GameObject Obj(string name, Transform parent = null, bool active = true) {
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		go.SetActive(active);
		return go;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component {
		return Obj(name, parent).AddComponent<T>();
	}

	static T[] Many<T>(string name, int count, Transform parent = null) where T : Component {
		var all = new T[count];
		for (int i = 0; i < count; i++) all[i] = Add<T>(name + i, parent);
		return all;
	}

	static void Camera() {
		var cam = Add<Camera>("Main Camera");
		cam.tag = "MainCamera";
	}

	static void EntryPoint() {
		Camera();
		var movies = Obj("AttractMovies");
		var movie = Add<Renderer>("AttractMovie", movies.transform);
		movie.material = new Material((Shader)null) { mainTexture = Resources.Load<MovieTexture>("Movies/Attract") };
		movie.enabled = false;
		var hq = new GameObject("CentralHQ");
		hq.AddComponent<AudioSource>();
		hq.AddComponent<CentralHQ>();
		hq.AddComponent<GameStats>();
		var splash = Add<SplashController>("SplashController");
		splash._logoSheen = Add<tk2dSpriteAnimator>("LogoSheen", splash.transform);
		splash._mainBG = Add<tk2dSprite>("MainBG", splash.transform);
	}

	static void MainMenuScene() {
		Camera();
		var menu = Obj("MainMenu");
		var options = Many<tk2dSprite>("MenuOption", 8, menu.transform);
		var m = menu.AddComponent<MainMenu>();
		m.MenuOptions = options;
		m.menuMarkerObj = Obj("MenuMarker", menu.transform).transform;
		m.QuitPrompt = Obj("QuitPrompt", menu.transform, false);
		m.QuitConfirm = Obj("QuitConfirm", menu.transform, false);
		m._offlinePrompt = Obj("OfflinePrompt", menu.transform, false);
	}

	static TFLabel Label(string name, Transform parent = null) {
		var label = Add<TFLabel>(name, parent);
		label.mainText = label.gameObject.AddComponent<tk2dTextMesh>();
		return label;
	}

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
			p._wAArrow = Add<Renderer>("ArrowA", t);
			p._wBArrow = Add<Renderer>("ArrowB", t);
			p._wThrownArrow = Add<Renderer>("ArrowT", t);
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

	static void LevelSelect() {
		Camera();
		var root = Obj("LevelSelectManager");
		var t = root.transform;
		var tv = Add<Renderer>("TV", t);
		tv.gameObject.AddComponent<AudioSource>();
		var m = root.AddComponent<LevelSelectManager>();
		m._tvScreenObject = tv.gameObject;
		m._tvDisplaySprite = Add<tk2dSprite>("TVDisplay", t);
		m._vhsDisplaySprite = Add<tk2dSprite>("VHS", t);
		m._outOfStockDisplay = Add<Renderer>("OutOfStock", t);
		m._outOfStockDisplay.gameObject.SetActive(false);
		m._lockedDisplay = Add<Renderer>("Locked", t);
		m._lockedDisplay.enabled = false;
		m._staticDisplay = Add<Renderer>("Static", t);
		m.DebugDisplay = Add<tk2dTextMesh>("LevelName", t);
		m.TvMaterials = new Material[20];
		for (int i = 0; i < 20; i++)
			m.TvMaterials[i] = new Material((Shader)null) { mainTexture = Resources.Load<MovieTexture>("Movies/Level" + i) };
	}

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

	static readonly string[] particleNames = { "AlienBlood_Hit_A", "Ambient_Dust_A", "BloatExplosion_A", "BushDestroy_A", "Critical_Hit_A", "ElectricGun_Hit_A",
		"EnemyBloodDeath_A", "EnemyBlood_Hit_A", "EnemyDeathGhost_A", "EnemyDeathGhost_B", "EnemyDeathGhost_C", "Environment_Hit_A", "FireballGun_Hit_A",
		"GhostHeal_A", "Gordon_Dash_A", "HumanBossDeath_A", "IceBall_Hit_A", "Landmine_A", "NeutronBall_Hit_A", "ObjectiveExplosion_A", "RadioSignal_A",
		"RadioSuccess_A", "RadioObj_On_A", "RadioObj_Off_A", "Rain_A_Loop", "Slam_Hit_A", "Sparks_Source", "TF_Arbyter_DeathExplode", "TF_Arbyter_LimbDeath",
		"TF_Poisoned", "Teleport_A", "Tile_Damage_Smoke", "WallDestroy_A", "Smoke_Black_A", "Smoke_Wind_Black_A", "Smoke_Red_A", "Smoke_Wind_Red_A",
		"Env_Clouds", "Env_Godrays", "Env_Mist", "Env_Trash", "Explosion_A" };

	static void Particles() {
		var pm = Add<ParticleManager>("ParticleManager");
		pm.particles = new GameObject[particleNames.Length];
		for (int i = 0; i < particleNames.Length; i++) {
			pm.particles[i] = Resources.Load<GameObject>("Prefabs/Particles/" + (particleNames[i].StartsWith("TF_") ? "" : "TF_GFX_") + particleNames[i]);
			pm.particles[i].GetComponent<ParticleSystem>();
		}
	}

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
		Add<tk2dTextMesh>("objSlam", ui);
		Obj("_UICamera");
		var conv = Add<ConversationManager>("ConversationManager", cam.transform);
		conv.ConversationBox = Obj("ConversationBox", conv.transform, false);
		conv.BGFade = Obj("BGFade", conv.transform, false);
		conv.NameLabel = Add<tk2dTextMesh>("ConvName", conv.ConversationBox.transform);
		conv.TextLabel = Add<tk2dTextMesh>("ConvText", conv.ConversationBox.transform);
		conv.Portrait = Add<tk2dSprite>("ConvPortrait", conv.ConversationBox.transform);
		Add<ResourcesManager>("ResourcesManager");
		Particles();
		var systems = Obj("_Systems");
		var path = systems.AddComponent<PathFinder>();
		var im = systems.AddComponent<IntervalManager>();
		im.MinimumIntervalTime = 2f;
		im.MaximumIntervalTime = 4f;
		im.BaseEnemyPrefab = Resources.Load<Enemy>("Prefabs/Enemies/_Enemy");
		im.PredatorPrefab = Resources.Load<Enemy>("Prefabs/Enemies/_PredatorEnemy");
		im.GhostPrefab = Resources.Load<Enemy>("Prefabs/Enemies/_GhostEnemy");
		im.ZombiePrefab = Resources.Load<Enemy>("Prefabs/Enemies/_ZombieEnemy");
		im.DronePrefab = Resources.Load<Enemy>("Prefabs/Enemies/_DroneEnemy");
		systems.AddComponent<ObjectiveManager>();
		var light = Add<LightingManager>("LightingManager", cam.transform);
		light.gameObject.AddComponent<Renderer>();
		light._nightMaterial = new Material((Shader)null);
		var d = Obj("GameDirector").AddComponent<GameDirector>();
		d._pathFinder = path;
		d.PlayerPrefab = Resources.Load<PlayerController>("Prefabs/__Player");
		d.PlayerUI = new PlayerUIHandler[4];
		for (int i = 0; i < 4; i++) d.PlayerUI[i] = PlayerHud(i, ui);
		d._startGameLabel = Add<tk2dTextMesh>("StartGameLabel", ui).gameObject;
		d._objectiveUI = Obj("ObjectiveUI", ui);
		d.ObjectiveText = Add<tk2dTextMesh>("ObjectiveText", d._objectiveUI.transform);
		d.ScoreText = Add<tk2dTextMesh>("ScoreText", ui);
		d._bossUI = Obj("BossUI", ui, false);
		d._bossUIName = Add<tk2dTextMesh>("BossName", d._bossUI.transform);
		d._bossUIHP = Obj("BossHP", d._bossUI.transform);
		d._UICameraLink = GameObject.Find("_UICamera");
		d._missionCompletePrefab = Resources.Load<GameObject>("Prefabs/UI/MissionStatusSplash");
		d._missionFailedPrefab = d._missionCompletePrefab;
		d.BulletPrefab = Resources.Load<Bullet>("Prefabs/Combat/Bullet");
		d.BulletCasingPrefab = Resources.Load<BulletCasing>("Prefabs/Combat/BulletCasing");
		d.PickupPrefab = Resources.Load<Pickup>("Prefabs/Combat/Pickup");
		d.DeathHitPrefab = Resources.Load<GameObject>("Prefabs/Combat/DeathHit");
		d.ScoreFloaterPrefab = Resources.Load<ScoreFloater>("Prefabs/UI/ScoreFloater");
		d.eCollider = Resources.Load<ExplosionCollider>("Prefabs/Combat/ExplosionCollider");
		d.DebrisPrefab = Resources.Load<tk2dSprite>("Prefabs/LevelGeneration/Debris");
	}

	static void GunShop() {
	}

	static void Workshop() {
		Camera();
		Add<ResourcesManager>("ResourcesManager");
		var manager = Add<WorkshopManager>("WorkshopManager");
		manager._subscribed = Add<Renderer>("Subscribed", manager.transform);
		manager._unsubscribed = Add<Renderer>("Unsubscribed", manager.transform);
		var ui = Add<WorkshopUIManager>("WorkshopUI");
		var root = ui.transform;
		ui._menuParent = Obj("Menu", root).transform;
		ui._pickParent = Obj("HeroPick", root).transform;
		ui._uploadParent = Obj("Upload", root).transform;
		ui._uploadSelection = Obj("UploadSelection", root).transform;
		ui.MenuOptions = Many<MouseUI>("MenuOption", 3, ui._menuParent);
		ui._messagePrompt = Obj("MessagePrompt", root, false);
		ui._messageHeader = Add<tk2dTextMesh>("Header", ui._messagePrompt.transform);
		ui._messageMessage = Add<tk2dTextMesh>("Message", ui._messagePrompt.transform);
		ui._messageButtons = Obj("Buttons", ui._messagePrompt.transform);
		ui._heroPickerSprite = Add<tk2dClippedSprite>("HeroPicker", ui._pickParent);
		ui._createButton = Add<MouseUI>("Create", ui._pickParent);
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
		ui._workshopTable.baseY = 2f;
		ui._workshopTable.spacingY = 0.5f;
	}

	static Texture2D[] Atlas() {
		return new[] { new Texture2D(1024, 1024), new Texture2D(1024, 1024), new Texture2D(1024, 1024) };
	}

	static void Leaderboard() {
	}

	static void GameSettingsScene() {
	}

	static void Credits() {
	}

	static void NetworkEntryPointScene() {
		Camera();
		var menu = Add<NetworkEntryPoint>("NetworkEntryPoint");
		menu.MenuOptions = Many<MouseUI>("MenuOption", 3, menu.transform);
		menu.menuMarkerObj = Obj("MenuMarker", menu.transform).transform;
	}

	static LobbyDisplayPrompt Prompt(Transform parent) {
		var prompt = Add<LobbyDisplayPrompt>("JoinStatus", parent);
		prompt.DisplayHeader = Add<tk2dTextMesh>("Header", prompt.transform);
		prompt.DisplayMessage = Add<tk2dTextMesh>("Message", prompt.transform);
		prompt.gameObject.SetActive(false);
		return prompt;
	}

	static NameChanger Field(string name, Transform parent, bool active = true) {
		var field = Add<NameChanger>(name, parent);
		field.myLabel = field.gameObject.AddComponent<tk2dTextMesh>();
		field.gameObject.SetActive(active);
		return field;
	}

	static void NetworkHostGame() {
		Camera();
		var w = Add<HostGameWizard>("HostGameWizard");
		var t = w.transform;
		w._themeLabel = Add<tk2dTextMesh>("Theme", t);
		w._stageLabel = Add<tk2dTextMesh>("Stage", t);
		w._passwordLabel = Add<tk2dTextMesh>("Password", t);
		w._errorLabel = Add<tk2dTextMesh>("Error", t);
		w._pwLabelHeader = Add<tk2dTextMesh>("PasswordHeader", t);
		w._pwLabelHeader.gameObject.SetActive(false);
		w._gameName = Field("hdrGameName", t);
		w._pwLabelInput = Field("PasswordInput", t, false);
		w.stageChoices = new string[4];
		w.MenuOptions = Many<MouseUI>("MenuOption", 6, t);
		w.JoinStatusLabel = Prompt(t);
	}

	static void NetworkSearchGame() {
		Camera();
		var c = Add<NetworkLobbyController>("NetworkLobbyController");
		c.refreshLabelRenderer = Add<tk2dTextMesh>("Refresh", c.transform);
		c.giPrefab = Resources.Load<GameLobbyInfo>("Prefabs/Network/GameLobbyInfo");
		c.pwPromptPrefab = Resources.Load<PassswordPrompter>("Prefabs/Network/PasswordPrompt");
		c.JoinStatusLabel = Prompt(c.transform);
		c.spacingY = 1f;
	}

	static void NetworkLobby() {
		Camera();
		var lobby = Add<NetworkSteamLobby>("NetworkSteamLobby");
		lobby.StatusLabel = Add<tk2dTextMesh>("Status", lobby.transform);
	}

	static void NetworkGame() {
		GameCommando();
		PlayerSelectOffline();
	}
}
