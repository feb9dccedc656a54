/*
 * Drives each boss fight end to end through the game's frame loop and checks phases, health,
 * score, projectiles and unlocks. Hit applies damage directly as player one and steps a frame,
 * Shoot fires a real player bullet and hands it the target collider, and Until steps frames until
 * a condition holds or a frame limit runs out. KillAndComplete finishes any fight the same way and
 * resets the stage and GUI flags afterwards. Clean fails a test if any frame threw.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class BossTests {
	/// <summary>
	/// Damage comes from player one at the boss's own position, and bullet -1 is the default for a
	/// plain hit; the single frame afterwards lets the boss react before the caller checks its
	/// state.
	/// </summary>
	static void Hit(EnemyBoss boss, float dmg, int bullet = -1) {
		boss.TakeDamage(new DamageData(dmg, bullet, 0f, GameDirector.PlayerList[0], boss.transform.position, 0));
		Game.Frames(1);
	}

	static void Shoot(Collider target) {
		Game.Press(KeyCode.Space);
		// Takes the newest active bullet owned by player one and delivers the trigger hit straight
		// to the target, so the shot lands without waiting for the bullet to travel.
		Object.FindObjectsOfType<Bullet>().Last(b => b.gameObject.activeSelf && b.instigator == GameDirector.PlayerList[0]).SendMessage("OnTriggerEnter", target);
	}

	static void Until(Func<bool> done, int frames = 900) {
		// The condition is checked before every frame and once more by the assertion, so a lambda
		// with side effects, such as one that also hits the boss, runs one extra time after it
		// first returns true. The default limit of 900 frames is 15 seconds at 60 frames per
		// second.
		for (int i = 0; i < frames && !done(); i++) PlayerLoop.Frame();
		Assert.True(done());
	}

	static void Clean() {
		Assert.True(PlayerLoop.exceptions.Count == 0, string.Join("\n", PlayerLoop.exceptions));
	}

	static void KillAndComplete(EnemyBoss boss) {
		float score = GameDirector.instance.CurrentScore;
		// Keeps hitting for 250 until health reaches zero, at most 2000 times (500000 damage),
		// pressing Escape whenever a conversation would hold the fight up.
		for (int i = 0; i < 2000 && boss.BossHealth > 0; i++) {
			if (GameDirector.ConvManager.bPlayingConversation) Game.Press(KeyCode.Escape);
			Hit(boss, 250f);
		}
		Assert.Equal(EBossAttackPhase.Death, boss.AttackPhase);
		// Score must rise by exactly the boss's score value, so the hits themselves may add
		// nothing.
		Assert.Equal(score + boss.BossScoreValue, GameDirector.instance.CurrentScore);
		// Unity's overloaded null check turns true once the boss object is destroyed, which must
		// happen within 400 frames.
		Until(() => boss == null, 400);
		Assert.True(GameDirector.ConvManager.bPlayingConversation);
		// Puts the stage back to StageOne and the GUI back on so the next test starts from those
		// values.
		CentralHQ.WorldStage = EWorldStage.StageOne;
		GameSettings.HideGUI = false;
	}

	[Fact]
	public void GordonFightsThroughHisPhasesAndDies() {
		Run.ToMission(ETheme.Coastal, EWorldStage.StageBoss);
		var boss = Object.FindObjectOfType<BossGordon>();
		Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
		Until(() => boss.AttackPhase == EBossAttackPhase.Attacking);
		// A zero-damage hit tagged with the first ammo index that has the Electricity behaviour;
		// five frames later the test only requires that nothing threw.
		Hit(boss, 0f, CentralHQ.AmmoData.FindIndex(a => a.ContainsBehaviour(EAmmoBehaviour.Electricity)));
		Game.Frames(5);
		Clean();
		Hit(boss, 1000f);
		// Gordon starts at 3000, so 2750 after a 1000 hit means only 250 of it landed; the health
		// bar's x scale must then be 2750 / 3000, about 0.917, to three places.
		Assert.Equal(2750f, boss.BossHealth);
		Assert.Equal(2750f / 3000f, GameDirector.instance._bossUIHP.transform.localScale.x, 3);
		// Four more 250 hits must start a conversation, which Escape then closes.
		for (int i = 0; i < 4; i++) Hit(boss, 250f);
		Assert.True(GameDirector.ConvManager.bPlayingConversation);
		Game.Press(KeyCode.Escape);
		Assert.False(GameDirector.ConvManager.bPlayingConversation);
		Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
		// Hits for 100 each frame while health is above 900, skipping conversations, until the
		// torso animation runs at double speed; the boss's next Movement phase must bring it back
		// to 1.
		Until(() => {
			if (GameDirector.ConvManager.bPlayingConversation) Game.Press(KeyCode.Escape);
			if (boss.BossHealth > 900f) Hit(boss, 100f);
			return boss._torsoAnim.timeScale == 2f;
		}, 3000);
		Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
		Assert.Equal(1f, boss._torsoAnim.timeScale);
		KillAndComplete(boss);
		Clean();
	}

	[Fact]
	public void YatchaLeavesGloopAndFadesOutOnDeath() {
		Run.ToMission(ETheme.Jungle, EWorldStage.StageBoss);
		var boss = Object.FindObjectOfType<BossYatcha>();
		Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
		var p = GameDirector.PlayerList[0];
		// Puts player one six units below the boss, then waits for the boss's first active
		// projectile.
		p.ForcePosition(boss.transform.position + Vector3.down * 6);
		Bullet blob = null;
		Until(() => (blob = Object.FindObjectsOfType<Bullet>().FirstOrDefault(b => b.gameObject.activeSelf && b.bossInstigator == boss)) != null);
		// The ground is taken as 2.5 below the boss; y keeps the last height the blob had while
		// still active, and it must land from 0.3 below to 0.5 above that ground.
		float ground = boss.transform.position.y - 2.5f, y = blob.transform.position.y;
		Until(() => { if (blob.gameObject.activeSelf) y = blob.transform.position.y; return !blob.gameObject.activeSelf; });
		Assert.InRange(y, ground - 0.3f, ground + 0.5f);
		Until(() => Object.FindObjectsOfType<YatchaGloop>().Length > 0);
		// Snapshots the explosions already present so the new one can be told apart.
		var blasts = Object.FindObjectsOfType<ExplosionCollider>();
		blob.transform.position = p.transform.position;
		ground = p.transform.position.y;
		// Re-fires the same blob as player one's grenade from where the player stands; its blast
		// must appear at the player's height or up to 0.5 above it.
		blob.InitBullet(p, 3, false, 2, 3, CentralHQ.WeaponData[3], EWeapons.Grenade);
		ExplosionCollider blast = null;
		Until(() => (blast = Object.FindObjectsOfType<ExplosionCollider>().FirstOrDefault(e => !blasts.Contains(e))) != null, 400);
		Assert.InRange(blast.transform.position.y, ground, ground + 0.5f);
		// Re-fires it as the boss's ammo 6 and waits its lifetime plus half a second at 60 frames
		// per second, e.g. a 2 second lifetime allows 150 frames.
		blob.InitBullet(boss, -1, false, 4, 6);
		Until(() => !blob.gameObject.activeSelf, (int)((CentralHQ.AmmoData[6].Lifetime + 0.5f) * 60));
		// Beating Yatcha must not unlock the ghost trap; the Ramishar test requires that it does.
		Assert.False(GameSettings.StoreItemData[(int)EWeapons.GhostTrap].Unlocked);
		// Taken while the boss still exists; after the kill its alpha must have faded to zero or
		// below.
		var sprite = boss.GetComponent<tk2dSprite>();
		KillAndComplete(boss);
		Assert.True(sprite.color.a <= 0f);
		Clean();
	}

	[Fact]
	public void OldRamisharWakesAtTheStartSendsSpawnerOrbsAndUnlocksTheGhostTrap() {
		Run.ToMission(ETheme.Ghosts, EWorldStage.StageBoss);
		var boss = Object.FindObjectOfType<BossOldRamishar>();
		// Must already be past the Dormanet phase when the mission starts.
		Assert.NotEqual(EBossAttackPhase.Dormanet, boss.AttackPhase);
		Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
		// Hits for 10 every frame until a spawner orb exists, within 300 frames.
		Until(() => { Hit(boss, 10f); return Object.FindObjectsOfType<RamisharEnemySpawner>().Length > 0; }, 300);
		Until(() => Object.FindObjectsOfType<ZombieEnemy>().Length > 0);
		for (int i = 0; i < 20; i++) Hit(boss, 100f);
		Game.Press(KeyCode.Escape);
		// After 2000 more damage and a skipped conversation, the boss must have at least 24
		// projectiles out within 1800 frames.
		Until(() => Object.FindObjectsOfType<Bullet>().Count(b => b.bossInstigator == boss) >= 24, 1800);
		Game.Frames(30);
		KillAndComplete(boss);
		Assert.True(GameSettings.StoreItemData[(int)EWeapons.GhostTrap].Unlocked);
		Clean();
	}

	[Fact]
	public void ArbyterLosesHisLimbsWakesTheirTurretsThenDiesByTheTorso() {
		Run.ToMission(ETheme.Foundry, EWorldStage.StageBoss);
		var boss = Object.FindObjectOfType<BossArbyter>();
		Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
		var limbs = boss.GetComponentsInChildren<ArbyterLimb>();
		Assert.Equal(4, limbs.Length);
		// Four limbs, each starting at 1600.
		Assert.All(limbs, l => Assert.Equal(1600f, l._limbHealth));
		Shoot(limbs[0].collider);
		Assert.True(limbs[0]._limbHealth < 1600f);
		// While the limbs stand the torso's collider is off, so the first shot has to land on a
		// limb.
		Assert.False(boss.collider.enabled);
		foreach (var limb in limbs) {
			if (GameDirector.ConvManager.bPlayingConversation) Game.Press(KeyCode.Escape);
			Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
			// Each limb takes exactly its remaining health through the TakeDamage message and must
			// be inactive two frames later.
			limb.SendMessage("TakeDamage", new DamageData(limb._limbHealth, -1, 0f, GameDirector.PlayerList[0], limb.transform.position, 0));
			Game.Frames(2);
			Assert.False(limb.gameObject.activeSelf);
		}
		// Destroying the limbs leaves the torso at its full 1600; only after the following
		// conversation can a shot on the torso collider lower it.
		Assert.Equal(1600f, boss.BossHealth);
		Assert.True(GameDirector.ConvManager.bPlayingConversation);
		Game.Press(KeyCode.Escape);
		Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
		Shoot(boss.collider);
		Assert.True(boss.BossHealth < 1600f);
		KillAndComplete(boss);
		Assert.True(GameSettings.StoreItemData[(int)EWeapons.RocketLauncher].Unlocked);
		Clean();
	}

	[Fact]
	public void ArbyterWaitsOutEachTripAndHisTurretsAndDronesTurnToPlayerTwoWhenPlayerOneDropsOut() {
		Run.ToMission(ETheme.Foundry, EWorldStage.StageBoss);
		var boss = Object.FindObjectOfType<BossArbyter>();
		Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
		Until(() => boss.IsMoving);
		// Waits for a trip to start and end, then counts still frames; the pause must last at
		// least 10 / PhaseDeltaTime seconds, e.g. a PhaseDeltaTime of 1 needs 10 seconds, 600
		// frames at 60 per second.
		Until(() => !boss.IsMoving, 1200);
		int still = 0;
		for (; still < 1200 && !boss.IsMoving; still++) PlayerLoop.Frame();
		Assert.True(still * Time.deltaTime >= 10f / boss.PhaseDeltaTime, still + " frames");
		var drone = IntervalManager.instance.ForceSpawn(25);
		// A second pad player joins, then the Escape, F5, Return sequence must leave player slot 0
		// empty.
		PauseTests.PadJoins(1);
		if (GameDirector.ConvManager.bPlayingConversation) Game.Press(KeyCode.Escape);
		foreach (var key in new[] { KeyCode.Escape, KeyCode.F5, KeyCode.Return }) Game.Press(key);
		Assert.True(GameDirector.PlayerList[0] == null);
		// Picks the limb whose linked turret uses the pit turret weapon and lets player two
		// destroy it.
		var limb = boss.GetComponentsInChildren<ArbyterLimb>().First(l => l.LinkedTurret.TurretWeaponConfig == ArbyterTurret.EArbyterTurretWeapon.PitTurret);
		limb.SendMessage("TakeDamage", new DamageData(limb._limbHealth, -1, 0f, GameDirector.PlayerList[1], limb.transform.position, 0));
		Game.Frames(60);
		var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
		// Both targets are private fields read by reflection; 60 frames after the limb falls, the
		// turret and the drone must both aim at player two.
		Assert.Same(GameDirector.PlayerList[1], typeof(ArbyterTurret).GetField("_currentTarget", flags).GetValue(limb.LinkedTurret));
		Assert.Same(GameDirector.PlayerList[1], typeof(GamePawn).GetField("_targetPlayer", flags).GetValue(drone));
		Clean();
	}

	[Fact]
	public void StalkersCompleteTheMissionWhenAllSpawnedAreKilled() {
		Run.ToMission(ETheme.Gameshow, EWorldStage.StageBoss);
		EnemyBoss boss = null;
		// The boss is polled for, with up to 900 frames for it to appear.
		Until(() => (boss = Object.FindObjectOfType<EnemyBoss>()) != null);
		Until(() => boss.AttackPhase == EBossAttackPhase.Movement);
		Assert.True(GameDirector.ConvManager.bPlayingConversation);
		Game.Press(KeyCode.Escape);
		foreach (var name in new[] { "_Stalker_Shocker", "_Stalker_Snowflake" }) {
			// Loads each stalker prefab, places it at the player spawn, waits until it has fired,
			// and destroys it 30 frames later.
			var stalker = (EnemyBoss)Object.Instantiate(Resources.Load("Prefabs/Boss/" + name, typeof(EnemyBoss)));
			stalker.transform.position = GameDirector.playerSpawnBase;
			Until(() => {
				if (GameDirector.ConvManager.bPlayingConversation) Game.Press(KeyCode.Escape);
				return Object.FindObjectsOfType<Bullet>().Any(b => b.bossInstigator == stalker);
			}, 1200);
			Game.Frames(30);
			Object.Destroy(stalker.gameObject);
		}
		KillAndComplete(boss);
		// Once the mission completes, the spawned and killed stalker counts must match.
		Assert.Equal(IntervalManager.StalkersSpawned, IntervalManager.StalkersKilled);
		Clean();
	}
}
