/*
 * Drives three missions through weapon behaviour: multi-shot and burst fire, melee, rocket
 * falloff, beam drain and status effects, ricochet targeting, cluster blasts, ammo pickups, and
 * two-player friendly fire, cash stealing, revival and traitor mode. The helpers find a pawn's
 * live bullets, wait for enough living enemies, and pass a target's collider to a bullet's trigger
 * handler while measuring the health lost.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class WeaponTests {
	static Bullet[] Shots(GamePawn owner) {
		return Object.FindObjectsOfType<Bullet>().Where(b => b.gameObject.activeSelf && b.instigator == owner).ToArray();
	}

	static Enemy[] AliveEnemies(int n) {
		Enemy[] list = null;
		// Checks before each frame step, for up to 1800 frames, until at least n enemies are
		// Alive. The first check runs without advancing a frame.
		for (int i = 0; i < 1800 && (list == null || list.Length < n); i++, Game.Frames(1)) list = Object.FindObjectsOfType<Enemy>().Where(e => e.PawnState == EPawnState.Alive).ToArray();
		Assert.True(list.Length >= n);
		return list;
	}

	static Enemy AliveEnemy() { return AliveEnemies(1)[0]; }

	static int Ammo(System.Func<AmmoConfig, bool> match) { return CentralHQ.AmmoData.ToList().FindIndex(a => match(a)); }

	static Collider Box(GamePawn pawn) { return pawn.GetComponent<BoxCollider>() ?? pawn.gameObject.AddComponent<BoxCollider>(); }

	static float Hit(GamePawn target, Bullet shot) {
		// The 20-frame wait comes before the health reading, so only damage dealt inside the
		// trigger call is counted.
		Game.Frames(20);
		float hp = target.Health;
		shot.SendMessage("OnTriggerEnter", Box(target));
		return hp - target.Health;
	}

	[Fact]
	public void SpreadBurstMeleeRocketAndBeamFireAsConfiguredAndAmmoBehavioursApply() {
		Run.ToMission();
		var p = GameDirector.PlayerList[0];
		p.ApplyConfig(0, new[] { (int)EWeapons.Shotgun12Gauge, (int)EWeapons.HongKong84, (int)EWeapons.RocketLauncher }, false);
		Game.Frames(30);
		int n = Shots(p).Length, clip = p.ActiveWeapon.CurrentClipCount;
		Game.Press(KeyCode.Space);
		// One Space press adds six bullets but takes only one from the clip.
		Assert.Equal(n + 6, Shots(p).Length);
		Assert.Equal(clip - 1, p.ActiveWeapon.CurrentClipCount);
		Game.Press(KeyCode.Q);
		Game.Frames(30);
		clip = p.ActiveWeapon.CurrentClipCount;
		Game.Press(KeyCode.Space);
		Game.Frames(60);
		Assert.Equal(clip - 3, p.ActiveWeapon.CurrentClipCount);
		// After Init(p, 0, 2), one more burst must leave the clip at exactly 0, not below.
		p.ActiveWeapon.Init(p, 0, 2);
		Game.Press(KeyCode.Space);
		Game.Frames(60);
		Assert.Equal(0, p.ActiveWeapon.CurrentClipCount);

		var enemy = AliveEnemy();
		Game.Press(KeyCode.F);
		Assert.Equal(CentralHQ.AmmoData[Ammo(a => a.BulletName == "Melee")].Damage, Hit(enemy, Shots(p).Last()));
		var targets = AliveEnemies(4);
		Game.Press(KeyCode.G);
		// This shot deals nothing on contact. The lines that follow test the ExplosionCollider
		// found in the scene, using the radii of the ammo for WeaponData entry 38.
		Assert.Equal(0, Hit(targets[3], Shots(p).Last()));
		var exp = Object.FindObjectOfType<ExplosionCollider>();
		targets = AliveEnemies(3);
		var rocket = CentralHQ.AmmoData[CentralHQ.WeaponData[38].BulletConfigIndex];
		for (int i = 0; i < 3; i++) {
			float d = new[] { 0f, (rocket.InnerRadius + rocket.ExplosionRadius) / 2, rocket.ExplosionRadius * 2 }[i];
			enemy = targets[i];
			enemy.transform.position = exp.transform.position + Vector3.right * d;
			float hp = enemy.Health;
			exp.SendMessage("OnTriggerEnter", Box(enemy));
			// Expected damage by distance: the maximum at 0, the minimum beyond ExplosionRadius,
			// and their mean halfway between the inner and outer radius. With 100 and 20 that mean
			// is 60, and the range accepts 59 to 60.
			float full = d == 0 ? rocket.MaximumDamage : d > rocket.ExplosionRadius ? rocket.MinimumDamage : (rocket.MaximumDamage + rocket.MinimumDamage) / 2;
			Assert.InRange(hp - enemy.Health, full - 1, full);
		}

		p.ApplyConfig(0, new[] { (int)EWeapons.DrFrosty, (int)EWeapons.HongKong84, (int)EWeapons.Grenade }, false);
		Game.Frames(10);
		Game.Press(KeyCode.Space);
		// The DrFrosty bullet's shadow must be parented to that bullet's own transform.
		Assert.Same(Shots(p).Last().transform, Shots(p).Last()._shadow.parent);

		p.ApplyConfig(0, new[] { (int)EWeapons.Shocker, (int)EWeapons.HongKong84, (int)EWeapons.Grenade }, false);
		Game.Frames(10);
		Assert.True(p.ActiveWeapon.IsBeamWeapon);
		enemy = AliveEnemy();
		enemy.transform.position = p.transform.position + Vector3.right * 2;
		float before = enemy.Health;
		Input.Hold(KeyCode.Space, true);
		Game.Frames(30);
		Input.Hold(KeyCode.Space, false);
		// The per-second beam rate is divided by 60 per frame, and the bounds allow 29 to 30
		// frames of draw plus one round either way. At 120 per second that gives 57 to 61.
		Assert.InRange(p.ActiveWeapon.ClipSize - p.ActiveWeapon.CurrentClipCount, 29 * p.ActiveWeapon.PublicConfig.BeamAmmoPerSecond / 60 - 1, 30 * p.ActiveWeapon.PublicConfig.BeamAmmoPerSecond / 60 + 1);
		Assert.True(enemy.Health < before);
		Assert.True(enemy.MovementStatusApplied);

		var shocked = enemy;
		// Excludes the beamed enemy so that its existing status cannot satisfy the checks below.
		targets = AliveEnemies(3).Where(e => e != shocked).ToArray();
		enemy = targets[0];
		var other = targets[1];
		enemy.SendMessage("TakeDamage", new DamageData(1, Ammo(a => a.ContainsBehaviour(EAmmoBehaviour.WeaponTriggerJam)), 0, p, enemy.transform.position, 0));
		enemy.SendMessage("TakeDamage", new DamageData(1, Ammo(a => a.ContainsBehaviour(EAmmoBehaviour.SlowTime)), 0, p, enemy.transform.position, 0));
		Assert.True(enemy.IsWeaponJammed);
		Assert.True(enemy.MovementStatusApplied);
		enemy.SendMessage("TakeDamage", new DamageData(1, Ammo(a => a.ContainsBehaviour(EAmmoBehaviour.DisperseBeam)), 0, p, enemy.transform.position, 0));
		var spreader = Object.FindObjectOfType<BeamSpreader>();
		spreader.SendMessage("OnTriggerEnter", Box(other));
		Assert.NotNull(Object.FindObjectOfType<BeamEffect>());
		Game.Frames(300);
		Assert.False(enemy.IsWeaponJammed);
		Assert.False(enemy.MovementStatusApplied);

		p.ApplyConfig(0, new[] { (int)EWeapons.NeutronNapsack, (int)EWeapons.HongKong84, (int)EWeapons.Grenade }, false);
		p.ActiveWeapon.Init(p, 0, 10);
		var pickup = GameDirector.PickupPool.RequestObject();
		pickup.InitialisePickup(EPickupType.PickupAmmo, 3f);
		pickup.SendMessage("OnTriggerEnter", Box(p));
		// The pickup should add 300 times AmmoValue to a clip of 10 and leave no reloadable ammo.
		// For example, an AmmoValue of 0.5 gives 160.
		Assert.Equal((10 + (int)(300 * pickup.AmmoValue), 0), (p.ActiveWeapon.CurrentClipCount, p.ActiveWeapon.ReloadableAmmo));

		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void RicochetShotsBounceToTheNearestOtherEnemyAndClusterShotsScatterExplosions() {
		Run.ToMission();
		var p = GameDirector.PlayerList[0];
		p.ApplyConfig(0, new[] { (int)EWeapons.SteelAuger, (int)EWeapons.HongKong84, (int)EWeapons.RocketLauncher }, false);
		Game.Frames(30);
		Assert.True(CentralHQ.AmmoData[p.ActiveWeapon.AmmoConfigIndex].ContainsBehaviour(EAmmoBehaviour.Ricochet));
		var targets = AliveEnemies(3);
		Game.Press(KeyCode.Space);
		var shot = Shots(p).Last();
		targets[0].transform.position = shot.transform.position;
		// The second target, 3 units up, is nearer than the third, 5 units left, so the bounce
		// must turn the bullet's right axis to world up.
		targets[1].transform.position = shot.transform.position + new Vector3(0, 3, 0);
		targets[2].transform.position = shot.transform.position + new Vector3(-5, 0, 0);
		float hp = targets[0].Health;
		shot.SendMessage("OnTriggerEnter", Box(targets[0]));
		Assert.True(targets[0].Health < hp);
		Assert.True(shot.collider.enabled);
		Assert.Equal(Vector3.up, shot.transform.TransformDirection(Vector3.right), new Vector3Comparer());
		Assert.True(Hit(targets[1], shot) > 0);
		// Four fresh enemies are placed on the bullet's spot. Once all of them are hit, the
		// collider must be off, so the bullet stops bouncing.
		var fresh = Enumerable.Range(0, 4).Select(i => IntervalManager.instance.ForceSpawn(0)).ToArray();
		Game.Frames(30);
		foreach (var e in fresh) e.transform.position = shot.transform.position;
		foreach (var e in fresh) shot.SendMessage("OnTriggerEnter", Box(e));
		Assert.False(shot.collider.enabled);
		Game.Frames(30);
		var w = p.ActiveWeapon;
		shot.transform.position = fresh[3].transform.position;
		// Re-initialising the same bullet must let it keep its collider after a hit again.
		shot.InitBullet(p, w.WeaponID, false, 2, w.AmmoConfigIndex, w.PublicConfig, w.WeaponEnumGroup);
		shot.SendMessage("OnTriggerEnter", Box(fresh[3]));
		Assert.True(shot.collider.enabled);

		var rocket = CentralHQ.AmmoData[CentralHQ.WeaponData[38].BulletConfigIndex];
		// Switches the shared rocket ammo to Cluster for one shot and restores it before the
		// assert, so a failure does not leave the changed config behind. The hit must add five
		// ExplosionColliders.
		rocket.DestroyedEffect = EDestroyedEffect.Cluster;
		int blasts = Object.FindObjectsOfType<ExplosionCollider>().Length;
		Game.Press(KeyCode.G);
		Hit(targets[2], Shots(p).Last());
		rocket.DestroyedEffect = EDestroyedEffect.Explosion;
		Assert.Equal(blasts + 5, Object.FindObjectsOfType<ExplosionCollider>().Length);
		Assert.Empty(PlayerLoop.exceptions);
	}

	[Fact]
	public void TwoPlayersSpareEachOtherMeleeStealsCashTheDownedAreRevivedAndTraitorModeLetsThemFight() {
		Run.ToMission();
		PauseTests.PadJoins(1);
		var a = GameDirector.PlayerList[0];
		var b = GameDirector.PlayerList[1];
		int gun = Ammo(c => c.BulletName != "Melee");
		Assert.False(GameDirector.FriendlyFireEnabled);
		float hp = b.Health;
		b.SendMessage("TakeDamage", new DamageData(10, gun, 0, a, b.transform.position, 0));
		// With friendly fire off, a's shot leaves b unharmed.
		Assert.Equal(hp, b.Health);

		b.AddCash(1000);
		b.ForcePosition(a.transform.position + Vector3.right);
		Game.Frames(2);
		float x = b.transform.position.x;
		Game.Press(KeyCode.F);
		Hit(b, Shots(a).Last());
		// A melee hit on a teammate takes cash instead of health: b ends with 600, a counts one
		// steal, and b is pushed away to the right.
		Assert.Equal(600, b.CashCollected);
		Assert.Equal(1, a.MeleeCashCount);
		Assert.Equal(hp, b.Health);
		Game.Frames(10);
		Assert.True(b.transform.position.x > x);

		// Lethal damage with no instigator leaves b Dying rather than gone, so holding E next to b
		// can revive it.
		b.SendMessage("TakeDamage", new DamageData(10000, gun, 0, null, b.transform.position, 0));
		Assert.Equal(EPawnState.Dying, b.PawnState);
		b.ForcePosition(a.transform.position + Vector3.right);
		Input.Hold(KeyCode.E, true);
		Game.Frames(150);
		Input.Hold(KeyCode.E, false);
		Assert.Equal(EPawnState.Alive, b.PawnState);
		Assert.True(b.Health > 0);

		GameDirector.instance.Invoke("TraitorMode", 0);
		Game.Frames(2);
		Time.timeScale = 0;
		Game.Frames(1);
		Time.timeScale = 1;
		Game.Frames(60);
		// Traitor mode is checked through the announcer's scale, the explosion sound, friendly
		// fire turning on and a becoming the traitor. After that, a's 10 damage must land in full.
		Assert.Equal(0.5f, Object.FindObjectOfType<GameModeAnnouncer>().transform.localScale.x);
		Assert.Contains("rpg_explode", MasterAudio.played);
		Assert.True(GameDirector.FriendlyFireEnabled);
		Assert.True(a.IsTraitor);
		hp = b.Health;
		b.SendMessage("TakeDamage", new DamageData(10, gun, 0, a, b.transform.position, 0));
		Assert.Equal(hp - 10, b.Health);
		Assert.Empty(PlayerLoop.exceptions);
	}
}

/// <summary>
/// Treats vectors within 0.01 units of each other as equal. GetHashCode returns one constant so
/// that near-equal vectors also share a hash.
/// </summary>
class Vector3Comparer : System.Collections.Generic.IEqualityComparer<Vector3> {
	public bool Equals(Vector3 a, Vector3 b) { return Vector3.Distance(a, b) < 0.01f; }
	public int GetHashCode(Vector3 v) { return 0; }
}
