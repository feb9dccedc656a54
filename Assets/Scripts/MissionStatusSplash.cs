/*
 * Shows the end-of-mission results. Offline or on the host, Start packs each player's stats into
 * comma strings joined by '@' and sends them to clients with the completion flag, time and final
 * score. It then shows them locally, and clients show the same data through
 * DisplayNetworkMissionResults. ShowResults fills the labels, unlocks and saves the next level on
 * success, uploads the summed score and animates one ResultsScoreGroup per player. Update then
 * waits for the host or offline player to continue, retry or quit.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionStatusSplash : MonoBehaviour {
	public tk2dTextMesh lblTitle;
	public tk2dTextMesh lblTime;
	public tk2dTextMesh lblScore;
	public tk2dTextMesh lblOptions;
	public ResultsScoreGroup[] ResultGroups;

	private bool _bComplete;
	private bool _bChosen;

	void Start() {
		if (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost) {
			return;
		}
		GameDirector gd = GameDirector.instance;
		List<string> players = new List<string>();
		for (int i = 0; i < GameDirector.PlayerList.Length; i++) {
			PlayerController pc = GameDirector.PlayerList[i];
			if (pc != null) {
				// Field order matters: index, hero, shots, kills, deaths, score, cash. ShowResults
				// reads them back by position, with score at index 5.
				players.Add(i + "," + pc.HeroIndex + "," + pc.ShotsFired + "," + pc.BodyCount + "," + pc.PersonalDeaths + "," + pc.PersonalScore + "," + pc.CashCollected);
			}
		}
		// GameOver counts as failure and is sent as "0"; otherwise the mission is complete.
		string complete = GameDirector.GameOver ? "0" : "1";
		string decades = ((int)gd.CalculateFinalScore()).ToString();
		string playerData = string.Join("@", players.ToArray());
		if (CentralHQ.IsOnlineGame) {
			NetworkHQ.instance.SendToClients(EGameplayPacketType.MissionResults, complete, gd.TimeTakenDisplay, decades, playerData);
		}
		ShowResults(complete == "1", gd.TimeTakenDisplay, decades, playerData);
	}

	public void DisplayNetworkMissionResults(string results) {
		string[] data = results.Split(NetworkHQ.PacketDelimiter);
		// Expects the fields in the order Start sends them: completion flag, time, final score,
		// player data.
		ShowResults(data[0] == "1", data[1], data[2], data[3]);
	}

	void ShowResults(bool bComplete, string time, string decades, string playerData) {
		_bComplete = bComplete;
		_bChosen = false;
		LanguageManager lang = GameSettings.Languages;
		lblTitle.text = lang.GetLanguageForKey(ELanguageCategory.Menu, bComplete ? 1200 : 1210);
		lblTime.text = lang.GetLanguageForKey(ELanguageCategory.Menu, 1220) + " " + time;
		if (!CentralHQ.IsOnlineGame || NetworkHQ.IsHost) {
			lblOptions.text = lang.GetLanguageForKey(ELanguageCategory.Menu, bComplete ? 1250 : 1260);
		} else {
			lblOptions.text = lang.GetLanguageForKey(ELanguageCategory.Menu, 1270);
		}
		if (bComplete) {
			UnlockNextLevel();
		}

		// An empty string gives no players rather than one empty entry, which int.Parse would
		// reject.
		string[] players = playerData.Length > 0 ? playerData.Split('@') : new string[0];
		List<int[]> stats = new List<int[]>();
		for (int i = 0; i < players.Length; i++) {
			string[] f = players[i].Split(',');
			int[] s = new int[f.Length];
			for (int j = 0; j < f.Length; j++) {
				s[j] = int.Parse(f[j]);
			}
			stats.Add(s);
		}
		int total = 0;
		for (int i = 0; i < stats.Count; i++) {
			total += stats[i][5];
		}
		lblScore.text = total + " " + lang.GetLanguageForKey(ELanguageCategory.Menu, 1230) + "  " + decades + " " + lang.GetLanguageForKey(ELanguageCategory.Menu, 1240);
		// The board name depends on player count: one player gives SinglePlayer, three give Coop3.
		LeaderboardController.instance.UploadScore(total, stats.Count > 1 ? "Coop" + stats.Count : "SinglePlayer");
		List<int[]> ranked = new List<int[]>(stats);
		// Sorts a copy by score, highest first, so ranked.IndexOf gives each player's place while
		// the groups keep list order. IndexOf matches array references, so equal scores still get
		// distinct places.
		ranked.Sort((a, b) => b[5].CompareTo(a[5]));
		for (int i = 0; i < stats.Count && i < ResultGroups.Length; i++) {
			int[] s = stats[i];
			ResultGroups[i].Slamdown(true, false, i * 0.5f, s[1], ranked.IndexOf(s), s[0], s[2], s[3], s[4], s[5], s[6]);
		}
	}

	void UnlockNextLevel() {
		int theme = (int)CentralHQ.WorldTheme;
		int stage = (int)CentralHQ.WorldStage;
		// Stages 0 to 2 open the next stage of the same theme; the boss stage opens stage 0 of the
		// next theme, wrapping theme 4 back to 0.
		if (stage < (int)EWorldStage.StageBoss) {
			GameSettings.WorldlevelAvailableStatus[theme, stage + 1] = true;
		} else {
			GameSettings.WorldlevelAvailableStatus[(theme + 1) % 5, 0] = true;
		}
		GameSettings.GenerateSaveFile();
	}

	void Update() {
		// _bChosen blocks a second choice, and online clients never read input here.
		if (_bChosen || (CentralHQ.IsOnlineGame && !NetworkHQ.IsHost)) {
			return;
		}
		if (CentralHQ.SystemInput.GetButtonDown("SelectOption")) {
			_bChosen = true;
			MasterAudio.PlaySound("menu_confirm");
			// Success moves on to the next stage, an online failure calls NetworkRestartGame, and
			// an offline failure calls LoadNextWorldStage(true).
			if (_bComplete) {
				GameDirector.instance.LoadNextWorldStage();
			} else if (CentralHQ.IsOnlineGame) {
				GameDirector.instance.NetworkRestartGame();
			} else {
				GameDirector.instance.LoadNextWorldStage(true);
			}
			Destroy(gameObject);
		} else if (CentralHQ.SystemInput.GetButtonDown("GoBackCancel")) {
			_bChosen = true;
			GameDirector.instance.QuitFromPauseMenu();
		}
	}
}
