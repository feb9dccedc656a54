/*
 * Checks that the text configs for weapons, ammo, heroes, enemies, bosses, generators and themes
 * load into the expected objects and values. Lines reads a config file directly so its entry count
 * can be compared with what Boot loaded into CentralHQ. One test repeats the loading and copying
 * under a culture whose decimal separator is a comma.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ConfigTests {
	static string[] Lines(string name, int min) {
		// Splits on newline and keeps only lines longer than min characters, so blank and short
		// lines are not counted as entries; a trailing carriage return still counts toward the
		// length.
		return File.ReadAllText(Path.Combine(Run.Root, "Assets/Resources/Config", name + ".txt")).Split('\n').Where(l => l.Length > min).ToArray();
	}

	[Fact]
	public void WeaponAndAmmoLinesLoadIntoCentralHQ() {
		Run.Boot();
		Assert.Equal(Lines("weaponConfig", 10).Length, CentralHQ.WeaponData.Count);
		Assert.Equal(Lines("ammoConfig", 10).Length, CentralHQ.AmmoData.Count);
		var w = CentralHQ.WeaponData[1];
		// Weapon 1 is the shotgun; its ammo is found through BulletConfigIndex rather than by
		// position.
		Assert.Equal(("Shotgun 12 Gauge", 6f, 1.5f, 8, 64), (w.WeaponName, w.WeaponRange, w.ReloadTime, w.ClipSize, w.MaxAmmo));
		Assert.Equal((6, true, 0.8f, true, "gun_shotgun", 33f, "4000"), (w.BulletsPerShot, w.SpreadShot, w.MaximumSpreadAngle, w.BurstFire, w.WeaponSoundGroup, w.BeamAmmoPerSecond, w.ShopPriceDisplay));
		var a = CentralHQ.AmmoData[w.BulletConfigIndex];
		Assert.Equal(("Shotgun Pellet", 8, 5f, 0.5f, 16f, 2f), (a.BulletName, a.Damage, a.Range, a.Lifetime, a.Speed, a.EnemyKnockbackStrength));
		Assert.Equal(EWeapons.Molotov, CentralHQ.WeaponData[27].WeaponEnumGroup);
	}

	[Fact]
	public void ConfigsLoadAndCopyAlikeUnderACommaCulture() {
		var culture = CultureInfo.CurrentCulture;
		// German formatting writes 1.5 as "1,5", so any culture-dependent parse would change these
		// values; the finally puts the culture back even when an assertion fails.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			Run.Boot();
			// Copy constructors must carry every field over, including the beam settings set just
			// before the second copy.
			var w = new WeaponConfig(CentralHQ.WeaponData[1]);
			Assert.Equal((1.5f, 0.8f, true), (w.ReloadTime, w.MaximumSpreadAngle, w.IsShotgun));
			var a = new AmmoConfig(CentralHQ.AmmoData[w.BulletConfigIndex]) { BeamOriginOffset = 0.25f, BeamAdjustableLength = true, BeamAlwaysActive = true };
			a = new AmmoConfig(a);
			Assert.Equal((0.5f, 0.25f, true, true), (a.Lifetime, a.BeamOriginOffset, a.BeamAdjustableLength, a.BeamAlwaysActive));
			var h = new HeroConfig(CentralHQ.HeroBarracks[1]);
			Assert.Equal((1.2f, 1.28f), (h.Grit, h.PickupCollectionRadius));
			var g = CentralHQ.BossList["Gordon"];
			Assert.Equal((2.8f, 2.2f, 1.5f), (new EnemyConfig(CentralHQ.EnemyData[3]).MaxSpeed, g.BaseSpeed, g.BossPhases[0].BossAttacks[1].Cooldown));
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void HeroAndEnemyLinesLoadIntoCentralHQ() {
		Run.Boot();
		Assert.Equal(6, CentralHQ.HeroBarracks.Count);
		var h = CentralHQ.HeroBarracks[1];
		Assert.Equal(("MacMillan", 130, 1.2f, "DILLON", 25, 10, "dillon", 1.28f, 8f), (h.HeroName, h.BaseHealth, h.Grit, h.AnimationPrefix, h.PrimaryWeaponIndex, h.MeleeWeaponIndex, h.SoundGroupPrefix, h.PickupCollectionRadius, h.PickupCollectionSpeed));
		Assert.Equal(Lines("enemyConfig", 10).Length, CentralHQ.EnemyData.Count);
		var e = CentralHQ.EnemyData[3];
		Assert.Equal(("Militia B2", 55f, 2.8f, 5, 8f, "Shotgun", "MILITIA B2", 8), (e.EnemyName, e.Health, e.MaxSpeed, e.CashDropped, e.VisionRange, e.WeaponOfChoice, e.AnimationPrefix, e.StartingWeapon));
		Assert.Equal((2, 0, "enemy"), (e.PlayerCanBeTargettedByThisMany, e.SoundGroupIndex, e.SoundGroupPrefix));
	}

	[Fact]
	public void BossBlocksLoadWithPhasesAndAttacksTheirClassesDefine() {
		Run.Boot();
		var g = CentralHQ.BossList["Gordon"];
		Assert.Equal((3000, 2.2f, "Pistol", 3000f), (g.BaseHealth, g.BaseSpeed, g.BossPhases[0].PhaseReferenceName, g.BossPhases[0].TriggerValue));
		// Phase 2's index must read 2, so phase indices start at 1.
		Assert.Equal((2, "Knife", 0.1f, 2.6f), (g.BossPhases[1].PhaseIndex, g.BossPhases[1].PhaseReferenceName, g.BossPhases[1].NewArmourRating, g.BossPhases[1].NewMaxSpeed));
		var a = g.BossPhases[0].BossAttacks[1];
		Assert.Equal(("KnifeSwipe", 1.5f, 0.8f, 1), (a.AttackReferenceName, a.Cooldown, a.RecoveryTime, (int)a.AttackTrigger));
		// The cooldown is 1.5: after 1.4 the attack is not ready, after another 0.2 (1.6 in total)
		// it is.
		a.StartCooldown();
		a.ProceedCooldown(1.4f);
		Assert.False(a.CanUseAttack);
		a.ProceedCooldown(0.2f);
		Assert.True(a.CanUseAttack);
		Assert.Single(CentralHQ.BossList["Stalker_Payne"].BossPhases);
		// The keys must come out in this order.
		Assert.Equal(new[] { "Gordon", "Yatcha", "OldRamishar", "Arbyter", "Stalker_Shocker", "Stalker_Snowflake", "Stalker_Fahrenheit", "Stalker_Payne", "Stalker_Lockjaw" }, CentralHQ.BossList.Keys);
		foreach (var boss in CentralHQ.BossList.Values) {
			// The class name is "Boss" plus the boss name without underscores, e.g. Stalker_Payne
			// gives BossStalkerPayne; each attack needs a BossAttack_ method named after it, with
			// surrounding spaces trimmed.
			var type = typeof(EnemyBoss).Assembly.GetType("Boss" + boss.BossName.Replace("_", ""));
			foreach (var attack in boss.BossPhases.SelectMany(p => p.BossAttacks))
				Assert.True(type.GetMethod("BossAttack_" + attack.AttackReferenceName.Trim()) != null, boss.BossName + " " + attack.AttackReferenceName);
		}
		// Removing the first phase and adding one must renumber the phases from 1 with no gaps.
		g.RemoveBossPhase(0);
		g.AddBossPhase();
		Assert.Equal(Enumerable.Range(1, g.BossPhases.Count), g.BossPhases.Select(p => p.PhaseIndex));
	}

	[Fact]
	public void GeneratorLinesGiveFourStagesForEachTheme() {
		// Parses generator lines straight from the file without booting and groups them by theme;
		// lines of 15 characters or fewer are skipped.
		var all = Lines("generatorConfig", 15).Select(l => new GeneratorConfig(l)).GroupBy(c => c.Theme).ToDictionary(g => g.Key, g => g.ToList());
		foreach (var theme in new[] { "Predator", "Commando", "Gameshow", "Ghost", "Foundry" })
			Assert.Equal(new[] { 0, 1, 2, 3 }, all[theme].Select(c => c.WorldStage));
		var c1 = all["Commando"][1];
		Assert.Equal(("Commando Stage 2", 3, 260, 350, 0.6f, 3, 6, 15), (c1.ReferenceName, c1.StepSize, c1.MinTiles, c1.MaxTiles, c1.TurnNoneWeighting, c1.RoomPlacementMin, c1.RoomPlacementMax, c1.ObjectiveMinDistance));
		Assert.Equal(new[] { new Vector2(10, 8), new Vector2(12, 10), new Vector2(8, 6) }, c1.RoomSizes);
		Assert.Equal(new[] { 0.6f, 0.4f, 0.5f }, c1.RoomWeightings);
	}

	[Fact]
	public void JungleRoomAndPropValuesAreThoseWritten() {
		Run.Boot();
		var t = new ThemeConfig("Jungle", true);
		var start = t.ThemeTiles[0][0];
		// The first room of the first tile group is the one checked.
		Assert.Equal((8, 6, false, "TF_Jungle_bush_A", new Vector2(3, 3)), (start.RoomWidth, start.RoomHeight, start.AllowChancePlacements, start.TileSet[0], start.TilePositions[0]));
		var crate = t.PropChoices["TF_Jungle_crate_A"];
		Assert.Equal((true, true, true, 60f, 4), (crate.bObstacle, crate.bCover, crate.bDestructable, crate.Health, crate.PropIndex));
	}
}
