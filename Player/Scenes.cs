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
		hq.AddComponent<LeaderboardController>();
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

	static void PlayerSelectOffline() {
	}

	static void LevelSelect() {
	}

	static void GameCommando() {
	}

	static void GunShop() {
		Camera();
		TFLabel Label(string name, Transform parent) { return Add<tk2dTextMesh>(name, parent).gameObject.AddComponent<TFLabel>(); }
		var root = Obj("GunShop").transform;
		var pages = new[] { Obj("PageOne", root), Obj("PageTwo", root) };
		int[][] rows = { new[] { 0, 1, 2 }, new[] { 4, 5, 6 }, new[] { 7, 8, 9 }, new[] { 10, 11, 12 },
			new[] { 13, 14, 15 }, new[] { 16, 17, 18 }, new[] { 19, 20, 21, 22 }, new[] { 23, 24 } };
		var tiles = new ShopItem[8][];
		for (int r = 0; r < 8; r++) {
			tiles[r] = new ShopItem[rows[r].Length];
			for (int c = 0; c < rows[r].Length; c++) {
				var w = (EWeapons)rows[r][c];
				var item = Add<tk2dSprite>(w.ToString(), pages[r / 4].transform).gameObject.AddComponent<ShopItem>();
				item.globalIndex = w;
				item.SpriteName = w.ToString();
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
		shop.RowAOne = tiles[0]; shop.RowBOne = tiles[1]; shop.RowCOne = tiles[2]; shop.RowDOne = tiles[3];
		shop.RowATwo = tiles[4]; shop.RowBTwo = tiles[5]; shop.RowCTwo = tiles[6]; shop.RowDTwo = tiles[7];
	}

	static void Workshop() {
	}

	static void Leaderboard() {
		Camera();
		Add<tk2dTextMesh>("lblLeaderHeader");
		Add<tk2dTextMesh>("lblStatus");
		Add<tk2dTextMesh>("lblPageStatus");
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
