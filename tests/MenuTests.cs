/*
 * Plays the title, main menu and settings screens through key presses and clicks and checks
 * scenes, saved settings, key bindings, languages and the attract movie. ToMainMenu and ToSettings
 * boot from an optional save folder and walk there, returning the folder so a later Boot can
 * reload what was saved. ForgetSettings puts the settings statics back to defaults so a reboot has
 * to read them from file. One test starts a separate player process with a lobby argument and
 * reads its scene log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using ManagedSteam;
using Rewired;
using UnityEngine;
using Xunit;

public class MenuTests {
	static void Keys(params KeyCode[] keys) {
		foreach (var k in keys) Game.Press(k);
	}

	static KeyCode[] Repeat(KeyCode k, int n) {
		return Enumerable.Repeat(k, n).ToArray();
	}

	static string ToMainMenu(string save = null) {
		save = Run.Boot(save);
		// Return leaves the title screen, then the helper waits for the main menu.
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		return save;
	}

	static string ToSettings(string save = null) {
		save = ToMainMenu(save);
		// From the main menu's first option, UpArrow moves to Settings.
		Keys(KeyCode.UpArrow, KeyCode.Return);
		Run.ToScene("GameSettings");
		return save;
	}

	static string Text(string name) {
		return GameObject.Find(name).GetComponent<tk2dTextMesh>().text;
	}

	static string Sprite(string name) {
		return GameObject.Find(name).GetComponent<tk2dSprite>().spriteName;
	}

	static void ForgetSettings() {
		// Defaults are 1280 x 720, full screen, vsync on and both volumes at 1.
		GameSettings.resolutionX = 1280;
		GameSettings.resolutionY = 720;
		GameSettings.bFullScreen = GameSettings.bVSync = true;
		GameSettings.MusicVolume = GameSettings.SFXVolume = 1f;
	}

	[Fact]
	public void BootLoadsSettingsStoreAndLanguagesAndQuitSaves() {
		string save = Run.Boot();
		// A fresh boot has no settings file; it must appear only after quitting.
		Assert.False(File.Exists(Path.Combine(save, "settings.cfg")));
		Assert.Equal(ELanguage.English, GameSettings.Languages.ActiveLanguage);
		// Key 700 is the English label for Reload.
		Assert.Equal("Reload", GameSettings.Languages.GetLanguageForKey(700));
		Assert.True(GameSettings.StoreItemData.Count > 20);
		Assert.Equal(4, CentralHQ.AllPlayerInputs.Length);
		Assert.True(CentralHQ.AllPlayerInputs.All(p => p.controllers.maps.AllMaps.Count > 0));
		Assert.Equal(GameSettings.resolutionX, Screen.width);
		Assert.True(GameSettings.CanProceed);
		PlayerLoop.Quit();
		Assert.True(File.Exists(Path.Combine(save, "settings.cfg")));
		Assert.True(File.Exists(Path.Combine(save, "weaponprogress.cfg")));
		Assert.NotEmpty(Directory.GetFiles(SteamWorld.CloudFolder));
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void TitleGoesToMainMenuOrOnASteamInviteToTheGameSearch() {
		Run.Boot();
		Game.Frames(6);
		// Six idle frames don't leave the title, while F does.
		Assert.Equal("GameEntryPointAndLoading", Application.loadedLevelName);
		Game.Press(KeyCode.F);
		Run.ToScene("MainMenu");
		Assert.Empty(PlayerLoop.exceptions);
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
		// Runs the player in a separate dotnet process with a lobby invite argument and feeds it
		// empty lines and an F through standard input. Lines beginning "== " mark scene loads:
		// with the invite, the title must lead to the network search instead of the main menu, and
		// no line may begin "!! ".
		foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "+connect_lobby", "109775241000000001" }) start.ArgumentList.Add(a);
		var player = Process.Start(start);
		player.StandardInput.Write("\n\n\n\n\n\nF\n\n\n");
		player.StandardInput.Close();
		var lines = player.StandardOutput.ReadToEnd().Split('\n');
		Assert.Equal(new[] { "== scene GameEntryPointAndLoading", "== scene NetworkSearchGame" }, lines.Where(l => l.StartsWith("== ")));
		Assert.DoesNotContain(lines, l => l.StartsWith("!! "));
	}

	[Fact]
	public void IdleTitleStartsTheAttractMovieAndAKeyStopsIt() {
		Run.Boot();
		var movie = GameObject.Find("AttractMovie").GetComponent<Renderer>();
		// After 19 idle seconds the movie is still off; by 21 it plays, the GUI is hidden and the
		// music playlist muted.
		Game.Frames(19 * 60);
		Assert.False(movie.enabled);
		Game.Frames(2 * 60);
		Assert.True(movie.enabled && ((MovieTexture)movie.material.mainTexture).isPlaying);
		Assert.True(CentralHQ.hqInstance.bShowingAttract && GameSettings.HideGUI);
		Assert.Contains("_TangoMusicPlaylistController", MasterAudio.mutedPlaylists);
		// Space stops the movie and its audio and unmutes the music, but the game stays on the
		// title.
		Game.Press(KeyCode.Space);
		Assert.False(movie.enabled || ((MovieTexture)movie.material.mainTexture).isPlaying || CentralHQ.hqInstance.bShowingAttract);
		Assert.False(CentralHQ.hqInstance.audio.isPlaying);
		Assert.DoesNotContain("_TangoMusicPlaylistController", MasterAudio.mutedPlaylists);
		Game.Frames(30);
		Assert.Equal("GameEntryPointAndLoading", Application.loadedLevelName);
		// Another 21 idle seconds start it again; once the movie itself stops, attract mode must
		// end within 60 frames.
		Game.Frames(21 * 60);
		Assert.True(movie.enabled && CentralHQ.hqInstance.audio.isPlaying);
		((MovieTexture)movie.material.mainTexture).Stop();
		Game.Frames(60);
		Assert.False(movie.enabled || CentralHQ.hqInstance.audio.isPlaying || CentralHQ.hqInstance.bShowingAttract);
		Game.Press(KeyCode.Space);
		Run.ToScene("MainMenu");
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void ScreenPrintsASpriteAgainWhenItComesBackAfterBeingHidden() {
		ToMainMenu();
		var screen = new Screenshot();
		var o = new StringWriter();
		screen.Print(o);
		var menu = GameObject.Find("MainMenu");
		menu.SetActive(false);
		screen.Print(o);
		menu.SetActive(true);
		screen.Print(o);
		// The first and third prints list the sprite and the hidden second does not, so its line
		// appears twice.
		Assert.Equal(2, o.ToString().Split('\n').Count(l => l.StartsWith("sprite SinglePlayer: ")));
	}

	[Theory]
	[InlineData("", "PlayerSelectOffline")]
	[InlineData("DownArrow", "PlayerSelectOffline")]
	[InlineData("DownArrow DownArrow", "NetworkEntryPoint")]
	[InlineData("DownArrow DownArrow DownArrow", "GunShop")]
	[InlineData("UpArrow UpArrow", "Leaderboard")]
	[InlineData("UpArrow", "GameSettings")]
	[InlineData("click Workshop", "Workshop")]
	public void MainMenuOptionsOpenTheirScenes(string moves, string scene) {
		ToMainMenu();
		// "click" moves are typed as a click; the others are arrow presses from the default first
		// option followed by Return.
		if (moves.StartsWith("click")) Game.Type(moves);
		else {
			foreach (var k in moves.Split(' ', StringSplitOptions.RemoveEmptyEntries)) Game.Press(Enum.Parse<KeyCode>(k));
			Game.Press(KeyCode.Return);
		}
		Run.ToScene(scene);
		// Every scene except the workshop returns through GutterBack.
		if (scene != "Workshop") {
			Game.Type("click GutterBack");
			Run.ToScene("MainMenu");
		}
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void MainMenuBackAsksBeforeQuittingAndQuitSaves() {
		string save = ToMainMenu();
		var prompt = GameObject.Find("MainMenu").GetComponent<MainMenu>().QuitPrompt;
		// Escape opens the quit prompt and a second Escape closes it without quitting; Escape then
		// Return quits, and quitting must write the settings file.
		Game.Press(KeyCode.Escape);
		Assert.True(prompt.activeSelf);
		Game.Press(KeyCode.Escape);
		Assert.False(prompt.activeSelf || Application.quitRequested);
		Game.Press(KeyCode.Escape);
		Game.Press(KeyCode.Return);
		Assert.True(Application.quitRequested);
		PlayerLoop.Quit();
		Assert.True(File.Exists(Path.Combine(save, "settings.cfg")));
		ToMainMenu();
		// Clicking Quit quits at once, with no prompt.
		Game.Type("click Quit");
		Assert.True(Application.quitRequested);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void MainMenuOnlineNeedsSteamAndReturnsWithTheFirstOptionLit() {
		ToMainMenu();
		GameSettings.SteamEnabled = false;
		// With Steam off, the online option shows the offline prompt and stays on the main menu.
		Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Assert.True(GameObject.Find("MainMenu").GetComponent<MainMenu>()._offlinePrompt.activeSelf);
		Game.Frames(5);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		GameSettings.SteamEnabled = true;
		Game.Type("click Settings");
		Run.ToScene("GameSettings");
		Game.Type("click GutterBack");
		Run.ToScene("MainMenu");
		// Coming back from settings, the first option is lit and the others are not.
		Assert.Equal("2_TF_MainMenu_Splash_active", Sprite("SinglePlayer"));
		Assert.Equal("2_TF_MainMenu_Splash_inactive", Sprite("Settings"));
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void SettingsChangeAppliesAndSaveForTheNextStart() {
		string save = ToSettings();
		// Each row is opened with Return, changed with an arrow and confirmed with Return, then
		// DownArrow moves on: resolution, full screen, vsync.
		Keys(KeyCode.Return, KeyCode.RightArrow, KeyCode.Return, KeyCode.DownArrow);
		Keys(KeyCode.Return, KeyCode.RightArrow, KeyCode.Return, KeyCode.DownArrow);
		Keys(KeyCode.Return, KeyCode.LeftArrow, KeyCode.Return, KeyCode.DownArrow);
		Assert.Equal("1152 x 648", Text("ResolutionValue"));
		Assert.Equal("No", Text("FullScreenValue"));
		Assert.Equal("Off", Text("VSyncValue"));
		Game.Press(KeyCode.Return);
		// Holding Left for 30 frames on one volume row and 15 on the next leaves the playlist
		// volume at 0.5 and the master volume at 0.75.
		Input.Hold(KeyCode.LeftArrow, true);
		Game.Frames(30);
		Input.Hold(KeyCode.LeftArrow, false);
		Keys(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Input.Hold(KeyCode.LeftArrow, true);
		Game.Frames(15);
		Input.Hold(KeyCode.LeftArrow, false);
		Assert.Equal(0.5f, MasterAudio.PlaylistMasterVolume, 2);
		Assert.Equal(0.75f, MasterAudio.MasterVolumeLevel, 2);
		Keys(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return, KeyCode.RightArrow, KeyCode.Return);
		// The screen keeps 1280 until the last Return, so the choices apply only then: 1152 wide,
		// windowed, vsync 0.
		Assert.Equal(1280, Screen.width);
		Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal(1152, Screen.width);
		Assert.False(Screen.fullScreen);
		Assert.Equal(0, QualitySettings.vSyncCount);
		// Statics go back to defaults, so after the reboot every value checked must come from the
		// saved file.
		ForgetSettings();
		Run.Boot(save);
		Assert.Equal(new object[] { 1152, 648, false, false, ELanguage.French },
			new object[] { Screen.width, Screen.height, Screen.fullScreen, GameSettings.bVSync, GameSettings.Languages.ActiveLanguage });
		Assert.Equal(0.5f, MasterAudio.PlaylistMasterVolume, 2);
		Assert.Equal(0.75f, MasterAudio.MasterVolumeLevel, 2);
		Assert.Empty(PlayerLoop.exceptions);
		ForgetSettings();
	}

	[Fact]
	public void SettingsBackLeavesAndCreditsComeBackByMouse() {
		ToSettings();
		// Three Ups from the settings start reach Credits.
		Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Return);
		Run.ToScene("Credits");
		Assert.StartsWith("TANGO FIESTA", Text("CreditsText"));
		Game.Type("click GutterBack");
		Run.ToScene("GameSettings");
		Game.Press(KeyCode.Escape);
		Run.ToScene("MainMenu");
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void RebindingAnActionMakesTheNewKeyFireItAndRResets() {
		ToSettings();
		// Two Ups open the bindings list, where action 25 is Reload.
		Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Return);
		Game.Frames(2);
		Assert.Equal("Keyboard_White_R", Sprite("KeyBinding25Key"));
		Assert.Equal("360_LB", Sprite("PadBinding26Key"));
		Assert.Equal("Keyboard_White_Shift", Sprite("KeyBinding26Key"));
		Assert.Equal("Keyboard_White_Mouse_Left", Sprite("KeyBinding16Key"));
		var player = CentralHQ.AllPlayerInputs[0];
		// Reads the keys bound to action 25 in the player's first keyboard map in that category.
		Func<KeyCode[]> reloadKeys = () => player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 2).AllMaps.Where(a => a.actionId == 25).Select(a => a.keyCode).ToArray();
		Game.Frames(30);
		// Clicking a binding waits for a key; T replaces R, and pressing T then registers Reload
		// on the next frame.
		Game.Type("click KeyBinding25");
		Game.Frames(2);
		Assert.True(SettingsMenuController.KeyBindActive);
		Game.Press(KeyCode.T);
		Assert.False(SettingsMenuController.KeyBindActive);
		Assert.Equal("Keyboard_White_T", Sprite("KeyBinding25Key"));
		Assert.Equal(new[] { KeyCode.T }, reloadKeys());
		Input.Press(KeyCode.T);
		PlayerLoop.Frame();
		Assert.True(player.GetButtonDown("Reload"));
		Game.Frames(30);
		// Outside bind mode R resets every binding, so Reload is back on R and a prompt says so.
		Game.Press(KeyCode.R);
		Assert.Equal(new[] { KeyCode.R }, reloadKeys());
		Assert.Equal("Keyboard_White_R", Sprite("KeyBinding25Key"));
		Assert.Equal("Keyboard and Gamepad Bindings Reset!", UnityEngine.Object.FindObjectOfType<GamePrompt>().TextLabel.text);
		Game.Frames(30);
		Game.Type("click KeyBinding25");
		Game.Frames(2);
		// Escape in bind mode cancels and keeps R; a second Escape closes the bindings panel.
		Game.Press(KeyCode.Escape);
		Assert.False(SettingsMenuController.KeyBindActive);
		Assert.Equal("Keyboard_White_R", Sprite("KeyBinding25Key"));
		Game.Press(KeyCode.Escape);
		Assert.False(GameObject.Find("SettingsMenu").GetComponent<SettingsMenuController>().BindingsParent.activeSelf);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Theory]
	[InlineData("german", "Deutsch", "Nachladen")]
	[InlineData("spanish", "English", "Reload")]
	public void LanguageComesFromSteamAndSwitchingChangesTheLabels(string steam, string shown, string reload) {
		try {
			// Steam's language picks the starting language, and spanish falls back to English; the
			// finally restores english for later tests.
			SteamWorld.Language = steam;
			ToSettings();
			Assert.Equal(shown, Text("LanguageValue"));
			// Seven Downs land on the bindings row, whose Reload label follows the language.
			Keys(Repeat(KeyCode.DownArrow, 7));
			Game.Press(KeyCode.Return);
			Assert.Equal(reload, Text("KeyBinding25Label"));
			Game.Press(KeyCode.Escape);
			// The language row is two Ups above the bindings row; German needs Left and English
			// Right to reach French, which must relabel Reload.
			Keys(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Return, steam == "german" ? KeyCode.LeftArrow : KeyCode.RightArrow, KeyCode.Return);
			Assert.Equal("Français", Text("LanguageValue"));
			Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
			Assert.Equal("Recharger", Text("KeyBinding25Label"));
			Assert.Empty(PlayerLoop.exceptions);
		} finally {
			SteamWorld.Language = "english";
		}
	}

	[Fact]
	public void ReloadingTheEntrySceneKeepsOneCentralHQAndItsConfigs() {
		Run.Boot();
		var heroes = CentralHQ.HeroBarracks;
		Keys(KeyCode.Return);
		Run.ToScene("MainMenu");
		Application.LoadLevel("GameEntryPointAndLoading");
		Run.ToScene("GameEntryPointAndLoading");
		// Reloading the entry scene must reuse the same config lists and keep a single CentralHQ.
		Assert.Same(heroes, CentralHQ.HeroBarracks);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<CentralHQ>());
		Game.Frames(30);
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		Assert.Empty(PlayerLoop.exceptions);
	}
}
