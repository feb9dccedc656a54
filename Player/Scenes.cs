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

	static void PlayerSelectOffline() {
	}

	static void LevelSelect() {
	}

	static void GameCommando() {
	}

	static void GunShop() {
	}

	static void Workshop() {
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
