/*
 * Spawns enemies into a running mission and checks difficulty scaling, death, pickup drops and
 * collection, targeting, reloading, homing shots, recycling, armour recharge and reinforcement
 * calls. Hit sends TakeDamage as player one, so damage goes through the enemy's own message
 * handler. Most tests end by requiring that no frame threw.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests {
	static void Hit(GamePawn target, float damage) {
		target.SendMessage("TakeDamage", new DamageData(damage, 0, 0, GameDirector.PlayerList[0], target.transform.position, 0));
	}

	[Fact]
	public void EnemiesSpawnFightDieDropPickupsThatPlayersCollect() {
		// Set both before and after loading the mission so 1.4 holds whatever the loading does; 1
		// is restored at the end.
		GameDirector.DifficultyScalar = 1.4f;
		Run.ToMission();
		GameDirector.DifficultyScalar = 1.4f;
		var im = IntervalManager.instance;
		var player = GameDirector.PlayerList[0];
		// One enemy of each listed config; after 30 frames each must have more health than its
		// config value, from the difficulty scaling.
		var kinds = new[] { 0, 6, 7, 14, 15, 16, 17, 18, 19, 24, 25 }.Select(c => im.ForceSpawn(c)).ToArray();
		Game.Frames(30);
		Assert.Empty(PlayerLoop.exceptions);
		Assert.All(kinds, e => Assert.True(e.Health > CentralHQ.EnemyData[e.ConfigIndex].Health, e.name));
		// The config 15 enemy is left alive.
		var ghostB = kinds.First(e => e.ConfigIndex == 15);
		foreach (var e in kinds.Where(e => e != ghostB)) {
			int count = im.ActiveEnemyCount;
			// A lethal hit must put the enemy straight into Dying and drop the active count by one
			// at once.
			Hit(e, 100000);
			Assert.True(e.PawnState == EPawnState.Dying, e.name + e.ConfigIndex + e.PawnState);
			Assert.Equal(count - 1, im.ActiveEnemyCount);
		}
		Game.Frames(300);
		Assert.Empty(PlayerLoop.exceptions);
		// 300 frames later the config 6 enemy must have been destroyed.
		Assert.True(kinds[1] == null);
		var pickups = Object.FindObjectsOfType<Pickup>().Where(p => p.gameObject.activeSelf).ToArray();
		Assert.NotEmpty(pickups);
		int cash = player.CashCollected;
		// Moves every active pickup onto the player; two frames later the collected cash must have
		// grown.
		foreach (var p in pickups) p.transform.position = player.transform.position;
		Game.Frames(2);
		Assert.True(player.CashCollected > cash);
		Assert.Empty(PlayerLoop.exceptions);
		GameDirector.DifficultyScalar = 1f;
	}

	[Fact]
	public void EnemiesTargetByTheirConfigShootReloadSeekAndAreRecycledFarFromTheCamera() {
		Run.ToMission();
		PauseTests.PadJoins(1);
		var a = GameDirector.PlayerList[0];
		var b = GameDirector.PlayerList[1];
		var e = IntervalManager.instance.ForceSpawn(0);
		// The enemy stands two units right of A and B seven units right; A is hurt for 10, so A is
		// both nearest and least healthy while B is furthest and healthiest.
		e.transform.position = a.transform.position + Vector3.right * 2;
		b.ForcePosition(a.transform.position + Vector3.right * 7);
		Hit(a, 10);
		Game.Frames(90);
		var target = typeof(GamePawn).GetField("_targetPlayer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		var method = e.config.TargettingMethod;
		var engaged = typeof(Enemy).GetField("bEngagedWithTarget", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		// Waits up to 600 frames for the enemy to take a target before the methods are tried.
		for (int i = 0; i < 600 && a.ActiveEnemyTargetCount == 0; i++) Game.Frames(1);
		foreach (var m in new[] { ETargetMethod.Nearest, ETargetMethod.LeastHealth, ETargetMethod.MostHealth, ETargetMethod.Furthest }) {
			e.config.TargettingMethod = m;
			// ChangeTarget picks again under each method, and the private target field is read by
			// reflection.
			e.SendMessage("ChangeTarget");
			Assert.Same(m == ETargetMethod.Nearest || m == ETargetMethod.LeastHealth ? a : b, target.GetValue(e));
		}
		// Once the enemy disengages, neither player may still be counted as targeted.
		for (int i = 0; i < 600 && (bool)engaged.GetValue(e); i++) Game.Frames(1);
		Assert.Equal((0, 0), (a.ActiveEnemyTargetCount, b.ActiveEnemyTargetCount));
		e.config.TargettingMethod = method;

		var gun = e.ActiveWeapon;
		bool emptied = false, reloaded = false;
		// A reload counts only after the clip has been seen empty and then full at the weapon's
		// clip size again, within 1800 frames.
		for (int i = 0; i < 1800 && !reloaded; i++, Game.Frames(1)) {
			emptied |= gun.CurrentClipCount == 0;
			reloaded = emptied && gun.CurrentClipCount == CentralHQ.WeaponData[(int)gun.ConfigID].ClipSize;
		}
		Assert.True(reloaded);
		Assert.Contains(Object.FindObjectsOfType<Bullet>(), s => s.instigator == e);
		Assert.Empty(PlayerLoop.exceptions);

		// 20 units right of the camera is far enough that the enemy must be removed within 30
		// frames.
		e.transform.position = GameDirector.GameCamera.transform.position + Vector3.right * 20;
		Game.Frames(30);
		Assert.True(e == null);

		var drone = IntervalManager.instance.ForceSpawn(25);
		drone.transform.position = a.transform.position + Vector3.right * 4;
		Bullet missile = null;
		// Waits for the drone's first active missile and requires its private tracking target to
		// be a player.
		for (int i = 0; i < 900 && missile == null; i++, Game.Frames(1)) missile = Object.FindObjectsOfType<Bullet>().FirstOrDefault(m => m.gameObject.activeSelf && m.instigator is HoverDrone);
		var seeking = typeof(Bullet).GetField("_trackingTarget", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Assert.True(seeking.GetValue(missile) is PlayerController);
		Game.Frames(60);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void HeavyArmourRechargesAndRadioCallsBringReinforcements() {
		Run.ToMission();
		var player = GameDirector.PlayerList[0];
		var heavy = IntervalManager.instance.ForceSpawn(24);
		heavy.transform.position = player.transform.position + Vector3.right * 2;
		Game.Frames(2);
		// Losing 60% of its health must show the action bar and the damaged skin; after 400 frames
		// the bar is gone, the skin restored and half the config health added back, e.g. 200
		// health drops to 80 and recovers to 180.
		Hit(heavy, heavy.Health * 0.6f);
		float hp = heavy.Health;
		var bar = heavy._actionProgressBar.gameObject;
		Game.Frames(2);
		Assert.True(bar.activeSelf);
		Assert.Equal("HEAVY SEC - Damaged", heavy.skelAnimator.initialSkinName);
		Game.Frames(400);
		Assert.False(bar.activeSelf);
		Assert.Equal("HEAVY SEC", heavy.skelAnimator.initialSkinName);
		Assert.Equal(hp + CentralHQ.EnemyData[24].Health * 0.5f, heavy.Health);

		// The radio enemy goes to the first spawn location of the donut around the player and
		// takes 1 damage, while every other live enemy is killed.
		var spot = GameDirector.GameCamera.GetSpawnLocationsInDonut(player.transform.position, 6.2f, 11)[0].RealPosition;
		var radio = IntervalManager.instance.ForceSpawn(7);
		radio.transform.position = spot;
		foreach (var e in Object.FindObjectsOfType<Enemy>().Where(e => e.PawnState == EPawnState.Alive)) Hit(e, e == radio ? 1 : 100000);
		var call = radio._actionProgressBar.gameObject;
		// Waits for the call bar, then kills every other live enemy each frame while it runs, so a
		// live enemy within 3.5 of the radio afterwards must have arrived with the call.
		for (int i = 0; i < 600 && !call.activeSelf; i++) Game.Frames(1);
		Assert.True(call.activeSelf);
		for (int i = 0; i < 300 && call.activeSelf; i++, Game.Frames(1))
			foreach (var e in Object.FindObjectsOfType<Enemy>().Where(e => e != radio && e.PawnState == EPawnState.Alive)) Hit(e, 100000);
		Assert.False(call.activeSelf);
		Assert.Contains(Object.FindObjectsOfType<Enemy>(), e => e != radio && e.PawnState == EPawnState.Alive && Vector2.Distance(e.transform.position, radio.transform.position) < 3.5f);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void EachEnemySubsetDropsItsPickups() {
		Run.ToMission();
		foreach (var subset in new[] { EEnemySubset.Normal, EEnemySubset.Cash, EEnemySubset.Medic, EEnemySubset.Supply, EEnemySubset.Champion }) {
			var e = IntervalManager.instance.ForceSpawn(0);
			// Each subset is set on a fresh config 0 enemy, and pickups present before the kill
			// are left out of the count.
			e.SetSubsetSpeciality((int)subset, 0);
			Game.Frames(2);
			var before = Object.FindObjectsOfType<Pickup>().Where(p => p.gameObject.activeSelf).ToArray();
			Hit(e, 100000);
			Game.Frames(2);
			var drops = Object.FindObjectsOfType<Pickup>().Where(p => p.gameObject.activeSelf && !before.Contains(p)).ToArray();
			int cash = drops.Count(p => p._myPickupType == EPickupType.PickupCash), health = drops.Count(p => p._myPickupType == EPickupType.PickupHealth), ammo = drops.Count(p => p._myPickupType == EPickupType.PickupAmmo);
			// Normal drops 1 cash, Cash 8 cash, Medic 1 health, Supply 1 ammo; Champion drops 2 to
			// 4 cash plus one health and one ammo.
			Assert.True(subset switch {
				EEnemySubset.Normal => cash == 1 && health + ammo == 0,
				EEnemySubset.Cash => cash == 8 && health + ammo == 0,
				EEnemySubset.Medic => health == 1 && cash + ammo == 0,
				EEnemySubset.Supply => ammo == 1 && cash + health == 0,
				_ => cash >= 2 && cash <= 4 && health == 1 && ammo == 1
			}, subset + ": " + cash + "/" + health + "/" + ammo);
		}
		Assert.Empty(PlayerLoop.exceptions);
	}
}
