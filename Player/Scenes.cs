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
		Add<ChangelogViewer>("ChangelogViewer");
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

	static void PlayerSelectOffline() {
	}

	static void LevelSelect() {
	}

	static void GameCommando() {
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
	}

	static void NetworkHostGame() {
	}

	static void NetworkSearchGame() {
	}

	static void NetworkLobby() {
	}

	static void NetworkGame() {
	}
}
