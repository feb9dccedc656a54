/*
 * Collects path nodes in a fresh dictionary for half a second after Start, then passes whatever it
 * holds to EnemyCallback.CallbackFindPath and destroys itself.
 */
#define DEBUG_ENEMY
using System.Collections.Generic;
using UnityEngine;

public class PathEnabler : MonoBehaviour
{
    public Dictionary<Vector3, GridSpace> Nodes;
    public int TileCount;
    public Enemy EnemyCallback;
    
    void Start()
    {
        Nodes = new Dictionary<Vector3, GridSpace>();
        Invoke("Bye", 0.5f);
    }

    void Bye()
    {
        Debug.Log("Destroying Pathfinder");
        
        EnemyCallback.CallbackFindPath(Nodes);
        Destroy(gameObject);
    }
}
