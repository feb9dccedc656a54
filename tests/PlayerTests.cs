/*
 * Checks player control and combat by simulated keys and direct TakeDamage messages: walking,
 * sprinting, firing, reloading, switching and throwing; damage rules, scoring and death; and the
 * freeze, poison and fire effects. Shots collects a pawn's live bullets by skipping inactive ones,
 * and Hold presses a key for a set number of frames.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests {
	static Bullet[] Shots(GamePawn owner) {
		return Object.FindObjectsOfType<Bullet>().Where(b => b.gameObject.activeSelf && b.instigator == owner).ToArray();
	}

	/// <summary>
	/// One frame after the release lets the game register the key going up.
	/// </summary>
	static void Hold(KeyCode key, int frames) {
		Input.Hold(key, true);
		Game.Frames(frames);
		Input.Hold(key, false);
		Game.Frames(1);
	}

	[Fact]
	public void PlayerMovesSprintsFiresEmptiesTheClipReloadsSwitchesAndThrows() {
		Run.ToMission();
		var p = GameDirector.PlayerList[0];
		var ui = GameDirector.instance.PlayerUI[0];
		var gun = p.ActiveWeapon;
		float x = p.transform.position.x;
		// Walking for 30 frames must cover more than 0.5 units. Sprinting for the same time must
		// go more than 20 percent further.
		Hold(KeyCode.D, 30);
		float walked = p.transform.position.x - x;
		Assert.True(walked > 0.5f);
		Game.Frames(30);
		x = p.transform.position.x;
		Input.Hold(KeyCode.LeftShift, true);
		Hold(KeyCode.D, 30);
		Input.Hold(KeyCode.LeftShift, false);
		Assert.True(p.transform.position.x - x > walked * 1.2f);

		int clip = gun.CurrentClipCount, reserve = gun.ReloadableAmmo;
		Game.Press(KeyCode.Space);
		Assert.Equal(clip - 1, gun.CurrentClipCount);
		Assert.NotEmpty(Shots(p));
		Assert.StartsWith((clip - 1).ToString(), ui.ammoBar.text);
		// Space is pressed and released on alternate frames so that each press fires, until a
		// reload starts with the clip at zero.
		for (int i = 0; i < 600 && !gun.Reloading; i++) { Input.Hold(KeyCode.Space, i % 2 == 0); Game.Frames(1); }
		Input.Hold(KeyCode.Space, false);
		Assert.True(gun.Reloading);
		Assert.Equal(0, gun.CurrentClipCount);
		for (int i = 0; i < 600 && gun.Reloading; i++) Game.Frames(1);
		// The reload refills the clip from the reserve, so the reserve drops by one full clip.
		Assert.Equal(clip, gun.CurrentClipCount);
		Assert.Equal(reserve - clip, gun.ReloadableAmmo);

		Game.Press(KeyCode.Q);
		Assert.NotSame(gun, p.ActiveWeapon);
		Assert.Contains(p.ActiveWeapon.CurrentClipCount.ToString(), ui.ammoBar.text);
		Game.Press(KeyCode.Q);
		Assert.Same(gun, p.ActiveWeapon);
		int before = Shots(p).Length;
		// The G throw adds at least one live bullet owned by the player.
		Game.Press(KeyCode.G);
		Assert.True(Shots(p).Length > before);
		Assert.Empty(PlayerLoop.exceptions);
	}
}

public class DamageTests {
	[Fact]
	public void ShotsDamageEnemiesNotAlliesAndKillsScoreWithCombosAndFloatersUntilThePlayerFalls() {
		Run.ToMission();
		var p = GameDirector.PlayerList[0];
		var ui = GameDirector.instance.PlayerUI[0];
		Enemy enemy = null;
		// The loop waits up to 900 frames for a living enemy.
		for (int i = 0; i < 900 && enemy == null; i++, Game.Frames(1)) enemy = Object.FindObjectsOfType<Enemy>().FirstOrDefault(e => e.PawnState == EPawnState.Alive);
		Assert.NotNull(enemy);
		// The added BoxCollider is passed to the bullet's OnTriggerEnter by hand, so the hit does
		// not depend on the bullet's flight.
		var hitBox = enemy.gameObject.AddComponent<BoxCollider>();
		Game.Frames(30);
		int clip = p.ActiveWeapon.CurrentClipCount;
		Game.Press(KeyCode.Space);
		Assert.Equal(clip - 1, p.ActiveWeapon.CurrentClipCount);
		var shot = Object.FindObjectsOfType<Bullet>().First(b => b.gameObject.activeSelf && b.instigator == p);
		float hp = enemy.Health;
		Game.Frames(20);
		shot.SendMessage("OnTriggerEnter", hitBox);
		Assert.True(enemy.Health < hp);

		int ammo = CentralHQ.AmmoData.ToList().FindIndex(a => a.BulletName != "Melee");
		hp = enemy.Health;
		// Damage from the enemy itself leaves its health unchanged. With the trailing true
		// argument, 1 damage removes 2 health.
		enemy.SendMessage("TakeDamage", new DamageData(1, ammo, 0, enemy, enemy.transform.position, 0));
		Assert.Equal(hp, enemy.Health);
		enemy.SendMessage("TakeDamage", new DamageData(1, ammo, 0, p, enemy.transform.position, 0, true));
		Assert.Equal(hp - 2, enemy.Health);
		enemy.SendMessage("TakeDamage", new DamageData(10000, ammo, 0, p, enemy.transform.position, 0));
		Assert.NotEqual(EPawnState.Alive, enemy.PawnState);
		Assert.True(p.PersonalScore > 0);
		Assert.Equal(p.PersonalScore.ToString(), ui.pointsBar.text);
		Assert.Contains(Object.FindObjectsOfType<ScoreFloater>(), f => f.gameObject.activeSelf && f.GetComponent<tk2dTextMesh>().text != "");

		float php = p.Health;
		// The player ignores self-damage but loses exactly 10 from the enemy, and 10000 kills.
		p.SendMessage("TakeDamage", new DamageData(10, ammo, 0, p, p.transform.position, 0));
		Assert.Equal(php, p.Health);
		p.SendMessage("TakeDamage", new DamageData(10, ammo, 0, enemy, p.transform.position, 0));
		Assert.Equal(php - 10, p.Health);
		p.SendMessage("TakeDamage", new DamageData(10000, ammo, 0, enemy, p.transform.position, 0));
		Assert.Equal(EPawnState.Dead, p.PawnState);
		Game.Frames(2);
		// The camera must not get a NaN position once the only player is dead.
		Assert.False(float.IsNaN(GameDirector.GameCamera.transform.position.x));
		var boss = new GameObject("Boss");
		boss.SetActive(false);
		// A bullet started by an inactive boss owner ends up with no instigator.
		shot.InitBullet(boss.AddComponent<EnemyBoss>(), 0, false, 0, ammo);
		Assert.Null(shot.instigator);
		Assert.Empty(PlayerLoop.exceptions);
	}
}

public class StatusTests {
	/// <summary>
	/// The index of the first ammo entry with the given behaviour, or -1 if none has it.
	/// </summary>
	static int Ammo(EAmmoBehaviour b) { return CentralHQ.AmmoData.ToList().FindIndex(a => a.ContainsBehaviour(b)); }

	[Fact]
	public void FreezeStopsThePlayerAndDoublesDamageWhilePoisonAndFireKeepHurting() {
		Run.ToMission();
		var p = GameDirector.PlayerList[0];
		var from = p.transform.position + Vector3.right;
		Enemy enemy = Object.FindObjectsOfType<Enemy>().FirstOrDefault();
		// The first freeze hit stops all movement during 30 frames of holding D. While frozen, 3
		// damage costs 6 health.
		p.SendMessage("TakeDamage", new DamageData(1, Ammo(EAmmoBehaviour.Freeze), 0, enemy, from, 0));
		float hp = p.Health, x = p.transform.position.x;
		Input.Hold(KeyCode.D, true);
		Game.Frames(30);
		Input.Hold(KeyCode.D, false);
		Assert.Equal(x, p.transform.position.x, 2);
		p.SendMessage("TakeDamage", new DamageData(3, Ammo(EAmmoBehaviour.Freeze), 0, enemy, from, 0));
		Assert.Equal(hp - 6, p.Health);
		// After 400 frames the freeze has worn off and the player can move again.
		Game.Frames(400);
		Input.Hold(KeyCode.D, true);
		Game.Frames(30);
		Input.Hold(KeyCode.D, false);
		Assert.True(p.transform.position.x > x + 0.5f);
		foreach (var b in new[] { EAmmoBehaviour.Poison, EAmmoBehaviour.Ignite }) {
			hp = p.Health;
			// A single point of poison or fire damage must remove more than 1 health within 240
			// frames, so the effect keeps hurting over time.
			p.SendMessage("TakeDamage", new DamageData(1, Ammo(b), 0, enemy, from, 0));
			Game.Frames(240);
			Assert.True(p.Health < hp - 1, b.ToString());
		}
		Assert.Empty(PlayerLoop.exceptions);
	}
}
