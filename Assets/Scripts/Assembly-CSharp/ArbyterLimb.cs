/*
 * A destructible boss limb that holds a fifth of the boss's configured health, passes every hit it
 * absorbs on to the boss, and flashes red with sparks when struck. When its health runs out it
 * activates its linked turret, reports itself to the boss, spawns a death effect and deactivates.
 * Its flame runs constantly or, when flagged, only while the boss moves.
 */
using System.Collections;
using UnityEngine;


public class ArbyterLimb : MonoBehaviour
{
	public ParticleSystem FlameObject;

	private float _flickerTimer;

	public ArbyterTurret LinkedTurret;

	public float _limbHealth;

	public Renderer DamageRenderer;

	private tk2dSprite limbSprite;

	public bool FlameStateDependant;

	public BossArbyter _bossReference;

	private void Start()
	{
		limbSprite = GetComponent<tk2dSprite>();
		// Each limb gets a fifth of the boss's base health, e.g. BaseHealth 1000 gives 200 per
		// limb.
		_limbHealth = CentralHQ.BossList[_bossReference.bossConfigName].BaseHealth / 5f;
		if (!FlameStateDependant)
		{
			FlameObject.Play();
		}
	}

	public void NwDestroyLimb()
	{
		StartCoroutine(DestroyLimb());
	}

	private IEnumerator DestroyLimb()
	{
		LinkedTurret.Activate();
		_bossReference.LimbDestroyed(this);
		GameObject go = ParticleManager.SpawnParticle("TF_Arbyter_LimbDeath");
		go.transform.position = base.transform.position;
		// Deactivation comes after the turret, boss notice and effect, since deactivating also
		// stops this object's coroutines.
		base.gameObject.SetActive(false);
		yield return 0;
	}

	private IEnumerator DamageEffects(DamageData data)
	{
		Object.Instantiate(ParticleManager.ParticleLibrary["Sparks_Source"], data.DamagePosition, Quaternion.identity);
		limbSprite.color = Color.red;
		yield return new WaitForSeconds(0.05f);
		limbSprite.color = Color.white;
		yield return null;
	}

	private void Update()
	{
		if (FlameStateDependant)
		{
			if (_bossReference.IsMoving)
			{
				// Checking isPlaying keeps Play and Stop from being called again every frame.
				if (!FlameObject.isPlaying)
				{
					FlameObject.Play();
				}
			}
			else if (FlameObject.isPlaying)
			{
				FlameObject.Stop();
			}
		}
		if (!GameSettings.DebugMode)
		{
			return;
		}
		// In debug mode, keys V, B, N and M destroy the limb whose object name matches.
		switch (base.gameObject.name)
		{
		case "Arm_L":
			if (Input.GetKeyDown(KeyCode.V))
			{
				StartCoroutine(DestroyLimb());
			}
			break;
		case "Arm_R":
			if (Input.GetKeyDown(KeyCode.B))
			{
				StartCoroutine(DestroyLimb());
			}
			break;
		case "Leg_L":
			if (Input.GetKeyDown(KeyCode.N))
			{
				StartCoroutine(DestroyLimb());
			}
			break;
		case "Leg_R":
			if (Input.GetKeyDown(KeyCode.M))
			{
				StartCoroutine(DestroyLimb());
			}
			break;
		}
	}

	private void TakeDamage(DamageData data)
	{
		if (data.IsBoss && data.BossInstigator == _bossReference)
		{
			return;
		}
		if (data.DamageInstigator == null || data.DamageInstigator.tag == "Enemy")
		{
			return;
		}
		// Hits after the limb is dead are ignored. The boss loses the full hit, not just what the
		// limb had left: with 10 left, a 25 hit takes 25 from the boss and leaves the limb at -15.
		if (_limbHealth > 0f)
		{
			StartCoroutine(DamageEffects(data));
			_limbHealth -= data.Damage;
			_bossReference.LoseHealth(data.Damage);
			if (_limbHealth <= 0f)
			{
				StartCoroutine(DestroyLimb());
			}
		}
	}
}
