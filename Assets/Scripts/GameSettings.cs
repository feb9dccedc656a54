/*
 * Loads and saves settings and progress held in static fields. Awake on the first instance starts
 * Steam, reads a +connect_lobby invite from the command line, and loads settings.cfg and
 * weaponprogress.cfg; Start then applies the display and audio values. SaveFile writes both files
 * as plain text: a header line, a version line, then key=value or store lines. LoadFile accepts a
 * file only if it has more than two lines and the header matches. GenerateSaveFile rewrites both
 * files from the current statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;

public class GameSettings : MonoBehaviour {
	public static GameSettings instance;

	public static bool DebugMode = false;
	public static bool SteamEnabled;
	public static bool CanProceed;
	public static bool HideGUI { get; set; }
	public static bool StartupGameInvite { get; set; }
	public static SteamID InviteSteamID;
	public static float DamageFeedbackDuration = 0.2f;

	public static int resolutionX = 1280;
	public static int resolutionY = 720;
	public static bool bFullScreen = true;
	public static bool bVSync = true;
	public static float MusicVolume = 1f;
	public static float SFXVolume = 1f;
	public static int TextureQuality;

	public static LanguageManager Languages;
	public static AchievementManager Achievements;

	public static List<StoreItemConfig> StoreItemData;
	public static int CashTotal;

	/// <summary>
	/// Indexed by theme, five worlds with four stages each, matching the EWorldStage values.
	/// </summary>
	public static bool[] WorldPlayableStatus = new bool[5];
	public static bool[,] WorldlevelAvailableStatus = new bool[5, 4];

	public tk2dFontData RussianFontObject;
	public tk2dFontData RussianUIFontObject;

	const string kSettingsFileName = "settings.cfg";
	const string kStoreFileName = "weaponprogress.cfg";
	const string kFileHeader = "TANGO FIESTA SAVE";
	const string kFileVersion = "1";

	void Awake() {
		// A second instance returns early without being destroyed, so only the first does the
		// setup.
		if (instance != null && instance != this) {
			return;
		}
		instance = this;
		// Initialize returning null leaves SteamEnabled false, which gates the cloud lookup and
		// the online check.
		SteamEnabled = Steam.Initialize() != null;
		string[] args = Environment.GetCommandLineArgs();
		int invite = Array.IndexOf(args, "+connect_lobby");
		if (invite >= 0) {
			// The argument after +connect_lobby is the lobby ID; if the flag comes last or the
			// value is not a number, this throws.
			InviteSteamID = new SteamID(ulong.Parse(args[invite + 1]));
			StartupGameInvite = true;
		}
		// LanguageManager must exist before LoadSettings, which applies the saved language to it.
		Languages = new LanguageManager();
		LoadSettings();
		LoadStoreData();
		Achievements = new AchievementManager();
	}

	void Start() {
		// Passes false so applying the loaded values at startup does not rewrite the files.
		ApplyNewSettings(false, resolutionX, resolutionY, bFullScreen, bVSync, MusicVolume, SFXVolume, TextureQuality);
		CanProceed = true;
	}

	void OnLevelWasLoaded(int level) {
		if (Application.loadedLevelName == "MainMenu") {
			CancelInvoke("OnlineCheck");
		}
	}

	public void ApplyNewSettings(bool bSave, int resX, int resY, bool fullScreen, bool vSync, float music, float sfx, int textureQuality) {
		resolutionX = resX;
		resolutionY = resY;
		bFullScreen = fullScreen;
		bVSync = vSync;
		MusicVolume = music;
		SFXVolume = sfx;
		TextureQuality = textureQuality;
		Screen.SetResolution(resX, resY, fullScreen);
		QualitySettings.vSyncCount = vSync ? 1 : 0;
		MasterAudio.PlaylistMasterVolume = music;
		MasterAudio.MasterVolumeLevel = sfx;
		if (bSave) {
			GenerateSaveFile();
		}
	}

	public bool CheckInternetConnection() {
		Steam steam = Steam.Instance;
		return SteamEnabled && steam.User.IsLoggedOn() && steam.Friends.GetPersonaState() != PersonaState.Offline;
	}

	public void StartOnlineCheck() {
		CancelInvoke("OnlineCheck");
		// Checks once a second after a one-second delay; cancelling first keeps two repeats from
		// running at once.
		InvokeRepeating("OnlineCheck", 1f, 1f);
	}

	/// <summary>
	/// Steam off, a logged-off user or an offline persona all drop the game to offline mode and
	/// load MainMenu.
	/// </summary>
	void OnlineCheck() {
		if (!CheckInternetConnection()) {
			CancelInvoke("OnlineCheck");
			CentralHQ.IsOnlineGame = false;
			Application.LoadLevel("MainMenu");
		}
	}

	public static void GenerateSaveFile() {
		List<string> settings = new List<string>();
		settings.Add("resolutionX=" + resolutionX);
		settings.Add("resolutionY=" + resolutionY);
		settings.Add("fullscreen=" + bFullScreen);
		settings.Add("vsync=" + bVSync);
		// Volumes are written in invariant culture so LoadSettings reads them the same on any
		// locale; 0.5 never becomes 0,5.
		settings.Add("music=" + MusicVolume.ToString(System.Globalization.CultureInfo.InvariantCulture));
		settings.Add("sfx=" + SFXVolume.ToString(System.Globalization.CultureInfo.InvariantCulture));
		settings.Add("texture=" + TextureQuality);
		settings.Add("language=" + (int)Languages.ActiveLanguage);
		settings.Add("cash=" + CashTotal);
		string worlds = string.Empty;
		string levels = string.Empty;
		// Flattens the grid row by row: worlds gets 5 characters and levels 20, with level (i, j)
		// at position i*4+j, which LoadSettings reverses with l/4 and l%4.
		for (int i = 0; i < 5; i++) {
			worlds += WorldPlayableStatus[i] ? "1" : "0";
			for (int j = 0; j < 4; j++) {
				levels += WorldlevelAvailableStatus[i, j] ? "1" : "0";
			}
		}
		settings.Add("worlds=" + worlds);
		settings.Add("levels=" + levels);
		SaveFile(kSettingsFileName, settings.ToArray());

		List<string> store = new List<string>();
		// StoreItemData must already be loaded; entries are written in list order, which
		// UnlockWeapon treats as the EWeapons index.
		for (int i = 0; i < StoreItemData.Count; i++) {
			store.Add(StoreItemData[i].ExportConfig());
		}
		SaveFile(kStoreFileName, store.ToArray());
	}

	void LoadSettings() {
		// Defaults before reading: every world playable and only stage 0 of world 0 open; a
		// missing or invalid file keeps these.
		for (int i = 0; i < 5; i++) {
			WorldPlayableStatus[i] = true;
		}
		WorldlevelAvailableStatus[0, 0] = true;

		string[] data;
		if (!LoadFile(kSettingsFileName, out data)) {
			return;
		}
		// Starts at 2 to skip the header and version lines. Lines without '=' and unknown keys are
		// skipped, and a bad value throws from Parse.
		for (int i = 2; i < data.Length; i++) {
			int split = data[i].IndexOf('=');
			if (split < 0) {
				continue;
			}
			string value = data[i].Substring(split + 1);
			switch (data[i].Substring(0, split)) {
				case "resolutionX": resolutionX = int.Parse(value); break;
				case "resolutionY": resolutionY = int.Parse(value); break;
				case "fullscreen": bFullScreen = bool.Parse(value); break;
				case "vsync": bVSync = bool.Parse(value); break;
				case "music": MusicVolume = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
				case "sfx": SFXVolume = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
				case "texture": TextureQuality = int.Parse(value); break;
				case "language": Languages.SetLanguage((ELanguage)int.Parse(value)); break;
				case "cash": CashTotal = int.Parse(value); break;
				case "worlds":
					for (int w = 0; w < 5 && w < value.Length; w++) {
						WorldPlayableStatus[w] = value[w] == '1';
					}
					break;
				case "levels":
					// A shorter string updates only the leading slots: a 6-character value sets
					// world 0 and stages 0 and 1 of world 1.
					for (int l = 0; l < 20 && l < value.Length; l++) {
						WorldlevelAvailableStatus[l / 4, l % 4] = value[l] == '1';
					}
					break;
			}
		}
	}

	static void LoadStoreData() {
		string[] data;
		// Fewer than four lines, which is fewer than two store entries after the header and
		// version, counts as no save and loads the defaults.
		if (!LoadFile(kStoreFileName, out data) || data.Length < 4) {
			DefaultStoreData();
			return;
		}
		StoreItemData = new List<StoreItemConfig>();
		for (int i = 2; i < data.Length; i++) {
			// Lines of two characters or fewer are treated as blank.
			if (data[i].Length > 2) {
				StoreItemConfig item = new StoreItemConfig();
				item.ImportData(data[i]);
				StoreItemData.Add(item);
			}
		}
	}

	public static void DefaultStoreData() {
		StoreItemData = new List<StoreItemConfig>();
		string[] data = ((TextAsset)Resources.Load("Config/storeConfig", typeof(TextAsset))).text.Split('\n');
		for (int i = 0; i < data.Length; i++) {
			// Trimming drops the '\r' that Split('\n') leaves on CRLF text.
			string line = data[i].Trim();
			if (line.Length > 2) {
				StoreItemConfig item = new StoreItemConfig();
				item.ImportData(line);
				StoreItemData.Add(item);
			}
		}
	}

	public static void UnlockWeapon(EWeapons weapon) {
		// Looks the item up by the weapon's enum value, so the list order must match EWeapons; the
		// file is saved only when the item was still locked.
		StoreItemConfig item = StoreItemData[(int)weapon];
		if (!item.Unlocked) {
			item.Unlocked = true;
			GenerateSaveFile();
		}
	}

	public static void ResetWeapons() {
		DefaultStoreData();
		GenerateSaveFile();
	}

	static string SavePath(string fileName) {
		return Path.Combine(Application.persistentDataPath, fileName);
	}

	public static void SaveFile(string fileName, string[] lines) {
		// CreateDirectory does nothing if the folder already exists.
		Directory.CreateDirectory(Application.persistentDataPath);
		string[] output = new string[lines.Length + 2];
		output[0] = kFileHeader;
		output[1] = kFileVersion;
		Array.Copy(lines, 0, output, 2, lines.Length);
		File.WriteAllLines(SavePath(fileName), output);
	}

	public static bool LoadFile(string fileName, out string[] lines) {
		lines = null;
		string path = SavePath(fileName);
		if (!File.Exists(path)) {
			return false;
		}
		lines = File.ReadAllLines(path);
		// A wrong header, or only the header and version lines, returns false, but lines still
		// holds what was read.
		return lines.Length > 2 && lines[0] == kFileHeader;
	}

	public static bool FileExists(string fileName) {
		// True if the file is on disk or, with Steam running, in Steam Cloud.
		return File.Exists(SavePath(fileName)) || (SteamEnabled && Steam.Instance.Cloud.FileExists(fileName));
	}

	public static byte[] CloudLoadFileBytes(string fileName) {
		Steam steam = Steam.Instance;
		if (!steam.Cloud.FileExists(fileName)) {
			return null;
		}
		int size = steam.Cloud.GetFileSize(fileName);
		// Reads into unmanaged memory and copies only the bytes actually read; finally frees the
		// buffer even if Read or Copy throws.
		IntPtr buffer = Marshal.AllocHGlobal(size);
		try {
			int read = steam.Cloud.Read(fileName, buffer, size);
			byte[] result = new byte[read];
			Marshal.Copy(buffer, result, 0, read);
			return result;
		} finally {
			Marshal.FreeHGlobal(buffer);
		}
	}
}
