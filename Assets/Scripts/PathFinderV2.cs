/*
 * An empty MonoBehaviour with an explicit parameterless constructor.
 */
using UnityEngine;

public class PathFinderV2 : MonoBehaviour
{
    public PathFinderV2()
    {
    }
}
