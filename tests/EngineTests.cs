/*
 * Checks the object pool, timed destruction and particle lookup on objects built inside each test.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EngineTests {
	[Fact]
	public void PoolHandsOutUpToItsSizeThenRecyclesAndReplacesDestroyed() {
		Run.Boot();
		var prefab = new GameObject("Bullet");
		new GameObject("Trail").transform.parent = prefab.transform;
		var pool = new PoolManager<GameObject>(2, prefab);
		var a = pool.RequestObject();
		var b = pool.RequestObject();
		Assert.NotSame(a, b);
		Assert.NotSame(prefab, a);
		Assert.Equal(1, a.transform.childCount);
		// With both of its two objects handed out, the pool gives back the oldest one, a.
		Assert.Same(a, pool.RequestObject());
		Object.Destroy(b);
		Game.Frames(1);
		// A destroyed object is replaced by a new clone, and recycling then returns to a.
		var c = pool.RequestObject();
		Assert.True(c != null && !ReferenceEquals(c, b));
		Assert.Same(a, pool.RequestObject());
	}

	[Fact]
	public void TimedDestroyRemovesItsObjectAfterPointEightSeconds() {
		Run.Boot();
		var hit = new GameObject("Hit");
		hit.AddComponent<TimedDestroy>();
		// At 60 frames per second, 45 frames is 0.75 s and 51 frames is 0.85 s, bracketing the 0.8
		// s lifetime.
		Game.Frames(45);
		Assert.True(hit != null);
		Game.Frames(6);
		Assert.True(hit == null);
	}

	[Fact]
	public void ParticleManagerSpawnsClonesByShortName() {
		Run.Boot();
		var fx = new GameObject("TF_GFX_Landmine_A");
		fx.AddComponent<ParticleSystem>();
		var pm = new GameObject("Particles").AddComponent<ParticleManager>();
		pm.particles = new[] { fx };
		Game.Frames(1);
		// The prefab is found by its name without the leading "TF_GFX_"; each call gives a new
		// clone, and an unknown name throws.
		var one = ParticleManager.SpawnParticle("Landmine_A");
		var two = ParticleManager.SpawnParticle("Landmine_A");
		Assert.NotSame(one, two);
		Assert.NotSame(fx, one);
		Assert.NotNull(one.GetComponent<ParticleSystem>());
		Assert.Throws<KeyNotFoundException>(() => ParticleManager.SpawnParticle("Nope"));
	}
}
