/*
 * Moves a short-lived marker toward a point and acts on arrival, in one of two modes set by the
 * setup method called. SetupSpawner sends it to a fixed point, where it spawns an enemy offline or
 * on the host. SetupLifestealer makes it chase a zombie, heal its boss by 150 (or call HealDenied
 * if the zombie is not alive) and destroy the zombie. In both modes the marker destroys itself
 * once it is within 0.48 units of its target.
 */
using System;
using UnityEngine;

public class RamisharEnemySpawner : MonoBehaviour
{
    private Vector3 targetPosition;

    private Vector3 origin;

    private Vector2 targetIndex;

    private bool bStealLife;

    private BossOldRamishar bossOwner;

    private ZombieEnemy zombieTarget;

    public void SetupSpawner(Vector3 origin, Vector2 target)
    {
        this.targetIndex = target;
        this.origin = origin;
        base.transform.position = origin;
        // Keeps the origin's z, so the marker travels only in the x-y plane.
        this.targetPosition = new Vector3(target.x, target.y, origin.z);
    }

    public void SetupLifestealer(BossOldRamishar bossOwner, Vector3 origin, ZombieEnemy target)
    {
        this.zombieTarget = target;
        this.origin = origin;
        this.bossOwner = bossOwner;
        base.transform.position = origin;
        this.bStealLife = true;
    }

    private void Update()
    {
        if (this.bStealLife)
        {
            // The target position is read again every frame so the marker follows a moving zombie;
            // the zombie must still exist until the marker arrives.
            this.targetPosition = this.zombieTarget.transform.position;
        }
        // Each frame covers a fixed share of the remaining distance, so the marker slows as it
        // closes in; at 60 frames per second that share is about 0.042.
        base.transform.position = Vector3.Lerp(base.transform.position, this.targetPosition, Time.deltaTime * 2.5f);
        if (Vector3.Distance(base.transform.position, this.targetPosition) < 0.48f)
        {
            if (this.bStealLife)
            {
                if (CentralHQ.OfflineOrOnlineAndHost)
                {
                    if (this.zombieTarget.PawnState == EPawnState.Alive)
                    {
                        this.bossOwner.Heal(150f);
                    }
                    else
                    {
                        this.bossOwner.HealDenied(150f);
                    }
                    GameObject explosion = ParticleManager.SpawnParticle("BloatExplosion_A");
                    explosion.transform.position = this.zombieTarget.transform.position;
                }
                // The zombie is removed on every peer, but the heal and the explosion happen only
                // offline or on the host.
                UnityEngine.Object.Destroy(this.zombieTarget.gameObject);
            }
            else if (CentralHQ.OfflineOrOnlineAndHost && IntervalManager.CanSpawnEnemy)
            {
                IntervalManager.instance.UpdateEnemyCaps();
                IntervalManager.instance.CalculateSpawnPool();
                Enemy enemy = null;
                GameDirector.intervalManager.SpawnEnemyAtLocation(this.targetPosition, out enemy, -3, false, true);
                UnityEngine.Object.Instantiate(ParticleManager.ParticleLibrary["Teleport_A"], this.targetPosition, Quaternion.identity);
            }
            // Runs in both modes, even when no enemy was spawned.
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }
}
