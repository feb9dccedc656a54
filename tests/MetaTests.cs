/*
 * Drives the game through simulated key presses to check shop purchases, Steam achievements, saved
 * weapon statistics and leaderboards, and that each survives a restart. Run.Boot returns a save
 * directory, and passing that directory back to Run.Boot restarts from the same save. Menu goes
 * from the boot screen to a main-menu entry by counting DownArrow presses. The helpers read
 * visible state by finding scene objects by name, so each depends on that name existing in the
 * current scene. Most tests end by requiring PlayerLoop.exceptions to be empty, so an exception
 * raised during any simulated frame fails them.
 */
using System.IO;
using System.Linq;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class MetaTests {
	/// <summary>
	/// GameObject.Find returns null for a missing or inactive object, so a label that is not shown
	/// throws here instead of yielding an empty string.
	/// </summary>
	static string Text(string name) { return GameObject.Find(name).GetComponent<tk2dTextMesh>().text; }
	static string Sprite(string name) { return GameObject.Find(name).GetComponent<tk2dSprite>().spriteName; }
	/// <summary>
	/// Only the out flag is used; the return value of GetAchievement is ignored, so an unknown id
	/// reads as not achieved.
	/// </summary>
	static bool Achieved(string id) { bool got; Steam.Instance.Stats.GetAchievement(id, out got); return got; }

	/// <summary>
	/// The first Return leaves the boot screen for MainMenu, then the cursor moves down by downs
	/// entries. In these tests 3 reaches the gun shop and 4 the leaderboard.
	/// </summary>
	static void Menu(int downs, string scene) {
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		for (int i = 0; i < downs; i++) Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.Return);
		Run.ToScene(scene);
	}

	/// <summary>
	/// The moves place the shop cursor on an item. The first Return opens the purchase overlay and
	/// the second confirms it, as the first test shows step by step.
	/// </summary>
	static void Buy(params KeyCode[] moves) {
		foreach (var key in moves) Game.Press(key);
		Game.Press(KeyCode.Return);
		Game.Press(KeyCode.Return);
	}

	[Fact]
	public void GunShopRefusesTooLittleCashThenBuysAndThePurchaseSurvivesARestart() {
		string save = Run.Boot();
		GameSettings.CashTotal = 1000;
		Menu(3, "GunShop");
		Game.Press(KeyCode.DownArrow);
		Assert.Equal("1500", Text("lblPrice"));
		Assert.Equal("speechBubble_weapon_noMoney", Sprite("btnPurchase"));
		Game.Press(KeyCode.Return);
		Assert.Equal("shop_no_cash", MasterAudio.played.Last());
		Assert.Null(GameObject.Find("PurchaseOverlay"));
		// Cash is changed while the shop is open, so the next Return must read the total at the
		// moment of the press.
		GameSettings.CashTotal = 5000;
		Game.Press(KeyCode.Return);
		Assert.Equal("$1500", Text("OverlayPrice"));
		Game.Press(KeyCode.Return);
		Assert.Equal(3500, GameSettings.CashTotal);
		Assert.Equal("3500", Text("CashDisplay"));
		Assert.Equal("Purchased", Text("lblPrice"));
		Assert.False(GameObject.Find("SawnOff").transform.Find("New").gameObject.activeSelf);
		Assert.Empty(PlayerLoop.exceptions);
		// Booting again from the same save proves the purchase was written to disk. Manuel stays
		// unpurchased, so only the bought item was flagged.
		Run.Boot(save);
		Assert.True(GameSettings.StoreItemData[(int)EWeapons.SawnOff].Purchased);
		Assert.False(GameSettings.StoreItemData[(int)EWeapons.Manuel].Purchased);
	}

	[Fact]
	public void GunShopPagesShowUnlockHintsAndLockedWeaponsCannotBeBought() {
		Run.Boot();
		// With 100000 cash, only the lock and not the price can block a purchase.
		GameSettings.CashTotal = 100000;
		Menu(3, "GunShop");
		// Three RightArrow presses move to the second page, where the Burner shows its locked
		// sprite.
		for (int i = 0; i < 3; i++) Game.Press(KeyCode.RightArrow);
		Assert.Equal("gunShop_Burner_locked", Sprite("Burner"));
		Assert.Equal("gunShop_page2", Sprite("PaginationIndex"));
		Assert.True(GameObject.Find("PageTwo").activeSelf);
		Game.Press(KeyCode.DownArrow);
		Assert.Equal("speechBubble_sml", Sprite("SpeechBubble"));
		Assert.Equal("Defeat the stalker Dr Fahrenheit to unlock", Text("LockedText"));
		// Return on a locked weapon opens no overlay and leaves Purchased false even with enough
		// cash.
		Game.Press(KeyCode.Return);
		Assert.Null(GameObject.Find("PurchaseOverlay"));
		Assert.False(GameSettings.StoreItemData[(int)EWeapons.Burner].Purchased);
		// Two LeftArrow presses reach a different locked weapon, whose hint names a different
		// stalker.
		Game.Press(KeyCode.LeftArrow);
		Game.Press(KeyCode.LeftArrow);
		Assert.Equal("Defeat the stalker Snowflake to unlock", Text("LockedText"));
		Game.Press(KeyCode.Escape);
		Run.ToScene("MainMenu");
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void ThePriceAchievementReachesSteamAndIsReadBackAfterARestart() {
		string save = Run.Boot();
		// The unlock and 70000 cash allow the buy. The item on this key path costs 60000, since
		// 70000 - 60000 leaves the 10000 checked below.
		GameSettings.UnlockWeapon(EWeapons.RocketLauncher);
		GameSettings.CashTotal = 70000;
		Menu(3, "GunShop");
		Buy(KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow);
		Assert.Equal(10000, GameSettings.CashTotal);
		Assert.True(Achieved("NEW_ACHIEVEMENT_1_2"));
		// The achievement is also stored as JSON text in achievs.tf inside the save directory, and
		// that file is what lets it be read back after the restart.
		Assert.Contains("\"NEW_ACHIEVEMENT_1_2\":true", File.ReadAllText(Path.Combine(save, "achievs.tf")));
		Run.Boot(save);
		Assert.True(Achieved("NEW_ACHIEVEMENT_1_2"));
		Assert.True(GameSettings.Achievements.GetAchievement(eAchievementID.THE_PRICE));
		// GET_TO_THE_CHOPPA stays false after the reload, so loading does not simply mark every
		// achievement.
		Assert.False(GameSettings.Achievements.GetAchievement(eAchievementID.GET_TO_THE_CHOPPA));
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void AchievementCountersUnlockAtTheirTargetsAndKillCountsAreKept() {
		string save = Run.Boot();
		var a = GameSettings.Achievements;
		// The body count is set exactly to its target and still does not unlock until it is
		// incremented once more, so it needs to exceed the target. The other two counters start
		// one below their targets and unlock on reaching them.
		a.achievement15BodyCountSingleWorld = AchievementDefs.kSingleWorldBodyCountTarg;
		a.achievement16KillSpecialKills = AchievementDefs.kKillionaireSecialKills - 1;
		a.achievement6KillCount = AchievementDefs.kWhatDayKillCount - 1;
		Assert.False(Achieved("NEW_ACHIEVEMENT_1_15") || Achieved("NEW_ACHIEVEMENT_1_16") || Achieved("NEW_ACHIEVEMENT_1_6"));
		a.achievement15BodyCountSingleWorld++;
		a.achievement16KillSpecialKills++;
		a.achievement6KillCount++;
		Assert.True(Achieved("NEW_ACHIEVEMENT_1_15") && Achieved("NEW_ACHIEVEMENT_1_16") && Achieved("NEW_ACHIEVEMENT_1_6"));
		Assert.False(Achieved("NEW_ACHIEVEMENT_1_19"));
		// Setting every id below GAME_OVER unlocks NEW_ACHIEVEMENT_1_19, which stayed locked after
		// the three counter achievements alone.
		for (int i = 0; i < (int)eAchievementID.GAME_OVER; i++) a.SetAchievement((eAchievementID)i);
		Assert.True(Achieved("NEW_ACHIEVEMENT_1_19"));
		Run.Boot(save);
		// The kill counter is restored at its exact value, and 1_18, set by the loop, is read back
		// as well.
		Assert.Equal(AchievementDefs.kWhatDayKillCount, GameSettings.Achievements.achievement6KillCount);
		Assert.True(Achieved("NEW_ACHIEVEMENT_1_6") && Achieved("NEW_ACHIEVEMENT_1_18"));
	}

	[Fact]
	public void WeaponStatisticsAreSavedEncryptedToSteamCloudAndReadBackOnTheNextStart() {
		string save = Run.Boot();
		// The statistics start empty at boot, so the single entry after the reload must be the VCR
		// one.
		Assert.Empty(GameStats.WeaponStatistics);
		// VCR gets two shots fired, one hit and one kill, which the exported string read back
		// after the reboot must match field by field.
		GameStats.UpdateStatistic(EGameStat.Weapon, EWeapons.VCR, EWeaponStat.ShotsFired, 1);
		GameStats.UpdateStatistic(EGameStat.Weapon, EWeapons.VCR, EWeaponStat.ShotsFired, 1);
		GameStats.UpdateStatistic(EGameStat.Weapon, EWeapons.VCR, EWeaponStat.ShotsHit, 1);
		GameStats.UpdateStatistic(EGameStat.Weapon, EWeapons.VCR, EWeaponStat.KillCount, 1);
		// Returning to MainMenu is what writes cloud/wstaprog.cfg. The file must not contain the
		// plain stat name, so it is not stored as readable text.
		Game.Press(KeyCode.Return);
		Run.ToScene("MainMenu");
		byte[] file = File.ReadAllBytes(Path.Combine(save, "cloud", "wstaprog.cfg"));
		Assert.DoesNotContain("ShotsFired", System.Text.Encoding.UTF8.GetString(file));
		Run.Boot(save);
		Assert.Equal("Weapon:10,ShotsFired:2,ShotsHit:1,DamageDealt:0,CriticalHits:0,KillCount:1", GameStats.GetWeaponStats(EWeapons.VCR).ExportWeaponStats());
		Assert.Single(GameStats.WeaponStatistics);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void MissionEndScoreReachesItsBoardAndTheLeaderboardShowsIt() {
		Run.Boot();
		// The online flag sends the splash down its network-results path. It is cleared once the
		// leaderboard scene is reached.
		CentralHQ.IsOnlineGame = true;
		var splash = (MissionStatusSplash)Object.Instantiate(Resources.Load<MissionStatusSplash>("Prefabs/UI/MissionStatusSplash"));
		splash.DisplayNetworkMissionResults("1^01:30^4^0,0,20,8,0,900,100@1,2,30,9,1,600,50");
		Menu(4, "Leaderboard");
		CentralHQ.IsOnlineGame = false;
		// The default board is empty. End switches to the co-op board, and after two frames it
		// lists the one submitted score.
		Assert.Equal("No Scores Found", Text("lblStatus"));
		Game.Press(KeyCode.End);
		Game.Frames(2);
		Assert.Equal("Co-op: Survive or Die", Text("lblLeaderHeader"));
		var row = Object.FindObjectsOfType<LBEntry>().Single();
		Assert.Equal(new[] { "1", "Player", "1500" }, new[] { row.lblRank.text, row.lblName.text, row.lblScore.text });
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void LeaderboardPagesShowTenScoresAPageBestFirstAndKeepTheBest() {
		Run.Boot();
		var board = SteamWorld.FindOrCreateLeaderboard("SinglePlayer");
		// Users P1 to P12 upload 100 to 1200 with KeepBest, so P12 holds the top score.
		for (int i = 1; i <= 12; i++) SteamWorld.UploadScore(SteamWorld.AddUser(100UL + (ulong)i, "P" + i), board, LeaderboardUploadScoreMethod.KeepBest, i * 100, new[] { 0 });
		// A later 5 from P12 is refused because KeepBest keeps the earlier 1200.
		Assert.False(SteamWorld.UploadScore(SteamWorld.AddUser(112UL, "P12"), board, LeaderboardUploadScoreMethod.KeepBest, 5, new[] { 0 }));
		Menu(4, "Leaderboard");
		// FindObjectsOfType returns rows in no set order, so they are sorted by their rank label.
		var rows = Object.FindObjectsOfType<LBEntry>().OrderBy(r => int.Parse(r.lblRank.text)).ToArray();
		Assert.Equal(10, rows.Length);
		Assert.Equal(new[] { "P12", "1200" }, new[] { rows[0].lblName.text, rows[0].lblScore.text });
		Assert.StartsWith("1 - 10 [10]", Text("lblPageStatus"));
		// The second page holds ranks 11 and 12. Rank 12 is P1, the lowest score at 100.
		Game.Press(KeyCode.PageDown);
		Game.Frames(2);
		rows = Object.FindObjectsOfType<LBEntry>().OrderBy(r => int.Parse(r.lblRank.text)).ToArray();
		Assert.Equal(new[] { "11", "12" }, rows.Select(r => r.lblRank.text));
		Assert.Equal("P1", rows[1].lblName.text);
		// A second PageDown stays on the last two-row page, and PageUp goes back to a full page of
		// ten.
		Game.Press(KeyCode.PageDown);
		Game.Frames(2);
		Assert.Equal(2, Object.FindObjectsOfType<LBEntry>().Length);
		Game.Press(KeyCode.PageUp);
		Game.Frames(2);
		Assert.Equal(10, Object.FindObjectsOfType<LBEntry>().Length);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void AchievementsEarnedInPlayReachSteamAndAreReadBackInTheNextGame() {
		Run.ToMission(ETheme.Coastal, EWorldStage.StageTwo);
		// The mission's data path doubles as the save directory for the later boss mission and the
		// reboot.
		string save = Application.persistentDataPath;
		var p = GameDirector.PlayerList[0];
		// Matrix80 is first in the loadout, so firing once records it as the first weapon used and
		// unlocks 1_5.
		p.ApplyConfig(0, new[] { (int)EWeapons.Matrix80, (int)EWeapons.HongKong84, (int)EWeapons.Grenade }, false);
		Game.Frames(30);
		Game.Press(KeyCode.Space);
		Assert.Equal("Matrix80", GameSettings.Achievements.firstWeaponUsedInLevel);
		Assert.True(Achieved("NEW_ACHIEVEMENT_1_5"));
		var chopper = Object.FindObjectOfType<ChopperEnemy>();
		Game.Frames(600);
		// The chopper is shot only after 600 frames. Its 100000 damage destroys it, and Unity's ==
		// null then holds for the destroyed object.
		chopper.SendMessage("TakeDamage", new DamageData(100000, 0, 0, p, chopper.transform.position, 0));
		Game.Frames(60);
		Assert.True(chopper == null && Achieved("NEW_ACHIEVEMENT_1_0"));
		// The boss stage loads from the same save, so earlier achievements must still be reported.
		Run.ToMission(ETheme.Coastal, EWorldStage.StageBoss, save);
		Assert.True(Achieved("NEW_ACHIEVEMENT_1_0") && Achieved("NEW_ACHIEVEMENT_1_5"));
		var boss = Object.FindObjectOfType<BossGordon>();
		// Up to 3000 frames of 250 melee damage each, with Escape skipping any conversation that
		// would otherwise stall the fight.
		for (int i = 0; i < 3000 && boss.BossHealth > 0; i++) {
			if (GameDirector.ConvManager.bPlayingConversation) Game.Press(KeyCode.Escape);
			boss.TakeDamage(new DamageData(250f, CentralHQ.AmmoData.FindIndex(a => a.BulletName == "Melee"), 0f, GameDirector.PlayerList[0], boss.transform.position, 0));
			Game.Frames(1);
		}
		Assert.True(Achieved("NEW_ACHIEVEMENT_1_7"));
		Assert.False(Achieved("NEW_ACHIEVEMENT_1_9"));
		Assert.Empty(PlayerLoop.exceptions);
		Run.Boot(save);
		Assert.True(GameSettings.Achievements.GetAchievement(eAchievementID.DONT_NEED_A_GUN) && Achieved("NEW_ACHIEVEMENT_1_0"));
	}
}
