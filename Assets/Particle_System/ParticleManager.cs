/*
 * Builds a static lookup from trimmed prefab names to the inspector's particle prefabs in Start,
 * then lets any caller instantiate a copy by name. SpawnParticle needs Start to have run first,
 * because the dictionary is created there.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleManager : MonoBehaviour
{
    public static Dictionary<string, GameObject> ParticleLibrary;
    private static GameObject spawnCache;
    public GameObject[] particles;

    private void Start()
    {
        ParticleLibrary = new Dictionary<string, GameObject>();
        foreach (var pFab in particles)
        {
            // The key drops the "TF_GFX_" part, so a prefab named "TF_GFX_Spark" is stored under
            // "Spark". A later prefab with the same trimmed name replaces the earlier one.
            ParticleLibrary[pFab.name.Replace("TF_GFX_", string.Empty)] = pFab;
        }
    }

    public static GameObject SpawnParticle(string pName)
    {
        if (!ParticleLibrary.ContainsKey(pName))
        {
            Debug.Log("Error: " + pName + " not found in particle manager");
        }
        spawnCache = (GameObject)Instantiate(ParticleLibrary[pName]);
        return spawnCache;
    }
}
