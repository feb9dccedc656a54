/*
 * Plays one mission and exercises scenery tiles near the player: a bush that slows walking, burns
 * and regrows, sandbags that break into debris, and a barrel and a landmine that explode. Trigger
 * and damage handlers are invoked directly with SendMessage. Waits poll one frame at a time, up to
 * a cap.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class SceneryTests {
	static Tile Near(string name) {
		var p = GameDirector.PlayerList[0].transform.position;
		// Picks the nearest tile whose name contains the text. First throws if there is none.
		return Object.FindObjectsOfType<Tile>().Where(t => t.name.Contains(name)).OrderBy(t => Vector3.Distance(t.transform.position, p)).First();
	}

	/// <summary>
	/// Holds D for the given number of frames, lets the player settle for 30 more, and returns the
	/// x distance moved.
	/// </summary>
	static float Walk(int frames) {
		var p = GameDirector.PlayerList[0].transform;
		float x = p.position.x;
		Input.Hold(KeyCode.D, true);
		Game.Frames(frames);
		Input.Hold(KeyCode.D, false);
		Game.Frames(30);
		return p.position.x - x;
	}

	static void Hit(Tile t, int ammo, float damage) {
		t.SendMessage("TakeDamage", new DamageData(damage, ammo, 0, GameDirector.PlayerList[0], t.transform.position, 0));
	}

	[Fact]
	public void PropsRustleSlowBlockBurnBreakExplodeAndLandminesGoOff() {
		Random.seed = 0;
		Run.ToMission();
		var player = GameDirector.PlayerList[0];
		var feet = player.GetComponentInChildren<FeetCollider>();
		Tile bush = Near("specialTile"), mine = Near("landmine"), barrel = Near("barrel"), wall = Near("sandbags"), crate = Near("crate");
		Assert.True(bush.collider.isTrigger && mine.collider.isTrigger && !wall.collider.isTrigger && !crate.collider.isTrigger);

		float free = Walk(40);
		feet.SendMessage("OnTriggerEnter", bush.collider);
		Assert.Contains("bush_rustle_loop", MasterAudio.played);
		// Inside the bush the same walk must cover 50 to 70 percent of the free distance. For
		// example, 4.0 units walked free allows 2.0 to 2.8.
		Assert.InRange(Walk(40) / free, 0.5f, 0.7f);
		feet.SendMessage("OnTriggerExit", bush.collider);
		Assert.InRange(Walk(40) / free, 0.9f, 1.1f);

		int flame = CentralHQ.AmmoData.FindIndex(a => a.ContainsBehaviour(EAmmoBehaviour.Ignite));
		Hit(bush, flame, 14);
		Assert.True(bush.renderer.enabled);
		Assert.NotEmpty(Object.FindObjectsOfType<FireSpreader>());
		// Polls for at most 600 frames until the fire hides the bush. After that, no FireSpreader
		// may remain.
		for (int i = 0; i < 600 && bush.renderer.enabled; i++) Game.Frames(1);
		Assert.False(bush.renderer.enabled || bush.collider.enabled);
		Assert.Empty(Object.FindObjectsOfType<FireSpreader>());
		Game.Frames(900);
		// After 900 more frames the bush must be back at full scale with its renderer and collider
		// on.
		Assert.True(bush.renderer.enabled && bush.collider.enabled && bush.transform.localScale.x == 1f);

		int debris = GameDirector.instance.DebrisMap.Count;
		wall.SendMessage("BossDestroy");
		Assert.False(wall.gameObject.activeSelf);
		Assert.True(GameDirector.instance.DebrisMap.Count > debris);

		Hit(barrel, 0, 1000);
		Game.Frames(2);
		// Unity's overloaded equality makes a destroyed object compare equal to null.
		Assert.True(barrel == null);
		var blast = Object.FindObjectsOfType<ExplosionCollider>().Single();
		blast.SendMessage("OnTriggerEnter", bush.collider);
		Game.Frames(2);
		Assert.False(bush.collider.enabled);
		Game.Frames(150);

		float health = player.Health;
		feet.SendMessage("OnTriggerEnter", mine.collider);
		Assert.Contains("landmine_trigger", MasterAudio.played);
		for (int i = 0; i < 120 && mine != null; i++) Game.Frames(1);
		Assert.True(mine == null);
		Assert.Contains("landmine_explode", MasterAudio.played);
		Object.FindObjectsOfType<ExplosionCollider>().Single().SendMessage("OnTriggerEnter", player.collider);
		Assert.True(player.Health < health);

		// Waits for the bush to regrow before the Molotov is thrown, so the final burn starts from
		// an intact bush.
		for (int i = 0; i < 900 && !bush.collider.enabled; i++) Game.Frames(1);
		player.ApplyConfig(0, new[] { (int)EWeapons.AriusA1, (int)EWeapons.Oozy9mm, (int)EWeapons.Molotov }, false);
		Game.Frames(30);
		Game.Press(KeyCode.G);
		var molotov = Object.FindObjectsOfType<Bullet>().Last(b => b.gameObject.activeSelf && b.instigator == player);
		for (int i = 0; i < 120 && molotov.gameObject.activeSelf; i++) Game.Frames(1);
		Assert.False(molotov.gameObject.activeSelf);
		Object.FindObjectsOfType<ExplosionCollider>().Single().SendMessage("OnTriggerEnter", bush.collider);
		Game.Frames(2);
		Assert.False(bush.renderer.enabled || bush.collider.enabled);
		Assert.Empty(PlayerLoop.exceptions);
	}
}
