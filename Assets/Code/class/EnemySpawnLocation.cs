/*
 * Stores one enemy spawn point's state and 2D position; RealPosition returns that position with z
 * set to zero.
 */
using UnityEngine;

public class EnemySpawnLocation
{
    public int SpawnIndex;
    public bool SpawnedFlag;
    public Enemy SpawnedEnemy;
	public float SpawnLocationX;
	public float SpawnLocationY;

    public Vector3 RealPosition
    {
        get
        {
            return new Vector3(SpawnLocationX, SpawnLocationY, 0);
        }
    }

}
