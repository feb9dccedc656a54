/*
 * Declares a parameterless constructor and two public methods, all with empty bodies.
 */
using UnityEngine;

public class PathManager
{
    public PathManager()
    {


    }

    public void FindPath(Vector3 start, Vector3 end)
    {

    }

    public void ApplyInfluenceMap()
    {

    }
}
